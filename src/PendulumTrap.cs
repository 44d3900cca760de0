using UnityEngine;

namespace TheRebirthKnight
{
    /// <summary>
    /// Swinging pendulum trap. The pivot rotates around its local Z axis,
    /// the trigger sweeps an arc and damages the player on contact.
    /// </summary>
    public class PendulumTrap : TrapBase
    {
        [Header("Маятник")]
        [SerializeField] private Transform _pivot;
        [SerializeField] private float _amplitude = 45f;  // max swing angle (degrees)
        [SerializeField] private float _speed = 1.5f;     // angular frequency
        /// <summary>
        /// The swing is gated by this flag, not by the base isActive or Activate.
        /// </summary>
        [SerializeField] private bool _isActive;
        [Header("Отбрасывание")]
        [SerializeField] private float _knockbackForce = 8f;

        private float _timeOffset;               // per-instance phase offset
        private Quaternion _startRotation;       // rotation at Awake
        private float _prevSign;                 // sign of sin from previous frame (used to detect swing direction change)

        protected override void Awake()
        {
            base.Awake();
            if (_pivot == null) _pivot = transform;
            _startRotation = _pivot.localRotation;
            // A random phase keeps several pendulums from swinging in step.
            _timeOffset = Random.Range(0f, 100f);
        }

        private void Update()
        {
            if (!_isActive) return;

            // Smooth sine wave
            float sin = Mathf.Sin((Time.time + _timeOffset) * _speed);
            // With a speed of 1.5, one full back-and-forth takes 2π / 1.5 ≈ 4.2 s, between -45°
            // and +45° at the default amplitude.
            float angle = sin * _amplitude;
            _pivot.localRotation = _startRotation * Quaternion.Euler(0, 0, angle);
            
            CheckSwingSound(sin);
        }

        /// <summary>Externally activate the pendulum at runtime.</summary>
        public void ActivatePendulum()
        {
            _isActive = true;
            _prevSign = 0f; // reset so first frame doesn't trigger a swing sound
            // The phase comes from Time.time, so the next Update jumps from the start rotation to
            // the current point on the sine.
            _pivot.localRotation = _startRotation; // Reset to start
        }
        
        /// <summary>Adjust amplitude for difficulty scaling.</summary>
        public void SetAmplitude(float amplitude) => _amplitude = amplitude;

        /// <summary>Adjust swing speed for difficulty scaling.</summary>
        public void SetSpeed(float speed) => _speed = speed;

        /// <summary>Plays swing sound when the sign of the swing changes (as the pendulum passes its rest position).</summary>
        private void CheckSwingSound(float sin)
        {
            float sign = Mathf.Sign(sin);

            // Zero means "no previous sign". Mathf.Sign never returns zero, so this runs only on
            // the first frame after activation.
            if (_prevSign == 0f)
            {
                _prevSign = sign;
                return;
            }
            
            // Swing crossed the rest position
            if (sign != _prevSign)
            {
                _prevSign = sign;
                // The sound fires twice per period, once each time the pendulum passes its rest
                // angle.
                PlaySwingSound();
            }
        }

        protected override void OnPlayerHit(PlayerController player)
        {
            // Direction from pivot center to player (horizontal plane only)
            Vector3 center = _pivot != null ? _pivot.position : transform.position;
            Vector3 dir = player.transform.position - center;
            dir.y = 0f;
            // A player directly over the pivot has no horizontal direction, so it is pushed
            // backwards along its facing instead.
            if (dir.sqrMagnitude < 0.001f) dir = -player.transform.forward;
            dir.Normalize();

            // Lift is 0.3 of the force: a force of 8 gives 8 horizontal plus 2.4 up.
            Vector3 knockback = dir * _knockbackForce + Vector3.up * (_knockbackForce * 0.3f);
            player.ApplyKnockback(knockback);
        }

        protected override void OnActivated() { }
        protected override void OnDeactivated() { }
    }
}
