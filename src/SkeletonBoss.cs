/*
 * Runs the final boss enemy on top of EnemyBase. On enable it spawns pooled totems; each one adds
 * _totemHPBonus to max health and is positioned on a circle around the boss every frame. The
 * totem-destroyed and totem-restored events remove or add that bonus. Attack chooses between a
 * summoning ultimate, a homing volley below _homingPhaseThreshold, and a plain magic volley. Each
 * runs as a coroutine that sets _isAttacking, and _isUlting for the ultimate, and clears them at
 * its end, so Chase and Attack stay out of the way meanwhile. Clips are played directly by hash,
 * with animator speed scaled so each clip fits the routine's timer, and projectiles and summons
 * are spawned from those timers. Damage, totem changes and healing all redraw a tweened HP bar.
 * Die releases the totems, hides the HUD, raises the boss-died event and despawns the boss.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Lean.Pool;
using UnityEngine;
using UnityEngine.UI;

namespace TheRebirthKnight
{
    /// <summary>
    /// Финальный босс — Король скелетов (Skeleton King).
    ///
    /// Механики:
    ///   • Тотемы (3 шт.) — летают вокруг босса по орбите, увеличивают его HP при спавне.
    ///     Их уничтожение снижает HP.
    ///   • Магия — два режима атаки по наведению: обычные снаряды и быстрый хоминг-залп.
    ///   • Ульта — призыв мини-скелетов. Активируется один раз при пересечении порога HP,
    ///     далее каждые _ultaCooldown секунд.
    ///
    /// Требования к ассетам:
    ///   EnemyData босса: очень высокий HP (~1000+), низкая скорость (1–2), большой attackRange (12+).
    ///   Тотемы: отдельный префаб BossTotem в _totemPrefab.
    ///
    /// Анимации (запускаются по таймеру, не по AnimationEvent):
    ///   "Attack", "Ult"
    /// </summary>
    public class SkeletonBoss : EnemyBase
    {
        // ─── Роспуск ──────────────────────────────────────────────────────────

        private IBossSpawner _minionRegistrar;

        // ─── Магия — обычный залп ─────────────────────────────────────────────

        [Header("Магия — обычный залп")]
        [SerializeField] private GameObject _magicProjectilePrefab;
        /// <summary>
        /// When null, projectiles spawn from and are aimed from the boss's own transform.
        /// </summary>
        [SerializeField] private Transform _castPoint;
        [SerializeField] private GameObject _castVFX;       // вокруг босса во время залпа
        /// <summary>
        /// Each shot waits _magicBurstDelay first, so a volley lasts count times delay: 3 × 0.2 =
        /// 0.6 s.
        /// </summary>
        [SerializeField] private int _magicBurstCount = 3;
        [SerializeField] private float _magicBurstDelay = 0.2f;

        // ─── Магия — хоминг ───────────────────────────────────────────────────

        [Header("Магия — хоминг-снаряды")]
        [SerializeField] private GameObject _homingProjectilePrefab;
        /// <summary>
        /// Same structure as the plain volley: 2 × 0.4 = 0.8 s per homing volley.
        /// </summary>
        [SerializeField] private int _homingBurstCount = 2;
        [SerializeField] private float _homingBurstDelay = 0.4f;
        /// <summary>
        /// Compared with current over max health, and max health includes totem bonuses. With a max
        /// of 1300, homing starts at or below 780.
        /// </summary>
        [SerializeField] private float _homingPhaseThreshold = 0.6f;

        // ─── Ульта — призыв ───────────────────────────────────────────────────

        [Header("Ульта — призыв врагов")]
        [SerializeField] private GameObject[] _summonPrefabs;
        /// <summary>
        /// Minions are spread evenly on a circle: 4 gives 90 degrees apart, at _summonRadius from
        /// the boss.
        /// </summary>
        [SerializeField] private int _summonCount = 4;
        [SerializeField] private float _summonRadius = 5f;
        [SerializeField] private GameObject _ultaVFX;        // разрыв земли
        [SerializeField] private AudioClip _ultaSound;

        /// <summary>
        /// Counted in the clip's own time; UltaRoutine rescales it to the stretched clip.
        /// </summary>
        [SerializeField] private float _ultaWindup = 1.5f;

        /// <summary>
        /// Real duration of the whole ultimate; the clip speed is chosen so the clip fills exactly
        /// this time.
        /// </summary>
        [SerializeField] private float _ultaTotalLength = 3.4f;
        /// <summary>
        /// Starts counting only after the ultimate has finished.
        /// </summary>
        [SerializeField] private float _ultaCooldown = 20f;

        /// <summary>
        /// The first time health falls to this fraction, the ultimate fires even if its cooldown
        /// has not finished.
        /// </summary>
        [SerializeField] private float _ultaHPThreshold = 0.5f;
        /// <summary>
        /// Starts true, so the first ultimate comes as soon as health is at or below 70% (see
        /// Attack).
        /// </summary>
        private bool _ultaReady = true;

        // ─── Тотемы ───────────────────────────────────────────────────────────

        [Header("Тотемы")]
        [SerializeField] private GameObject _totemPrefab;

        [SerializeField] private float _totemSpawnHeightOffset = 2f;
        /// <summary>
        /// Each spawned totem adds the bonus: 3 × 100 = 300 extra max health.
        /// </summary>
        [SerializeField] private int _totemCount = 3;
        [SerializeField] private float _totemHPBonus = 100f;
        [Header("Тотемы — орбита")]
        [SerializeField] private float _totemOrbitRadius = 4f;
        /// <summary>
        /// At 30 degrees per second, one full orbit takes 12 s.
        /// </summary>
        [SerializeField] private float _totemOrbitSpeed = 30f; // градусов/сек

        /// <summary>
        /// Exposed to other code through TotemBeamTarget.
        /// </summary>
        [SerializeField] private Transform _totemBeamTarget;

        public Transform TotemBeamTarget => _totemBeamTarget;

        // ─── Boss HP-бар на экране ────────────────────────────────────────────

        [Header("Boss HP Bar")]
        [SerializeField] private GameObject _bossHUDRoot;
        /// <summary>
        /// Its fillAmount is tweened from 0 to 1 health fraction; when null, the HP bar is never
        /// updated.
        /// </summary>
        [SerializeField] private Image _hpFill;             // Image с Fill Method
        [SerializeField] private float _hpAnimDuration = 0.3f;
        [SerializeField] private GameObject _vfxDeath;

        [SerializeField] private float _lastWaveHPThreshold = 0.35f;

        /// <summary>
        /// Kept so that each update can kill the running tween before starting a new one.
        /// </summary>
        private DG.Tweening.Tweener _hpTween;
        /// <summary>
        /// A totem's index in this list fixes its slot on the orbit.
        /// </summary>
        private readonly List<BossTotem> _activetotems = new List<BossTotem>(4);

        // ─── Runtime ─────────────────────────────────────────────────────────

        private static readonly int HashAttack = Animator.StringToHash("Attack");
        private static readonly int HashUlta = Animator.StringToHash("Ult");

        private WaitForSeconds _castWindupWait;
        private WaitForSeconds _magicBurstDelayWait;
        private WaitForSeconds _homingBurstDelayWait;
        private WaitForSeconds _ultaWindupWait;
        private WaitForSeconds _ultaCooldownWait;

        private Collider _targetCollider;
        /// <summary>
        /// Marks the one-time threshold ultimate as spent; reset on enable.
        /// </summary>
        private bool _ultaUsed;
        /// <summary>
        /// While true, Chase and Attack return without touching the agent.
        /// </summary>
        private bool _isUlting;
        private float _baseSpeed;
        /// <summary>
        /// Angular spacing between orbit slots, from RecalcTotemAngleStep.
        /// </summary>
        private float _totemAngleStep;

        // ─── AI-состояния ────────────────────────────────────────────────────

        protected override string AnimAttack => "Attack";

        protected virtual string AnimUlta => "Ult";

        // ─── MonoBehaviour ────────────────────────────────────────────────────

        // Босс вращает свои тотемы, поэтому обновляем их позиции в орбите каждый кадр
        // независимо от того, находится ли AI в состоянии Chasing или Attacking.
        protected virtual void Update()
        {
            base.Update();
            // Orbit positions update every frame, whatever state the AI is in.
            Update_TotemOrbit();
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Flags are reset because the coroutines that clear them stop when a pooled boss is
            // deactivated.
            _baseSpeed = _data.moveSpeed;
            _isUlting = false;
            _ultaReady = true;
            _ultaUsed = false;

            _castWindupWait = new WaitForSeconds(0.3f);
            _magicBurstDelayWait = new WaitForSeconds(_magicBurstDelay);
            _homingBurstDelayWait = new WaitForSeconds(_homingBurstDelay);
            _ultaWindupWait = new WaitForSeconds(_ultaWindup);
            _ultaCooldownWait = new WaitForSeconds(_ultaCooldown);

            // Totems are spawned before the angle step is recalculated, because the step depends
            // on how many were added.
            CacheTargetCollider();
            SpawnTotems();
            RecalcTotemAngleStep();

            // The bar is drawn after the totem bonuses have been added to max health. Die hid it,
            // so a pooled boss shows it again.
            _bossHUDRoot?.SetActive(true);
            UpdateHPBar();
        }

        private void CacheTargetCollider()
            => _targetCollider = _target != null ? _target.GetComponent<Collider>() : null;

        // ─── Тотемы ───────────────────────────────────────────────────────────

        private void RecalcTotemAngleStep()
            => _totemAngleStep = _activetotems.Count > 0 ? 360f / _activetotems.Count : 0f;

        private void SpawnTotems()
        {
            // The list is emptied before spawning. Die is where earlier totems are despawned.
            _activetotems.Clear();

            for (int i = 0; i < _totemCount; i++)
            {
                Vector3 spawnPos = transform.position + Vector3.up * _totemSpawnHeightOffset;  // даже новые тотемы стартуют над землёй
                var totem = LeanPool.Spawn(_totemPrefab, spawnPos, Quaternion.identity)
                                    .GetComponent<BossTotem>();

                // A spawned object without BossTotem is skipped: it is not tracked and adds no
                // health bonus.
                if (totem == null) continue;

                _activetotems.Add(totem);
                // The totem receives this boss; its events are unsubscribed again in Die.
                totem.Init(this);
                totem.OnTotemDestroyed += OnTotemDestroyed;
                totem.OnTotemRestored += OnTotemRestored;

                // тотемы = часть здоровья босса
                _data.AddMaxHealth(_totemHPBonus);
            }
        }

        // ─── Chase ────────────────────────────────────────────────────────────

        protected override void Chase()
        {
            // During the ultimate, UltaRoutine holds the agent stopped, so Chase does nothing.
            if (_isUlting || _target == null) return;

            _ai.isStopped = false;
            _ai.maxSpeed = _baseSpeed;
            _ai.destination = _target.position;
        }

        protected override void Attack()
        {
            // A running volley or ultimate blocks new attacks until its coroutine clears these
            // flags.
            if (_isUlting || _isAttacking) return;

            // Without a clear line, the boss walks toward the target instead of casting.
            if (!HasLineOfSightToTarget())
            {
                _ai.isStopped = false;
                Chase();
                return;
            }

            _ai.isStopped = true;
            FaceTarget();

            // Max health here includes the current totem bonuses.
            float hpPercent = _data.currentHealth / _data.maxHealth;

            // Ульта — срабатывает один раз после порога
            if (!_ultaUsed && hpPercent <= _ultaHPThreshold)
            {
                // Marked used at once so this branch never runs again until the next enable.
                _ultaUsed = true;
                _isAttacking = true;
                StartCoroutine(UltaRoutine());
                return;
            }

            // Example: at 65% health the threshold branch is skipped (above 50%), but _ultaReady
            // is true, so the ultimate fires. When health then drops to 50%, the first branch
            // fires even if the cooldown is still running.
            if (_ultaReady && hpPercent <= 0.7f && hpPercent > 0f)
            {
                _isAttacking = true;
                StartCoroutine(UltaRoutine());
                return;
            }

            // The attack timer ticks only on frames that reach here, not during routines or
            // without sight.
            _attackTimer -= Time.deltaTime;
            if (_attackTimer > 0f) return;

            _isAttacking = true;
            _attackTimer = _stats.attackCooldown;

            // Хоминг-фаза активируется при падении HP ниже порога
            bool useHoming = hpPercent <= _homingPhaseThreshold && _homingProjectilePrefab != null;
            // Homing is used only when its prefab is assigned and health is at or below the phase
            // threshold.
            StartCoroutine(useHoming ? HomingBurstRoutine() : MagicBurstRoutine());
        }

        // ─── Корутины атаки ───────────────────────────────────────────────────

        private IEnumerator MagicBurstRoutine()
        {
            _castVFX?.SetActive(true);
            float animLen = GetAnimLength(AnimAttack);

            // ускоряем анимацию, чтобы она уложилась в _magicBurstDelay
            float animSpeed = animLen / Mathf.Max(_magicBurstDelay, 0.05f);
            // The speed fits one clip into one delay: a 1.2 s clip with a 0.2 s delay plays at
            // speed 6. The 0.05 floor bounds the speed when the delay is near zero.
            for (int i = 0; i < _magicBurstCount; i++)
            {
                _animator.speed = animSpeed;

                PlayAnimFromStart(HashAttack);

                yield return new WaitForSeconds(_magicBurstDelay);
                // The projectile is released when the sped-up clip ends.
                FireMagicProjectile();
                // The speed is reset between shots and raised again at the start of the next one.
                _animator.speed = 1f;
            }

            _castVFX?.SetActive(false);
            _isAttacking = false;
            // The agent moves again once the volley ends.
            _ai.isStopped = false;
        }

        private void FireMagicProjectile()
        {
            // Plain shots need a target, because they aim at it.
            if (_magicProjectilePrefab == null || _target == null) return;

            Transform spawn = _castPoint != null ? _castPoint : transform;

            // Aims at the collider's bounds centre, or 0.9 units above the target's pivot when
            // there is no collider.
            Vector3 aimTarget = _targetCollider != null
                ? _targetCollider.bounds.center
                : _target.position + Vector3.up * 0.9f;

            Vector3 dir = (aimTarget - spawn.position).normalized;
            GameObject proj = LeanPool.Spawn(_magicProjectilePrefab,
                                             spawn.position,
                                             Quaternion.LookRotation(dir));
            // The projectile receives the boss's damage and the player layer mask if it has an
            // IProjectile.
            if (proj.TryGetComponent<IProjectile>(out var projComp))
                projComp.Init(_data.damage, _playerMask);
        }

        private IEnumerator HomingBurstRoutine()
        {
            _castVFX?.SetActive(true);
            float animLen = GetAnimLength(AnimAttack);
            float animSpeed = animLen / Mathf.Max(_homingBurstDelay, 0.05f);
            for (int i = 0; i < _homingBurstCount; i++)
            {
                _animator.speed = animSpeed;

                PlayAnimFromStart(HashAttack);

                yield return new WaitForSeconds(_homingBurstDelay);
                FireHomingProjectile();
                _animator.speed = 1f;
            }

            _castVFX?.SetActive(false);
            _isAttacking = false;
            _ai.isStopped = false;
        }

        private void FireHomingProjectile()
        {
            // Unlike plain shots, a homing shot still fires without a target, facing along the
            // cast point's rotation.
            if (_homingProjectilePrefab == null) return;

            Transform spawn = _castPoint != null ? _castPoint : transform;
            Quaternion rot = _target != null
                ? Quaternion.LookRotation((_target.position - spawn.position).normalized)
                : spawn.rotation;

            GameObject proj = LeanPool.Spawn(_homingProjectilePrefab, spawn.position, rot);
            if (proj.TryGetComponent<IProjectile>(out var hom))
                hom.Init(_data.damage, _playerMask);
        }

        private IEnumerator UltaRoutine()
        {
            // _ultaReady stays false until UltaCooldownRoutine re-arms it.
            _isUlting = true;
            _ultaReady = false;
            _ai.isStopped = true;

            float animLen = GetAnimLength(AnimUlta);
            // «растягиваем» анимацию чтобы она ровно уложилась в _ultaTotalLength
            float animSpeed = animLen / Mathf.Max(_ultaTotalLength, 0.05f);
            // Example: a 2 s clip with a total length of 3.4 s plays at speed 2 / 3.4 ≈ 0.59.
            _animator.speed = animSpeed;
            PlayAnimFromStart(HashUlta);

            if (_ultaSound != null)
                AudioManager.Instance?.PlaySFX(_ultaSound, 1f);

            if (_ultaVFX != null)
            {
                _ultaVFX.SetActive(true);
                if (_ultaVFX.TryGetComponent<ParticleSystem>(out var ps)) ps.Play();
            }

            // Scales the windup to the slowed clip. For a 2 s clip, 1.5 × 3.4 / 2 = 2.55 s of real
            // time, which is the same point in the clip.
            float scaledWindup = _ultaWindup * (_ultaTotalLength / Mathf.Max(animLen, 0.001f));
            yield return new WaitForSeconds(scaledWindup);
            SummonEnemies();

            // In that example, 3.4 − 2.55 = 0.85 s remain; Max keeps a windup longer than the
            // total from giving a negative wait.
            float remainingTime = Mathf.Max(0f, _ultaTotalLength - scaledWindup);
            yield return new WaitForSeconds(remainingTime);

            _animator.speed = 1f;
            _ultaVFX?.SetActive(false);
            _isUlting = false;
            _isAttacking = false;
            _ai.isStopped = false;

            // The cooldown begins only after the ultimate has completed.
            StartCoroutine(UltaCooldownRoutine());
        }

        private void SummonEnemies()
        {
            // With no prefabs, nothing is summoned, but the ultimate still plays out.
            if (_summonPrefabs == null || _summonPrefabs.Length == 0) return;

            // With a count of 0, the loop body never runs, so the division result is never used.
            float angleStep = 360f / _summonCount;
            for (int i = 0; i < _summonCount; i++)
            {
                float angle = i * angleStep;
                // Angles are world-space around Y: with 4 minions they stand at +Z, +X, −Z and −X,
                // whatever way the boss is facing.
                Vector3 dir = Quaternion.Euler(0f, angle, 0f) * Vector3.forward;
                Vector3 spawnPos = transform.position + dir * _summonRadius;

                // Each minion's prefab is picked at random on its own.
                var prefab = _summonPrefabs[UnityEngine.Random.Range(0, _summonPrefabs.Length)];
                // Each summoned minion faces the boss and is handed to the registrar.
                _minionRegistrar?.RegisterMinionSpawn(LeanPool.Spawn(prefab, spawnPos, Quaternion.LookRotation(-dir)));
            }
        }

        private IEnumerator UltaCooldownRoutine()
        {
            // The cooldown wait is built in OnEnable and measured in scaled time.
            yield return _ultaCooldownWait;
            _ultaReady = true;
        }

        // ─── HP-бар на экране ─────────────────────────────────────────────────

        /// <summary>
        /// Переопределяем TakeDamage чтобы обновлять HUD после нанесения урона.
        /// </summary>
        public override void TakeDamage(float damage)
        {
            base.TakeDamage(damage);
            // The bar is refreshed after the base damage handling has changed health.
            UpdateHPBar();
        }

        private void UpdateHPBar()
        {
            if (_hpFill == null) return;

            // A max health of zero or below shows an empty bar instead of dividing by zero.
            float target = _data.maxHealth > 0f ? _data.currentHealth / _data.maxHealth : 0f;

            _hpTween?.Kill();
            // Tweens fillAmount from its current value to the new fraction over _hpAnimDuration
            // with an OutQuad ease.
            _hpTween = _hpFill.DOFillAmount(target, _hpAnimDuration)
                              .SetEase(Ease.OutQuad);
        }

        private void OnTotemDestroyed(BossTotem totem)
        {
            // Only max health is lowered here; current health is not changed in this method.
            _data.AddMaxHealth(-_totemHPBonus);
            RecalcTotemAngleStep();
            UpdateHPBar();
        }

        private void OnTotemRestored(BossTotem totem)
        {
            // Restoring a totem adds its bonus back to max health.
            _data.AddMaxHealth(_totemHPBonus);
            RecalcTotemAngleStep();
            UpdateHPBar();
        }

        /// <summary>Хилит босса. Вызывается BossTotem-ом когда его захилили.</summary>
        public void HealFromTotem(float amount)
        {
            // A boss in the dead state is not healed.
            if (State == EnemyState.Dead) return;
            // Healing is capped at max health: 950 plus 100 with a max of 1000 gives 1000.
            _data.currentHealth = Mathf.Min(_data.currentHealth + amount, _data.maxHealth);
            UpdateHPBar();
        }

        // ─── Орбита тотемов ───────────────────────────────────────────────────

        private void Update_TotemOrbit()
        {
            // At time 0 with 3 totems, the slots are at 0, 120 and 240 degrees, then turn together
            // at _totemOrbitSpeed.
            int count = _activetotems.Count;
            if (count == 0) return;

            for (int i = 0; i < count; i++)
            {
                // Unity's null check also skips totems whose objects have been destroyed.
                if (_activetotems[i] == null) continue;

                float angle = (Time.time * _totemOrbitSpeed + i * _totemAngleStep) * Mathf.Deg2Rad;

                var offset = new Vector3(
                    Mathf.Cos(angle) * _totemOrbitRadius,
                    _totemSpawnHeightOffset,
                    Mathf.Sin(angle) * _totemOrbitRadius);

                // Positions are set absolutely each frame, so the totems follow the boss as it
                // moves.
                _activetotems[i].transform.position = transform.position + offset;
            }
        }

        protected override void Die()
        {
            // Handlers are removed before each totem is despawned, so no later totem event reaches
            // this boss.
            foreach (var t in _activetotems)
            {
                if (t == null) continue;
                t.OnTotemDestroyed -= OnTotemDestroyed;
                t.OnTotemRestored -= OnTotemRestored;
                LeanPool.Despawn(t);
            }

            // The HUD is hidden here; OnEnable shows it again.
            _bossHUDRoot?.SetActive(false);

            // Сигнализируем о смерти через EventBus.
            EnemyEventBus.RaiseBossDied(this);

            LeanPool.Despawn(gameObject);
            // The death effect uses the boss's position, which is still readable after the despawn
            // call.
            LeanPool.Spawn(_vfxDeath, transform.position, _vfxDeath.transform.rotation);
        }

        // ─── Вспомогательные ─────────────────────────────────────────────────

        private bool HasLineOfSightToTarget()
        {
            // Same test as the archer's: a ray from 1 unit above each pivot. Sight is clear on no
            // hit or on a hit inside the target's hierarchy.
            if (_target == null) return false;

            Vector3 origin = transform.position + Vector3.up;
            Vector3 targetPoint = _target.position + Vector3.up;
            Vector3 dir = (targetPoint - origin).normalized;
            float distance = Vector3.Distance(origin, targetPoint);

            if (Physics.Raycast(origin, dir, out RaycastHit hit, distance, _obstacleMask | _playerMask))
            {
                return hit.collider.transform.IsChildOf(_target);
            }

            return true;
        }

        private void FaceTarget()
        {
            if (_target == null) return;
            Vector3 dir = _target.position - transform.position;
            dir.y = 0f;
            // Very small flat offsets are ignored, so LookRotation is never given a near-zero
            // vector.
            if (dir.sqrMagnitude < 0.001f) return;
            transform.rotation = Quaternion.Slerp(transform.rotation,
                                                  Quaternion.LookRotation(dir.normalized),
                                                  Time.deltaTime * 8f);
        }

        /// <summary>
        /// Without a registrar, summoned minions still spawn but are not registered anywhere.
        /// </summary>
        public void SetMinionRegistrar(IBossSpawner registrar) => _minionRegistrar = registrar;

        /// <summary>
        /// Play on layer 0 at normalized time 0 restarts the state even when it is already playing.
        /// </summary>
        private void PlayAnimFromStart(int stateHash)
        {
            _animator.Play(stateHash, 0, 0f);   // находит состояние напрямую по хешу
        }

        private void OnDrawGizmosSelected()
        {
            // Радиус призыва
            Gizmos.color = Color.magenta;
            Gizmos.DrawWireSphere(transform.position, _summonRadius);

            // Дистанция спелл-каста
            Gizmos.color = Color.red;
            // Falls back to a 3-unit sphere when _stats is not set.
            Gizmos.DrawWireSphere(transform.position, _stats != null ? _stats.attackRange : 3f);

            // Орбита тотемов
            Gizmos.color = Color.cyan;
            Gizmos.DrawWireSphere(transform.position, _totemOrbitRadius);
        }
    }
}
