using System;
using UnityEngine;

namespace TheRebirthKnight
{
    /// <summary>
    /// Pulls a pickup toward its target once the target comes within _radius. The pull then
    /// keeps going, speeding up from _startSpeed to _maxSpeed, until Reset.
    /// </summary>
    [Serializable]
    public class PickupMagnet
    {
        [Header("Притяжение")]
        [SerializeField] private float _radius = 4f;
        [SerializeField] private float _startSpeed = 2f;
        [SerializeField] private float _acceleration = 25f;
        [SerializeField] private float _maxSpeed = 18f;

        private Transform _target;
        private bool _isPulling;
        private float _speed;

        public void SetTarget(Transform target)
        {
            _target = target;
        }

        /// <summary>
        /// Stops a pull in progress. The target is kept.
        /// </summary>
        public void Reset()
        {
            _isPulling = false;
            _speed = 0f;
        }

        /// <summary>
        /// Does nothing without a target or while the collider is off (during the drop arc).
        /// </summary>
        public void Tick(Transform self, Collider collider)
        {
            if (_target == null || !collider.enabled)
            {
                return;
            }

            Vector3 targetPos = _target.position;

            if (!_isPulling)
            {
                if ((targetPos - self.position).sqrMagnitude > _radius * _radius)
                {
                    return;
                }

                _isPulling = true;
                _speed = _startSpeed;
            }

            _speed = Mathf.Min(_speed + _acceleration * Time.deltaTime, _maxSpeed);
            self.position = Vector3.MoveTowards(self.position, targetPos, _speed * Time.deltaTime);
        }
    }
}
