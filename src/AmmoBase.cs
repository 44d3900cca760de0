/*
 * Base for pooled projectiles that move themselves each frame and find hits by raycasting along
 * the segment they just travelled. Init arms the projectile. Update then stores the old position,
 * lets the subclass Move, casts a ray from the old position to the new one, and checks range last.
 * A hit sticks the object to the surface and hands it back to LeanPool, so either a hit or leaving
 * range ends its flight.
 */
using UnityEngine;
using Lean.Pool;

namespace TheRebirthKnight
{
    public abstract class AmmoBase : MonoBehaviour
    {
        [Header("Ammo")]
        [SerializeField] protected float _maxRange = 100f;
        /// <summary>
        /// ~0 sets every bit, so by default the raycast tests all layers.
        /// </summary>
        [SerializeField] protected LayerMask _hitLayers = ~0;

        protected bool _isActive;
        protected bool _isStuck;
        protected Vector3 _startPosition;
        protected Vector3 _previousPosition;

        /// <summary>
        /// Must run each time the object comes out of the pool, because it clears the stuck flag
        /// and measures range from the new start point.
        /// </summary>
        public virtual void Init(Vector3 startPos)
        {
            _isActive = true;
            _isStuck = false;
            _startPosition = startPos;
            _previousPosition = startPos;
            gameObject.SetActive(true);
        }

        protected virtual void Update()
        {
            if (!_isActive || _isStuck) return;
            // This is recorded before Move so CheckCollision sweeps the whole step. A fast bolt
            // that passes a thin collider within one frame is still caught.
            _previousPosition = transform.position;
            Move();
            CheckCollision();
            CheckRange();
        }

        protected abstract void Move();

        protected virtual void CheckCollision()
        {
            Vector3 rayOrigin = _previousPosition;
            Vector3 delta = transform.position - rayOrigin;
            float dist = delta.magnitude;

            if (Physics.Raycast(rayOrigin, delta.normalized, out RaycastHit hit, dist,
                    _hitLayers, QueryTriggerInteraction.Ignore))
            {
                OnHit(hit);
            }
        }

        protected virtual void CheckRange()
        {
            // Measured as a straight line from the start point, not as path length. A bolt that hit
            // this frame has already been despawned by OnHit.
            if (_isActive && Vector3.Distance(_startPosition, transform.position) >= _maxRange)
                LeanPool.Despawn(gameObject);
        }

        protected virtual void OnHit(RaycastHit hit)
        {
            _isActive = false;
            _isStuck = true;
            transform.position = hit.point;

            // Прилипание к поверхности — сохраняем мировой поворот вручную
            Quaternion worldRot = transform.rotation;
            transform.SetParent(hit.transform, true);
            transform.rotation = worldRot;

            LeanPool.Despawn(gameObject);
        }
    }
}
