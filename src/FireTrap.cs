/*
 * Trap that sets an entering player burning through a configured BurnEffect attached to the
 * player, and adds a fire particle copy to the player for each new burn. Entering while a burn is
 * still active refreshes that burn instead of adding another, and Update keeps refreshing it every
 * frame while the player stays inside. Unlike the base entry, it deals no direct damage, but it
 * still raises the hit sound.
 */
using UnityEngine;

namespace TheRebirthKnight
{
    public class FireTrap : TrapBase
    {
        [Header("Эффект горения")]
        [SerializeField] private BurnEffect burnEffectPrefab;
        [SerializeField] private ParticleSystem burnVfx;
        [SerializeField] private float burnDuration = 4f;
        [SerializeField] private float burnTickInterval = 0.5f;
        [SerializeField] private float burnDamagePerTick = 1f;

        private BurnEffect _activeBurn;
        private bool _playerInside;

        protected override void OnActivated()
        {
        }

        protected override void OnDeactivated()
        {
        }

        protected override void OnPlayerHit(PlayerController player)
        {
        }

        public override void OnPlayerEnter(PlayerController player)
        {
            _playerInside = true;

            // A finished or never-started burn gets a new instance; an active one is only
            // refreshed.
            if (_activeBurn == null || !_activeBurn.IsActive)
            {
                _activeBurn = ApplyEffectToPlayer(player, burnEffectPrefab, burn =>
                {
                    burn.Configure(burnDuration, burnTickInterval, burnDamagePerTick);
                });

                if (burnVfx != null)
                {
                    // вешаем VFX на игрока, чтобы он двигался с ним
                    Instantiate(burnVfx, player.transform);
                }
            }
            else
            {
                _activeBurn.Refresh();
            }

            TrapEventBus.RaisePlaySFX(HitSound);
        }

        public override void OnPlayerExit(PlayerController player)
        {
            _playerInside = false;
        }

        private void Update()
        {
            // продлеваем горение, пока внутри
            if (!_playerInside) return;
            if (_activeBurn == null || !_activeBurn.IsActive) return;

            _activeBurn.Refresh();
        }
    }
}
