/*
 * Enemy arrow that flies straight at a fixed speed and damages the player on hit. Its hit
 * detection matches the boss projectile, but its effects are taken from and returned to the
 * LeanPool pool instead of created and destroyed. Init must run after spawning to set damage,
 * build the hit mask from the target and obstacle layers, and start the muzzle and flight effects.
 * Move advances the arrow, and CheckCollision sweeps a sphere along its heading from the previous
 * position. A hit snaps the arrow to the surface and goes through OnHit.
 */
using Lean.Pool;
using UnityEngine;

namespace TheRebirthKnight
{
    public class EnemyArrow : AmmoBase, IProjectile
    {
        [Header("Arrow")]
        [SerializeField]
        private float _speed = 20f;

        [Header("Коллизия")]
        [SerializeField]
        private float _colliderRadius = 0.1f;
        [SerializeField]
        private float _collideOffset = 0.05f;
        [SerializeField]
        private LayerMask _obstacleMask = 1;

        [Header("VFX")]
        [SerializeField]
        private GameObject _projectileParticle;
        [SerializeField]
        private GameObject _muzzleParticle;
        [SerializeField]
        private GameObject _impactParticle;

        private float _damage;
        private LayerMask _targetMask;
        private GameObject _spawnedProjectileVFX;

        public void Init(float damage, LayerMask targetMask)
        {
            _damage = damage;
            _targetMask = targetMask;
            // Obstacle layers are added to the target layers so walls and floor stop the arrow as
            // well.
            _hitLayers = targetMask | _obstacleMask;

            Init(transform.position);

            SpawnMuzzleVFX();
            SpawnProjectileVFX();
        }

        protected override void Move()
        {
            transform.position += transform.forward * (_speed * Time.deltaTime);
        }

        protected override void CheckCollision()
        {
            float distance = _speed * Time.deltaTime;
            Vector3 dir = transform.forward;

            // The cast reaches one step plus the sphere radius, e.g. 20 * 0.016 + 0.1 ≈ 0.42 units
            // at 60 fps.
            if (Physics.SphereCast(_previousPosition, _colliderRadius, dir,
                out RaycastHit hit, distance + _colliderRadius, _hitLayers, QueryTriggerInteraction.Ignore))
            {
                transform.position = hit.point + hit.normal * _collideOffset;
                OnHit(hit);
            }
        }

        protected override void OnHit(RaycastHit hit)
        {
            // Only layers in the target mask deal damage; obstacle hits still get the impact
            // effect and end the arrow.
            if (((1 << hit.collider.gameObject.layer) & _targetMask.value) != 0)
            {
                var player = hit.collider.GetComponentInParent<PlayerController>();
                player?.TakeDamage(_damage);
            }

            SpawnImpactVFX(hit);
            DetachProjectileVFX();
            base.OnHit(hit);
        }

        private void SpawnMuzzleVFX()
        {
            if (_muzzleParticle == null) return;
            var go = LeanPool.Spawn(_muzzleParticle, transform.position, transform.rotation);
            LeanPool.Despawn(go, 1.5f);
        }

        private void SpawnProjectileVFX()
        {
            if (_projectileParticle == null) return;
            _spawnedProjectileVFX = LeanPool.Spawn(_projectileParticle, transform.position, transform.rotation);
            // Parented so the flight effect travels with the arrow.
            _spawnedProjectileVFX.transform.SetParent(transform);
        }

        private void SpawnImpactVFX(RaycastHit hit)
        {
            if (_impactParticle == null) return;
            var rotation = Quaternion.FromToRotation(Vector3.up, hit.normal);
            var go = LeanPool.Spawn(_impactParticle, hit.point, rotation);
            LeanPool.Despawn(go, 5f);
        }

        private void DetachProjectileVFX()
        {
            if (_spawnedProjectileVFX == null) return;

            _spawnedProjectileVFX.transform.SetParent(null);
            // Released from the arrow and returned to the pool after 3 s. Trail particle systems
            // inside are split off and returned on their own 2 s timer.
            LeanPool.Despawn(_spawnedProjectileVFX, 3f);

            foreach (var ps in _spawnedProjectileVFX.GetComponentsInChildren<ParticleSystem>())
            {
                if (ps.gameObject.name.Contains("Trail"))
                {
                    ps.transform.SetParent(null);
                    LeanPool.Despawn(ps.gameObject, 2f);
                }
            }
        }
    }
}
