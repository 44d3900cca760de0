/*
 * Static relay that lets any code ask for sounds, music or ambience without holding a reference to
 * the audio player. Each Raise method forwards its arguments to the handlers subscribed to the
 * matching event. Every Raise method drops a null clip, so handlers never receive one, and nothing
 * happens when no handler is subscribed.
 */
using System;
using UnityEngine;

namespace TheRebirthKnight
{
    public static class AudioEventBus
    {
        public static event Action<AudioClip, float> OnPlaySFX;
        /// <summary>
        /// Unlike OnPlaySFX, the float here carries a pitch, not a volume.
        /// </summary>
        public static event Action<AudioClip, float> OnPlayRandomPitchSFX;
        public static event Action<AudioClip, Vector3, float> OnPlaySFXAtPoint;
        public static event Action<AudioClip, Transform, float> OnPlaySFXAttached;
        /// <summary>
        /// Music and ambience pass volume first and then fade duration; both default to 1 in their
        /// Raise methods.
        /// </summary>
        public static event Action<AudioClip, float, float> OnPlayMusic;
        public static event Action<AudioClip, float, float> OnPlayAmbience;

        public static void RaisePlaySFX(AudioClip clip, float volume = 1f)
        {
            if (clip != null) OnPlaySFX?.Invoke(clip, volume);
        }

        public static void RaisePlayRandomPitchSFX(AudioClip clip, float pitch = 1f)
        {
            if (clip != null) OnPlayRandomPitchSFX?.Invoke(clip, pitch);
        }
        
        public static void RaisePlaySFXAtPoint(AudioClip clip, Vector3 position, float volume = 1f)
        {
            if (clip != null) OnPlaySFXAtPoint?.Invoke(clip, position, volume);
        }
        
        public static void RaisePlaySFXAttached(AudioClip clip, Transform parent, float volume = 1f)
        {
            if (clip != null) OnPlaySFXAttached?.Invoke(clip, parent, volume);
        }

        public static void RaisePlayMusic(AudioClip clip, float volume = 1f, float fadeDuration = 1f)
        {
            if (clip != null) OnPlayMusic?.Invoke(clip, volume, fadeDuration);
        }

        public static void RaisePlayAmbience(AudioClip clip, float volume = 1f, float fadeDuration = 1f)
        {
            if (clip != null) OnPlayAmbience?.Invoke(clip, volume, fadeDuration);
        }
    }
}
