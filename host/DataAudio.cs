using UnityEngine;

namespace TheRebirthKnight.Host
{
    /// <summary>Sound data: the level's music and ambience config and the placeholder clips of the sound parts.</summary>
    public static partial class Data
    {
        /// <summary>Clips named prefix_1..prefix_count, each <paramref name="length"/> seconds.</summary>
        public static AudioClip[] Clips(string prefix, int count, float length)
        {
            var clips = new AudioClip[count];
            for (int i = 0; i < count; i++) clips[i] = Kit.Clip(prefix + "_" + (i + 1), length);
            return clips;
        }

        static readonly System.Collections.Generic.Dictionary<string, LevelAudioConfigSO> _levelAudio = new();

        /// <summary>Made once per level and handed out on every load, as the engine's assets are.</summary>
        public static LevelAudioConfigSO LevelAudio(string level)
        {
            if (_levelAudio.TryGetValue(level, out var made)) return made;
            var so = ScriptableObject.CreateInstance<LevelAudioConfigSO>();
            so.name = level + "_AudioConfig";
            so.music = Kit.Clip("Music_" + level, 180f);
            so.musicVolume = 0.8f;
            so.fadeDuration = 2f;
            so.ambience = Kit.Clip("Ambience_Dungeon", 60f);
            so.ambienceVolume = 0.5f;
            return _levelAudio[level] = so;
        }

        /// <summary>The main menu's playlist: short tracks, so a whole round is heard in a minute.</summary>
        public static AudioClip[] MenuPlaylist() => new[]
        {
            Kit.Clip("Menu_Theme_A", 12f), Kit.Clip("Menu_Theme_B", 15f), Kit.Clip("Menu_Theme_C", 10f),
        };
    }
}
