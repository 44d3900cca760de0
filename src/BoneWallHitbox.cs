/*
 * Deals damage to the player when particles from the attached particle system collide with an
 * object on a player layer, counting at most one hit per cooldown window.
 */
using UnityEngine;

namespace TheRebirthKnight {

    [RequireComponent(typeof(ParticleSystem))]
    public class BoneWallHitbox : MonoBehaviour
    {
        [SerializeField] private LayerMask _playerMask;
        
        private float _damage;
        private float _hitCooldown = 0.5f;
        private float _nextHitTime;
        

        /// <summary>
        /// Until this runs, damage stays 0 and the mask keeps its inspector value.
        /// </summary>
        public void Init(float damage, LayerMask playerMask) {
            _damage = damage;
            _playerMask = playerMask;
        }

        private void OnParticleCollision(GameObject other)
        {
            // Tests the bit for the hit object's layer; layer 8, for example, checks 1 << 8 = 256.
            if ((_playerMask.value & (1 << other.layer)) == 0)
                return;
            // Many particles hit over consecutive frames; one hit per cooldown counts.
            if (Time.time < _nextHitTime)
                return;
            _nextHitTime = Time.time + _hitCooldown;

            if (PlayerController.Instance != null)
                PlayerController.Instance.TakeDamage(_damage);
        }
    }
}
