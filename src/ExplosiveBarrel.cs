/*
 * Pooled physics barrel that explodes when it hits anything other than a player, an enemy or
 * another barrel, or once it has dropped more than one unit below its spawn height and almost
 * stopped. The explosion damages and knocks back each player and enemy within the stats radius,
 * spawns the VFX, raises a sound event, then returns the barrel to the pool. Neither trigger fires
 * until Init has supplied stats.
 */
using Lean.Pool;
using UnityEngine;
using System.Collections.Generic;

namespace TheRebirthKnight
{
    [RequireComponent(typeof(Rigidbody))]
    public class ExplosiveBarrel : MonoBehaviour, IExplosive
    {
        private BarrelTrapSO _stats;
        private Rigidbody    _rb;
        private bool         _exploded;
        private float        _spawnY;

        private void Awake() => _rb = GetComponent<Rigidbody>();

        /// <summary>
        /// Pooled instances are reused, so every enable resets the exploded flag, the physics state
        /// and the reference height for the fall check.
        /// </summary>
        private void OnEnable()
        {
            _exploded = false;
            _rb.isKinematic    = false;
            _rb.linearVelocity = Vector3.zero;
            _rb.angularVelocity    = Vector3.zero;
            _spawnY = transform.position.y;
        }

        public void Init(BarrelTrapSO stats) => _stats = stats;

        // ── Триггер взрыва ─────────────────────────────────────────────────────

        private void OnCollisionEnter(Collision collision)
        {
            // Collisions are ignored until Init has supplied stats.
            if (_exploded || _stats == null) return;

            // Игнорируем игрока и врагов
            if (collision.gameObject.TryGetComponent<PlayerController>(out _)) return;
            if (collision.gameObject.TryGetComponent<EnemyBase>(out _))         return;

            // Игнорируем другие бочки
            if (collision.gameObject.TryGetComponent<ExplosiveBarrel>(out _))   return;

            Explode();
        }

        private void Update()
        {
            if (_exploded || _stats == null || _rb.isKinematic) return;

            // Упала с края — взрываемся
            bool fellOffEdge = transform.position.y < _spawnY - 1f;
            // For a barrel spawned at y 5, this fires only once it is below y 4 and moving slower
            // than 0.3 units per second.
            bool stopped     = _rb.linearVelocity.magnitude < 0.3f;

            if (fellOffEdge && stopped) Explode();
        }

        // ── Взрыв ──────────────────────────────────────────────────────────────

        public void Explode()
        {
            if (_exploded) return;
            // Setting the flag first makes any repeated call, from a collision or another
            // explosive, return early, and freezing the body holds the barrel in place.
            _exploded = true;

            _rb.isKinematic = true;

            Vector3 center = transform.position;
            DamagePlayersInRadius(center);
            DamageEnemiesInRadius(center);

            if (_stats.explosionVFX != null)
                LeanPool.Spawn(_stats.explosionVFX, center, Quaternion.identity);

            TrapEventBus.RaisePlaySFXAtPoint(_stats.explosionSound, center, 1f);

            LeanPool.Despawn(gameObject, 0f);
        }

        private void DamagePlayersInRadius(Vector3 center)
        {
            Collider[] hits = Physics.OverlapSphere(center, _stats.explosionRadius, _stats.playerMask);
            // One player can own several colliders, so the parents are collected into a set and
            // each player is hit once.
            var damaged = new HashSet<PlayerController>();

            foreach (var hit in hits)
            {
                var player = hit.GetComponentInParent<PlayerController>();
                if (player != null) damaged.Add(player);
            }

            foreach (var player in damaged)
            {
                player.TakeDamage(_stats.damage);
                Vector3 dir = (player.transform.position - center).normalized;
                // Knockback points away from the centre and adds an upward part half as strong: a
                // force of 10 gives 10 along the direction plus 5 upward.
                Vector3 knockback = dir * _stats.knockbackForce + Vector3.up * (_stats.knockbackForce * 0.5f);
                player.ApplyKnockback(knockback);
            }
        }

        private void DamageEnemiesInRadius(Vector3 center)
        {
            Collider[] hits = Physics.OverlapSphere(center, _stats.explosionRadius, _stats.enemyMask);
            var damaged = new HashSet<EnemyBase>();

            foreach (var hit in hits)
            {
                var enemy = hit.GetComponentInParent<EnemyBase>();
                if (enemy != null) damaged.Add(enemy);
            }

            foreach (var enemy in damaged)
            {
                Vector3 dir = (enemy.transform.position - center).normalized;
                Vector3 knockback = dir * _stats.knockbackForce + Vector3.up * (_stats.knockbackForce * 0.5f);
                enemy.TakeDamage(_stats.damage);
                enemy.ApplyExplosionKnockback(knockback);
            }
        }
    }
}
