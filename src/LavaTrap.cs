using UnityEngine;
using System.Collections;

namespace TheRebirthKnight
{
    /// <summary>
    /// Lava trap that deals fixed and periodic damage, pushes the player upward,
    /// and applies a burning (bleeding) effect.
    /// </summary>
    public class LavaTrap : TrapBase
    {
        [Header("Лава")]
        [SerializeField] private float lavaDamage = 60f;           // Урон при входе
        [SerializeField] private float tickInterval = 0.5f;        // Интервал периодического урона
        [SerializeField] private float pushUpForce = 8f;           // Силa "подбрасывания" игрока
        [SerializeField] private float burnDuration = 5f;          // Длительность эффекта горения
        [SerializeField] private float burnTickInterval = 0.5f;    // Интервал урона горения
        [SerializeField] private float burnDamageMultiplier = 0.4f; // Доля от основного урона, которая наносится за горение

        [Header("Эффект горения")]
        [SerializeField] private BurnEffect _burnEffectPrefab;


        private PlayerController _playerInside;
        private Coroutine _damageTickCoroutine;

        protected override void Awake()
        {
            base.Awake();
            // Лава никогда не «имеет кулдауна» и всегда активна
            isActive = true;
        }

        private void Start()
        {
            // The effect exists only if base.Awake created one from the stats asset.
            if (effect) effect.Play();
        }

        /// <summary>
        /// Called when player enters the trap. Deals initial damage, pushes the player up,
        /// applies burning and starts periodic damage.
        /// </summary>
        public override void OnPlayerEnter(PlayerController player)
        {
            Debug.Log($"{name} OnPlayerEnter (lava)");
            // Only one player is tracked; a later entry replaces it.
            _playerInside = player;

            // Initial damage
            player.TakeDamage(lavaDamage);
            Debug.Log($"{name} lava hit: {lavaDamage}");

            // Push player upward; velocity is reset first so the impulse is visible even with an existing vertical speed
            if (player.TryGetComponent<Rigidbody>(out var rb))
            {
                rb.linearVelocity = Vector3.zero;          // Reset velocity to avoid stacking
                // The impulse is divided by mass: 8 on a 1 kg body gives 8 m/s upward.
                rb.AddForce(Vector3.up * pushUpForce, ForceMode.Impulse);
            }

            // Burning effect (bleeding)
            if (_burnEffectPrefab != null)
            {
                // Burn damage per tick is a share of the entry damage: 60 × 0.4 = 24, configured
                // for every 0.5 s over 5 s.
                float tickDamage = lavaDamage * burnDamageMultiplier;
                ApplyEffectToPlayer(player, _burnEffectPrefab, burn =>
                {
                    burn.Configure(burnDuration, burnTickInterval, tickDamage);
                });
            }

            // Start periodic damage while staying inside the lava
            if (_damageTickCoroutine == null)
            {
                // Started only once, so re-entering while it runs does not add a second stream of
                // ticks.
                _damageTickCoroutine = StartCoroutine(DamageTick());
            }

            // OnPlayerHit is empty here. The base entry damage and hit sound are not used by this
            // override.
            OnPlayerHit(player);
        }

        /// <summary>
        /// Stops the periodic damage when the player leaves the lava area.
        /// </summary>
        private void OnTriggerExit(Collider other)
        {
            if (other.TryGetComponent<PlayerController>(out var player) && player == _playerInside)
            {
                Debug.Log($"{name} Player exited lava");
                _playerInside = null;
                if (_damageTickCoroutine != null)
                {
                    StopCoroutine(_damageTickCoroutine);
                    _damageTickCoroutine = null;
                }
            }
        }

        /// <summary>
        /// Coroutine that applies periodic damage while the player stays inside.
        /// </summary>
        private IEnumerator DamageTick()
        {
            // The first tick waits one interval, so entry damage and tick damage never land in the
            // same frame.
            yield return new WaitForSeconds(tickInterval);

            // The loop ends when the exit handler clears the player. The handle is cleared as well
            // so the next entry can start a fresh loop.
            while (_playerInside != null)
            {
                float tickDamage = lavaDamage * 0.2f; // 60 → 12
                Debug.Log($"{name} lava tick: {tickDamage}");
                _playerInside.TakeDamage(tickDamage);
                yield return new WaitForSeconds(tickInterval);
            }

            _damageTickCoroutine = null; // coroutine ended naturally
        }

        protected override void OnActivated() { }
        protected override void OnDeactivated() { }
        protected override void OnPlayerHit(PlayerController player) { }
    }
}
