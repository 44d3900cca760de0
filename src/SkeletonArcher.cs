/*
 * Drives an archer enemy that keeps the target at a distance. Chase walks toward the target. If
 * the target is closer than _preferredRange minus _marginRange, Chase starts RetreatRoutine
 * instead, which runs at _retreatSpeed. Attack stops the agent, turns toward the target and checks
 * line of sight with a raycast. It then opens a rapid-fire burst whenever one is ready; otherwise
 * it fires single shots on the attack cooldown. Each arrow is released by a delayed coroutine
 * timed to the shoot clip's length, so no animation event is needed. The flags _isRetreating,
 * _isRapidFire and _rapidFireReady, plus the inherited _isAttacking, are shared by Chase, Attack
 * and the coroutines. OnEnable resets them and precomputes the squared distance thresholds.
 */
using System.Collections;
using Lean.Pool;
using UnityEngine;

namespace TheRebirthKnight
{
    /// <summary>
    /// Скелет-лучник: держит предпочтительную дистанции, отступает если подошли ближе.
    /// Когда режим готов — начинает быстрый обстрел.
    /// Анимация стрельбы запускается по таймеру, привязанному к анимации.
    /// </summary>
    public class SkeletonArcher : EnemyBase
    {
        // ─── Дистанции ────────────────────────────────────────────────────────

        [Tooltip("Предпочтительная дистанция до цели, на которой лучник старается держаться.")]
        [SerializeField] private float _preferredRange = 10f;

        /// <summary>
        /// With the defaults (10 and 1.5), the archer retreats when the target is nearer than 8.5
        /// units, and AttackTriggerRange is 11.5.
        /// </summary>
        [Tooltip("Допустимое отклонение от предпочтительной дистанции. Лучник начинает отступать, " +
                 "если цель ближе (preferredRange − marginRange).")]
        [SerializeField] private float _marginRange = 1.5f;

        /// <summary>
        /// Assigned to the agent's maxSpeed only while RetreatRoutine runs; Chase and the end of
        /// the retreat put _baseSpeed back.
        /// </summary>
        [Tooltip("Скорость отступления, когда цель подходит слишком близко.")]
        [SerializeField] private float _retreatSpeed = 4f;

        // ─── Стрельба ─────────────────────────────────────────────────────────

        [Header("Стрельба")]
        [Tooltip("Префаб стрелы, которая будет выпущена при выстреле.")]
        [SerializeField] private GameObject _arrowPrefab;
        /// <summary>
        /// When this is null, both the spawn position and the firing direction are taken from the
        /// archer's own transform.
        /// </summary>
        [Tooltip("Точка, из которой спавнится стрела.")]
        [SerializeField] private Transform _shootPoint;

        // ─── Режим быстрого обстрела ─────────────────────────────────────────

        [Header("Режим обстрела")]
        [Tooltip("Интервал между выстрелами в режиме быстрого обстрела (секунды).")]
        [SerializeField] private float _rapidFireInterval = 0.4f;
        /// <summary>
        /// Each burst shot adds the sped-up clip length plus _rapidFireInterval to the elapsed
        /// time. The last shot may therefore overrun this duration; see the worked example in
        /// RapidFireRoutine.
        /// </summary>
        [Tooltip("Длительность режима быстрого обстрела (секунды).")]
        [SerializeField] private float _rapidFireDuration = 3f;
        /// <summary>
        /// The cooldown starts only after a burst has ended, so two bursts are at least burst
        /// length plus this many seconds apart.
        /// </summary>
        [Tooltip("Перезарядка после окончания быстрого обстрела перед следующей активацией (секунды).")]
        [SerializeField] private float _rapidFireCooldown = 4f;
        /// <summary>
        /// Also shortens the timing of each burst shot: the arrow delay is the clip length divided
        /// by this speed.
        /// </summary>
        [Tooltip("Множитель скорости анимации стрельбы в режиме быстрого обстрела.")]
        [SerializeField] private float _rapidFireAnimSpeed = 1.5f;

        // ─── Runtime ─────────────────────────────────────────────────────────

        private static readonly int HashShoot = Animator.StringToHash("Shoot");

        /// <summary>
        /// These waits are built from the field values in OnEnable, so later edits to interval or
        /// cooldown reach them only on the next enable.
        /// </summary>
        private WaitForSeconds _rapidFireIntervalWait;
        private WaitForSeconds _rapidFireCooldownWait;
        private float _retreatThreshold;
        private float _retreatThresholdSqr;
        private float _attackTriggerRangeSqr;

        /// <summary>
        /// Cached once in OnEnable from _target; FireArrow aims at its bounds centre when it is
        /// present.
        /// </summary>
        private Collider _targetCollider;

        private bool _isRetreating;
        private bool _isRapidFire;
        /// <summary>
        /// Starts true, so the first attack that has line of sight opens with a burst rather than a
        /// single shot.
        /// </summary>
        private bool _rapidFireReady = true;

        private float _baseSpeed;

        private Pathfinding.DynamicGridObstacle _dynamicObstacle;

        // ─── AI-состояния ────────────────────────────────────────────────────

        protected override string AnimAttack => "Shoot";

        protected virtual string AnimRetreat => "Walk";

        /// <summary>
        /// Between the retreat threshold and this range (8.5 to 11.5 with the defaults), the archer
        /// neither retreats nor closes in.
        /// </summary>
        protected override float AttackTriggerRange => _preferredRange + _marginRange;

        // ─── MonoBehaviour ────────────────────────────────────────────────────

        protected override void OnEnable()
        {
            base.OnEnable();

            // These are reset here because the coroutines that would clear them stop when a pooled
            // object is deactivated.
            _baseSpeed = _data.moveSpeed;
            _isRetreating = false;
            _isRapidFire = false;
            _rapidFireReady = true;

            _rapidFireIntervalWait = new WaitForSeconds(_rapidFireInterval);
            _rapidFireCooldownWait = new WaitForSeconds(_rapidFireCooldown);
            // Only the squared value is compared each frame, which avoids a square root in Chase,
            // Attack and the burst loop.
            _retreatThreshold = _preferredRange - _marginRange;
            _retreatThresholdSqr = _retreatThreshold * _retreatThreshold;
            float attackTriggerRange = _preferredRange + _marginRange;
            _attackTriggerRangeSqr = attackTriggerRange * attackTriggerRange;

            CacheTargetCollider();
        }

        private void CacheTargetCollider()
            => _targetCollider = _target != null ? _target.GetComponent<Collider>() : null;

        // ─── Chase ────────────────────────────────────────────────────────────

        protected override void Chase()
        {
            // While retreating, RetreatRoutine owns the agent's destination; returning here keeps
            // it from being overwritten and keeps a second retreat from starting.
            if (_isRetreating) return;
            if (_target == null) return;

            // Проверяем дистанцию в Chase — _isInRange может быть устаревшим
            if ((transform.position - _target.position).sqrMagnitude < _retreatThresholdSqr)
            {
                // Ending the burst clears _isAttacking and restores the animator speed before the
                // retreat begins.
                if (_isRapidFire) StopRapidFire();
                // RetreatRoutine sets _isRetreating before its first yield, so on later frames
                // Chase and Attack return at once.
                StartCoroutine(RetreatRoutine());
                return;
            }

            _ai.isStopped = false;
            _ai.maxSpeed = _baseSpeed;   // сброс от retreat speed
            // The agent moves at normal speed toward the target's current position, updated each
            // call.
            _ai.destination = _target.position;
        }

        // ─── Attack ───────────────────────────────────────────────────────────

        protected override void Attack()
        {
            if (_isRetreating) return;
            if (_target == null) return;
            // A target inside the retreat threshold sends the archer back through Chase, which retreats.
            if ((transform.position - _target.position).sqrMagnitude < _retreatThresholdSqr) { Chase(); return; }

            // The agent is held still while aiming; ShootRoutine or StopRapidFire lets it move
            // again.
            _ai.isStopped = true;
            FaceTarget();

            // With the line blocked, the archer walks toward the target to find a clear shot, and
            // no attack timer is spent.
            if (!HasLineOfSightToTarget())
            {
                _ai.isStopped = false;
                _ai.destination = _target.position;
                return;
            }

            // A ready burst takes priority over single shots, and _attackTimer does not tick on
            // the frame the burst starts.
            if (!_isRapidFire && _rapidFireReady)
            {
                StartCoroutine(RapidFireRoutine());
                return;
            }

            // The cooldown counts down only on frames where Attack reaches this point, so time
            // spent retreating or without sight does not reduce it.
            _attackTimer -= Time.deltaTime;
            if (_attackTimer > 0f) return;

            // ShootRoutine clears this flag when its clip has finished.
            _isAttacking = true;
            _attackTimer = _stats.attackCooldown;
            StartCoroutine(ShootRoutine());
        }

        // ─── Корутины атаки ───────────────────────────────────────────────────

        private IEnumerator ShootRoutine()
        {
            // WaitForAnim reports completion through this flag's callback; the WaitUntil below
            // holds the routine until that callback has run.
            bool done = false;

            PlayAnim(AnimAttack, 0f);

            float animLen = GetAnimLength(AnimAttack);
            // The arrow is released by a separate coroutine after one full clip length. FireArrow
            // still rechecks the target and line of sight at that moment.
            StartCoroutine(FireArrowAfter(animLen));

            yield return StartCoroutine(WaitForAnim(AnimAttack, () => done = true, 5f));
            yield return new WaitUntil(() => done);

            _isAttacking = false;
            // Only after a single shot completes does the agent resume moving.
            _ai.isStopped = false;
        }

        private IEnumerator RapidFireRoutine()
        {
            _isRapidFire = true;
            _rapidFireReady = false;
            _isAttacking = true;

            // The speed stays raised for the whole burst; StopRapidFire and OnDisable set it back
            // to 1.
            _animator.speed = _rapidFireAnimSpeed;
            float elapsed = 0f;

            while (elapsed < _rapidFireDuration)
            {
                // The burst ends early when the target is lost, the line is blocked, or the target
                // is inside the retreat threshold. The cooldown below still starts after such a
                // break.
                if ((_target == null) || !HasLineOfSightToTarget() || ((transform.position - _target.position).sqrMagnitude < _retreatThresholdSqr))
                    break;

                FaceTarget();

                // Перезапускаем анимацию 
                _currentAnim = AnimAttack;
                // Play with normalized time 0 restarts the state even when it is already playing,
                // so each shot shows the full clip.
                _animator.Play(HashShoot, 0, 0f);

                float animLen = GetAnimLength(AnimAttack);
                // For example, a 0.6 s clip at speed 1.5 gives 0.4 s, so the arrow leaves as the
                // sped-up clip ends.
                float actualLen = animLen / _animator.speed;
                StartCoroutine(FireArrowAfter(actualLen));

                // The archer turns at up to 360 degrees per second while the clip plays, so the
                // next shot starts already facing the target.
                yield return StartCoroutine(TrackTargetDuring(actualLen));
                yield return _rapidFireIntervalWait;

                // With a 0.4 s shot and 0.4 s interval, elapsed runs 0, 0.8, 1.6, 2.4, 3.2, giving
                // four shots for a 3 s duration.
                elapsed += actualLen + _rapidFireInterval;
            }

            StopRapidFire();
            StartCoroutine(RapidFireCooldownRoutine());
        }

        /// <summary>
        /// Chase can call this while RapidFireRoutine is still running; the routine calls it again
        /// when its loop exits.
        /// </summary>
        private void StopRapidFire()
        {
            _isRapidFire = false;
            _isAttacking = false;
            _ai.isStopped = false;
            _animator.speed = 1f;
        }

        /// <summary>
        /// Re-arms the burst after the cached cooldown wait, measured in scaled time.
        /// </summary>
        private IEnumerator RapidFireCooldownRoutine()
        {
            yield return _rapidFireCooldownWait;
            _rapidFireReady = true;
        }

        /// <summary>Отступает, пока цель слишком близко, потом возвращается в бой.</summary>
        private IEnumerator RetreatRoutine()
        {
            // Setting the flag first stops Chase and Attack from issuing their own agent commands
            // during the retreat.
            _isRetreating = true;
            _ai.isStopped = false;
            _ai.maxSpeed = _retreatSpeed;

            // Бежим в противоположную сторону от цели
            Vector3 retreatDir = _target != null
                ? (transform.position - _target.position).normalized
                : -transform.forward;

            // The destination lies one _preferredRange further along the away direction. For
            // example, at 5 units from the target with range 10, the point is 15 units from it.
            _ai.destination = transform.position + retreatDir * _preferredRange;

            // Ждём пока игрок не удалится достаточно
            yield return new WaitUntil(() => _target == null || _ai.reachedDestination ||
                (transform.position - _target.position).sqrMagnitude >= _retreatThresholdSqr);

            // The retreat ends as soon as the target is at or beyond the threshold, or is gone, or
            // the destination is reached; a target still close then starts the next retreat.
            _isRetreating = false;
            // Speed goes back to normal for the next Chase.
            _ai.maxSpeed = _baseSpeed;
        }

        private IEnumerator FireArrowAfter(float delay)
        {
            // The delay runs in scaled time, matching the animator, which also runs on scaled time
            // in its default mode.
            yield return new WaitForSeconds(delay);
            FireArrow();
        }

        private void FireArrow()
        {
            // Arrows are skipped when there is no prefab or no target, or when sight was lost
            // during the delay.
            if (_arrowPrefab == null || _target == null) return;
            if (!HasLineOfSightToTarget()) return;

            Transform spawn = _shootPoint != null ? _shootPoint : transform;

            // Without a collider, the aim point is 0.9 units above the target's pivot.
            Vector3 aimTarget = _targetCollider != null
                ? _targetCollider.bounds.center
                : _target.position + Vector3.up * 0.9f;

            Vector3 dir = (aimTarget - spawn.position).normalized;
            // The arrow is rotated to face the aim point, then given the archer's damage and the
            // player layer mask if it has an IProjectile.
            GameObject arrow = LeanPool.Spawn(_arrowPrefab,
                spawn.position,
                Quaternion.LookRotation(dir));
            if (arrow.TryGetComponent<IProjectile>(out var proj))
                proj.Init(_data.damage, _playerMask);
        }

        // ─── Вспомогательные ─────────────────────────────────────────────────

        private bool HasLineOfSightToTarget()
        {
            // Casts from 1 unit above the archer to 1 unit above the target against obstacle and
            // player layers. Sight is clear when the first hit belongs to the target's hierarchy,
            // or when nothing is hit at all.
            if (_target == null) return false;

            Vector3 origin = transform.position + Vector3.up;
            Vector3 targetPoint = _target.position + Vector3.up;
            Vector3 dir = (targetPoint - origin).normalized;
            float distance = Vector3.Distance(origin, targetPoint);

            if (Physics.Raycast(origin, dir, out RaycastHit hit, distance,
                _obstacleMask | _playerMask))
            {
                // IsChildOf also returns true for the target transform itself.
                return hit.collider.transform.IsChildOf(_target);
            }

            return true;
        }

        private void FaceTarget()
        {
            if (_target == null) return;
            // The direction is normalized before y is zeroed, so it is not unit length afterwards;
            // LookRotation accepts that.
            Vector3 dir = (_target.position - transform.position).normalized;
            dir.y = 0f;
            if (dir == Vector3.zero) return;
            // Slerp by deltaTime times 8 turns only part of the way each frame, so the turn is
            // smooth across repeated calls.
            transform.rotation = Quaternion.Slerp(transform.rotation,
                Quaternion.LookRotation(dir), Time.deltaTime * 8f);
        }

        /// <summary>
        /// Rotates toward the target until the accumulated deltaTime reaches the duration, ending
        /// on the first frame at or past it.
        /// </summary>
        private IEnumerator TrackTargetDuring(float duration)
        {
            float t = 0f;
            while (t < duration)
            {
                if (_target != null)
                {
                    Vector3 dir = (_target.position - transform.position).WithY(0f);
                    if (dir != Vector3.zero)
                    {
                        var targetRot = Quaternion.LookRotation(dir);
                        transform.rotation = Quaternion.RotateTowards(
                            transform.rotation, targetRot, 360f * Time.deltaTime);
                    }
                }
                t += Time.deltaTime;
                yield return null;
            }
        }

        private void OnDisable()
        {
            // A pooled archer despawned mid-burst would otherwise come back with the faster
            // animator speed.
            _animator.speed = 1f;
        }

        /// <summary>
        /// The cyan sphere shows the preferred range, and the yellow one the retreat threshold.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            Gizmos.color = new Color(0f, 0.8f, 1f, 0.2f);
            Gizmos.DrawWireSphere(transform.position, _preferredRange);
            Gizmos.color = new Color(1f, 1f, 0f, 0.15f);
            Gizmos.DrawWireSphere(transform.position, _preferredRange - _marginRange);
        }
    }
}
