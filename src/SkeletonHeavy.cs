/*
 * Runs a heavy skeleton that either dashes at a target standing between its AoE and dash ranges,
 * or slams the ground when the target is inside the AoE range. Chase decides each call: it hands
 * close targets to Attack, starts the dash coroutine when the dash is ready, or else walks toward
 * the target. The dash routine freezes the animator while charging, tweens the body to a point in
 * front of the target, plays the heavy clip and strikes once. It then sets _forceAoe, so the next
 * Attack call goes straight into a slam. The slam deals damage and knockback after one full clip,
 * then spawns warning rings and expanding bone-wall rings.
 */
using System.Collections;
using Lean.Pool;
using UnityEngine;
using DG.Tweening;

namespace TheRebirthKnight
{
    public class SkeletonHeavy : EnemyBase
    {
        [Header("Дэш к игроку")]
        [SerializeField] private float _dashRange = 6f;
        [SerializeField] private float _dashDuration = 0.25f;
        /// <summary>
        /// Seconds before another dash is allowed. It is baked into _waitDashCooldown in Awake, so
        /// changing it after Awake has no effect.
        /// </summary>
        [SerializeField] private float _dashCooldown = 15f;
        [SerializeField] private float _dashDamageRange = 1.5f;
        [SerializeField] private GameObject _dashChargeVFX;
        [SerializeField] private GameObject _dashTrailsVFX;
        [SerializeField] private AudioClip _dashChargeSound;

        [Header("AoE удар")]
        [SerializeField] private float _aoeRange = 3f;
        /// <summary>
        /// Multiplies _data.damage for the slam, for example 20 damage times 1.5 gives 30.
        /// </summary>
        [SerializeField] private float _aoeDamageMult = 1.5f;
        /// <summary>
        /// Number of warning and bone-wall rings. Their radii are spread from 0.5 up to _aoeRange.
        /// </summary>
        [SerializeField] private int _aoeWaveCount = 3;
        [SerializeField] private float _aoeWaveDelay = 0.15f;

        [Header("AoE VFX — префабы")]
        [SerializeField] private GameObject _boneWallCirclePrefab;
        [SerializeField] private GameObject _warningsBonePrefab;

        /// <summary>
        /// Shared by both hit checks. Physics.OverlapSphereNonAlloc fills at most these 16 slots
        /// and ignores any further colliders.
        /// </summary>
        private readonly Collider[] _hitBuffer = new Collider[16];
        /// <summary>
        /// Squared ranges are compared against sqrMagnitude so that no square root is taken. Like
        /// the waits below, they are computed once in Awake from the serialized values.
        /// </summary>
        private float _sqrAoeRange;
        private float _sqrDashRange;
        private float _sqrDashDamageRange;
        private float _cosHalfViewAngle;
        private WaitForSeconds _waitAoeDelay;
        private WaitForSeconds _waitDashCooldown;
        /// <summary>
        /// Static, so every heavy skeleton shares this one-second charge wait.
        /// </summary>
        private static readonly WaitForSeconds WaitCharge = new WaitForSeconds(1f);

        private bool _dashReady = true;
        private bool _isDashing = false;  // флаг выполняется ли дэш прямо сейчас
        private bool _forceAoe = false;     // после дэша — принудительный AoE
        /// <summary>
        /// Walking speed that Chase and the end of the dash restore on the mover. It is read from
        /// _data on every enable.
        /// </summary>
        private float _baseSpeed;

        protected override string AnimAttack => "HeavyAttack";
        protected virtual string AnimAoe => "GroundSlam";
        /// <summary>
        /// The base class's attack trigger range is the AoE radius, so close-range handling matches
        /// the slam radius.
        /// </summary>
        protected override float AttackTriggerRange => _aoeRange;

        /// <summary>
        /// The base setup runs first, then the squared ranges and reusable WaitForSeconds objects
        /// are cached.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            _sqrAoeRange = _aoeRange * _aoeRange;
            _sqrDashRange = _dashRange * _dashRange;
            _sqrDashDamageRange = _dashDamageRange * _dashDamageRange;
            _waitAoeDelay = new WaitForSeconds(_aoeWaveDelay);
            _waitDashCooldown = new WaitForSeconds(_dashCooldown);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Flags are reset on every enable, so a re-enabled skeleton never starts mid-dash,
            // with the dash on cooldown, or with a pending forced slam.
            _baseSpeed = _data.moveSpeed;
            _isDashing = false;
            _dashReady = true;  // ← сброс при активации
            _forceAoe = false;
            _dashChargeVFX?.SetActive(false);
        }

        protected override void Die()
        {
            // The dash charge sets the animator speed to 0. Restoring it here lets the death
            // animation play even if the skeleton dies mid-charge.
            _animator.speed = 1f;
            base.Die();
        }

        // ------------------------------------------------
        // 2. AI — приоритеты: чейс -> дэш -> атака

        protected override void Chase()
        {
            if (_isDashing || _target == null) return; // ← не лезем выше

            // Example with the defaults: the AoE range of 3 gives 9 and the dash range of 6 gives
            // 36. A target 5 units away (25) therefore triggers a dash, and one 2 units away (4)
            // triggers Attack.
            float sqrDistance = (_target.position - transform.position).sqrMagnitude;

            // Близко — уже в AoE, атакуем
            if (sqrDistance <= _sqrAoeRange)
            {
                Attack();
                return;
            }

            // Дэш на дистанции
            if (_dashReady && sqrDistance <= _sqrDashRange && sqrDistance > _sqrAoeRange)
            {
                // The coroutine sets _isDashing on its first step, so later Chase and Attack calls
                // return early until the dash ends.
                StartCoroutine(HeavyAttackWithDashRoutine());
                return;
            }
            // Outside both ranges, or while the dash is cooling down, the skeleton simply moves
            // toward the target at base speed.
            _ai.isStopped = false;
            _ai.maxSpeed = _baseSpeed;
            _ai.destination = _target.position;
        }

        protected override void Attack()
        {
            // Attack can be called directly by Chase, so it also refuses to act during a dash.
            if (_isDashing) return;

            // После дэша — принудительный AoE независимо от дистанции
            if (_forceAoe)
            {
                // The flag is cleared before the slam starts, so only one slam follows each dash.
                // This path skips both the distance check and the cooldown countdown.
                _forceAoe = false;
                _isAttacking = true;
                _attackTimer = _stats.attackCooldown;
                _ai.isStopped = true;
                StartCoroutine(AoeAttackRoutine());
                return;
            }

            FaceTarget();

            // With no target the distance becomes float.MaxValue, which is always above the AoE
            // range and sends control to the chase branch.
            float sqrDistance = (_target != null) ? (_target.position - transform.position).sqrMagnitude : float.MaxValue;

            // Цель убежала слишком далеко — гонимся
            if (sqrDistance > _sqrAoeRange)
            {
                _ai.isStopped = false;
                _ai.destination = _target.position;
                return;
            }

            // Цель в зоне — стоим и атакуем
            _ai.isStopped = true;
            // The cooldown counts down only while the target stands inside the AoE range. Each
            // slam reloads it from _stats.attackCooldown.
            _attackTimer -= Time.deltaTime;

            if (_attackTimer > 0f)
                return;

            _isAttacking = true;
            _attackTimer = _stats.attackCooldown;
            StartCoroutine(AoeAttackRoutine());
        }

        // ----------------------------------------
        // 3. ДЭШ + УДАР

        private IEnumerator HeavyAttackWithDashRoutine()
        {
            _isDashing = true;
            _isAttacking = true;
            // Freezes the current pose for the one-second charge. The speed is restored to 1 after
            // the tween, or in Die.
            _animator.speed = 0f;

            PlayChargeEffect(_dashChargeVFX);
            PlayChargeEffect(_dashTrailsVFX, false);
            // The target can move during this wait, so the facing and the dash point below are
            // computed only afterward.
            yield return WaitCharge;

            // поворачиваем скелета к игроку до расчёта точки дэша
            if (_target != null)
            {
                // The direction is flattened after normalizing. If the target is straight above or
                // below, the result is zero and the rotation is left unchanged.
                Vector3 toTarget = (_target.position - transform.position).normalized;
                toTarget.y = 0f;
                if (toTarget != Vector3.zero)
                    transform.rotation = Quaternion.LookRotation(toTarget);
            }

            // после заряда — сразу выключаем VFX
            StopChargeEffect(_dashChargeVFX);

            // целимся в точку перед игроком
            Vector3 targetPoint;
            if (_target != null)
            {
                Vector3 dir = (_target.position - transform.position).normalized;
                // Aims one unit short of the target along the line from the skeleton. For a target
                // 5 units away, the skeleton travels 4 units and stops 1 unit in front of it.
                targetPoint = _target.position - dir * 1f;
            }
            else
            {
                targetPoint = transform.position + transform.forward * _dashRange;
            }
            // The dash point keeps the skeleton's own height, so the tween moves it only
            // horizontally.
            targetPoint.y = transform.position.y;

            bool dashDone = false;
            // The DOTween move with OutExpo covers most of the distance early in _dashDuration.
            // OnComplete flips the local flag that the WaitUntil below polls each frame.
            transform.DOMove(targetPoint, _dashDuration)
                .SetEase(Ease.OutExpo)
                .OnComplete(() => dashDone = true);

            yield return new WaitUntil(() => dashDone);
            StopChargeEffect(_dashTrailsVFX);
            _animator.speed = 1f;
            _isDashing = false;

            // Кросс-фейд на анимацию HeavyAttack из текущей Blend Tree (Move/Walk/Run)
            string dashAnim = AnimAttack;
            // The heavy hit is timed to the full clip length. It uses _stats.attackRange as its
            // radius and _data.damage without the AoE multiplier.
            PlayAnim(dashAnim, 0f);
            float dashLen = GetAnimLength(dashAnim);
            StartCoroutine(HitAfterDelay(dashLen, false));
            bool dashAnimDone = false;
            yield return StartCoroutine(WaitForAnim(dashAnim, () => dashAnimDone = true, 5f));
            yield return new WaitUntil(() => dashAnimDone);

            // Arms the slam that the next Attack call performs regardless of distance.
            _forceAoe = true;

            _isAttacking = false;
            _isDashing = false;
            _ai.isStopped = false;
            _ai.maxSpeed = _baseSpeed;
            _attackTimer = _stats.attackCooldown;   // ← обновляем чтобы не атаковало сразу после
            // The cooldown starts only after the whole dash and heavy clip finish, so with the
            // defaults the next dash can begin about 15 seconds after this point.
            StartCoroutine(DashCooldownRoutine());
        }

        private IEnumerator DashCooldownRoutine()
        {
            // _dashReady stays false for the whole wait, which blocks the dash branch in Chase.
            _dashReady = false;
            yield return _waitDashCooldown;
            _dashReady = true;
        }

        // ------------------------------------------------
        // 4. AoE УДАР — волнами

        private IEnumerator AoeAttackRoutine()
        {
            // Кросс-фейд на AoE анимацию из текущей Blend Tree
            string aoeAnim = AnimAoe;
            // The clip length is read right after cross-fading to it. Both the slam damage and the
            // waves are delayed by that full length.
            PlayAnim(aoeAnim, 0f);
            float aoeLen = GetAnimLength(aoeAnim);
            // The slam hit and the spike waves start after one full slam clip and run on their
            // own. _isAttacking can clear while rings are still spawning.
            StartCoroutine(HitAfterDelay(aoeLen, true));
            StartCoroutine(SpikeWavesAfterDelay(aoeLen));

            // The callback sets the flag, and the WaitUntil then holds the routine until it is
            // set. Only after that are _isAttacking and the mover's stop released.
            bool aoeDone = false;
            yield return StartCoroutine(WaitForAnim(aoeAnim, () => aoeDone = true, 5f));
            yield return new WaitUntil(() => aoeDone);

            _isAttacking = false;
            _ai.isStopped = false;
        }

        // Волны — первая с задержкой после удара по земле
        private IEnumerator SpikeWavesAfterDelay(float initialDelay)
        {
            yield return new WaitForSeconds(initialDelay);

            // Spawn indicators: bone spikes near position in circle at radius between 0.5 and AoE range
            for (int i = 0; i < _aoeWaveCount; i++)
            {
                // Radii go from just above 0.5 out to _aoeRange. With 3 waves and a range of 3, t
                // is 1/3, 2/3 and 1, giving radii of about 1.33, 2.17 and 3.
                float t = (i + 1f) / _aoeWaveCount;
                float r = Mathf.Lerp(0.5f, _aoeRange, t);
                SpawnWarningsBone(r);
            }
            // All warning rings appear at once, then one wave delay passes before the first bone
            // wall. After that, each bone wall is followed by its own delay.
            yield return _waitAoeDelay;

            for (int wave = 0; wave < _aoeWaveCount; wave++)
            {
                float t = (wave + 1f) / _aoeWaveCount;
                float r = Mathf.Lerp(0.5f, _aoeRange, t);
                SpawnBoneWallRing(r);
                yield return _waitAoeDelay;
            }
        }

        private void SpawnBoneWallRing(float radius)
        {
            if (_boneWallCirclePrefab == null) return;
            // Spawned at the skeleton's position at the moment of the wave, so the rings stay
            // where they were spawned even if the skeleton moves on.
            GameObject ring = LeanPool.Spawn(_boneWallCirclePrefab, transform.position, _boneWallCirclePrefab.transform.rotation);
            if (!ring.TryGetComponent(out ParticleSystem ps)) return;
            var shape = ps.shape;
            shape.radius = radius;
            // Mathf.Lerp clamps t to the range 0 to 1, so AoE ranges from 2 to 6 map to 8 to 16
            // particles. The default range of 3 gives t = 0.25 and a count of 10.
            int desiredCount = Mathf.RoundToInt(Mathf.Lerp(8f, 16f, (_aoeRange - 2f) / 4f)); // simple mapping
            desiredCount = Mathf.Max(8, desiredCount);
            var emission = ps.emission;
            // GetBurst returns a copy, so the edited burst has to be written back with SetBurst.
            // Prefabs without bursts keep their own emission.
            if (emission.burstCount > 0)
            {
                var burst = emission.GetBurst(0);
                burst.count = desiredCount;
                emission.SetBurst(0, burst);
            }
            ps.Play();
            // Returned to the pool after six seconds whether or not the particles have finished.
            LeanPool.Despawn(ring, 6f);
        }

        private void SpawnWarningsBone(float radius)
        {
            if (_warningsBonePrefab == null) return;
            GameObject warn = LeanPool.Spawn(_warningsBonePrefab, transform.position, _warningsBonePrefab.transform.rotation);
            if (!warn.TryGetComponent(out ParticleSystem ps)) return;
            var shape = ps.shape;
            shape.radius = radius;
            ps.Play();
            LeanPool.Despawn(warn, 6f);
        }

        // ------------------------------------------------
        // 5. УРОН

        private IEnumerator HitAfterDelay(float delay, bool isAoe)
        {
            yield return new WaitForSeconds(delay);
            if (isAoe) PerformAoeHit();
            else PerformHeavyHit();
        }

        private void PerformHeavyHit()
        {
            // Damages every PlayerController found above each overlapped collider on the player
            // mask, within the _stats.attackRange radius.
            int hits = Physics.OverlapSphereNonAlloc(transform.position, _stats.attackRange, _hitBuffer, _playerMask);
            for (int i = 0; i < hits; i++)
            {
                PlayerController player = _hitBuffer[i].GetComponentInParent<PlayerController>();
                if (player != null)
                    player.TakeDamage(_data.damage);
            }
        }

        private void PerformAoeHit()
        {
            int hits = Physics.OverlapSphereNonAlloc(transform.position, _aoeRange, _hitBuffer, _playerMask);
            for (int i = 0; i < hits; i++)
            {
                PlayerController player = _hitBuffer[i].GetComponentInParent<PlayerController>();
                if (player == null) continue;
                // The sphere test matches colliders, so the player's own position is checked again
                // and players whose root lies beyond _aoeRange are skipped.
                if ((player.transform.position - transform.position).sqrMagnitude > _sqrAoeRange) continue;
                player.TakeDamage(_data.damage * _aoeDamageMult);
                // Knockback points away from the skeleton with a length of _aoeRange, plus 3
                // upward. With a range of 3, the horizontal part has length 3 and the vertical
                // part is 3.
                player.ApplyKnockback((player.transform.position - transform.position).normalized * _aoeRange + Vector3.up * 3f);
            }
        }

        // ------------------------------------------------
        // 6. ВСПОМОГАТЕЛЬНЫЕ

        // VFX дэша — заряд и шлейф
        private void PlayChargeEffect(GameObject effect, bool playSound = true)
        {
            // A missing VFX object is skipped, but the charge sound still plays unless playSound
            // is false, as it is for the trails.
            if (effect != null)
            {
                effect.SetActive(true);
                if (effect.TryGetComponent(out ParticleSystem ps)) ps.Play();
            }

            // The sound is raised through EnemyEventBus rather than played on this object.
            if (playSound)
                EnemyEventBus.RaisePlaySFX(_dashChargeSound, 1f);
        }

        private void StopChargeEffect(GameObject effect)
        {
            if (effect == null) return;
            effect.SetActive(false);
            if (effect.TryGetComponent(out ParticleSystem ps)) ps.Stop();
        }

        private void FaceTarget()
        {
            if (_target == null) return;
            Vector3 dir = (_target.position - transform.position).normalized;
            dir.y = 0f;
            if (dir == Vector3.zero) return;
            // Turns part of the way each frame, at a rate of Time.deltaTime * 6, so facing eases
            // toward the target instead of snapping.
            transform.rotation = Quaternion.Slerp(
                transform.rotation, Quaternion.LookRotation(dir), Time.deltaTime * 6f);
        }

        private void OnDrawGizmosSelected()
        {
            // Радиус атаки
            Gizmos.color = Color.red;
            // Falls back to a radius of 1.5 when no stats are assigned, for example in the editor.
            Gizmos.DrawWireSphere(transform.position, _stats != null ? _stats.attackRange : 1.5f);

            // Радиус дэша
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(transform.position, _dashRange);

            // Радиус AoE
            Gizmos.color = new Color(1f, 0.5f, 0f, 0.5f);
            Gizmos.DrawWireSphere(transform.position, _aoeRange);
        }

    }
}
