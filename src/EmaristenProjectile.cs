/*
 * Moves a pooled projectile straight along its forward axis and, each frame, sphere-casts exactly
 * the distance it is about to travel. The first target or obstacle hit ends its flight with a hit
 * effect and a return to the pool, dealing damage only when the struck layer is in the target
 * mask. Init must be called on each spawn to set damage, the target mask and a fresh lifetime
 * timer.
 */
using Lean.Pool;
using UnityEngine;

namespace TheRebirthKnight
{
    [RequireComponent(typeof(Collider))]
    public class EmaristenProjectile : MonoBehaviour, IProjectile
    {
        [Header("Полёт")]
        [SerializeField] private float _speed = 12f;
        [SerializeField] private float _lifetime = 4f;
        /// <summary>
        /// Bit value 1 selects layer 0 only.
        /// </summary>
        [SerializeField] private LayerMask _obstacleMask = 1;
        [SerializeField] private float _sphereRadius = 0.1f;

        [Header("Эффекты")]
        [SerializeField] private GameObject _hitVFX;

        private float _damage;
        private LayerMask _targetMask;
        private float _timer;

        /// <summary>
        /// Resetting the timer here is what gives a reused pooled instance its full lifetime again.
        /// </summary>
        public void Init(float damage, LayerMask targetMask)
        {
            _damage      = damage;
            _targetMask  = targetMask;
            _timer       = 0f;
        }

        private void Update()
        {
            // At speed 12 and a 0.02 s frame, the cast and move cover 0.24 units.
            float step = _speed * Time.deltaTime;
            Vector3 dir = transform.forward;

            // Ищем препятствия И игрока одним лучом
            LayerMask combinedMask = _targetMask | _obstacleMask;

            if (Physics.SphereCast(transform.position, _sphereRadius, dir, out RaycastHit hit,
                                   step, combinedMask))
            {
                // Попали в игрока?
                if ((_targetMask.value & (1 << hit.collider.gameObject.layer)) != 0)
                {
                    if (hit.collider.TryGetComponent(out PlayerController player))
                        player.TakeDamage(_damage);
                }

                SpawnHitVFX();
                LeanPool.Despawn(gameObject);
                return;
            }

            // Only moves when nothing was hit within this frame's step, so it cannot pass through
            // a surface.
            transform.position += dir * step;

            _timer += Time.deltaTime;
            if (_timer >= _lifetime)
                LeanPool.Despawn(gameObject);
        }

        private void SpawnHitVFX()
        {
            if (_hitVFX == null) return;
            LeanPool.Spawn(_hitVFX, transform.position, Quaternion.identity);
        }
    }
}
