/*
 * Static events by which traps request a sound, either plain or at a world position, each with a
 * volume. Both Raise methods ignore a null clip, and volume defaults to 1.
 */
using System;
using UnityEngine;

namespace TheRebirthKnight
{
    public static class TrapEventBus
    {
        // ── Подписки (вызов) ─────────────────
        public static event Action<AudioClip, float> OnPlaySFX;
        // AudioClip = clip, float = volume
        public static event Action<AudioClip, Vector3, float> OnPlaySFXAtPoint;
        // AudioClip = clip, Vector3 = Position, float = volume

        // ── Публикация (внутренний вызов) ────────────────────────
        public static void RaisePlaySFX(AudioClip clip, float volume = 1f)
        {
            if (clip != null) OnPlaySFX?.Invoke(clip, volume);
        }

        public static void RaisePlaySFXAtPoint(AudioClip clip, Vector3 position, float volume = 1f)
        {
            if (clip != null) OnPlaySFXAtPoint?.Invoke(clip, position, volume);
        }
    }
}
