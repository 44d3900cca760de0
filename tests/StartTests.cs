/*
 * Drives the game from its first scene through the host's text commands and checks scene lists,
 * log lines, UI readouts and the manager singletons. Each test starts a fresh host with Play.Boot
 * or Play.Menu, optionally on a data folder, and advances simulated time with Wait, so every
 * timing below counts from that start. The settings tests give each run its own temporary folder,
 * so a saved settings.json is read only by the reboot meant to see it.
 */
using System.IO;
using System.Linq;
using TheRebirthKnight.Host;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

namespace TheRebirthKnight.Tests
{
    /// <summary>Issue 3: boot, splash, menu and settings, from the host's first scene.</summary>
    public class StartTests
    {
        [Fact]
        public void BootCreatesManagersOnceAndTheySurviveSceneLoads()
        {
            GameHost host = Play.Menu();
            host.Execute("click Play_Button");
            host.Execute("click No_Button");
            host.Wait(0.5f);
            // Assert.Single fails on zero or on two matches, so this catches a bootstrap that
            // never ran as well as one that ran again when LV_01 loaded.
            Assert.Single(host.Log, l => l == "[Bootstrap] SettingsManager создан");
            Assert.Single(Object.FindObjectsByType<SettingsManager>(FindObjectsSortMode.None));
            Assert.Single(Object.FindObjectsByType<AudioManager>(FindObjectsSortMode.None));
            Assert.NotNull(PlayerManager.Instance);
            Assert.Contains("scenes: LV_01 (active LV_01)", host.Execute("screen"));
        }

        [Fact]
        public void SplashPlaysBothClipsThenShowsTheMenu()
        {
            GameHost host = Play.Boot();
            var video = Play.Find<UnityEngine.Video.VideoPlayer>();
            // Waits add up from boot: Logo is playing at 1 s, Intro at 2.5 s with LV_Boot still
            // first, and the menu is alone and active by 5.5 s.
            host.Wait(1f);
            Assert.Equal("Logo", video.clip.name);
            host.Wait(1.5f);
            Assert.Equal("Intro", video.clip.name);
            Assert.StartsWith("scenes: LV_Boot ", host.Execute("screen"));
            host.Wait(3f);
            Assert.StartsWith("scenes: LV_MainMenu (active LV_MainMenu)", host.Execute("screen"));
        }

        [Fact]
        public void AnyKeySkipsTheSplash()
        {
            GameHost host = Play.Boot();
            host.Wait(0.5f);
            host.Execute("key E");
            host.Wait(0.3f);
            Assert.StartsWith("scenes: LV_MainMenu", host.Execute("screen"));
        }

        [Fact]
        public void MenuPromptYesStartsTheTutorialAndExitQuits()
        {
            GameHost host = Play.Menu();
            // Set before choosing Yes so that reading 0 after the tutorial loads shows the
            // player's data was reset.
            PlayerManager.Instance.Current.score = 50;
            host.Execute("click Play_Button");
            host.Execute("click Yes_Button");
            host.Wait(0.2f);
            Assert.StartsWith("scenes: LV_Tutorial", host.Execute("screen"));
            Assert.Equal(0, PlayerManager.Instance.Current.score);

            host = Play.Menu();
            host.Execute("click Exit_Button");
            Assert.True(host.Quit);
        }

        [Fact]
        public void SettingsPanelChangesAndKeepsSettings()
        {
            // The same folder goes to the second Play.Menu below, which must read back what this
            // session saved.
            string data = Path.Combine(Path.GetTempPath(), "rebirth-tests", System.Guid.NewGuid().ToString("N"));
            GameHost host = Play.Menu(data);
            Assert.Null(host.Line("Master_Value"));
            host.Execute("click Settings_Button");
            host.Execute("slider Master_Slider 0.5");
            Assert.Equal("Master_Value: 50%", host.Line("Master_Value"));
            Assert.Equal(0.5f, SettingsManager.Instance.Settings.Master);
            // -6.02 dB is 20·log10(0.5): the mixer gets decibels from the linear slider value.
            Assert.True(Data.Mixer.GetFloat("Master", out float db));
            Assert.Equal(-6.02f, db, 2);
            host.Execute("click Mouse_Tab");
            Assert.Null(host.Line("Master_Value"));
            host.Execute("slider SensX_Slider 30.4");
            Assert.Equal("SensX_Value: 30", host.Line("SensX_Value"));
            host.Execute("click Graphics_Tab");
            host.Execute("click Resolution_Right");
            Assert.Equal("Resolution_Label: 2560 × 1440", host.Line("Resolution_Label"));
            Assert.Equal("Fps_Label: 60 FPS", host.Line("Fps_Label"));
            // From 60, Left gives 30 and two Rights give 60 then 144, so 144 directly follows 60
            // in the FPS list; the choice goes to Application.targetFrameRate.
            host.Execute("click Fps_Left");
            Assert.Equal("Fps_Label: 30 FPS", host.Line("Fps_Label"));
            host.Execute("click Fps_Right");
            host.Execute("click Fps_Right");
            Assert.Equal("Fps_Label: 144 FPS", host.Line("Fps_Label"));
            Assert.Equal(144, Application.targetFrameRate);
            host.Execute("toggle VSync_Toggle off");
            Assert.Equal(0, QualitySettings.vSyncCount);
            host.Execute("click Close_Button");
            Assert.Null(host.Line("Resolution_Label"));
            // Closing the panel has written the file by this point.
            Assert.Contains("\"Master\": 0.5", File.ReadAllText(Path.Combine(data, "settings.json")));

            host = Play.Menu(data);
            host.Execute("click Settings_Button");
            Assert.Equal("Master_Value: 50%", host.Line("Master_Value"));
            host.Execute("click Graphics_Tab");
            Assert.False(Play.Find<UnityEngine.UI.Toggle>("VSync_Toggle").isOn);
        }

        [Fact]
        public void SettingsFileMissingOrPartialKeepsDefaultsAndShippedDefaultsAreRead()
        {
            Play.Boot();
            Assert.Equal(1f, SettingsManager.Instance.Settings.Master);
            Assert.Equal(50f, SettingsManager.Instance.Settings.SensitivityY);

            string data = Path.Combine(Path.GetTempPath(), "rebirth-tests", System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            // Only MusicVolume is in the file; Master and VSync must keep their defaults instead
            // of falling to 0 or false.
            File.WriteAllText(Path.Combine(data, "settings.json"), "{ \"MusicVolume\": 0.25 }");
            Play.Boot(data);
            Assert.Equal(0.25f, SettingsManager.Instance.Settings.MusicVolume);
            Assert.Equal(1f, SettingsManager.Instance.Settings.Master);
            Assert.True(SettingsManager.Instance.Settings.VSync);

            // First run with a shipped defaults file: it is copied and read.
            string defaults = Path.Combine(Application.streamingAssetsPath, "default_settings.json");
            // The shipped file is deleted in finally so later boots do not start at Master 0.5;
            // this boot, given no folder, must leave a settings.json in persistentDataPath.
            Directory.CreateDirectory(Application.streamingAssetsPath);
            File.WriteAllText(defaults, "{ \"Master\": 0.5 }");
            try
            {
                Play.Boot();
                Assert.Equal(0.5f, SettingsManager.Instance.Settings.Master);
                Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "settings.json")));
            }
            finally { File.Delete(defaults); }
        }
    }
}
