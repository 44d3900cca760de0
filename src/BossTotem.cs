/*
 * Keeps a destructible totem linked to a boss: once Init is called, one coroutine draws a pulsing
 * beam from the totem to the boss and another heals the boss once a second. Hits lower the totem's
 * health, and at zero it goes inactive, raises OnTotemDestroyed and runs a recharge wait. After
 * the wait it is restored at full health and raises OnTotemRestored. The _isActive and
 * _isRecharging flags are shared by all of these paths and decide whether the beam shows, healing
 * applies and damage counts.
 */
using System;
using System.Collections;
using HighlightPlus;
using Lean.Pool;
using UnityEngine;

namespace TheRebirthKnight
{
    public class BossTotem : MonoBehaviour
    {
        [Header("Луч")]
        [SerializeField] private LineRenderer _beamLine;
        [SerializeField] private Transform _beamEndVFX;

        [Header("VFX")]
        [SerializeField] private GameObject _activeVFX;
        [SerializeField] private GameObject _destroyVFX;
        [SerializeField] private GameObject _rechargeVFX;

        [Header("Highlight")] [SerializeField] private HighlightEffect _highlight;

        [Header("Характеристики")] [SerializeField] private float _health = 100f;
        [SerializeField] private float _rechargeTime = 120f;
        [SerializeField] private float _hpBonusPerSecond = 5f;
        [SerializeField] private float _beamWidth = 0.05f;
        [SerializeField] private Color _beamColorActive = new Color(0.5f, 0f, 1f, 1f);
        [SerializeField] private Color _beamColorRecharge = new Color(0.3f, 0.3f, 0.3f, 0.4f);

        private SkeletonBoss _boss;
        private float _currentHealth;
        private bool _isActive = true;
        private bool _isRecharging;
        /// <summary>
        /// Time.time when the current recharge began; GetRechargeProgress measures from it.
        /// </summary>
        private float _rechargeStart;
        /// <summary>
        /// Cached in Init so the loops do not allocate a new wait each tick; _rechargeWait keeps
        /// the _rechargeTime value read at that moment.
        /// </summary>
        private WaitForSeconds _healTickWait;
        private WaitForSeconds _rechargeWait;

        private Transform _beamTarget;
        /// <summary>
        /// Mirrors whether the beam is shown, so the per-frame loop toggles renderers only when the
        /// state actually changes.
        /// </summary>
        private bool _beamCurrentlyActive;

        public event Action<BossTotem> OnTotemDestroyed;
        public event Action<BossTotem> OnTotemRestored;

        public bool IsActive => _isActive;
        public bool IsRecharging => _isRecharging;

        /// <summary>
        /// Must run before the totem does anything, since it sets the boss, full health and the
        /// cached waits and starts both coroutines.
        /// </summary>
        public void Init(SkeletonBoss boss)
        {
            _boss = boss;
            _currentHealth = _health;
            _isActive = true;
            _isRecharging = false;
            _healTickWait = new WaitForSeconds(1f);
            _rechargeWait = new WaitForSeconds(_rechargeTime);

            // Falls back to the boss root when it exposes no dedicated beam anchor.
            _beamTarget = boss.TotemBeamTarget != null ? boss.TotemBeamTarget : boss.transform;

            _activeVFX?.SetActive(true);
            _rechargeVFX?.SetActive(false);

            StartCoroutine(BeamRoutine());
            StartCoroutine(HealBossRoutine());
        }

        /// <summary>
        /// Runs once per frame and ends for good only when the boss is gone; while the totem is
        /// down it just hides the beam and waits.
        /// </summary>
        private IEnumerator BeamRoutine()
        {
            while (true)
            {
                if (_boss == null)
                {
                    SetBeamActive(false);
                    yield break;
                }

                if (_isRecharging || !_isActive)
                {
                    if (_beamCurrentlyActive)
                        SetBeamActive(false);

                    yield return null;
                    continue;
                }

                if (!_beamCurrentlyActive)
                    SetBeamActive(true);

                UpdateBeamPositions();

                // Sine mapped into 0..1 with a period of about 1.57 s; with _beamWidth 0.05 the
                // start width swings between 0.04 and 0.06, and the end stays at 30% of the start.
                float pulse = Mathf.Sin(Time.time * 4f) * 0.5f + 0.5f;
                _beamLine.startWidth = Mathf.Lerp(_beamWidth * 0.8f, _beamWidth * 1.2f, pulse);
                _beamLine.endWidth = _beamLine.startWidth * 0.3f;

                // Tints the active color at most 20% toward white at the pulse peak.
                Color col = Color.Lerp(_beamColorActive, Color.white, pulse * 0.2f);
                _beamLine.startColor = col;
                _beamLine.endColor = col;

                yield return null;
            }
        }

        private void UpdateBeamPositions()
        {
            if (_beamLine == null) return;

            Vector3 from = transform.position;
            Vector3 to = _beamTarget != null ? _beamTarget.position : _boss.transform.position;

            _beamLine.SetPosition(0, from);
            _beamLine.SetPosition(1, to);

            if (_beamEndVFX != null)
                _beamEndVFX.position = to;
        }

        private void SetBeamActive(bool active)
        {
            _beamCurrentlyActive = active;

            if (_beamLine != null)
                _beamLine.enabled = active;

            if (_beamEndVFX != null)
                _beamEndVFX.gameObject.SetActive(active);
        }

        /// <summary>
        /// Heals once per second by _hpBonusPerSecond, so that field is both the per-tick and
        /// per-second amount; ticks while the totem is down are skipped.
        /// </summary>
        private IEnumerator HealBossRoutine()
        {
            while (true)
            {
                yield return _healTickWait;

                if (!_isActive) continue;

                if (_boss != null)
                    _boss.HealFromTotem(_hpBonusPerSecond);
            }
        }

        /// <summary>
        /// Hits while down or recharging are ignored.
        /// </summary>
        public void TakeDamage(float damage)
        {
            if (!_isActive || _isRecharging) return;

            _currentHealth -= damage;
            _highlight?.HitFX();

            // DestroyRoutine clears _isActive before its first yield, so later hits in the same
            // frame return early and only one destruction starts per depletion.
            if (_currentHealth <= 0f)
                StartCoroutine(DestroyRoutine());
        }

        /// <summary>
        /// Order matters: the totem is marked inactive before listeners hear OnTotemDestroyed, and
        /// the recharge begins in the same call.
        /// </summary>
        private IEnumerator DestroyRoutine()
        {
            _isActive = false;

            if (_destroyVFX != null)
                LeanPool.Spawn(_destroyVFX, transform.position, _destroyVFX.transform.rotation);

            _activeVFX?.SetActive(false);

            OnTotemDestroyed?.Invoke(this);

            yield return StartCoroutine(RechargeRoutine());
        }

        private IEnumerator RechargeRoutine()
        {
            _isRecharging = true;
            _rechargeStart = Time.time;

            _activeVFX?.SetActive(false);
            _rechargeVFX?.SetActive(true);

            // Restoration happens only after the full wait; listeners get OnTotemRestored after
            // health and flags are reset.
            yield return _rechargeWait;

            _currentHealth = _health;
            _isActive = true;
            _isRecharging = false;

            _rechargeVFX?.SetActive(false);
            _activeVFX?.SetActive(true);

            OnTotemRestored?.Invoke(this);
        }

        private void OnDisable()
        {
            SetBeamActive(false);
        }

        /// <summary>
        /// Returns 1 while active; during a recharge of 120 s, 30 s in gives 0.25.
        /// </summary>
        public float GetRechargeProgress()
        {
            if (!_isRecharging) return _isActive ? 1f : 0f;
            // Health stays at zero or below until the recharge ends, so progress is the share of
            // the recharge time that has passed.
            return Mathf.Clamp01((Time.time - _rechargeStart) / _rechargeTime);
        }
    }
}
