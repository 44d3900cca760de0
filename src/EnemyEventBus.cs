/*
 * Static hub through which enemies report damage and death, ask for combat positions, and request
 * sounds. Most Raise methods forward straight to their event. RequestCombatSlot instead turns its
 * event into a synchronous query whose answer comes back through a callback.
 */
using System;
using UnityEngine;

namespace TheRebirthKnight
{
    public static class EnemyEventBus
    {
        public static event Action<EnemyBase, float> OnEnemyDamaged;
        public static event Action<EnemyBase> OnEnemyDied;
        public static event Action<EnemyBase> OnBossDied;

        // WaveGroup: враг запрашивает слот для движения, WaveGroup решает когда дать слот
        public static event Action<EnemyBase, Action<Vector3, bool>> OnRequestCombatSlot;

        public static event Action<AudioClip, float> OnPlaySFX;
        public static event Action<AudioClip, Transform, float> OnPlaySFXAttached;

        public static void RaiseEnemyDamaged(EnemyBase enemy, float damage) => OnEnemyDamaged?.Invoke(enemy, damage);
        public static void RaiseEnemyDied(EnemyBase enemy) => OnEnemyDied?.Invoke(enemy);
        public static void RaiseBossDied(EnemyBase boss) => OnBossDied?.Invoke(boss);
        public static void RaisePlaySFX(AudioClip clip, float volume = 1f)
        {
            if (clip != null) OnPlaySFX?.Invoke(clip, volume);
        }

        /// <summary>
        /// The callback only writes two captured locals, so the answer must arrive during Invoke.
        /// If a subscriber answers later or never, the fallback position and atSlot true are
        /// returned. With several subscribers, the last answer wins.
        /// </summary>
        public static (Vector3 pos, bool atSlot) RequestCombatSlot(EnemyBase enemy, Vector3 fallbackPlayerPosition)
        {
            if (OnRequestCombatSlot == null) return (fallbackPlayerPosition, true);

            var resultPos = fallbackPlayerPosition;
            var resultAtSlot = true;
            OnRequestCombatSlot?.Invoke(enemy, (pos, atSlot) =>
            {
                resultPos = pos;
                resultAtSlot = atSlot;
            });

            if (OnRequestCombatSlot == null)
            {
                Debug.LogWarning("[EnemyEventBus] OnRequestCombatSlot — нет подписчиков!");
                return (fallbackPlayerPosition, true);
            }

            return (resultPos, resultAtSlot);
        }
    }
}
