/*
 * Drives the tutorial as a singleton state machine over TutorialStep. Zone triggers call
 * OnPlayerEnteredZone, while the enemy's death, heir activation, jumps and chest openings arrive
 * through events and public methods. Each step change goes through AdvanceTo, which swaps the
 * visible hint, raises that step's UnityEvent and then checks again whether an earlier enemy kill
 * lets the tutorial move on to Trap. Fence zones lower fences one at a time, and the Teleport zone
 * hides hints and starts the next level after two seconds.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace TheRebirthKnight
{
    public class TutorialManager : MonoBehaviour
    {
        public static TutorialManager Instance { get; private set; }

        /// <summary>
        /// Declaration order matters: steps are compared with &lt; in DelayedAdvance and
        /// TutorialTrapZone.
        /// </summary>
        public enum TutorialStep { Movement, Jump, KillEnemy, Trap, Heir, Chest, Complete }
        /// <summary>
        /// Starts as Movement, the first enum value.
        /// </summary>
        public TutorialStep CurrentStep { get; private set; }

        [Header("Подсказки (по порядку шагов)")]
        [SerializeField] private TutorialHint _hintMovement;
        [SerializeField] private TutorialHint _hintJump;
        [SerializeField] private TutorialHint _hintKillEnemy;
        [SerializeField] private TutorialHint _hintTroll;
        [SerializeField] private TutorialHint _hintHeir;
        [SerializeField] private TutorialHint _hintChest;
        [SerializeField] private TutorialHint _hintComplete;

        [Header("Враг и монетка")]
        [SerializeField] private EnemyBase _tutorialEnemy;

        [Header("Trap")]
        [SerializeField] private GameObject[] _trap;

        [Header("Fences")]
        [SerializeField] private GameObject[] _fence;
        [Range(0f, 1f)]
        [SerializeField] private float _fencesVolume = 1f;
        [SerializeField] private AudioClip _audioFences;
        /// <summary>
        /// Index of the next fence to lower; it only grows.
        /// </summary>
        private int countFences;

        [Header("Чекпоинты")]
        [SerializeField] private Transform[] _checkpoints;

        [Header("Следующая сцена")]
        [SerializeField] private string _nextSceneName = "LV_01";

        [SerializeField] private GameObject _fadeCamera;

        // --- события зон (используйте в инспекторе Unity) ---
        [Header("— События зон —")]
        public UnityEvent OnZoneMovement;
        public UnityEvent OnZoneJump;
        public UnityEvent OnZoneKillEnemy;
        public UnityEvent OnZoneTroll;
        public UnityEvent OnZoneTrap;
        public UnityEvent OnZoneHeir;
        public UnityEvent OnZoneChest;
        public UnityEvent OnZoneComplete;

        private TutorialHint _activeHint;
        private bool _enemyKilled;
        private bool checkLastFences;

        /// <summary>
        /// A second manager destroys its whole GameObject and keeps the first one as Instance.
        /// </summary>
        private void Awake()
        {
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
        }

        private void Start()
        {
            // Подписка на смерть обычного врага
            if (_tutorialEnemy != null)
                _tutorialEnemy.OnDeath += OnEnemyDied;

            // Подписка на активацию наследника (персонажа для Trap шага)
            if (PlayerManager.Instance != null)
                PlayerManager.Instance.OnHeirActivated += OnHeirActivated;

            SwitchHint(_hintMovement);
            OnZoneMovement?.Invoke();
        }

        private void OnDestroy()
        {
            // Unsubscribes from the same sources that Start subscribed to.
            if (_tutorialEnemy != null)
                _tutorialEnemy.OnDeath -= OnEnemyDied;

            if (PlayerManager.Instance != null)
                PlayerManager.Instance.OnHeirActivated -= OnHeirActivated;
        }

        // ─── публичные методы (вызывают зоны) ───────────────────

        public void OnPlayerEnteredZone(TutorialZoneType zone)
        {
            // Most cases act only when the current step matches, so entering a zone again after
            // its step has passed does nothing; Chest, Teleport and Fences have no step check.
            switch (zone)
            {
                case TutorialZoneType.Movement:
                    if (CurrentStep == TutorialStep.Movement)
                        AdvanceTo(TutorialStep.Jump);
                    break;

                case TutorialZoneType.Jump:
                    if (CurrentStep == TutorialStep.Jump)
                        AdvanceTo(TutorialStep.KillEnemy);
                    break;

                // This zone does not advance the step. It only shows the troll hint and raises
                // OnZoneTroll while the enemy is still alive; the kill itself advances the step
                // through OnEnemyDied.
                case TutorialZoneType.KillEnemy:
                    if (CurrentStep == TutorialStep.KillEnemy && !_enemyKilled)
                    {
                        SwitchHint(_hintTroll);
                        OnZoneTroll?.Invoke();
                    }
                    break;

                case TutorialZoneType.Trap:
                    if (CurrentStep == TutorialStep.Trap)
                    {
                        // SwitchObject turns off the first trap object and turns on the second, so
                        // _trap needs at least two entries.
                        SwitchObject(_trap);
                    }
                    break;

                case TutorialZoneType.Chest:
                    SwitchHint(_hintChest);
                    OnZoneChest?.Invoke();
                    break;

                case TutorialZoneType.Teleport:
                    StartCoroutine(CompleteSequence());
                    // Activates the fade camera while CompleteSequence waits its two seconds;
                    // _fadeCamera must be assigned.
                    _fadeCamera.SetActive(true);
                    break;

                case TutorialZoneType.Fences:
                    // With three fences, the first two entries lower fences 0 and 1
                    // unconditionally. The third entry lowers fence 2 only once the enemy is dead;
                    // otherwise the counter stays at 2 and nothing moves. Entries past the array
                    // length are ignored.
                    if (countFences < _fence.Length)
                    {
                        if (countFences != _fence.Length - 1)
                        {
                            AnimationFences(_fence[countFences]);
                            countFences++;
                        }
                        else if (_enemyKilled)
                        {
                            AnimationFences(_fence[countFences]);
                            countFences++;
                        }
                    }
                    break;
            }
        }

        /// <summary>Переход к шагу убийства врага после прыжка на нужном шаге.</summary>
        public void OnPlayerJumped()
        {
            // A jump advances the step the same way as entering the Jump zone.
            if (CurrentStep == TutorialStep.Jump)
                AdvanceTo(TutorialStep.KillEnemy);
        }

        /// <summary>Вызывается из сундука (EventChest.OnChestOpened).</summary>
        public void OnChestOpened()
        {
            // Runs from any step, so opening the chest ends the tutorial wherever it currently is.
            SwitchHint(_hintComplete);
            AdvanceTo(TutorialStep.Complete);
        }

        /// <summary>Телепортировать игрока к чекпоинту по индексу.</summary>
        public void TeleportToCheckpoint(int index)
        {
            // An index past the end of the array is ignored.
            if (_checkpoints == null || index >= _checkpoints.Length) return;

            PlayerController player = PlayerController.Instance;
            if (player == null) return;

            player.transform.position = _checkpoints[index].position;
        }

        // ─── обработчики событий ─────────────────────────────────
        private void OnEnable()
        {
            // The chest event is static, so the manager subscribes while enabled and unsubscribes
            // in OnDisable.
            EventChest.OnChestOpened += OnChestOpened;
        }

        private void OnDisable()
        {
            EventChest.OnChestOpened -= OnChestOpened;
        }

        private void OnEnemyDied()
        {
            // The flag is kept even if the step is not yet KillEnemy; the fences and the KillEnemy
            // zone also read it.
            _enemyKilled = true;
            CheckTrapCondition();
        }

        private void OnHeirActivated(CharacterRuntimeData heir)
        {
            // Heir activation only counts during Trap. It moves the step to Heir, then after six
            // seconds to Chest, unless the step has already reached Chest or later.
            if (CurrentStep != TutorialStep.Trap) return;
            AdvanceTo(TutorialStep.Heir);
            StartCoroutine(DelayedAdvance(6f, TutorialStep.Chest));
        }

        private void AnimationFences(GameObject fence)
        {
            // Example: a fence at y = 2 ends at y = -3.3 after half a second, with InCubic
            // starting slow and speeding up; the sound plays as the move starts.
            float downDistance = 5.3f;
            float animationDuration = 0.5f;

            Vector3 targetPosition = fence.transform.position + Vector3.down * downDistance;

            fence.transform.DOMove(targetPosition, animationDuration)
                .SetEase(Ease.InCubic);

            AudioEventBus.RaisePlaySFX(_audioFences, _fencesVolume);
        }

        /// <summary>Переключает активные объекты: выключает первый, включает второй.</summary>
        private void SwitchObject(GameObject[] objs)
        {
            objs[0].SetActive(false);
            objs[1].SetActive(true);
        }

        private void CheckTrapCondition()
        {
            if (!_enemyKilled) return;

            // A kill before the KillEnemy step is recorded and checked again when AdvanceTo reaches
            // that step.
            if (CurrentStep != TutorialStep.KillEnemy) return;
            checkLastFences = true;

            AdvanceTo(TutorialStep.Trap);
        }

        /// <summary>
        /// Sets whatever step it is given; most callers check CurrentStep first.
        /// </summary>
        private void AdvanceTo(TutorialStep next)
        {
            CurrentStep = next;
            switch (next)
            {
                case TutorialStep.Jump:
                    SwitchHint(_hintJump);
                    OnZoneJump?.Invoke();
                    break;

                case TutorialStep.KillEnemy:
                    SwitchHint(_hintKillEnemy);
                    OnZoneKillEnemy?.Invoke();
                    break;

                case TutorialStep.Trap:
                    // Подсказка появится когда наследник активируется
                    SwitchHint(null);
                    OnZoneTrap?.Invoke();
                    break;

                case TutorialStep.Heir:
                    SwitchHint(_hintHeir);
                    OnZoneHeir?.Invoke();
                    break;

                case TutorialStep.Chest:
                    SwitchHint(_hintChest);
                    // Событие OnZoneChest вызывается в OnPlayerEnteredZone(Chest)
                    break;

                case TutorialStep.Complete:
                    SwitchHint(_hintComplete);
                    OnZoneComplete?.Invoke();
                    break;
            }

            Debug.Log($"[TutorialStep] {CurrentStep}");
            // Checking again after every step lets an early kill take effect. If the enemy died
            // during Jump, jumping calls AdvanceTo(KillEnemy), whose check calls AdvanceTo(Trap),
            // whose own check stops because the step is no longer KillEnemy.
            CheckTrapCondition();
        }

        /// <summary>
        /// Hides the current hint before showing the next; passing null only hides.
        /// </summary>
        private void SwitchHint(TutorialHint next)
        {
            _activeHint?.Hide();
            _activeHint = next;
            _activeHint?.Show();
        }

        // ─── корутины ───────────────────────────────────────────

        private IEnumerator DelayedAdvance(float delay, TutorialStep step)
        {
            yield return new WaitForSeconds(delay);
            // Only moves forward: if the step has already passed the target, such as Complete
            // after the chest is opened, nothing happens.
            if (CurrentStep < step) AdvanceTo(step);
        }

        private IEnumerator CompleteSequence()
        {
            SwitchHint(null);
            yield return new WaitForSeconds(2f);

            // After the wait, starts the next level and resets player state, skipping either call
            // if its singleton is missing.
            GameBootstrap.Instance?.StartNextLevel();
            PlayerManager.Instance?.ResetState();
        }
    }
}
