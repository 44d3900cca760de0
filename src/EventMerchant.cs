/*
 * Static events through which merchant code asks for a sound, either plain or attached to a
 * Transform. Only this assembly can raise them.
 */
using System;
using UnityEngine;

namespace TheRebirthKnight
{
    public static class EventMerchant
    {
        public static event Action<AudioClip> OnPlaySFX;
        public static event Action<AudioClip, Transform> OnPlaySFXAttached;

        internal static void RaisePlaySFX(AudioClip clip) => OnPlaySFX?.Invoke(clip);
        internal static void RaisePlaySFXAttached(AudioClip clip, Transform parent) => OnPlaySFXAttached?.Invoke(clip, parent);
    }
}
