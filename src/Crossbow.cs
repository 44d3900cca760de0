/*
 * Runs a magazine-fed crossbow as a three-state machine (ready, cooldown, reloading) that a
 * countdown timer advances each frame, before fire and reload input is read. Each shot spawns a
 * pooled bolt and starts a cooldown of one over the fire rate. An empty magazine starts a reload
 * either at once or when the cooldown ends, and after reloadTime the reload moves rounds from the
 * reserve into the magazine. Capacities come from the weapon data scaled by the current player's
 * magazine and reserve multipliers, which are read again on each reload, and ammo changes are
 * broadcast through WeaponEventBus.
 */
using Lean.Pool;
using UnityEngine;

namespace TheRebirthKnight
{
    public class Crossbow : WeaponBase
    {
        [Header("Арбалет")]
        [SerializeField] int _magazineAmmo;
        [SerializeField] int _reserveAmmo;

        private static readonly int StateShoot = Animator.StringToHash("Shoot");
        private static readonly int StateReload = Animator.StringToHash("IsReloading");
        private static readonly int StateIdle = Animator.StringToHash("Base");

        /// <summary>
        /// Ready accepts shots. Cooldown and Reloading block shots until _timer, set to the shot
        /// interval or to reloadTime, runs out in TickTimer.
        /// </summary>
        enum CrossbowState { Ready, Cooldown, Reloading }
        CrossbowState _state;
        float _timer;

        protected override void Awake()
        {
            base.Awake();
            // Provisional counts from the raw data; Start replaces them once the player's
            // multipliers can be read.
            _magazineAmmo = _weaponData.maxAmmo;
            _reserveAmmo = _weaponData.startReserve;
            WeaponEventBus.OnAddAmmo += AddAmmo;
        }
        void Start()
        {
            var runtime = PlayerManager.Instance?.Current;
            float magazineMult = runtime?.magazineMultiplier ?? 1f;
            float reserveMult = runtime?.reserveMultiplier ?? 1f;
            _magazineAmmo = Mathf.RoundToInt(_weaponData.maxAmmo * magazineMult);
            // The starting reserve is capped by the scaled reserve limit: startReserve 20,
            // maxReserve 30 and reserveMult 0.5 give min(20, 15) = 15 bolts.
            _reserveAmmo = Mathf.Min(_weaponData.startReserve,
                                          Mathf.RoundToInt(_weaponData.maxReserve * reserveMult));
            NotifyAmmoChanged();
        }
        /// <summary>
        /// Subscribed from Awake for the crossbow's whole life, so ammo from a card picked while
        /// the UI focus disables the weapon still arrives.
        /// </summary>
        void OnDestroy()
        {
            WeaponEventBus.OnAddAmmo -= AddAmmo;
        }


        /// <summary>
        /// Overrides without calling base.Update, so WeaponBase.HandleReloadTimer never runs here
        /// and the crossbow times its reloads in TickTimer. The timer ticks before input, so a
        /// cooldown that ends this frame allows a shot in the same frame.
        /// </summary>
        protected override void Update()
        {
            TickTimer();
            HandleInput();
        }

        void TickTimer()
        {
            if (_state == CrossbowState.Ready) return;
            _timer -= Time.deltaTime;
            if (_timer > 0f) return;

            if (_state == CrossbowState.Cooldown)
            {

                // Reloads automatically once the cooldown after the last bolt expires. With no
                // reserve left, the weapon returns to Ready with an empty magazine.
                if (_magazineAmmo <= 0 && _reserveAmmo > 0) BeginReload();
                else { _state = CrossbowState.Ready; NotifyAmmoChanged(); }
            }
            else if (_state == CrossbowState.Reloading)
            {
                FinishReload();
            }
        }

        void HandleInput()
        {
            bool auto = PlayerManager.Instance?.Current?.isAutoFire ?? false;

            // With auto-fire, a shot is tried on every frame the button is held, still limited by
            // the cooldown; otherwise only on the frame it is pressed.
            if (auto ? Input.GetButton("Fire1") : Input.GetButtonDown("Fire1"))
                TryShoot();

            if (Input.GetKeyDown(KeyCode.R))
                ManualReload();
        }
        public override void TryShoot()
        {
            if (_state != CrossbowState.Ready) return;
            if (_magazineAmmo <= 0)
            {
                // Dry fire with no reserve plays the reload clips instead of shooting.
                if (_reserveAmmo > 0) BeginReload();
                else PlaySound(_weaponData.reloadSound);
                return;
            }
            ShootOnce();
        }

        void ShootOnce()
        {
            _magazineAmmo--;
            GameObject go = LeanPool.Spawn(_weaponData.boltPrefab, _muzzlePoint.position, _muzzlePoint.rotation);
            // A spawned object without a CrossbowBolt component is still spawned but never gets
            // damage, speed or range.
            if (go.TryGetComponent<CrossbowBolt>(out var bolt))
                bolt.Init(GetDamage(),
                          _weaponData.boltSpeed,
                          _weaponData.maxRange);

            PlayAnim(StateShoot);
            PlaySound(_weaponData.shootSound);

            // When a player runtime exists, its fire rate replaces the weapon's own. A rate of 4
            // per second gives a 0.25 s cooldown; a rate of zero or less gives no cooldown, so the
            // state stays Ready and another bolt can go out next frame.
            float firerate = PlayerManager.Instance?.Current?.firerate ?? _weaponData.fireRate;
            float interval = firerate > 0f ? 1f / firerate : 0f;

            if (interval > 0f)
            {
                _state = CrossbowState.Cooldown;
                _timer = interval;
            }
            NotifyAmmoChanged();
        }

        public override void Reload() { ManualReload(); }

        void ManualReload()
        {
            if (_state == CrossbowState.Reloading) return;
            if (_reserveAmmo <= 0) return;

            float magazineMult = PlayerManager.Instance?.Current?.magazineMultiplier ?? 1f;
            int effectiveMax = Mathf.RoundToInt(_weaponData.maxAmmo * magazineMult);
            if (_magazineAmmo >= effectiveMax) return;

            // A press during Cooldown passes these checks, so it cuts the cooldown short and
            // starts the reload at once.
            BeginReload();
        }

        void BeginReload()
        {
            if (_state == CrossbowState.Reloading) return;
            if (_reserveAmmo <= 0) return;

            float magazineMult = PlayerManager.Instance?.Current?.magazineMultiplier ?? 1f;
            int effectiveMax = Mathf.RoundToInt(_weaponData.maxAmmo * magazineMult);
            // Repeats the ManualReload checks because TickTimer, TryShoot and AddAmmo call this
            // directly. The limit is recomputed from the current multiplier, e.g. maxAmmo 6 × 1.5
            // = 9.
            if (_magazineAmmo >= effectiveMax) return;

            _state = CrossbowState.Reloading;
            _timer = _weaponData.reloadTime;
            // Keeps the base-class flags in step with the local state.
            _isReloading = true;
            _canShoot = false;

            PlayAnim(StateReload);
            PlaySound(_weaponData.reloadSound);
            NotifyAmmoChanged();
        }

        void FinishReload()
        {
            float magazineMult = PlayerManager.Instance?.Current?.magazineMultiplier ?? 1f;
            float reserveMult = PlayerManager.Instance?.Current?.reserveMultiplier ?? 1f;

            int effectiveMax = Mathf.RoundToInt(_weaponData.maxAmmo * magazineMult);
            int effectiveMaxReserve = Mathf.RoundToInt(_weaponData.maxReserve * reserveMult);

            // Fills as much of the gap as the reserve allows: effectiveMax 6, magazine 2 and
            // reserve 3 give needed 4 and fromReserve 3, ending at magazine 5 and reserve 0. If
            // the multiplier shrank since the reload began, needed is negative and the excess
            // moves back into the reserve.
            int needed = effectiveMax - _magazineAmmo;
            int fromReserve = Mathf.Min(needed, _reserveAmmo);
            _magazineAmmo += fromReserve;
            _reserveAmmo -= fromReserve;

            _state = CrossbowState.Ready;
            _isReloading = false;
            _canShoot = true;
            PlayAnim(StateIdle);
            NotifyAmmoChanged();
        }

        /// <summary>
        /// Left empty because completion goes through FinishReload; the base timer that would call
        /// this is not run.
        /// </summary>
        protected override void OnReloadComplete() { }
        public void AddAmmo(float amount)
        {
            float reserveMult = PlayerManager.Instance?.Current?.reserveMultiplier ?? 1f;
            int effectiveMaxReserve = Mathf.RoundToInt(_weaponData.maxReserve * reserveMult);
            // The amount is truncated toward zero (2.9 adds 2), and the reserve is clamped to the
            // scaled reserve limit.
            _reserveAmmo = Mathf.Min(_reserveAmmo + (int)amount, effectiveMaxReserve);

            // Picking up ammo with an empty magazine while Ready starts a reload straight away.
            if (_state == CrossbowState.Ready && _magazineAmmo <= 0 && _reserveAmmo > 0)
                BeginReload();

            NotifyAmmoChanged();
        }

        void PlaySound(AudioClip[] clips)
        {
            // An empty clip array plays nothing; otherwise one clip is chosen at random and played
            // at full volume.
            if (clips.Length == 0) return;
            AudioEventBus.RaisePlaySFX(clips[Random.Range(0, clips.Length)], 1f);
        }

        void NotifyAmmoChanged()
        {
            WeaponEventBus.RaiseAmmoChanged(_magazineAmmo, _reserveAmmo, IsReloading);
        }

        /// <summary>
        /// Reports the unmultiplied data capacity, not the effective one that reloads use; 0 when
        /// no weapon data is assigned.
        /// </summary>
        public int MaxAmmo => _weaponData != null ? _weaponData.maxAmmo : 0;
        public int MagazineAmmo => _magazineAmmo;
        public int ReserveAmmo => _reserveAmmo;
        public bool IsReloading => _state == CrossbowState.Reloading;
    }
}
