/*
 * Plays player sounds driven by event-bus notifications. Jump and damage events each play a random
 * clip right away. Movement, grounded and UI-focus events only update flags, and Update reads
 * those flags to play footsteps on a walk or sprint timer. Footsteps stop while focus is locked,
 * and all subscriptions are tied to OnEnable and OnDisable.
 */
using UnityEngine;

namespace TheRebirthKnight
{
    [RequireComponent(typeof(PlayerController))]
    public class PlayerAudio : MonoBehaviour
    {
        [Header("Шаги")] 
        [SerializeField] private AudioClip[] _walkSounds;
        [SerializeField] private AudioClip[] _sprintSounds;
        [SerializeField] private float _walkStepInterval = 0.45f;
        [SerializeField] private float _sprintStepInterval = 0.28f;

        [Header("Прыжок")] 
        [SerializeField] private AudioClip[] _jumpSounds;

        private float _stepTimer;
        private bool _isGrounded = false;
        private bool _movementLocked = false;

        private bool _isMoving;
        private bool _isSprinting;

        /// <summary>
        /// The lambda is stored in a field so the same delegate instance can be unsubscribed in
        /// OnDisable; a new lambda there would not match.
        /// </summary>
        private System.Action<bool, bool> _onMovementChanged;
        
        private void Awake()
        {
            // Awake runs before OnEnable, so the field is set before it is subscribed.
            _onMovementChanged = (isMoving, isSprinting) =>
            {
                _isMoving = isMoving;
                _isSprinting = isSprinting;
            };
        }

        #region UNITY METHODS

        private void OnEnable()
        {
            PlayerEventBus.OnJumped += HandleJumped;
            PlayerEventBus.OnDamaged += HandleDamaged;
            PlayerEventBus.OnMovementChanged += _onMovementChanged;
            PlayerEventBus.OnGroundedChanged += HandleGroundedChanged;
            UIFocusService.OnFocusChanged += HandlePauseChanged;
        }

        private void OnDisable()
        {
            PlayerEventBus.OnJumped -= HandleJumped;
            PlayerEventBus.OnDamaged -= HandleDamaged;
            PlayerEventBus.OnMovementChanged -= _onMovementChanged;
            PlayerEventBus.OnGroundedChanged -= HandleGroundedChanged;
            UIFocusService.OnFocusChanged -= HandlePauseChanged;
        }

        private void Update()
        {
            TickFootsteps();
        }

        #endregion

        #region PRIVATE METHODS
        
        private void TickFootsteps()
        {
            // Footsteps need the player grounded, moving and not locked. While paused this way,
            // the timer keeps its leftover value.
            if (!_isGrounded || _movementLocked || !_isMoving)
            {
                return;
            }
            
            _stepTimer -= Time.deltaTime;

            // The timer starts at 0, so the first step sounds on the first frame of movement.
            // Afterwards, for example, walking at 0.45 plays a step about every 27 frames at 60
            // fps.
            if (_stepTimer > 0)
            {
                return;
            }

            var sounds = _isSprinting ? _sprintSounds : _walkSounds;
            var interval = _isSprinting ? _sprintStepInterval : _walkStepInterval;

            // The interval is chosen when the step plays, so switching to sprint takes effect from
            // the next step.
            _stepTimer = interval;
            PlayerEventBus.RaisePlaySFXRandom(sounds);
        }
        
        private void StopFootsteps()
        {
            // Zeroing the timer makes the first step after unlocking immediate, and clearing
            // _isMoving stops steps until the next movement event.
            _stepTimer = 0f;
            _isMoving = false;
        }

        // Handlers
        private void HandleJumped() => PlayerEventBus.RaisePlaySFXRandom(_jumpSounds);

        private void HandleDamaged(AudioClip[] damageSounds) => PlayerEventBus.RaisePlaySFXRandom(damageSounds);
        
        private void HandleGroundedChanged(bool grounded) => _isGrounded = grounded;
        /// <summary>
        /// A locked focus halts footsteps and forgets movement, and unlocking only clears the lock.
        /// </summary>
        private void HandlePauseChanged(bool locked)
        {
            _movementLocked = locked;
            if (locked) StopFootsteps();
        }

        #endregion
    }
}
