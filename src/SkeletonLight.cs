/*
 * Runs a light skeleton that closes in through a combat slot from EnemyEventBus, hits with a short
 * random combo, and raises a timed shield at low health. Attack counts down the cooldown and
 * starts ComboRoutine. The combo plays Attack, Kick and Slash clips in order, each with a damage
 * check at half its length, and it stops early if the target moves beyond _comboBreakRange.
 * TakeDamage reduces incoming damage while shielding and, after each hit, starts the shield
 * routine when health is at or below the threshold. _isAttacking, _isShielding and _isRetreating
 * suppress the locomotion animation in UpdateAnimator and gate Chase and Attack.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TheRebirthKnight
{
    public class SkeletonLight : EnemyBase
    {
        [Header("Бег")]
        [SerializeField] private float _runSpeedThreshold = 2.5f;

        [Header("Комбо")]
        [SerializeField] private int _comboCount = 3;
        [SerializeField] private float _comboDelay = 0.2f;
        [SerializeField] private float _comboBreakRange = 4f;

        [Header("Щит")]
        [SerializeField] private float _shieldHPThreshold = 0.35f;
        /// <summary>
        /// Fraction of damage removed while shielded, so 0.6 lets 40 percent through: a hit of 50
        /// becomes 20.
        /// </summary>
        [SerializeField] private float _shieldDamageReduce = 0.6f;
        [SerializeField] private GameObject _shieldVisual;

        private static readonly int HashAttack = Animator.StringToHash("Attack");
        private static readonly int HashKick = Animator.StringToHash("Kick");
        private static readonly int HashSlash = Animator.StringToHash("Slash");
        private static readonly int HashBlock = Animator.StringToHash("Block");
        private static readonly int HashRun = Animator.StringToHash("Run");

        private WaitForSeconds _comboDelayWait;
        private WaitForSeconds _shieldWait;
        /// <summary>
        /// Filled in OnEnable with the controller's animation clip names. HasAnimState checks
        /// against this set.
        /// </summary>
        private HashSet<string> _animStateCache;
        private float _comboBreakRangeSqr;

        private bool _isRetreating;
        private bool _isShielding;
        private bool _comboInterrupted;
        private float _baseSpeed;

        protected override string AnimAttack => "Attack";
        protected virtual string AnimAttack2 => "Kick";
        protected virtual string AnimAttack3 => "Slash";
        protected virtual string AnimShield => "Block";
        protected virtual string AnimRun => "Run";

        protected override void OnEnable()
        {
            base.OnEnable();
            _baseSpeed = _data.moveSpeed;
            _isRetreating = false;
            _isShielding = false;
            _comboInterrupted = false;
            _comboDelayWait = new WaitForSeconds(_comboDelay);
            // The shield always lasts 2.5 seconds. No serialized field controls this.
            _shieldWait = new WaitForSeconds(2.5f);
            _comboBreakRangeSqr = _comboBreakRange * _comboBreakRange;
            _animStateCache = new HashSet<string>();
            // КЕШ — заполняем именами клипов заново при каждом OnEnable
            if (_animator != null && _animator.runtimeAnimatorController != null)
                foreach (var clip in _animator.runtimeAnimatorController.animationClips)
                    _animStateCache.Add(clip.name);
            SetShieldVisual(false);
        }

        protected override void UpdateAnimator()
        {
            // While attacking, shielding or retreating, the routines own the animator, so
            // locomotion clips are not chosen.
            if (_isAttacking || _isShielding || _isRetreating) return;
            float speed = _ai.velocity.magnitude;
            // With the default threshold, speeds above 2.5 run, speeds above 0.1 walk, and
            // anything lower idles.
            if (speed > _runSpeedThreshold) PlayAnim(AnimRun, 0f);
            else if (speed > 0.1f) PlayAnim(AnimWalk, 0f);
            else PlayAnim(AnimIdle, 0f);
        }

        // Чейс — окружаем игрока со всех сторон

        protected override void Chase()
        {
            if (_isRetreating || _isShielding) return;

            float sqrDistance = (_target != null) ? (transform.position - _target.position).sqrMagnitude : float.MaxValue;

            // Compares the squared distance against twice the attack range, squared. With an
            // attack range of 1.5, targets more than 3 units away (9 squared) make the skeleton
            // run.
            float far = _stats.attackRange * 2f;
            far *= far;

            _ai.isStopped = false;

            if (sqrDistance > far)
                SetRunSpeed();
            else
                SetWalkSpeed();

            // Слот круга оркестром
            Vector3 slot = EnemyEventBus.RequestCombatSlot(this, _target.position).pos;
            // The destination is the slot returned by the event bus rather than the target's own
            // position.
            _ai.destination = slot;
        }

        // Атака — комбо

        protected override void Attack()
        {
            if (_isRetreating || _isShielding) return;

            SetWalkSpeed();
            _ai.isStopped = true;
            FaceTarget();

            // The cooldown ticks only while Attack is being called. It is reloaded when a combo
            // starts, not when it ends.
            _attackTimer -= Time.deltaTime;
            if (_attackTimer > 0f) return;

            _isAttacking = true;
            _attackTimer = _stats.attackCooldown;
            StartCoroutine(ComboRoutine());
        }

        // Комбо — атаки прерваны если игрок убежал
        private IEnumerator ComboRoutine()
        {
            // Используем только Attack, Kick, Slash
            string[] comboAnims = { AnimAttack, AnimAttack2, AnimAttack3 };
            // Random.Range with ints excludes the upper bound, so a _comboCount of 3 gives 2 or 3
            // hits.
            int comboHits = Random.Range(2, _comboCount + 1);
            _comboInterrupted = false;

            for (int i = 0; i < comboHits; i++)
            {
                // Прерываем если игрок убежал
                if (IsTargetTooFar())
                {
                    _comboInterrupted = true;
                    break;
                }

                // Indexes past the third clip repeat Slash, so larger combo counts still stay
                // within the array.
                string anim = comboAnims[Mathf.Min(i, comboAnims.Length - 1)];

                // Запуск конкретной анимации удара с начала
                float animLen = GetAnimLength(anim);
                ForcePlayAnim(anim);
                // The damage check runs at half the clip length and on its own timer, so it still
                // fires if the wait below ends early.
                StartCoroutine(HitAfterDelay(animLen * 0.5f));

                // Ждём завершения
                yield return StartCoroutine(PlayAnimWithRotation(anim));

                // Задержка между ударами комбо
                if (i < comboHits - 1)
                    yield return _comboDelayWait;
            }

            _isAttacking = false;
            // Only an interrupted combo releases the mover here. A completed combo leaves it
            // stopped.
            if (_comboInterrupted)
                _ai.isStopped = false;
        }

        private IEnumerator PlayAnimWithRotation(string stateName)
        {
            // A state started with Animator.Play becomes current on a later frame. Checking on the
            // same frame would still see the old state. A state the animator lacks never comes,
            // and the block replaces it before it does, so neither is waited for.
            yield return null;
            yield return new WaitUntil(() => !HasAnimState(stateName) || _isShielding ||
                _animator.GetCurrentAnimatorStateInfo(0).IsName(stateName));

            // Keeps turning toward the target until the clip ends or another state takes over, for
            // example the block.
            while (true)
            {
                var info = _animator.GetCurrentAnimatorStateInfo(0);
                if (!info.IsName(stateName) || info.normalizedTime >= 1f) break;
                FaceTarget();
                yield return null;
            }
        }

        private void ForcePlayAnim(string stateName)
        {
            _animator.Play(stateName, 0, 0f);
        }

        private bool IsTargetTooFar()
        {
            if (_target == null) return true;
            // No target counts as too far. The default break range of 4 compares against 16.
            return Vector3.SqrMagnitude(transform.position - _target.position) > _comboBreakRangeSqr;
        }

        private IEnumerator HitAfterDelay(float delay)
        {
            yield return new WaitForSeconds(delay);
            PerformComboHit();
        }

        private void PerformComboHit()
        {
            if (_target == null) return;
            // Damage goes to the PlayerController singleton. _target only has to be present, and
            // the range check uses the singleton's position.
            PlayerController player = PlayerController.Instance;
            if (player == null) return;
            float sqrDistance = Vector3.SqrMagnitude(transform.position - player.transform.position);
            float attackRangeSqr = _stats.attackRange * _stats.attackRange;
            if (sqrDistance <= attackRangeSqr)
                player.TakeDamage(_data.damage);
        }

        // Щит

        private void CheckShieldCondition()
        {
            if (_isShielding) return;
            // Health ratio compared to the threshold. For example, 30 of 100 gives 0.3, which is
            // at or below 0.35.
            float hpPercent = _data.currentHealth / _data.maxHealth;
            if (hpPercent <= _shieldHPThreshold)
                StartCoroutine(ShieldRoutine());
        }

        private IEnumerator ShieldRoutine()
        {
            _isShielding = true;
            _ai.isStopped = true;
            SetShieldVisual(true);
            PlayAnim(AnimShield, 0f);

            // While this wait runs, Chase and Attack return immediately and TakeDamage scales down
            // hits.
            yield return _shieldWait;

            SetShieldVisual(false);
            _isShielding = false;
            _ai.isStopped = false;
        }

        private void SetShieldVisual(bool active)
        {
            if (_shieldVisual != null)
                _shieldVisual.SetActive(active);
        }

        public override void TakeDamage(float damage)
        {
            if (_isShielding)
                damage *= (1f - _shieldDamageReduce);

            base.TakeDamage(damage);
            CheckShieldCondition();
        }

        private void FaceTarget()
        {
            if (_target == null) return;
            Vector3 dir = (_target.position - transform.position).normalized;
            dir.y = 0f;
            if (dir == Vector3.zero) return;
            // Eases toward the target at Time.deltaTime * 10 per frame, faster than a plain chase
            // turn, so the skeleton tracks the target during combo swings.
            transform.rotation = Quaternion.Slerp(
                transform.rotation,
                Quaternion.LookRotation(dir),
                Time.deltaTime * 10f);
        }

        protected bool HasAnimState(string stateName)
        {
            // A missing cache counts as no state, which lets the wait in PlayAnimWithRotation pass
            // immediately.
            return _animStateCache != null && _animStateCache.Contains(stateName);
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, _stats != null ? _stats.attackRange : 1.5f);
            Gizmos.color = new Color(1f, 0.5f, 0f, 0.4f);
            // The orange sphere marks the distance at which a running combo breaks off.
            Gizmos.DrawWireSphere(transform.position, _comboBreakRange);
        }
    }
}
