/*
 * Drives a pooled, pathfinding enemy through Holding, Patrol, Chase, Attack and Dead states.
 * OnEnable resets every per-life field, plays the spawn animation and stays in Holding until it
 * ends, then Release switches to Patrol. Each frame Update refreshes the player target, picks
 * patrol, chase or attack in Tick, then updates animation, footsteps and a stuck check. Attacks
 * are gated by a cooldown, a combat slot from EnemyEventBus and the attack animation, with damage
 * applied halfway through the clip. Death raises events, spawns souls, effects and loot and
 * returns the object to the pool.
 */
using System.Collections;
using HighlightPlus;
using Lean.Pool;
using Pathfinding;
using UnityEngine;

namespace TheRebirthKnight
{
	[RequireComponent(typeof(FollowerEntity))]
	public abstract class EnemyBase : MonoBehaviour
	{
		public enum EnemyState { Holding, Patrol, Chase, Attack, Dead }
		/// <summary>
		/// Only SetState changes it, so OnStateChanged fires once per real transition.
		/// </summary>
		protected internal EnemyState State { get; private set; }

		[Header("Данные")]
		[SerializeField] protected EnemyStatsSO _stats;
		[Header("Движение")]
		[SerializeField] private float _runSpeedMultiplier   = 1.5f;
		[SerializeField] private float _patrolStepInterval   = 0.6f;
		[SerializeField] private float _chaseStepInterval    = 0.4f;
		[Header("Шаги")]
		[SerializeField] protected Transform _footstepSource;
		[Header("Детекция")]
		[SerializeField, Range(1f, 200f)] protected float _detectionRange = 15f;
		/// <summary>
		/// Full cone width; IsInFOV allows half on each side, 60° for 120.
		/// </summary>
		[SerializeField, Range(10f, 360f)] protected float  _viewAngle    = 120f;
		[Header("Патруль")]
		[SerializeField] private float _waypointTolerance = 0.5f;
		[SerializeField] protected LayerMask _playerMask;
		[SerializeField] protected LayerMask _obstacleMask;
		[Header("Компоненты")]
		[SerializeField] protected Animator _animator;
		[Header("Хитбоксы")]
		[SerializeField] private Collider[] _hitboxColliders;
		[Header("Анти-залипание")]
		[SerializeField] private float _stuckTimeout = 15f;
		[Header("Души")]
		[SerializeField] private GameObject _soulPrefab;
		[SerializeField] private int _soulCount     = 3;
		[SerializeField] private float _spawnRadius = 0.4f;

		protected IAstarAI   _ai;
		private   HighlightEffect _highlight;
		protected Transform  _target;
		protected EnemyRuntimeData _data;
		protected float      _attackTimer;
		protected bool       _isAttacking;
		/// <summary>
		/// Lets PlayAnim skip restarting the state already playing; cleared in OnEnable so the
		/// spawn animation plays on every reuse.
		/// </summary>
		protected string     _currentAnim = "";

		private Vector3[]    _patrolPoints;
		private int          _patrolIndex;
		private float        _stepTimer;
		private float        _stuckTimer;
		private float        _positionCheckTimer;
		private Vector3      _lastPosition;
		protected bool       _isDying;

		public int ScoreReward => _data?.scoreReward ?? 0;
		public int CoinReward  => _data?.coinReward  ?? 0;

		public event System.Action OnDeath;

		protected virtual string AnimIdle   => "Idle";
		protected virtual string AnimWalk   => "Walk";
		protected virtual string AnimAttack => "Attack";
		protected virtual string AnimDeath  => "Death";
		protected virtual string AnimSpawn  => "Spawn";
		protected virtual string AnimJump   => "Jump";
		protected virtual string AnimLand   => "Land";

		public virtual void TriggerJumpAnim() => PlayAnim(AnimJump);

		public virtual void TriggerLandAnim() => PlayAnim(AnimLand);

		protected void SetRunSpeed()  => _ai.maxSpeed = _data.moveSpeed * _runSpeedMultiplier;
		protected void SetWalkSpeed() => _ai.maxSpeed = _data.moveSpeed;
		
		protected virtual void Awake()
		{
			_ai = GetComponent<IAstarAI>();
			_highlight = GetComponent<HighlightEffect>();
			if (_animator == null)
				_animator = GetComponentInChildren<Animator>();
		}

		/// <summary>
		/// Runs on each pool spawn; a new EnemyRuntimeData restores full health and stats from
		/// _stats.
		/// </summary>
		protected virtual void OnEnable()
		{
			_isDying = false;
			_data    = new EnemyRuntimeData(_stats);
			_target  = null;
			_currentAnim      = "";
			_attackTimer      = 0f;
			_isAttacking      = false;
			_patrolIndex      = 0;
			_patrolPoints     = null;
			_stepTimer        = 0f;
			_stuckTimer       = 0f;
			_positionCheckTimer = 0f;
			_lastPosition     = transform.position;

			_ai.Teleport(transform.position, true);
			_ai.maxSpeed    = _data.moveSpeed;
			_ai.isStopped   = false;

			SetCollidersEnabled(true);
			SetState(EnemyState.Holding);
			PlayAnim(AnimSpawn);
			// Release runs when the spawn state finishes, or after each 5 s wait phase times out.
			StartCoroutine(WaitForAnim(AnimSpawn, Release, timeout: 5f));
		}

		protected virtual void Update()
		{
			// Holding and Dead skip all logic, and the stuck timer is zeroed so idle time there
			// never counts.
			if (State == EnemyState.Dead || State == EnemyState.Holding)
			{
				_stuckTimer = 0f;
				return;
			}

			RefreshTarget();
			Tick();
			UpdateAnimator();
			UpdateFootsteps();
			CheckForStuck();
		}

		private void SetCollidersEnabled(bool value)
		{
			foreach (var c in _hitboxColliders)
			{
				if (c != null) c.enabled = value;
			}
		}

		/// <summary>
		/// OnEnable clears the points, so this has to be called after the enemy is enabled for the
		/// current life.
		/// </summary>
		public void Init(Vector3[] patrolPoints)
		{
			_patrolPoints = patrolPoints;
			_patrolIndex  = 0;
		}

		public void Release()
		{
			// Keeps a dead enemy from being revived by a late spawn-animation callback.
			if (State == EnemyState.Dead) return;
			_ai.isStopped = false;
			SetState(EnemyState.Patrol);
		}

		/// <summary>
		/// Subclasses can widen this past attackRange; the base value equals it.
		/// </summary>
		protected virtual float AttackTriggerRange => _stats.attackRange;

		private void Tick()
		{
			// An attack in progress freezes decisions until its animation callback clears the
			// flag.
			if (_isAttacking) return;

			if (_target == null) 
			{
				if (State != EnemyState.Patrol) SetState(EnemyState.Patrol);

				DoPatrol();
				return;
			}

			float dist = Vector3.Distance(transform.position, _target.position);

			if (dist > _detectionRange)   { LoseTarget(); return; }
			bool canAttack = EnemyEventBus.RequestCombatSlot(this, _target.position).atSlot;

			// With a trigger range of 4 and attackRange 2, at 3 units the enemy attacks only if a
			// combat slot is granted, while at 1.5 it attacks regardless; otherwise it chases.
			if (dist <= AttackTriggerRange && (canAttack || dist <= _stats.attackRange))
			{
				SetState(EnemyState.Attack);
				Attack();
			}
			else
			{
				SetState(EnemyState.Chase);
				Chase();
			}
		}

		private void LoseTarget()
		{
			_target = null;
			SetState(EnemyState.Patrol);
			DoPatrol();
		}

		protected void SetState(EnemyState next)
		{
			if (State == next) return;
			State = next;
			OnStateChanged(next);
		}

		protected virtual void OnStateChanged(EnemyState newState) { }

		private void DoPatrol()
		{
			// With no route the enemy stops and turns in place at 30° per second.
			if (_patrolPoints == null || _patrolPoints.Length == 0)
			{
				_ai.isStopped = true;
				transform.Rotate(0f, 30f * Time.deltaTime, 0f);
				return;
			}

			Vector3 waypoint = _patrolPoints[_patrolIndex];
			_ai.isStopped    = false;
			_ai.destination  = waypoint;

			// On reaching a point the index wraps, e.g. with 3 points index 2 goes to 0, and a
			// path search is requested at once for the new destination.
			if (Vector3.Distance(transform.position, waypoint) <= _waypointTolerance)
			{
				_patrolIndex    = (_patrolIndex + 1) % _patrolPoints.Length;
				_ai.destination = _patrolPoints[_patrolIndex];
				_ai.SearchPath();
			}
		}

		private void RefreshTarget()
		{
			var player = PlayerController.Instance;
			if (player == null) return;

			Transform tgt = player.transform;
			float dist   = Vector3.Distance(transform.position, tgt.position);

			// A held target is cleared here only beyond 1.2 times the range, 18 for 15; Tick,
			// which runs right after, also drops it past the plain range.
			if (_target != null)
			{
				if (dist > _detectionRange * 1.2f)
					_target = null;
				return;
			}

			if (dist > _detectionRange) return;
			if (!CanDetectTarget(tgt, dist)) return;

			_target = tgt;
		}

		protected virtual bool CanDetectTarget(Transform candidate, float dist)
		{
			if (!IsInFOV(candidate)) return false;
			if (!HasLineOfSight(candidate)) return false;
			return true;
		}

		protected bool IsInFOV(Transform candidate)
		{
			Vector3 toTarget = candidate.position - transform.position;
			toTarget.y       = 0f;
			// A target straight above or below counts as in view.
			if (toTarget == Vector3.zero) return true;

			return Vector3.Angle(transform.forward.WithY(0f), toTarget.normalized)
			       <= _viewAngle * 0.5f;
		}

		protected bool HasLineOfSight(Transform candidate)
		{
			// Casts from 1.5 units above this enemy to 1 unit above the candidate; sight is clear
			// when nothing is hit or the first hit belongs to the candidate's hierarchy.
			Vector3 eyes    = transform.position + Vector3.up * 1.5f;
			Vector3 tgtHead = candidate.position + Vector3.up * 1.0f;
			Vector3 dir     = (tgtHead - eyes).normalized;
			float   dist    = Vector3.Distance(eyes, tgtHead);

			return !Physics.Raycast(eyes, dir, out var hit, dist, _obstacleMask | _playerMask)
			       || hit.collider.transform.IsChildOf(candidate);
		}

		protected virtual void Chase()
		{
			_ai.isStopped   = false;
			_ai.destination = _target.position;
		}

		/// <summary>
		/// The timer starts at 0, so the first attack fires immediately and later ones wait
		/// attackCooldown.
		/// </summary>
		protected virtual void Attack()
		{
			_ai.isStopped = true;
			_attackTimer -= Time.deltaTime;

			if (_attackTimer > 0f) return;

			_isAttacking = true;
			_attackTimer = _stats.attackCooldown;

			PlayAnim(AnimAttack);
			float animLen = GetAnimLength(AnimAttack);
			// With a 1.2 s clip, damage is checked at 0.6 s.
			StartCoroutine(DealDamageAfter(animLen * 0.5f));
			StartCoroutine(WaitForAnim(AnimAttack, onComplete: () =>
			{
				_isAttacking  = false;
				_ai.isStopped = false;
			}, timeout: 5f));
		}

		private IEnumerator DealDamageAfter(float delay)
		{
			yield return new WaitForSeconds(delay);
			PerformAttack();
		}

		private void PerformAttack()
		{
			var player = PlayerController.Instance;
			// A wind-up still pending when the enemy died deals nothing.
			if (player == null || State == EnemyState.Dead) return;

			// Range is checked again when the hit lands, so a player who stepped away takes no
			// damage.
			if (Vector3.Distance(transform.position, player.transform.position) <= _stats.attackRange)
				player.TakeDamage(_data.damage);
		}

		/// <summary>
		/// Adds a push of 2 units per second away from the target, only when the agent is a
		/// FollowerEntity.
		/// </summary>
		protected virtual void Knockback()
		{
			if (_target == null) return;
			if (_ai is FollowerEntity fe)
				fe.velocity += (transform.position - _target.position).normalized * 2f;
		}

		protected virtual void UpdateAnimator()
		{
			if (_isAttacking) return;
			PlayAnim(_ai.velocity.magnitude > 0.1f ? AnimWalk : AnimIdle);
		}

		public virtual void TakeDamage(float damage)
		{
			if (State == EnemyState.Dead) return;

			float hpBefore = _data.currentHealth;
			_data.TakeDamage(damage);
			Debug.Log($"[EnemyBase] {name}: dmg={damage}, hp {hpBefore} → {_data.currentHealth}");
			EnemyEventBus.RaiseEnemyDamaged(this, damage);
			RandomAudioUtil.PlayRandom(_stats.hitSounds);
			_highlight?.HitFX();

			// A surviving hit always causes knockback.
			if (!_data.IsAlive) Die();
			else                Knockback();
		}

		/// <summary>
		/// The Dead guard makes repeat calls, such as a stuck death after a fatal hit, do nothing.
		/// </summary>
		protected virtual void Die()
		{
			if (State == EnemyState.Dead) return;

			SetState(EnemyState.Dead);
			OnDeath?.Invoke();
			// Each spawn registers its own death handlers, so a pooled enemy's next life starts
			// without the ones of this life.
			OnDeath = null;
			EnemyEventBus.RaiseEnemyDied(this);
			SpawnSouls();
			SpawnDeathVFX();
			GetComponent<LootDropper>()?.TryDropLoot();
			// The short despawn delay lets the spawns and event handlers above run before the
			// object returns to the pool.
			LeanPool.Despawn(gameObject, 0.1f);
		}

		private void SpawnDeathVFX()
		{
			if (_stats.deathVFX == null) return;

			Transform target = _target ?? PlayerController.Instance?.transform;
			Quaternion rot = Quaternion.identity;

			if (target != null)
			{
				Vector3 toTarget = target.position - transform.position;
				toTarget.y = 0f;
				if (toTarget != Vector3.zero)
					rot = Quaternion.LookRotation(toTarget) * Quaternion.Euler(-90f, 0f, 0f);
			}

			var vfx = LeanPool.Spawn(_stats.deathVFX, transform.position + Vector3.up, rot);
			LeanPool.Despawn(vfx, 3f);
		}

		private void SpawnSouls()
		{
			for (int i = 0; i < _soulCount; i++)
			{
				// All souls start from the center of the first child renderer's bounds.
				Vector3 spawnPos = GetComponentInChildren<Renderer>().bounds.center;
				var obj = LeanPool.Spawn(_soulPrefab, spawnPos, Quaternion.identity);
				if (obj.TryGetComponent<SoulPickup>(out var soul))
					soul.SetDelay(i * 0.08f);
			}
		}

		protected virtual void CheckForStuck()
		{
			if (_stuckTimeout <= 0f) return;

			_positionCheckTimer += Time.deltaTime;
			// Samples every 0.5 s rather than every frame.
			if (_positionCheckTimer < 0.5f) return;

			bool moved    = Vector3.Distance(transform.position, _lastPosition) > 0.08f;
			bool isActive = _isAttacking || State == EnemyState.Chase || State == EnemyState.Attack;
			// Stillness adds up only while patrolling; any move over 0.08 units or any chase or
			// attack resets it, so with a 15 s timeout about 30 still samples in a row kill the
			// enemy.
			_stuckTimer   = moved || isActive ? 0f : _stuckTimer + _positionCheckTimer;
			_lastPosition      = transform.position;
			_positionCheckTimer = 0f;

			if (_stuckTimer >= _stuckTimeout)
			{
				Debug.LogWarning($"[EnemyBase] {name} залип ({_stuckTimer:F1}с) → уничтожение", this);
				Die();
				_stuckTimer = 0f;
			}
		}

		private void UpdateFootsteps()
		{
			if (State == EnemyState.Chase)  { TickFootsteps(_chaseStepInterval);  return; }
			if (State == EnemyState.Patrol) { TickFootsteps(_patrolStepInterval); return; }
			// Resetting here makes the first step after resuming sound immediately.
			_stepTimer = 0f;
		}

		private void TickFootsteps(float interval)
		{
			// Standing still pauses the countdown.
			if (_ai.velocity.magnitude < 0.1f) return;
			_stepTimer -= Time.deltaTime;
			if (_stepTimer > 0f) return;
			_stepTimer = interval;

			Transform src = _footstepSource != null ? _footstepSource : transform;
			RandomAudioUtil.PlayRandomAtPoint(_stats.footsteps, src.position);
		}

		protected void PlayAnim(string stateName, float normalizedTime = 0f)
		{
			if (_animator == null || _currentAnim == stateName) return;
			_currentAnim = stateName;
			// Always restarts on layer 0 from normalizedTime, which defaults to the clip's start.
			_animator.Play(stateName, 0, normalizedTime);
		}

		protected IEnumerator WaitForAnim(string stateName, System.Action onComplete, float timeout = 5f)
		{
			// Waits one frame so the Play call has taken effect before the state is read.
			yield return null;

			float elapsed = 0f;
			// Phase one waits to enter the state and phase two for normalizedTime to reach 1; each
			// has its own timeout, so the callback can take up to twice the timeout, 10 s for 5.
			yield return new WaitUntil(() =>
			{
				elapsed += Time.deltaTime;
				return _animator.GetCurrentAnimatorStateInfo(0).IsName(stateName) || elapsed >= timeout;
			});

			elapsed = 0f;
			yield return new WaitUntil(() =>
			{
				elapsed += Time.deltaTime;
				var info = _animator.GetCurrentAnimatorStateInfo(0);
				return (info.IsName(stateName) && info.normalizedTime >= 1f) || elapsed >= timeout;
			});

			onComplete?.Invoke();
		}

		protected float GetAnimLength(string stateName)
		{
			// Matches clip names against the state name and falls back to 0.5 s when none matches.
			foreach (var clip in _animator.runtimeAnimatorController.animationClips)
				if (clip.name == stateName) return clip.length;
			return 0.5f;
		}

		public virtual void ApplyExplosionKnockback(Vector3 force)
		{
			if (State == EnemyState.Dead) return;
			StartCoroutine(KnockbackRoutine(force));
		}

		private IEnumerator KnockbackRoutine(Vector3 force)
		{
			if (State == EnemyState.Dead) yield break;

			_ai.isStopped = false;
			// Replaces the velocity outright, unlike Knockback, which adds to it.
			if (_ai is FollowerEntity fe)
				fe.velocity = force;

			yield return new WaitForSeconds(0.4f);
		}
	}
}
