using UnityEngine;
using System.Collections;

namespace TheRebirthKnight
{
    /// <summary>
    /// Timed spike trap similar to Hexen 2 deathnetles.
    /// The cooldown between cycles comes from <see cref="TrapStatsSO"/> values.
    /// Pattern: 1 second active damage (with ticks every 0.5 seconds) followed by cooldown.
    /// </summary>
    public class SpikeTrap : TrapBase
    {
        [Header("Шипы")]
        [SerializeField] private float activeTime = 1f;
        [SerializeField] private float tickInterval = 0.5f;
        [SerializeField] private Animator _animator;
        private PlayerController _playerInside;
        private Coroutine _damageTickCoroutine;

        protected override void Awake()
        {
            // base.Awake is not called, so the collider keeps its scene trigger setting and no
            // stats effect is created.
            if (_animator == null)
            {
                _animator = GetComponent<Animator>();
            }
        }
        private void Start()
        {
            StartCoroutine(SpikeCycle());
        }

        /// <summary>
        /// Core cycle loop that toggles between active and cooldown states.
        /// </summary>
        private IEnumerator SpikeCycle()
        {
            // The period is activeTime plus Cooldown. That is 1 s up and 2 s down with the
            // fallback cooldown, a 3 s cycle.
            while (true)
            {
                isActive = true;
                if (_animator)
                {
                    _animator.SetBool("IsActive", true);
                }
                // if player is here and not ticking yet, start tick
                if (_playerInside != null && _damageTickCoroutine == null)
                {
                    // A player already standing here during cooldown starts taking ticks as soon
                    // as the spikes rise.
                    _damageTickCoroutine = StartCoroutine(DamageTick());
                }
                yield return new WaitForSeconds(activeTime);

                isActive = false;
                if (_animator)
                {
                    _animator.SetBool("IsActive", false);
                }
                // stop ticking after spikes retract
                if (_damageTickCoroutine != null)
                {
                    // Ticks stop with the retraction even if the player stays.
                    StopCoroutine(_damageTickCoroutine);
                    _damageTickCoroutine = null;
                }
                yield return new WaitForSeconds(Cooldown);
            }
        }

        /// <summary>
        /// Coroutine that deals damage to the player periodically while the trap is active.
        /// </summary>
        private IEnumerator DamageTick()
        {
            // Damage lands before the wait, so a 1 s active phase with 0.5 s ticks hits at about 0
            // s and 0.5 s.
            while (isActive && _playerInside != null)
            {
                _playerInside.TakeDamage(Damage);
                yield return new WaitForSeconds(tickInterval);
            }
        }

        /// <summary>
        /// Called when a player enters the trap's trigger area.
        /// Deals damage if the spikes are currently active.
        /// </summary>
        public override void OnPlayerEnter(PlayerController player)
        {
            // The player is recorded even during cooldown so the next active phase can reach them.
            _playerInside = player;
            if (isActive)
            {
                if (_damageTickCoroutine == null)
                {
                    _damageTickCoroutine = StartCoroutine(DamageTick());
                }
            }
            OnPlayerHit(player);
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.TryGetComponent<PlayerController>(out var player) && player == _playerInside)
            {
                // Clearing the player also ends the tick loop.
                _playerInside = null;
                if (_damageTickCoroutine != null)
                {
                    StopCoroutine(_damageTickCoroutine);
                    _damageTickCoroutine = null;
                }
            }
        }

        protected override void OnActivated() { }
        protected override void OnDeactivated() { }
        protected override void OnPlayerHit(PlayerController player) { }
    }
}
