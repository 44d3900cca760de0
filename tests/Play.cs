using System;
using System.IO;
using System.Linq;
using TheRebirthKnight.Host;
using UnityEngine;

namespace TheRebirthKnight.Tests
{
    /// <summary>Starts the host as the program does and gets to a scene the way a player would.</summary>
    public static class Play
    {
        /// <summary>The host from its first scene, with settings kept in <paramref name="dataPath"/> (a new empty folder if null).</summary>
        public static GameHost Boot(string dataPath = null)
        {
            dataPath ??= Path.Combine(Path.GetTempPath(), "rebirth-tests", Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("REBIRTH_DATA_PATH", dataPath);
            UIFocusService.ReleaseAll();
            var host = new GameHost();
            host.Start();
            return host;
        }

        /// <summary>Boot, skip the splash, reach the menu.</summary>
        public static GameHost Menu(string dataPath = null)
        {
            GameHost host = Boot(dataPath);
            host.Execute("key Space");
            host.Wait(0.5f);
            return host;
        }

        /// <summary>Menu → Play → No: the first level (LV_01), a second in.</summary>
        public static GameHost Level()
        {
            GameHost host = Menu();
            host.Execute("click Play_Button");
            host.Execute("click No_Button");
            host.Wait(1f);
            return host;
        }

        /// <summary>The live component of type T on the object named <paramref name="name"/> (any, if null).</summary>
        public static T Find<T>(string name = null) where T : Component
            => Engine.LiveObjects.Where(g => name == null || g.name == name).Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);

        /// <summary>Runs frames until <paramref name="done"/> holds or <paramref name="seconds"/> have passed; whether it holds.</summary>
        public static bool Until(this GameHost host, Func<bool> done, float seconds)
        {
            for (float t = 0f; t < seconds && !done(); t += Time.FrameLength) host.Frames(1);
            return done();
        }

        /// <summary>The screen line of the named element, e.g. "hpText: 100 / 100".</summary>
        public static string Line(this GameHost host, string name)
            => host.Execute("screen").Split('\n').FirstOrDefault(l => l.StartsWith(name + ": "));
    }
}
