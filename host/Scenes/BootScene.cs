using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace TheRebirthKnight.Host
{
    public static partial class Scenes
    {
        /// <summary>The first scene: the bootstrap with its manager prefabs, the player manager and the splash videos.</summary>
        static void BuildBoot()
        {
            SettingsManager settingsPrefab;
            AudioManager audioPrefab;
            using (Engine.Assets())
            {
                settingsPrefab = Kit.Add<SettingsManager>("SettingsManager");
                Kit.Set(settingsPrefab, "_audioMixer", Data.Mixer);
                audioPrefab = Kit.Add<AudioManager>("AudioManager");
                Kit.Set(audioPrefab, "_mixer", Data.Mixer);
                Kit.Set(audioPrefab, "_audioSFXGroup", Data.Mixer.FindMatchingGroups("SFX")[0]);
            }

            var boot = Kit.Add<GameBootstrap>("GameBootstrap");
            Kit.Set(boot, "_menuScene", Menu);
            Kit.Set(boot, "_settingsManagerPrefab", settingsPrefab);
            Kit.Set(boot, "_audioManagerPrefab", audioPrefab);

            Kit.Set(Kit.Add<PlayerManager>("PlayerManager"), "_heirChain", Data.HeirChain());

            Transform canvas = Kit.Canvas("SplashCanvas");
            RawImage display = Kit.UI("VideoDisplay", canvas).gameObject.AddComponent<RawImage>();
            var player = Kit.Add<VideoPlayer>("SplashVideo");
            var splash = player.gameObject.AddComponent<SplashScreenManager>();
            Kit.Set(splash, "_videoPlayer", player);
            Kit.Set(splash, "_clips", new[] { new VideoClip { name = "Logo", length = 2.0 }, new VideoClip { name = "Intro", length = 3.0 } });
            Kit.Set(splash, "_videoDisplay", display);
            Kit.Set(splash, "_targetScene", Menu);
        }
    }
}
