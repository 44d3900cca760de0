/*
 * Base for traps driven by their own collider: it forces that collider into trigger mode, forwards
 * player enter and exit to virtual handlers, and exposes stats values with fallbacks when no stats
 * asset is assigned. The default entry deals Damage, calls the subclass hit hook and raises the
 * hit sound, while Activate respects the cooldown. ApplyEffectToPlayer creates an effect under the
 * player, then initializes and configures it before applying it.
 */
using UnityEngine;

namespace TheRebirthKnight
{
    [RequireComponent(typeof(Collider))]
    public abstract class TrapBase : MonoBehaviour, ITrap
    {
        [Header("Данные ловушки")]
        [SerializeField] protected TrapStatsSO stats;

        protected bool isActive;
        protected float lastActivationTime = float.NegativeInfinity;
        protected ParticleSystem effect;

        public bool IsActive => isActive;
        /// <summary>
        /// Without a stats asset, a trap still works with 20 damage, a 2 second cooldown and no
        /// sounds.
        /// </summary>
        public float Damage => stats ? stats.damage : 20f;
        public float Cooldown => stats ? stats.cooldown : 2f;
        public AudioClip HitSound => stats ? stats.hitSound : null;
        public AudioClip SwingSound => stats ? stats.swingSound : null;
        public AudioClip ActivationSound => stats ? stats.activationSound : null;

        protected virtual void Awake()
        {
            GetComponent<Collider>().isTrigger = true;

            // The particle effect instance is a child centred on the trap; it is not started here.
            if (stats?.effectPrefab)
            {
                effect = Instantiate(stats.effectPrefab, transform).GetComponent<ParticleSystem>();
                effect.transform.localPosition = Vector3.zero;
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.TryGetComponent<PlayerController>(out var player))
                OnPlayerEnter(player);
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.TryGetComponent<PlayerController>(out var player))
                OnPlayerExit(player);
        }

        public virtual void Activate()
        {
            if (!stats) return;
            // With a cooldown of 2 and an activation at 10.0, a call at 11.5 is ignored and one at
            // 12.0 passes.
            if (Time.time < lastActivationTime + Cooldown) return;

            isActive = true;
            lastActivationTime = Time.time;
            OnActivated();
        }

        public virtual void Deactivate()
        {
            isActive = false;
            OnDeactivated();
        }

        public virtual void OnPlayerEnter(PlayerController player)
        {
            player.TakeDamage(Damage);
            OnPlayerHit(player);
            TrapEventBus.RaisePlaySFX(HitSound);
        }

        public virtual void OnPlayerExit(PlayerController player) { }

        /// <summary>Воспроизводит звук взмаха/движения ловушки.</summary>
        protected void PlaySwingSound()
        {
            TrapEventBus.RaisePlaySFX(SwingSound);
        }

        protected abstract void OnActivated();
        protected abstract void OnDeactivated();
        protected abstract void OnPlayerHit(PlayerController player);

        protected T ApplyEffectToPlayer<T>(PlayerController player, T effectPrefab, System.Action<T> configure = null)
            where T : BaseEffect
        {
            // Returns null without creating anything when the player or the prefab is missing.
            if (player == null || effectPrefab == null) return null;

            var instance = Instantiate(effectPrefab, player.transform);
            instance.Initialize(player);

            // configure runs before Apply so the effect is applied with its final settings.
            configure?.Invoke(instance);
            instance.Apply();

            return instance;
        }
    }
}
