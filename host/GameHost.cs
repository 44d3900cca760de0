using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.UI;

namespace TheRebirthKnight.Host
{
    /// <summary>
    /// Does what the Unity player does for these scripts: builds the scenes, runs the frames and turns typed
    /// commands into keys, clicks and the view, and prints what the screen and the speakers give out.
    /// </summary>
    public sealed class GameHost
    {
        static Action<LogType, string> _hook;
        readonly Action<string> _echo;
        bool _quit;

        /// <summary>Every log line printed so far.</summary>
        public readonly List<string> Log = new List<string>();
        public bool Quit => _quit || Application.quitRequested;

        public GameHost(Action<string> echo = null) { _echo = echo; }

        public void Start(string firstScene = Scenes.Boot)
        {
            if (_hook != null) Debug.LogMessage -= _hook;
            Engine.Reset();
            _hook = (type, line) => { Log.Add(line); _echo?.Invoke(line); };
            Debug.LogMessage += _hook;
            Scenes.Register();
            Engine.LoadNow(firstScene);
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count && !Quit; i++) Engine.Frame();
        }

        public void Wait(float seconds) => Frames(Math.Max(1, (int)Math.Round(seconds / Time.FrameLength)));

        public string Execute(string line)
        {
            string[] a = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0 || a[0].StartsWith("#")) return null;
            try
            {
                switch (a[0])
                {
                    case "wait": Wait(F(a[1])); return null;
                    case "key":
                        Input.SetKey(Key(a[1]), true);
                        if (a.Length > 2) Wait(F(a[2])); else Frames(1);
                        Input.SetKey(Key(a[1]), false);
                        return null;
                    case "hold": Input.SetKey(Key(a[1]), true); return null;
                    case "release": Input.SetKey(Key(a[1]), false); return null;
                    case "aim": Aim(new Vector3(F(a[1]), F(a[2]), F(a[3]))); return null;
                    case "click": return Click(a[1], a.Length > 2 ? int.Parse(a[2]) : 1);
                    case "slider":
                    {
                        Slider s = Find<Slider>(a[1]).FirstOrDefault();
                        if (s == null) return "no slider " + a[1];
                        s.value = F(a[2]); Frames(1); return null;
                    }
                    case "toggle":
                    {
                        Toggle t = Find<Toggle>(a[1]).FirstOrDefault();
                        if (t == null) return "no toggle " + a[1];
                        t.isOn = a[2] == "on"; Frames(1); return null;
                    }
                    case "screen": return Screen();
                    case "where":
                    {
                        GameObject go = Engine.LiveObjects.Where(g => g.name == a[1]).Skip(a.Length > 2 ? int.Parse(a[2]) - 1 : 0).FirstOrDefault();
                        return go == null ? "no " + a[1] : a[1] + ": " + go.transform.position;
                    }
                    case "sounds": return Sounds();
                    case "quit": _quit = true; return null;
                    default: return "unknown command: " + a[0];
                }
            }
            catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException)
            {
                return "bad command: " + line;
            }
        }

        static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);
        static KeyCode Key(string s) => (KeyCode)Enum.Parse(typeof(KeyCode), s, true);

        static IEnumerable<T> Find<T>(string name) where T : Component
            => Engine.LiveObjects.Where(g => g.name == name).Select(g => g.GetComponent<T>()).Where(c => c != null);

        string Click(string name, int n)
        {
            Button b = Find<Button>(name).Skip(n - 1).FirstOrDefault();
            if (b == null) return "no button " + name;
            b.Click();
            Frames(1);
            return null;
        }

        /// <summary>Turns the view (the main camera and the player's virtual camera) toward a world point.</summary>
        static void Aim(Vector3 target)
        {
            Camera cam = Camera.main;
            if (cam == null) return;
            Vector3 dir = target - cam.transform.position;
            if (dir.sqrMagnitude < 1e-6f) return;
            Quaternion look = Quaternion.LookRotation(dir);
            cam.transform.rotation = look;
            foreach (CinemachineCamera vcam in UnityEngine.Object.FindObjectsByType<CinemachineCamera>(FindObjectsSortMode.None))
                vcam.transform.rotation = look;
        }

        static float Alpha(Transform t)
        {
            float alpha = 1f;
            for (; t != null; t = t.parent)
                if (t.TryGetComponent(out CanvasGroup g)) alpha *= g.alpha;
            return alpha;
        }

        static string Screen()
        {
            var sb = new StringBuilder();
            sb.Append("scenes: ").Append(string.Join(", ", Engine.LoadedSceneNames)).Append(" (active ").Append(Engine.ActiveSceneName).Append(')');
            foreach (GameObject go in Engine.LiveObjects)
            {
                if (Alpha(go.transform) < 0.01f) continue;
                foreach (TMP_Text t in go.GetComponents<TMP_Text>())
                    if (t.enabled && !string.IsNullOrEmpty(t.text)) sb.Append('\n').Append(go.name).Append(": ").Append(t.text);
                foreach (Image img in go.GetComponents<Image>())
                    if (img.enabled && img.type == Image.Type.Filled && img.color.a >= 0.01f)
                        sb.Append('\n').Append(go.name).Append(": fill ").Append(img.fillAmount.ToString("0.00", CultureInfo.InvariantCulture));
                foreach (LineRenderer line in go.GetComponents<LineRenderer>())
                    if (line.enabled && line.positionCount > 1)
                        sb.Append('\n').Append(go.name).Append(": line ").Append(line.GetPosition(0)).Append(" - ").Append(line.GetPosition(line.positionCount - 1));
            }
            return sb.ToString();
        }

        static string Sounds()
        {
            var sb = new StringBuilder();
            foreach (GameObject go in Engine.LiveObjects)
                foreach (AudioSource src in go.GetComponents<AudioSource>())
                    foreach (var (clip, volume) in src.PlayingNow)
                        sb.Append(sb.Length > 0 ? "\n" : "").Append(go.name).Append(": ").Append(clip.name).Append(' ')
                          .Append(volume.ToString("0.00", CultureInfo.InvariantCulture));
            return sb.Length == 0 ? "silence" : sb.ToString();
        }
    }
}
