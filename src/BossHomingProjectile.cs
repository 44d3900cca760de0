/*
 * Boss projectile that steers toward the player for a set time, then flies straight and speeds up
 * until it hits something or its lifetime runs out. Init must be called after spawning. It resets
 * timers, speed and homing, picks the player as the target, builds the hit mask from the target
 * and obstacle layers, and spawns the muzzle and flight effects. Move advances homing and speed,
 * and CheckCollision sweeps a sphere along the heading. A real hit and the lifetime timeout both
 * end through the same path: spawn the impact effect, detach the flight effect, then run the base
 * hit handling.
 */
using UnityEngine;

namespace TheRebirthKnight
{
    public class BossHomingProjectile : AmmoBase, IProjectile
    {
        [Tooltip("Сколько секунд снаряд будет следовать за целью перед переходом в прямой полёт.")]
        [SerializeField]
        private float _followDuration = 5f;

        [Tooltip("Скорость поворота снаряда к цели. Чем выше значение, тем резче наводка.")]
        [SerializeField]
        private float _turnSpeed = 5f;

        [Header("Movement")]
        [Tooltip("Начальная скорость снаряда сразу после выстрела.")]
        [SerializeField]
        private float _startSpeed = 5f;
        [Tooltip("Максимальная скорость, до которой снаряд может разогнаться после фазы наведения.")]
        [SerializeField]
        private float _maxSpeed = 30f;
        [Tooltip("Ускорение снаряда после завершения наведения, в единицах скорости в секунду.")]
        [SerializeField]
        private float _acceleration = 10f;
        [Tooltip("Максимальное время жизни снаряда. Если он ни во что не попадёт, то уничтожится или взорвётся по таймеру.")]
        [SerializeField]
        private float _lifeTime = 15f;

        [Header("Коллизия")]
        [Tooltip("Радиус SphereCast для проверки столкновений. Чем больше значение, тем надёжнее попадания на высокой скорости.")]
        [SerializeField]
        private float _colliderRadius = 0.2f;
        [Tooltip("Небольшое смещение точки остановки от поверхности после попадания, чтобы снаряд не проваливался в коллайдер.")]
        [SerializeField]
        private float _collideOffset = 0.05f;
        [Tooltip("Маска слоёв препятствий, в которые снаряд должен врезаться, например стены, пол и окружение.")]
        [SerializeField]
        private LayerMask _obstacleMask = 1;

        [Header("VFX")]
        [Tooltip("Постоянный визуальный эффект снаряда в полёте, например след, дым или магическое свечение.")]
        [SerializeField]
        private GameObject _projectileParticle;
        [Tooltip("Эффект появления снаряда в момент выстрела.")]
        [SerializeField]
        private GameObject _muzzleParticle;
        [Tooltip("Эффект взрыва или удара при столкновении с целью или препятствием.")]
        [SerializeField]
        private GameObject _impactParticle;

        private float _damage;
        private LayerMask _targetMask;

        private GameObject _spawnedProjectileVFX;

        /// <summary>
        /// Cleared once when the follow timer runs out; only Init sets it back to true.
        /// </summary>
        private bool _following = true;

        /// <summary>
        /// Taken from the player singleton in Init. With no player it stays null, so the projectile
        /// never turns, keeps _following true and never accelerates past _startSpeed.
        /// </summary>
        private Transform _target;
        private float _currentSpeed;
        private float _followTimer;
        private float _lifeTimer;

        /// <summary>
        /// Resets every per-flight field, so a reused instance starts from the same state as a
        /// fresh one. Obstacle layers are added to the hit mask so walls stop the projectile too.
        /// </summary>
        public void Init(float damage, LayerMask targetMask)
        {
            _damage = damage;
            _targetMask = targetMask;
            _hitLayers = targetMask | _obstacleMask;
            _target = PlayerController.Instance?.transform;
            _currentSpeed = _startSpeed;
            _followTimer = _followDuration;
            _lifeTimer = 0f;
            _following = true;

            Init(transform.position);

            SpawnMuzzleVFX();
            SpawnProjectileVFX();
        }

        protected override void Move()
        {
            float dt = Time.deltaTime;
            _lifeTimer += dt;
            // Timeout is checked before any movement, so the frame that reaches _lifeTime only
            // explodes in place.
            if (_lifeTimer >= _lifeTime)
            {
                SelfExplode();
                return;
            }

            if (_following && _target != null)
            {
                // With the defaults the projectile tracks for 5 s, then accelerates from 5 to 30
                // at 10 per second, reaching top speed 2.5 s later.
                _followTimer -= dt;
                if (_followTimer <= 0f)
                {
                    _following = false;
                }
                else
                {
                    Vector3 dirToTarget = (_target.position - transform.position).normalized;
                    Quaternion targetRot = Quaternion.LookRotation(dirToTarget, Vector3.up);
                    // Slerp with factor _turnSpeed * dt closes a share of the remaining angle each
                    // frame, e.g. 5 * 0.016 = 0.08 at 60 fps, so the turn eases in rather than
                    // snapping.
                    transform.rotation = Quaternion.Slerp(transform.rotation, targetRot, _turnSpeed * dt);
                }
            }
            // A separate check rather than an else, so acceleration already starts on the frame
            // the timer expires.
            if (!_following)
            {
                _currentSpeed = Mathf.MoveTowards(_currentSpeed, _maxSpeed, _acceleration * dt);
            }

            transform.position += transform.forward * (_currentSpeed * dt);
        }

        protected override void CheckCollision()
        {
            // The sweep covers this frame's step plus the sphere radius, e.g. at 30 units/s and 60
            // fps the cast spans 0.5 + 0.2 = 0.7.
            float distance = _currentSpeed * Time.deltaTime;
            Vector3 dir = transform.forward;

            if (Physics.SphereCast(_previousPosition, _colliderRadius, dir,
                out RaycastHit hit, distance + _colliderRadius, _hitLayers, QueryTriggerInteraction.Ignore))
            {
                // Moves the projectile back to the surface, lifted along the normal by
                // _collideOffset, so it ends on the wall instead of wherever Move left it.
                transform.position = hit.point + hit.normal * _collideOffset;
                OnHit(hit);
            }
        }

        protected override void OnHit(RaycastHit hit)
        {
            // Turns the collider's layer into a bit (layer 8 gives 256) and tests it against the
            // target mask. Obstacle hits skip damage but still get the impact effect.
            if (((1 << hit.collider.gameObject.layer) & _targetMask.value) != 0)
            {
                var player = hit.collider.GetComponentInParent<PlayerController>();
                player?.TakeDamage(_damage);
            }

            SpawnImpactVFX(hit);
            DetachProjectileVFX();
            base.OnHit(hit);
        }

        private void SelfExplode()
        {
            // Built only to feed the impact path: the point is where the projectile stands, and an
            // up normal keeps the impact effect upright.
            var fakeHit = new RaycastHit
            {
                point = transform.position,
                normal = Vector3.up
            };

            SpawnImpactVFX(fakeHit);
            DetachProjectileVFX();
            base.OnHit(fakeHit);
        }

        private void SpawnMuzzleVFX()
        {
            if (_muzzleParticle == null) return;

            var go = Instantiate(_muzzleParticle, transform.position, transform.rotation);
            // The muzzle effect is not parented, so it stays at the firing point and is destroyed
            // after 1.5 s.
            Destroy(go, 1.5f);
        }

        private void SpawnProjectileVFX()
        {
            if (_projectileParticle == null) return;

            _spawnedProjectileVFX = Instantiate(_projectileParticle, transform.position, transform.rotation);
            // Parented so the flight effect follows the projectile until DetachProjectileVFX
            // releases it.
            _spawnedProjectileVFX.transform.SetParent(transform);
        }

        private void SpawnImpactVFX(RaycastHit hit)
        {
            if (_impactParticle == null) return;

            // Turns the effect's up axis onto the surface normal, so it faces out of walls and
            // floors.
            var rotation = Quaternion.FromToRotation(Vector3.up, hit.normal);
            var go = Instantiate(_impactParticle, hit.point, rotation);
            Destroy(go, 5f);
        }

        private void DetachProjectileVFX()
        {
            if (_spawnedProjectileVFX == null) return;

            // Unparented before the projectile ends, so the effect lingers 3 s at the end point
            // instead of vanishing with it.
            _spawnedProjectileVFX.transform.SetParent(null);
            Destroy(_spawnedProjectileVFX, 3f);

            foreach (var ps in _spawnedProjectileVFX.GetComponentsInChildren<ParticleSystem>())
            {
                // Particle systems whose object name contains Trail are split off again and get
                // their own shorter 2 s timer.
                if (ps.gameObject.name.Contains("Trail"))
                {
                    ps.transform.SetParent(null);
                    Destroy(ps.gameObject, 2f);
                }
            }
        }
    }
}
