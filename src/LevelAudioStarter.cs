/*
 * At scene start, asks the audio event bus to play the config's music and its ambience, each only
 * if set and both with the config's fade duration; without a config nothing plays.
 */
using UnityEngine;

namespace TheRebirthKnight
{
    public class LevelAudioStarter : MonoBehaviour
    {
        [SerializeField] LevelAudioConfigSO _config;

        void Start()
        {
            if (_config == null) return;

            if (_config.music != null)
                AudioEventBus.RaisePlayMusic(
                    _config.music,
                    _config.musicVolume,
                    _config.fadeDuration);

            if (_config.ambience != null)
                AudioEventBus.RaisePlayAmbience(
                    _config.ambience,
                    _config.ambienceVolume,
                    _config.fadeDuration);
        }
    }
}
