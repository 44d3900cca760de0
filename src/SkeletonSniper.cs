/*
 * Ranged enemy that keeps a firing distance from its target, flees when the target comes too
 * close, and fires a bolt after a visible aiming phase. Chase and Attack override EnemyBase; both
 * refuse to act while aiming or repositioning, and either can start PanicReposition. A shot runs
 * as SniperShotRoutine, which draws the aim line through AimRoutine. It fires only if a raycast
 * still reaches the target, then clears _isAiming and _isAttacking.
 */
using System.Collections;
using UnityEngine;

namespace TheRebirthKnight
  {
    public class SkeletonSniper : EnemyBase
    {
      [Header("Стрельба")]
      [SerializeField] private GameObject _boltPrefab;
      [SerializeField] private Transform _shootPoint;

      [Header("Прицеливание")]
      [SerializeField] private float _aimDuration = 2.5f;
      [SerializeField] private float _aimLineWidth = 0.03f;
      [SerializeField] private Color _aimColorStart = new Color(1f, 0.3f, 0f, 0.3f);
      [SerializeField] private Color _aimColorEnd = new Color(1f, 0f, 0f, 1f);

      [Header("Позиционирование")]
      [SerializeField] private float _preferredRange = 20f;
      [SerializeField] private float _marginRange = 2f;
      [SerializeField] private float _panicRange = 7f;
      [SerializeField] private float _repositionRadius = 15f;
      [SerializeField] private float _repositionSpeed = 6f;

      private bool _isAiming;
      private bool _isPanicking;
      private bool _isRepositioning;
      private float _baseSpeed;
      private LineRenderer _aimLine;

      protected override string AnimAttack => "Shoot";
      /// <summary>
      /// With the defaults this is 22 units, the top of the 18 to 22 band in which Chase stands
      /// still.
      /// </summary>
      protected override float AttackTriggerRange => _preferredRange + _marginRange;

      protected override void OnEnable()
      {
        base.OnEnable();
        // Flags are reset on each enable so a routine cut short earlier cannot leave the sniper
        // stuck aiming or fleeing.
        _baseSpeed = _data.moveSpeed;
        _isAiming = false;
        _isPanicking = false;
        _isRepositioning = false;
        SetupAimLine();
      }

      private void SetupAimLine()
      {
        if (!TryGetComponent(out _aimLine))
          _aimLine = gameObject.AddComponent<LineRenderer>();

        _aimLine.positionCount = 2;
        _aimLine.startWidth = _aimLineWidth;
        _aimLine.endWidth = _aimLineWidth;
        _aimLine.enabled = false;
        _aimLine.material = new Material(Shader.Find("Sprites/Default"));
      }

      protected override bool CanDetectTarget(Transform candidate, float dist)
        => HasLineOfSight(candidate);

      protected override void Chase()
      {
        if (_isRepositioning || _isAiming || _target == null) return;

        float dist = Vector3.Distance(transform.position, _target.position);

        if (dist < _panicRange)
        {
          StartCoroutine(PanicReposition());
          return;
        }

        if (dist >= _preferredRange - _marginRange)
        {
          _ai.isStopped = true;
          FaceTarget();
          return;
        }

        Vector3 awayDirection = (transform.position - _target.position).normalized;
        // Example: at 12 units with the defaults, the point lies 8 units further along the away
        // direction, 20 from the target.
        Vector3 retreatPoint = transform.position + awayDirection * (_preferredRange - dist);

        _ai.isStopped = false;
        _ai.maxSpeed = _baseSpeed;
        _ai.destination = retreatPoint;
      }

      protected override void Attack()
      {
        if (_isAiming || _isRepositioning || _isPanicking || _target == null) return;

        if (Vector3.Distance(transform.position, _target.position) < _panicRange)
        {
          StartCoroutine(PanicReposition());
          return;
        }

        _ai.isStopped = true;
        FaceTarget();

        // The cooldown only counts down on frames when Attack reaches this line, not while aiming,
        // fleeing or too close.
        _attackTimer -= Time.deltaTime;
        if (_attackTimer > 0f) return;

        _isAttacking = true;
        _attackTimer = _stats.attackCooldown;
        StartCoroutine(SniperShotRoutine());
      }

      private IEnumerator SniperShotRoutine()
      {
        _isAiming = true;
        PlayAnim(AnimAttack, 0f);

        yield return StartCoroutine(AimRoutine());

        // The target may have moved behind cover during the aim; then no bolt is fired, but the
        // cooldown is already spent.
        if (_target != null && HasLineOfSightToTarget())
          FireBolt();

        HideAimLine();
        _isAiming = false;
        _isAttacking = false;
      }

      private IEnumerator AimRoutine()
      {
        Transform origin = _shootPoint != null ? _shootPoint : transform;
        _aimLine.enabled = true;
        // The last aim's pulse may have left another width.
        _aimLine.startWidth = _aimLineWidth;
        _aimLine.endWidth = _aimLineWidth;

        for (float t = 0f; t < _aimDuration; t += Time.deltaTime)
        {
          if (_target == null) break;

          // Aims at the collider's bounds centre, or 0.9 units above the pivot when the target has
          // none; FireBolt repeats this choice.
          Collider targetCol = _target.GetComponent<Collider>();
          Vector3 aimPoint = targetCol != null
            ? targetCol.bounds.center
            : _target.position + Vector3.up * 0.9f;

          _aimLine.SetPosition(0, origin.position);
          _aimLine.SetPosition(1, aimPoint);

          float progress = t / _aimDuration;
          Color current = Color.Lerp(_aimColorStart, _aimColorEnd, progress);
          _aimLine.startColor = current;
          _aimLine.endColor = current;

          // Past 75 percent of the aim (1.875 seconds with the defaults), the width oscillates by
          // 0.01 around _aimLineWidth as a warning before the shot.
          if (progress > 0.75f)
          {
            float pulse = Mathf.Sin(Time.time * 20f) * 0.01f + _aimLineWidth;
            _aimLine.startWidth = pulse;
            _aimLine.endWidth = pulse;
          }

          FaceTarget();
          yield return null;
        }
      }

      private void FireBolt()
      {
        if (_boltPrefab == null || _target == null) return;

        Transform origin = _shootPoint != null ? _shootPoint : transform;

        Collider targetCol = _target.GetComponent<Collider>();
        Vector3 aimPoint = targetCol != null
          ? targetCol.bounds.center
          : _target.position + Vector3.up * 0.9f;

        Vector3 direction = (aimPoint - origin.position).normalized;

        GameObject spawned = Lean.Pool.LeanPool.Spawn(
          _boltPrefab,
          origin.position,
          Quaternion.LookRotation(direction)
        );

        // Damage and the player mask are passed only if the spawned prefab has an IProjectile
        // component.
        if (spawned.TryGetComponent(out IProjectile proj))
          proj.Init(_data.damage, _playerMask);
      }

      private void HideAimLine()
      {
        if (_aimLine != null)
          _aimLine.enabled = false;
      }

      private IEnumerator PanicReposition()
      {
        // The guard stops Chase and Attack, which can both call this, from running two flights at
        // once.
        if (_isPanicking) yield break;
        _isPanicking = true;
        _isRepositioning = true;
        _isAiming = false;
        HideAimLine();

        _ai.isStopped = false;
        _ai.maxSpeed = _repositionSpeed;
        _ai.destination = FindRepositionPoint();

        // The flight ends when the target is gone, the sniper is 18 units away, or the agent
        // reports it reached its destination.
        yield return new WaitUntil(() =>
          _target == null
          || Vector3.Distance(transform.position, _target.position)
             >= _preferredRange - _marginRange
          || _ai.reachedDestination
        );

        _isRepositioning = false;
        _isPanicking = false;
        _ai.maxSpeed = _baseSpeed;
      }

      private Vector3 FindRepositionPoint()
      {
        if (_target == null)
          return transform.position;

        Vector3 awayDir = (transform.position - _target.position).normalized;
        float randomAngle = Random.Range(-60f, 60f);
        // A random point on a 15-unit circle around the target, within 60 degrees of the away
        // direction. At 15 units it is still inside the 18-unit hold distance, so after arriving
        // Chase backs off further.
        Vector3 rotated = Quaternion.Euler(0f, randomAngle, 0f) * awayDir;
        return _target.position + rotated * _repositionRadius;
      }

      private bool HasLineOfSightToTarget()
      {
        if (_target == null) return false;

        Vector3 eyePos = transform.position + Vector3.up;
        Vector3 dir = (_target.position - eyePos).normalized;

        // The ray starts one unit above the pivot and aims at the target's pivot. No hit within
        // _detectionRange counts as a clear line, and a hit counts only if it belongs to the
        // target's hierarchy.
        if (!Physics.Raycast(eyePos, dir, out RaycastHit hit,
            _detectionRange, _obstacleMask | _playerMask))
          return true;

        return hit.collider.transform.IsChildOf(_target);
      }

      private void FaceTarget()
      {
        if (_target == null) return;

        Vector3 dir = (_target.position - transform.position).normalized;
        dir.y = 0f;
        if (dir == Vector3.zero) return;

        // Only yaw changes. A blend factor of deltaTime times 10 closes about a sixth of the
        // remaining angle per frame at 60 fps.
        transform.rotation = Quaternion.Slerp(
          transform.rotation,
          Quaternion.LookRotation(dir),
          Time.deltaTime * 10f
        );
      }

      private void OnDisable()
      {
        HideAimLine();
        _animator.speed = 1f;
      }
    }
  }
