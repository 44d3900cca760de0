/*
 * Serializable holder of player options for audio, mouse and graphics, whose field initializers
 * are the defaults.
 */
using System;

namespace TheRebirthKnight
{
    [Serializable]
    public class GameSettings
    {
        public int Version = 1;        // ← версионирование

        // Audio
        public float Master = 1f;
        /// <summary>
        /// These and Master are 0–1 levels that the settings panel shows as percentages, 1 being
        /// 100%.
        /// </summary>
        public float MusicVolume = 1f;
        public float SFXVolume = 1f;

        // Mouse
        public float SensitivityX = 50f;
        public float SensitivityY = 50f;
        public bool InvertY = false;

        // Graphics
        public int QualityIndex = 2;
        public bool Fullscreen = true;
        public bool VSync = true;
        public int ResolutionIndex = 0;
    }
}
