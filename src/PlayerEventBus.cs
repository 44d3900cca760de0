/*
 * Static hub for everything the player side announces: changes in movement and grounding; coins,
 * health, armor and stamina values; character data changes; jumps, damage and footsteps; sound
 * requests; and the moment the player is ready with its Cinemachine camera. Each Raise method
 * forwards its arguments to subscribers at once. Only the two sound Raise methods check their
 * input, dropping a null clip or an empty pool.
 */
using System;
using Unity.Cinemachine;
using UnityEngine;

namespace TheRebirthKnight
{
    public static class PlayerEventBus
    {
        // ── Подписки (вызов) ─────────────────────────────────────
        public static event Action<bool, bool> OnMovementChanged; // изменилось состояние движения (isMoving, isSprinting)
        public static void RaiseMovementChanged(bool isMoving, bool isSprinting)
            => OnMovementChanged?.Invoke(isMoving, isSprinting);
        public static event Action<bool> OnGroundedChanged; // приземление / отрыв от земли (isGrounded)
        public static void RaiseGroundedChanged(bool isGrounded)
            => OnGroundedChanged?.Invoke(isGrounded);

        public static event Action<int> OnCoinsChanged; // монеты
        public static event Action<float, float, bool> OnHealthChanged;    // (current, max, wasHealed) // здоровье
        public static event Action<float, float> OnArmorChanged; // броня (current, max)
        public static event Action<float, float> OnStaminaChanged; // стамина (current, max)


        public static event Action<CharacterRuntimeData> OnCharacterChanged; // данные базового персонажа изменились / инициализированы
        public static event Action<AudioClip> OnPlaySFX; // VFX/SFX запрос звука (удобно для триггеров карт)
        public static event Action OnJumped; // прыжок
        public static event Action<AudioClip[]> OnDamaged; // нанесён урон
        /// <summary>
        /// The whole clip pool is passed along with isSprinting, so choosing a clip is left to the
        /// listener.
        /// </summary>
        public static event Action<AudioClip[], bool> OnFootstep; // шаг (pool, isSprinting)
        public static event Action<CinemachineCamera> OnPlayerStarted; // игрок готов

        // ── Публикация (внутренний вызов) ────────────────────────
        public static void RaiseHealthChanged(float current, float max, bool healed)
            => OnHealthChanged?.Invoke(current, max, healed);
        public static void RaiseArmorChanged(float current, float max)
            => OnArmorChanged?.Invoke(current, max);
        /// <summary>
        /// Passes the runtime data object itself, so listeners that keep it will see later changes
        /// made to it.
        /// </summary>
        public static void RaiseCharacterChanged(CharacterRuntimeData data)
            => OnCharacterChanged?.Invoke(data);
        public static void RaisePlayerJumped()
            => OnJumped?.Invoke();
        public static void RaisePlayerDamaged(AudioClip[] damageSounds)
            => OnDamaged?.Invoke(damageSounds);
        public static void RaiseFootstep(AudioClip[] pool, bool isSprinting)
            => OnFootstep?.Invoke(pool, isSprinting);
        public static void RaisePlaySFX(AudioClip clip)
        {
            if (clip != null) OnPlaySFX?.Invoke(clip);
        }
        /// <summary>
        /// Picks one clip uniformly. The int overload of Random.Range excludes its upper bound, so
        /// a pool of 3 gives index 0, 1 or 2. A null or empty pool raises nothing.
        /// </summary>
        public static void RaisePlaySFXRandom(AudioClip[] pool)
        {
            if (pool == null || pool.Length == 0) return;
            OnPlaySFX?.Invoke(pool[UnityEngine.Random.Range(0, pool.Length)]);
        }
        public static void RaiseStaminaChanged(float current, float max)
            => OnStaminaChanged?.Invoke(current, max);
        public static void RaisePlayerStarted(CinemachineCamera cam)
            => OnPlayerStarted?.Invoke(cam);
        public static void RaiseCoinsChanged(int newAmount)
            => OnCoinsChanged?.Invoke(newAmount);
    }
}
