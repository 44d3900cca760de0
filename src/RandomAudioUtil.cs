using UnityEngine;

// ============================================================
// RANDOM AUDIO UTIL — TheRebirthKnight
// Статический хелпер для случайного выбора клипа из массива.
// Использование: RandomAudioUtil.GetRandomClip(clips)
// ============================================================

namespace TheRebirthKnight
{
    /// <summary>
    /// Returns nothing and plays nothing for a null or empty clip array.
    /// </summary>
    public static class RandomAudioUtil
    {
        /// <summary>
        /// Возвращает случайный клип из массива.
        /// Если массив пуст или null — возвращает null.
        /// </summary>
        public static AudioClip GetRandomClip(AudioClip[] clips)
        {
            if (clips == null || clips.Length == 0) return null;
            // The integer Random.Range excludes its maximum, so every index from 0 to Length - 1
            // is equally likely. A null element can still be returned; the callers below check for
            // it.
            return clips[Random.Range(0, clips.Length)];
        }

        /// <summary>
        /// Проигрывает случайный клип с помощью AudioEventBus.
        /// Удобно для вызова без привязки к источнику.
        /// </summary>
        public static void PlayRandom(AudioClip[] clips)
        {
            var clip = GetRandomClip(clips);
            if (clip == null) return;
            // Volume is always 1 here.
            AudioEventBus.RaisePlaySFX(clip, 1f);
        }

        /// <summary>
        /// Проигрывает случайный клип в указанной точке мира.
        /// </summary>
        public static void PlayRandomAtPoint(AudioClip[] clips, Vector3 position)
        {
            var clip = GetRandomClip(clips);
            if (clip == null) return;
            AudioEventBus.RaisePlaySFXAtPoint(clip, position, 1f);
        }

        /// <summary>
        /// Проигрывает случайный клип через конкретный AudioSource.
        /// </summary>
        public static void PlayRandom(AudioSource source, AudioClip[] clips)
        {
            // A null source, an empty array or a null pick plays nothing.
            if (source == null) return;
            var clip = GetRandomClip(clips);
            if (clip == null) return;
            source.PlayOneShot(clip);
        }
    }
}
