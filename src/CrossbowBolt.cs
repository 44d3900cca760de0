/*
 * Player crossbow bolt that flies straight at a set speed, damages enemies and boss totems it
 * hits, and can pass through several of them according to the player's piercing count.
 */
using Lean.Pool;
using UnityEngine;

namespace TheRebirthKnight
{
    public class CrossbowBolt : AmmoBase
    {
        [Header("Crossbow")]
        [SerializeField]
        private float _speed = 50f;

        private float _damage;
        private int _piercingLeft;

        public void Init(float damage, float speed, float maxRange)
        {
            _damage = damage;
            _speed = speed;
            _maxRange = maxRange;

            _hitLayers = LayerMask.GetMask("Enemy", "Default");

            // Falls back to 0 piercing when there is no player manager or current data.
            _piercingLeft = PlayerManager.Instance?.Current?.piercingCount ?? 0;

            Init(transform.position);
        }

        protected override void Move()
        {
            transform.position += transform.forward * (_speed * Time.deltaTime);
        }

        protected override void OnHit(RaycastHit hit)
        {
            var enemy = hit.collider.GetComponentInParent<EnemyBase>();
            var totem = hit.collider.GetComponentInParent<BossTotem>();
            bool isTargetHit = enemy != null || totem != null;

            enemy?.TakeDamage(_damage);
            totem?.TakeDamage(_damage);

            // Each target hit uses one pierce and lets the bolt fly on. E.g. with piercing 2, the
            // third enemy or any non-target hit ends the bolt through the base handling.
            if (isTargetHit && _piercingLeft > 0)
            {
                _piercingLeft--;
                return;
            }
            base.OnHit(hit);
        }
    }
}
