/*
 * Singleton player component that turns keyboard input into Rigidbody motion: camera-relative
 * walking and sprinting in FixedUpdate, and ground checks, jumping with stamina-paid extra jumps,
 * interaction and stamina regeneration in Update. Character numbers come from a
 * CharacterRuntimeData obtained from PlayerManager, which is swapped out when an heir is
 * activated. Damage, knockback and UI focus changes arrive from other code; knockback and the
 * movement lock suspend input-driven velocity. Most state changes are announced through
 * PlayerEventBus. TakeDamage needs Start to have fetched the data.
 */
using Unity.Cinemachine;
using UnityEngine;

namespace TheRebirthKnight
{
    [RequireComponent(typeof(Rigidbody))]
    public class PlayerController : MonoBehaviour
    {
        [Header("Ссылки")]
        [Tooltip("Текущее оружие игрока. Отключается при блокировке движения.")]
        [SerializeField] private WeaponBase       _weapon;
        [Tooltip("Виртуальная камера Cinemachine.")]
        [SerializeField] private CinemachineCamera _mainCamera;

        [Header("Проверка земли")]
        [Tooltip("Трансформ, от которого пускается луч вниз.")]
        [SerializeField] private Transform _playerTransform;
        [Tooltip("Длина луча вниз для определения земли.")]
        [SerializeField] private float     _groundRayLength = 0.15f;
        [Tooltip("Маска слоёв, считающихся землёй.")]
        [SerializeField] private LayerMask _groundMask;

        [Header("Прыжок")]
        [Tooltip("Максимальная высота прыжка в метрах.")]
        [SerializeField] private float _maxJumpHeight = 2f;
        [Tooltip("Полное время прыжка в секундах (взлёт + падение).")]
        [SerializeField] private float _maxJumpTime = 0.8f;


        private Rigidbody                    _rb;
        private CharacterRuntimeData         _data;
        private CinemachineBasicMultiChannelPerlin _perlin;

        // ── Физика прыжка ──────────────────────────────────────────────────────
        private float _jumpVelocity;
        /// <summary>
        /// Downward acceleration derived in InitJumpPhysics and written into the global
        /// Physics.gravity.
        /// </summary>
        private float _gravity;
        /// <summary>
        /// Remaining jumps; CheckGround refills it and HandleJump decrements it.
        /// </summary>
        private int   _jumpsLeft;

        // ── Состояние ──────────────────────────────────────────────────────────
        private bool  _isMoving;
        private bool  _isSprinting;
        private bool  _isGrounded;
        /// <summary>
        /// True for 0.4 seconds after each knockback; while it is set, HandleMovement and
        /// PreventSliding leave the velocity to physics.
        /// </summary>
        private bool  _isKnockedBack;
        private bool  _movementLocked;
        private float _staminaRegenTimer;
        private IInteractable _nearbyInteractable;

        // ── Синглтон ───────────────────────────────────────────────────────────
        public static PlayerController Instance { get; private set; }

        // ══════════════════════════════════════════════════════════════════════
        // Unity lifecycle
        // ══════════════════════════════════════════════════════════════════════

        private void Awake()
        {
            // A second player object destroys itself, so the first instance stays the singleton.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
        }

        private void Start()
        {
            _rb         = GetComponent<Rigidbody>();
            // PlayerManager must already exist here; the data reference fetched now is replaced
            // when an heir is activated.
            _data       = PlayerManager.Instance.Current;

            InitJumpPhysics();
            _jumpsLeft = _data.maxJumps;

            _perlin     = _mainCamera.GetComponent<CinemachineBasicMultiChannelPerlin>();

            // These subscriptions are removed in OnDestroy, which returns early if the manager is
            // already gone.
            PlayerManager.Instance.OnHeirActivated += OnHeirActivated;
            PlayerManager.Instance.OnFullDeath     += OnFullDeath;

            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible   = false;

            PlayerEventBus.RaisePlayerStarted(_mainCamera);
            PlayerEventBus.RaiseCharacterChanged(_data);

            PlayerManager.Instance?.RegisterPlayer(transform);
        }

        private void OnDestroy()
        {
            if (PlayerManager.Instance == null) return;
            PlayerManager.Instance.OnHeirActivated -= OnHeirActivated;
            PlayerManager.Instance.OnFullDeath     -= OnFullDeath;
        }

        /// <summary>
        /// While this component is enabled, UI focus changes lock or unlock movement through
        /// SetMovementLocked.
        /// </summary>
        private void OnEnable()  => UIFocusService.OnFocusChanged += SetMovementLocked;
        private void OnDisable() => UIFocusService.OnFocusChanged -= SetMovementLocked;

        private void Update()
        {
            // Ground state is refreshed first so the jump and stamina checks in this frame see it.
            CheckGround();
            HandleJump();
            HandleInteract();
            HandleStaminaRegen();
        }

        private void FixedUpdate()
        {
            HandleMovement();
            PreventSliding();
        }

        // ══════════════════════════════════════════════════════════════════════
        // Инициализация физики прыжка
        // ══════════════════════════════════════════════════════════════════════

        private void InitJumpPhysics()
        {
            float halfTime = _maxJumpTime / 2f;
            // Derived from h = g·t²/2 over the rise time: a height of 2 and a total time of 0.8
            // give halfTime 0.4, gravity 25 and a rise velocity of 10.
            _gravity = 2f * _maxJumpHeight / (halfTime * halfTime);
            _jumpVelocity = _gravity * halfTime;

            // This changes gravity for every Rigidbody in the scene, not only the player.
            Physics.gravity = new Vector3(0, -_gravity, 0);
        }

        // ══════════════════════════════════════════════════════════════════════
        // Движение
        // ══════════════════════════════════════════════════════════════════════

        private void HandleMovement()
        {
            if (_movementLocked || _isKnockedBack) return;

            float h         = Input.GetAxisRaw("Horizontal");
            float v         = Input.GetAxisRaw("Vertical");
            bool  isSprint  = Input.GetKey(KeyCode.LeftShift);
            bool  hasInput  = !Mathf.Approximately(h, 0f) || !Mathf.Approximately(v, 0f);

            PlayerEventBus.RaiseMovementChanged(hasInput, isSprint);

            Transform cam    = Camera.main.transform;
            Vector3 forward  = Vector3.ProjectOnPlane(cam.forward, Vector3.up).normalized;
            Vector3 right    = Vector3.ProjectOnPlane(cam.right,   Vector3.up).normalized;
            // Camera axes are flattened onto the ground plane so looking up or down does not
            // change walking speed, and diagonal input is normalized to length 1.
            Vector3 inputDir = (forward * v + right * h).normalized;

            float speed = _data.moveSpeed;

            if (Input.GetKey(KeyCode.LeftShift))
            {
                speed += _data.shiftSpeed;
            }

            Vector3 velocity = inputDir * speed;
            // Vertical speed is kept from the body so walking does not overwrite gravity or a
            // jump.
            velocity.y       = _rb.linearVelocity.y;
            _rb.linearVelocity = velocity;
        }



        // ══════════════════════════════════════════════════════════════════════
        // Прыжок и слайд
        // ══════════════════════════════════════════════════════════════════════

        private void HandleJump()
        {
            if (_movementLocked) return;
            if (!Input.GetButtonDown("Jump")) return;
            if (_jumpsLeft <= 0) return;

            // Даблджамп — проверяем выносливость, первый прыжок бесплатный
            if (_jumpsLeft != _data.maxJumps || !_isGrounded)
            {
                // A jump costs stamina unless it is the first one taken from the ground; without
                // enough stamina the press is ignored and no jump is used up.
                if (_data.currentStamina < _data.staminaCostPerJump) return;
                _data.currentStamina -= _data.staminaCostPerJump;
                _data.currentStamina  = Mathf.Max(0, _data.currentStamina);
                PlayerEventBus.RaiseStaminaChanged(_data.currentStamina, _data.maxStamina);
            }

            _jumpsLeft--;

            // jumpForce scales the target height, and the launch speed is 2·height/halfTime: with
            // height 2, jumpForce 1 and a total time of 0.8, this gives 10.
            float height   = _maxJumpHeight * _data.jumpForce;
            float halfTime = _maxJumpTime / 2f;

            float jumpVelocity = 2f * height / halfTime;

            // Only the vertical component is replaced, so horizontal movement carries through the
            // jump.
            Vector3 vel  = _rb.linearVelocity;
            vel.y        = jumpVelocity;
            _rb.linearVelocity = vel;

            PlayerEventBus.RaisePlayerJumped();
        }

        private void HandleStaminaRegen()
        {
            if (!_isGrounded) return;
            if (_data.currentStamina >= _data.maxStamina) return;

            // Stamina regenerates only on the ground and is clamped to the maximum; a rate of 10
            // at 0.02 seconds per frame adds 0.2 per frame.
            _data.currentStamina += _data.staminaRegenRate * Time.deltaTime;
            _data.currentStamina  = Mathf.Min(_data.currentStamina, _data.maxStamina);
            PlayerEventBus.RaiseStaminaChanged(_data.currentStamina, _data.maxStamina);
        }


        private void PreventSliding()
        {
            if (!_isGrounded || _movementLocked || _isKnockedBack) return;

            float h = Input.GetAxisRaw("Horizontal");
            float v = Input.GetAxisRaw("Vertical");

            // The anti-slide force applies only while the player is grounded and idle, so walking
            // on slopes is unaffected.
            if (!Mathf.Approximately(h, 0f) || !Mathf.Approximately(v, 0f)) return;

            if (Physics.Raycast(_playerTransform.position, Vector3.down, out RaycastHit hit,
                _groundRayLength + 0.1f, _groundMask))
            {
                // Practically flat ground needs no counter force.
                if (Vector3.Angle(hit.normal, Vector3.up) < 0.1f)
                    return;

                // The part of gravity that lies along the slope is what pulls the body downhill;
                // adding its opposite as an acceleration cancels it so the player stands still.
                Vector3 slideForce = Vector3.ProjectOnPlane(Physics.gravity, hit.normal);
                _rb.AddForce(-slideForce, ForceMode.Acceleration);
            }
        }

        // ══════════════════════════════════════════════════════════════════════
        // Земля, взаимодействие
        // ══════════════════════════════════════════════════════════════════════

        private void CheckGround()
        {
            bool wasGrounded = _isGrounded;
            _isGrounded = Physics.Raycast(_playerTransform.position, Vector3.down,
                                          _groundRayLength, _groundMask);

            // Events fire only on transitions, not every frame.
            if (_isGrounded && !wasGrounded)
                PlayerEventBus.RaiseGroundedChanged(true);
            else if (!_isGrounded && wasGrounded)
                PlayerEventBus.RaiseGroundedChanged(false);

            if (_isGrounded && _rb.linearVelocity.y <= 0f)
            {
                // The count is refilled on every grounded frame that is not moving up, so the
                // first frames after takeoff, while the short ray still reaches the floor, don't.
                _jumpsLeft = _data.maxJumps;
            }
        }

        private void HandleInteract()
        {
            // Nothing happens until an interactable has been registered through
            // SetNearbyInteractable.
            if (Input.GetKeyDown(KeyCode.E))
                _nearbyInteractable?.TryInteract();
        }

        public void SetNearbyInteractable(IInteractable interactable) =>
            _nearbyInteractable = interactable;

        public void TakeDamage(float amount)
        {
            // The data object applies the damage; afterwards the health and armor UI is refreshed,
            // and a fatal hit is handed to PlayerManager.
            _data.TakeDamage(amount);

            PlayerEventBus.RaiseHealthChanged(_data.currentHealth, _data.maxHealth, false);
            PlayerEventBus.RaiseArmorChanged(_data.currentArmor, _data.armor);
            PlayerEventBus.RaisePlayerDamaged(_data.audioTakeDamage);

            if (!_data.IsAlive)
                PlayerManager.Instance.HandleDeath();
        }

        /// <summary>Применяет импульс отбрасывания и ненадолго приостанавливает управление движением.</summary>
        public void ApplyKnockback(Vector3 force)
        {
            if (_rb == null) return;

            // Making the body non-kinematic and zeroing its velocity first lets the impulse act
            // even during a movement lock and gives the same result whatever the prior motion was.
            _rb.isKinematic    = false;
            _rb.linearVelocity = Vector3.zero;
            _rb.AddForce(force, ForceMode.Impulse);

            // Each call starts its own routine, so with overlapping hits the flag clears 0.4
            // seconds after the earliest of them.
            StartCoroutine(KnockbackRoutine());
        }

        private System.Collections.IEnumerator KnockbackRoutine()
        {
            _isKnockedBack = true;
            yield return new WaitForSeconds(0.4f);
            _isKnockedBack = false;
        }

        public void SetMovementLocked(bool locked)
        {
            _movementLocked = locked;

            if (locked)
            {
                // Locking freezes the body and disables the weapon component; unlocking restores
                // both.
                _rb.linearVelocity = Vector3.zero;
                _rb.isKinematic    = true;
                _weapon.enabled    = false;
            }
            else
            {
                _rb.isKinematic = false;
                _weapon.enabled = true;
            }
        }

        private void OnHeirActivated(CharacterRuntimeData heir)
        {
            // All later movement, jump and stamina reads use the heir's data.
            _data = heir;
            PlayerEventBus.RaiseCharacterChanged(_data);
        }

        private void OnFullDeath() => PlayerManager.Instance.EnterRehab();
        public CharacterRuntimeData GetCharacterData() => _data;

        // ══════════════════════════════════════════════════════════════════════
        // Debug
        // ══════════════════════════════════════════════════════════════════════

        private void OnDrawGizmosSelected()
        {
            if (_playerTransform == null) return;
            Gizmos.color = _isGrounded ? Color.green : Color.red;
            Gizmos.DrawRay(_playerTransform.position, Vector3.down * _groundRayLength);
        }
    }
}
