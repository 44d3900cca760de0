/*
 * Asset holding a level's music and ambience clips with their volumes and one fade duration. These
 * match the parameters that AudioEventBus takes for music and ambience.
 */
using UnityEngine;

namespace TheRebirthKnight
{
    [CreateAssetMenu(fileName = "LevelAudioConfig", menuName = "TheRebirthKnight/Level Config")]
    public class LevelAudioConfigSO : ScriptableObject
    {
        [Header("Музыка")]
        public AudioClip music;
        public float musicVolume = 1f;
        public float fadeDuration = 1f;

        [Header("Амбиент")]
        public AudioClip ambience;
        public float ambienceVolume = 0.5f;
    }
}
