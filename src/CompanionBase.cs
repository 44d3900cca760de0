/*
 * Drives an AI companion that follows the player on an A* pathfinding agent, fights the nearest
 * enemy it finds, and dies and revives after a delay. Each frame, unless the companion is dead,
 * Update scans for a target, runs the follow or combat step for the current state, then picks a
 * movement animation. Attacks and abilities run as coroutines that hold _isActing. While that flag
 * is set, target scanning, the attack cooldown and movement animation all pause. Lethal damage
 * starts a death coroutine that stops the agent, waits, then brings the companion back beside the
 * player at half health. Subclasses change the animation names, the attack and the ability by
 * overriding virtual members.
 */
using HighlightPlus;
using Lean.Pool;
using Pathfinding;
using System;
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

namespace TheRebirthKnight
{
    /// <summary>
    /// Awake gets the movement agent through IAstarAI, which the required FollowerEntity provides;
    /// every later _ai call depends on it.
    /// </summary>
    [RequireComponent(typeof(FollowerEntity))]
    public abstract class CompanionBase : MonoBehaviour
    {
        /// <summary>
        /// Raised each time DieRoutine starts; OnCompanionRevived is raised when ReviveRoutine
        /// finishes.
        /// </summary>
        public event Action OnCompanionDied;
        public event Action OnCompanionRevived;

        /// <summary>
        /// Only Follow and Combat have per-frame behaviour in Tick; Dead makes Update return early.
        /// </summary>
        protected enum CompanionState { Follow, Combat, Ability, Dead }
        protected CompanionState State { get; private set; }

        [Header("Следование за игроком")]
        [SerializeField] private float _followDistance = 2.5f;
        /// <summary>
        /// With the defaults the companion stands still within 2.5 m of the player, walks at 4 m,
        /// runs at 8 m (beyond 6 m) and teleports at 20 m (beyond 15 m).
        /// </summary>
        [SerializeField] private float _catchUpDistance = 6f;
        [SerializeField] private float _teleportDistance = 15f;
        [SerializeField] private float _walkSpeed = 3.5f;
        [SerializeField] private float _runSpeed = 6f;

        [Header("Боевые характеристики")]
        [SerializeField] private float _damage = 15f;
        [SerializeField] private float _attackRange = 2f;
        /// <summary>
        /// Targets are picked up within this range but dropped only beyond 1.5 times it, 12 m and
        /// 18 m by default, so a target near the edge is not lost and found again every frame.
        /// </summary>
        [SerializeField] private float _detectionRange = 12f;
        [SerializeField] private float _attackCooldown = 1.5f;
        [SerializeField] private LayerMask _enemyMask;

        [Header("Здоровье")]
        [SerializeField] private float _maxHealth = 200f;
        /// <summary>
        /// Seconds the body stays dead before ReviveRoutine starts.
        /// </summary>
        [SerializeField] private float _reviveTime = 10f;
        [SerializeField] private GameObject _deathVFX;
        [SerializeField] private GameObject _reviveVFX;

        [Header("Компоненты")]
        [SerializeField] protected Animator _animator;

        protected IAstarAI _ai;

        private string _currentAnim = "";
        private HighlightEffect _highlight;

        protected Transform _player;
        protected Transform _currentTarget;
        protected float _currentHealth;
        private float _attackTimer;
        /// <summary>
        /// Set while an attack or ability coroutine runs; it pauses ScanForEnemies, the cooldown
        /// countdown in TryAttack and UpdateAnimator, and it blocks UseAbility.
        /// </summary>
        protected bool _isActing;

        protected virtual string AnimIdle => "Idle";
        protected virtual string AnimWalk => "Walk";
        protected virtual string AnimRun => "Run";
        protected virtual string AnimAttack => "Attack";
        protected virtual string AnimDeath => "Death";
        protected virtual string AnimRevive => "Revive";

        protected virtual void Awake()
        {
            _ai = GetComponent<IAstarAI>();
            _highlight = GetComponent<HighlightEffect>();
            if (_animator == null)
            {
                _animator = GetComponentInChildren<Animator>();
            }
        }

        /// <summary>
        /// Resets health, cooldown and target each time the object is enabled, so a re-enabled
        /// companion starts fresh; it relies on Awake having set _ai. Without a PlayerController
        /// instance, _player keeps whatever SetPlayer last assigned.
        /// </summary>
        protected virtual void OnEnable()
        {
            _currentHealth = _maxHealth;
            _attackTimer = 0f;
            _isActing = false;
            _currentTarget = null;

            PlayerController player = PlayerController.Instance;
            if (player != null)
            {
                _player = player.transform;
            }

            _ai.maxSpeed = _walkSpeed;
            _ai.isStopped = false;
            SetState(CompanionState.Follow);
        }

        protected virtual void Update()
        {
            if(State == CompanionState.Dead)
            {
                return;
            }

            // Scanning runs before Tick so a newly found target is chased in the same frame;
            // UpdateAnimator runs after Tick and skips if Tick has just started an attack.
            ScanForEnemies();
            Tick();
            UpdateAnimator();
        }

        private void Tick()
        {
            switch (State)
            {
                case CompanionState.Follow:
                    DoFollow();
                    break;

                case CompanionState.Combat:
                    DoCombat();
                    break;
            }
        }

        /// <summary>
        /// Setting the same state again is ignored; no transition work happens here, so callers set
        /// up the agent themselves.
        /// </summary>
        protected void SetState(CompanionState next)
        {
            if(State == next)
            {
                return;
            }
            State = next;
        }

        private void DoFollow()
        {
            if(_player == null)
            {
                return;
            }

            float distToPlayer = Vector3.Distance(transform.position, _player.position);
            if (distToPlayer > _teleportDistance)
            {
                TeleportToPlayer();
                return;
            }

            if(distToPlayer <= _followDistance)
            {
                _ai.isStopped = true;
                return;
            }

            _ai.isStopped = false;
            // The destination is refreshed every frame so the path tracks the moving player.
            _ai.maxSpeed = distToPlayer > _catchUpDistance ? _runSpeed : _walkSpeed;
            _ai.destination = _player.position;
        }

        private void TeleportToPlayer()
        {
            if(_player == null)
            {
                return;
            }

            // Scaling by 2 and flattening gives a point up to 2 m from the player on the
            // horizontal plane; the true argument asks the agent to clear its current path.
            Vector3 offset = UnityEngine.Random.insideUnitSphere * 2f;
            offset.y = 0;
            _ai.Teleport(_player.position + offset, true);
        }

        private void DoCombat()
        {
            // A destroyed or deactivated target sends the companion back to Follow; ScanForEnemies
            // may pick a new one next frame.
            if(_currentTarget == null || !_currentTarget.gameObject.activeSelf)
            {
                _currentTarget = null;
                SetState(CompanionState.Follow);
                return;
            }

            float distToTarget = Vector3.Distance(transform.position, _currentTarget.position);
            if (distToTarget > _detectionRange * 1.5f)
            {
                _currentTarget = null;
                SetState(CompanionState.Follow);
                return;
            }

            FaceTarget(_currentTarget);

            // Inside attack range the agent halts and swings; outside it, the agent runs at run
            // speed to the target.
            if(distToTarget <= _attackRange)
            {
                _ai.isStopped = true;
                TryAttack();
                return;
            }

            _ai.isStopped = false;
            _ai.maxSpeed = _runSpeed;
            _ai.destination = _currentTarget.position;
        }


        /// <summary>
        /// The timer counts down only while the companion is in range and not acting. So the gap
        /// between swings is the clip length plus _attackCooldown: a 1.2 s clip with a 1.5 s
        /// cooldown gives 2.7 s. The timer starts at 0, so the first swing is immediate.
        /// </summary>
        private void TryAttack()
        {
            if (_isActing) return;
            _attackTimer -= Time.deltaTime;
            if (_attackTimer > 0) return;
            _attackTimer = _attackCooldown;
            StartCoroutine(AttackRoutine());
        }

        protected virtual IEnumerator AttackRoutine()
        {
            _isActing = true;
            PlayAnim(AnimAttack);
            // The hit lands halfway through the clip and the action ends at its full length: a 1.2
            // s clip deals damage at 0.6 s and clears _isActing at 1.2 s. If no clip matches, both
            // waits are 0.25 s. A death during either wait ends the swing: DieRoutine owns the
            // agent and the flags from then on.
            float hitTime = GetAnimLength(AnimAttack) * 0.5f;
            yield return new WaitForSeconds(hitTime);
            if (State == CompanionState.Dead) yield break;
            PerformAttack();
            yield return new WaitForSeconds(hitTime);
            if (State == CompanionState.Dead) yield break;
            _isActing = false;
            _ai.isStopped = false;
        }

        /// <summary>
        /// Damages every EnemyBase reached through colliders on _enemyMask within _attackRange, not
        /// only _currentTarget; the target check only cancels a swing whose target was lost.
        /// </summary>
        protected virtual void PerformAttack()
        {
            if(_currentTarget == null)
            {
                return;
            }

            Collider[] hits = Physics.OverlapSphere(transform.position, _attackRange, _enemyMask);
            foreach (Collider hit in hits)
            {
                EnemyBase enemy = hit.GetComponentInParent<EnemyBase>();
                enemy?.TakeDamage(_damage);
            }
        }

        protected virtual IEnumerator AbilityRoutine()
        {
            yield break;
        }

        /// <summary>
        /// The base AbilityRoutine ends at once, so this has no effect unless a subclass overrides
        /// it, and State is not changed here.
        /// </summary>
        public void UseAbility()
        {
            if (State == CompanionState.Dead || _isActing) return;
            StartCoroutine(AbilityRoutine());
        }

        private void ScanForEnemies()
        {
            if (State == CompanionState.Dead) return;
            if (_isActing) return;

            // A live target is kept even outside _detectionRange; DoCombat drops it once it is
            // past 1.5 times that range.
            if (_currentTarget != null && _currentTarget.gameObject.activeSelf)
            { 
                return; 
            }

            Collider[] hits = Physics.OverlapSphere(transform.position, _detectionRange, _enemyMask);
            Transform closest = null;
            float closestSq = float.MaxValue;

            foreach (Collider hit in hits)
            {
                // Squared distance picks the same closest collider as real distance, without
                // square roots.
                float sqDist = (hit.transform.position - transform.position).sqrMagnitude;
                if(sqDist < closestSq)
                {
                    closestSq = sqDist;
                    closest = hit.transform;
                }
            }

            // If nothing is found while in Combat, the companion drops back to Follow.
            if (closest != null)
            {
                _currentTarget = closest;
                SetState(CompanionState.Combat);
            }
            else if (State == CompanionState.Combat)
            {
                SetState(CompanionState.Follow);
            }
        }

        public virtual void TakeDamage(float damage)
        {
            if (State == CompanionState.Dead) return;
            _currentHealth -= damage;
            _highlight?.HitFX();
            // StartCoroutine runs DieRoutine up to its first yield at once, so State is Dead
            // before the next hit arrives; later damage is ignored and one death starts one
            // routine.
            if (_currentHealth <= 0f) StartCoroutine(DieRoutine());
        }

        private IEnumerator DieRoutine()
        {
            SetState(CompanionState.Dead);
            _ai.isStopped = true;
            // Clears the flag in case death interrupted an attack, whose coroutine exits on seeing
            // Dead, so scanning and attacks work again after revive.
            _isActing = false;
            if (_deathVFX != null)
            {
                LeanPool.Spawn(_deathVFX, transform.position, Quaternion.identity);
            }

            PlayAnim(AnimDeath);
            OnCompanionDied?.Invoke();
            yield return new WaitForSeconds(_reviveTime);
            StartCoroutine(ReviveRoutine());
        }

        private IEnumerator ReviveRoutine()
        {
            // With 200 max health the companion comes back at 100. State stays Dead through the
            // revive clip, so Update does nothing until Follow is set.
            _currentHealth = _maxHealth * 0.5f;
            TeleportToPlayer();
            if (_reviveVFX != null)
            {
                LeanPool.Spawn(_reviveVFX, transform.position, Quaternion.identity);
            }

            PlayAnim(AnimRevive);
            yield return new WaitForSeconds(GetAnimLength(AnimRevive));
            _ai.isStopped = false;
            SetState(CompanionState.Follow);
            OnCompanionRevived?.Invoke();
        }

        
        public void SetPlayer(Transform player) => _player = player;
        /// <summary>
        /// Can go below zero after a lethal hit: 10 health taking 30 damage leaves -20, a ratio of
        /// -0.1.
        /// </summary>
        public float GetHealthRatio() => _currentHealth / _maxHealth;
        public bool IsAlive => State != CompanionState.Dead;

        private void UpdateAnimator()
        {
            if (_isActing) return;
            // Run plays only when the agent is moving with maxSpeed at run speed; a stopped agent
            // shows Idle whatever its last speed was.
            bool moving = _ai.velocity.magnitude > 0.1f;
            if (_ai.maxSpeed >= _runSpeed && moving) PlayAnim(AnimRun);
            else if (moving) PlayAnim(AnimWalk);
            else PlayAnim(AnimIdle);
        }

        private void FaceTarget(Transform target)
        {
            if(target == null)
            {
                return;
            }

            Vector3 dir = (target.position - transform.position).normalized;
            dir.y = 0f;
            if (dir == Vector3.zero)
            {
                return;
            }

            // Slerp with Time.deltaTime * 10 covers about a sixth of the remaining angle per frame
            // at 60 fps, easing the turn instead of snapping it.
            transform.rotation = Quaternion.Slerp(
                transform.rotation, Quaternion.LookRotation(dir), Time.deltaTime * 10f);
        }

        protected void PlayAnim(string stateName, float normalizedTime = 0f)
        {
            // Caching the last state name stops the same state restarting every frame; a repeat
            // request for it is ignored, normalizedTime included.
            if (_animator == null || _currentAnim == stateName) return;
            _currentAnim = stateName;
            _animator.Play(stateName, 0, normalizedTime);
        }

        /// <summary>
        /// Finds a clip whose name equals the state name and returns its length in seconds, or 0.5
        /// when none matches, so attack and revive timing depends on clip and state names agreeing.
        /// </summary>
        protected float GetAnimLength(string stateName)
        {
            foreach (AnimationClip clip in _animator.runtimeAnimatorController.animationClips)
            {
                if (clip.name == stateName)
                    return clip.length;
            }
            return 0.5f;
        }
    }
}
