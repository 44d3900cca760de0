/*
 * Drives a wandering shop NPC over an A* Pathfinding graph and opens a card shop for the player.
 * OnEnable starts three coroutines that share the state fields. WanderRoutine walks to random
 * walkable nodes and waits at each one. ScanRoutine checks for enemies every 0.3 s, closing the
 * shop and launching FleeRoutine. IdleReplicaRoutine speaks occasional lines while the merchant
 * waits. Update tracks player distance; TryInteract stops movement and passes a generated offer to
 * the shop UI, and the EventShop.OnShopClosed event lifts the pause. Every spoken line goes
 * through ShowReplica, which enforces one cooldown shared by all lines.
 */
using Pathfinding;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TheRebirthKnight
{
    [RequireComponent(typeof(FollowerEntity))]
    public class MerchantAI : MonoBehaviour,IInteractable
    {
        // ── Состояния ─────────────────────────────────────────────────────────────
        enum MerchantState { Wander, Wait, Flee, Interact }
        /// <summary>
        /// Flee and Interact make WanderRoutine idle, and idle lines play only in Wait. The field
        /// starts as Wander, the enum's first value.
        /// </summary>
        MerchantState _state;

        [Header("Данные")]
        [SerializeField] MerchantDataSO _data;

        [Header("Магазин")]
        [SerializeField] CardPoolSO _cardPool;
        /// <summary>
        /// Both fixed cards are passed to ShopSystem.GenerateOffer together with the pool and the
        /// player data.
        /// </summary>
        [SerializeField] CardUpgradeSO _staticCard1;
        [SerializeField] CardUpgradeSO _staticCard2;

        [Header("Слои")]
        [SerializeField] LayerMask _enemyMask;
        [SerializeField] LayerMask _obstacleMask;
        [SerializeField] LayerMask _playerMask;

        [Header("UI")]
        [SerializeField] Image _shopIcon;
        [SerializeField] TMPro.TMP_Text _replicaText;
        [SerializeField] GameObject _replicaBubble;
        [SerializeField] GameObject _interactHint;

        [Header("Компоненты")]
        [SerializeField] Animator _animator;
        private static readonly string AnimIdle = "Idle";
        private static readonly string AnimWalk = "Walk";
        private static readonly string AnimRun = "Run";
        [Header("Блуждание по карте")]
        [Tooltip("Указывай AstarPath Size")]
        [SerializeField] Vector2 _mapMinBounds = new Vector2(-50f, -50f);
        [SerializeField] Vector2 _mapMaxBounds = new Vector2(50f, 50f);

        [Header("Звуки шагов")]
        [SerializeField] GameObject _objectMerchant;
        [SerializeField] AudioClip[] _footstepClips;
        [SerializeField] float _wanderStepInterval = 0.5f; // мерчант ходит медленно → реже
        [SerializeField] float _fleeStepInterval = 0.35f;

        // ── Компоненты ────────────────────────────────────────────────────────────
        IAstarAI _ai;
        PlayerController _playerController;
        CharacterRuntimeData _characterRuntimeData;
        Transform _player;

        // ── Состояние ─────────────────────────────────────────────────────────────
        bool _playerNearby = false;
        bool _enemiesNearby = false;
        /// <summary>
        /// _isFleeing is true while a FleeRoutine runs and keeps ScanRoutine from starting another.
        /// _isPaused is set by TryInteract once an offer is shown and cleared by the shop-closed
        /// event.
        /// </summary>
        bool _isFleeing = false;
        bool _isPaused = false;
        /// <summary>
        /// Starts true. ScanRoutine flips it when enemies appear or leave, and each flip updates
        /// the shop icon.
        /// </summary>
        bool _shopOpen = true;
        /// <summary>
        /// Stays set while a line is shown plus its random cooldown; ShowReplica drops any line
        /// that arrives meanwhile.
        /// </summary>
        bool _replicaOnCooldown = false;
        float _stepTimer = 0f;
        /// <summary>
        /// Starts empty, so the first PlayAnim call always crossfades.
        /// </summary>
        string _currentAnim = "";

        Coroutine _replicaCoroutine;
        Coroutine _wanderCoroutine;

        List<GraphNode> _cachedWalkableNodes = new List<GraphNode>();
        /// <summary>
        /// True only when at least one walkable node was found. The list is built once, in Awake,
        /// so nodes added to the graph later are never used.
        /// </summary>
        bool _nodesCached = false;

        // ── Инициализация ─────────────────────────────────────────────────────────
        void Awake()
        {
            _ai = GetComponent<IAstarAI>();

            if (_animator == null)
                _animator = GetComponentInChildren<Animator>();

            // AstarPath.active must exist by Awake. Without it the node list stays empty,
            // GetRandomWanderPoint returns the current position, and WanderRoutine keeps waiting 1
            // s and retrying.
            CacheWalkableNodes();
            PrewarmAudio();
            PrewarmTMP();
            PrewarmTextAnimator();
        }

        void OnEnable()
        {
            // Получаем ссылки на игрока через PlayerController.Instance
            var pc = PlayerController.Instance;
            // If the player does not exist yet, CheckPlayerProximity retries the lookup every
            // frame.
            if (pc != null)
            {
                _player = pc.transform;
                _playerController = pc;
                _characterRuntimeData = pc.GetCharacterData();
            }
            EventShop.OnShopClosed += HandleShopClosed;

            // Stopping the old routine first keeps only one wander loop running.
            if (_wanderCoroutine != null)
                StopCoroutine(_wanderCoroutine);
            _wanderCoroutine = StartCoroutine(WanderRoutine());
            // These routines are not stored, so only StopAllCoroutines in OnDisable ends them.
            StartCoroutine(ScanRoutine());
            StartCoroutine(IdleReplicaRoutine());
        }
        void OnDisable()
        {
            EventShop.OnShopClosed -= HandleShopClosed;
            // Also ends ScanRoutine, IdleReplicaRoutine, FleeRoutine and any replica routine.
            // OnEnable restarts only the first three, so the flags the others would clear are
            // cleared here.
            StopAllCoroutines();
            _isFleeing = false;
            _replicaOnCooldown = false;
        }

        void Update()
        {
            // UpdateAnimator returns early while the shop is paused, so the last animation keeps
            // playing.
            UpdateAnimator();
            CheckPlayerProximity();
        }

        // ── Обработчики событий магазина ─────────────────────────────────────────
        void HandleShopClosed()
        {
            // Only the pause is cleared; _state is left alone. If it is still Interact,
            // WanderRoutine keeps idling until OnPlayerExited or ScanRoutine changes it.
            _isPaused = false;
            if (_ai != null) _ai.isStopped = false;
        }

        IEnumerator WanderRoutine()
        {
            // Ждём активации FollowerEntity — без этого команды на ИИ блокируются
            var follower = GetComponent<FollowerEntity>();
            yield return new WaitUntil(() => follower != null && follower.isActiveAndEnabled);
            yield return new WaitForSeconds(0.2f);

            if (_ai == null) yield break;

            _ai.maxSpeed = _data.WanderSpeed;
            _stepTimer = 0f;
            while (true)
            {
                // Если мерчант убегает, взаимодействует или стоит на паузе
                if (_state == MerchantState.Flee || _state == MerchantState.Interact || _isPaused)
                {
                    yield return new WaitForSeconds(0.3f);
                    continue;
                }

                // ── Шаг 1: выбираем точку назначения ─────────────────────────
                Vector3 target = GetRandomWanderPoint();

                // Если получили точку в которой уже стоим — ждём и выбираем другую
                if (target == transform.position)
                {
                    yield return new WaitForSeconds(1f);
                    continue;
                }

                // ── Шаг 2: отправляем ИИ в точку ─────────────────────────────
                bool destinationSet = false;
                // If assigning the destination throws, the error is logged and the loop retries
                // after 0.5 s instead of ending the coroutine.
                try
                {
                    _ai.isStopped = false;
                    _ai.maxSpeed = _data.WanderSpeed;
                    _ai.destination = target;
                    SetState(MerchantState.Wander);
                    destinationSet = true;
                }
                catch (System.Exception e)
                {
                    UnityEngine.Debug.LogWarning($"[Wander] destination failed: {e.Message}");
                }

                if (!destinationSet)
                {
                    yield return new WaitForSeconds(0.5f);
                    continue;
                }

                // The 20 s cap keeps an unreachable target from stalling the loop.
                float timeout = 20f;
                float elapsed = 0f;

                // The predicate runs once per frame, so it also keeps time and plays footsteps.
                // With _wanderStepInterval 0.5, a step sounds on the first moving frame and then
                // after every 0.5 s of movement.
                yield return new WaitUntil(() =>
                {
                    elapsed += Time.deltaTime;

                    // Звук шагов при движении
                    if (!_ai.isStopped && _ai.velocity.magnitude > 0.1f)
                    {
                        _stepTimer -= Time.deltaTime;
                        if (_stepTimer <= 0f)
                        {
                            _stepTimer = _wanderStepInterval;
                            PlayFootstep();
                        }
                    }

                    return _state == MerchantState.Flee ||
                           _state == MerchantState.Interact || _isPaused ||
                           elapsed >= timeout ||
                           Vector3.Distance(transform.position, target) < 1.5f;
                });

                // When interrupted, the loop skips the stop and wait so that Flee, Interact or the
                // pause stay in control; it then idles in 0.3 s steps.
                if (_state == MerchantState.Flee || _state == MerchantState.Interact || _isPaused)
                    continue;

                // ── Шаг 3: останавливаем ИИ и ждём ──────────────────────────
                if (_ai != null) _ai.isStopped = true;
                SetState(MerchantState.Wait);

                yield return new WaitForSeconds(
                    Random.Range(_data.WaypointWaitMin, _data.WaypointWaitMax));
            }
        }

        /// <summary>
        /// Tries up to 20 random cached nodes and takes the first one at least 5 m away. Otherwise
        /// it returns the current position, which WanderRoutine reads as "try later". On a graph
        /// whose nodes all lie within 5 m, it always falls back.
        /// </summary>
        Vector3 GetRandomWanderPoint()
        {
            if (!_nodesCached || _cachedWalkableNodes.Count == 0)
                return transform.position;

            for (int i = 0; i < 20; i++)
            {
                var node = _cachedWalkableNodes[Random.Range(0, _cachedWalkableNodes.Count)];
                Vector3 pos = (Vector3)node.position;

                if (Vector3.Distance(pos, transform.position) >= 5f)
                    return pos;
            }

            return transform.position;
        }

        IEnumerator ScanRoutine()
        {
            yield return new WaitForSeconds(0.5f);

            while (true)
            {
                yield return new WaitForSeconds(0.3f);

                var enemies = Physics.OverlapSphere(
                    transform.position, _data.EnemyDetectRadius, _enemyMask);

                // This flag also stops a running FleeRoutine and blocks idle lines.
                _enemiesNearby = enemies.Length > 0;

                if (_enemiesNearby)
                {
                    // The danger line plays only on the switch from open to closed, not on every
                    // scan.
                    if (_shopOpen)
                    {
                        _shopOpen = false;
                        UpdateShopIcon();
                        ShowReplica(GetRandom(_data.DangerLines), GetRandom(_data.DangerSounds));
                    }

                    // The threat is fixed when the flee starts, so the merchant keeps running from
                    // that enemy even if another one comes closer.
                    if (!_isFleeing)
                    {
                        var threat = GetNearestEnemy(enemies);
                        if (threat != null)
                            StartCoroutine(FleeRoutine(threat));
                    }
                }
                else
                {
                    if (!_shopOpen)
                    {
                        // Враги исчезли — снова открываем магазин
                        _shopOpen = true;
                        UpdateShopIcon();
                        if (_playerNearby && _state != MerchantState.Flee)
                            ShowReplica(GetRandom(_data.GreetLines), GetRandom(_data.GreetSounds));
                    }
                    // Once enemies are gone, the merchant resumes wandering. If the player is in
                    // range, it instead turns to greet them in Interact, which keeps WanderRoutine
                    // idle. A greeting already shown in this scan puts lines on cooldown, so the
                    // second one is usually dropped.
                    if (_state == MerchantState.Flee)
                    {
                        SetState(MerchantState.Wander);

                        if (_playerNearby)
                        {
                            SetState(MerchantState.Interact);
                            if (_ai != null) _ai.isStopped = true;
                            FaceTarget(_player);
                            ShowReplica(GetRandom(_data.GreetLines), GetRandom(_data.GreetSounds));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The destination is refreshed every 0.5 s while enemies are reported and the threat still
        /// exists. A destroyed threat compares equal to null in Unity, which ends the loop.
        /// </summary>
        IEnumerator FleeRoutine(Transform threat)
        {
            _isFleeing = true;
            SetState(MerchantState.Flee);

            if (_ai != null)
            {
                _ai.isStopped = false;
                _ai.maxSpeed = _data.FleeSpeed;
            }
            _stepTimer = 0f;
            while (_enemiesNearby && threat != null)
            {
                Vector3 safePos = FindBestFleePosition(threat.position);
                // If the destination assignment throws, fleeing ends at once.
                try { if (_ai != null) _ai.destination = safePos; }
                catch { break; }
                // Скорость бега выше → шаг чаще
                if (_ai != null && _ai.velocity.magnitude > 0.1f)
                {
                    // Time is counted in fixed 0.5 s ticks, matching the wait. With
                    // _fleeStepInterval 0.35, a step sounds on every moving tick, because one tick
                    // already exceeds the interval.
                    _stepTimer -= 0.5f;
                    if (_stepTimer <= 0f)
                    {
                        _stepTimer = _fleeStepInterval;
                        PlayFootstep();
                    }
                }
                yield return new WaitForSeconds(0.5f);
            }

            if (_ai != null) _ai.maxSpeed = _data.WanderSpeed;
            _isFleeing = false;
            // ScanRoutine may already have greeted the player with Interact, which stays.
            if (_state == MerchantState.Flee) SetState(MerchantState.Wander);
        }

        /// <summary>
        /// Tests eight directions 45° apart, starting straight away from the threat, each
        /// _data.SafeRadius away. Blocked spots are skipped, the rest are snapped to the nearest
        /// walkable node, and the node farthest from the threat wins. If every candidate fails, the
        /// current position is returned.
        /// </summary>
        Vector3 FindBestFleePosition(Vector3 threatPos)
        {
            Vector3 awayDir = (transform.position - threatPos).normalized;
            float bestScore = float.MinValue;
            Vector3 bestPos = transform.position;
            for (int i = 0; i < 8; i++)
            {
                float angle = (360f / 8) * i;
                Vector3 dir = Quaternion.Euler(0, angle, 0) * awayDir;
                Vector3 candidate = transform.position + dir * _data.SafeRadius;
                if (Physics.CheckSphere(candidate, 0.5f, _obstacleMask)) continue;
                var nodeInfo = AstarPath.active.GetNearest(candidate, NearestNodeConstraint.Walkable);
                if (nodeInfo.node == null) continue;
                Vector3 nodePos = nodeInfo.position;
                float dist = Vector3.Distance(nodePos, threatPos);
                if (dist > bestScore) { bestScore = dist; bestPos = nodePos; }
            }
            return bestPos;
        }

        /// <summary>
        /// Squared distances rank the same as real ones. Null entries are skipped, and an empty or
        /// all-null array returns null.
        /// </summary>
        Transform GetNearestEnemy(Collider[] enemies)
        {
            Transform nearest = null;
            float nearestDist = float.MaxValue;
            foreach (var e in enemies)
            {
                if (e == null) continue;
                float d = (e.transform.position - transform.position).sqrMagnitude;
                if (d < nearestDist) { nearestDist = d; nearest = e.transform; }
            }
            return nearest;
        }

        // ── Взаимодействие с игроком ──────────────────────────────────────────────
        void CheckPlayerProximity()
        {
            // Если PlayerController ещё не загружен — пробуем поймать его
            if (_player == null)
            {
                var pc = PlayerController.Instance;
                if (pc == null) return;
                _player = pc.transform;
                _playerController = pc;
                _characterRuntimeData = pc.GetCharacterData();
            }

            float dist = Vector3.Distance(transform.position, _player.position);
            bool wasNearby = _playerNearby;
            // Distance is measured in 3D. The entry and exit handlers run only on the frame this
            // flag changes.
            _playerNearby = dist <= _data.ShopInteractRadius;

            if (_playerNearby && !wasNearby) OnPlayerEntered();
            if (!_playerNearby && wasNearby) OnPlayerExited();
        }

        void OnPlayerEntered()
        {
            // The line depends on _shopOpen: a greeting when open, otherwise a closed-shop line
            // with a danger sound.
            _playerController?.SetNearbyInteractable(this);
            _interactHint.SetActive(true);
            ShowReplica(
                _shopOpen ? GetRandom(_data.GreetLines) : GetRandom(_data.ShopClosedLines),
                _shopOpen ? GetRandom(_data.GreetSounds) : GetRandom(_data.DangerSounds));
        }

        /// <summary>
        /// Refuses while the merchant is fleeing. Otherwise it switches to Interact and stops the
        /// agent, then either shows the closed line (shop closed or no player data) or shows an
        /// offer and pauses. The pause lasts until the shop-closed event, and Interact lasts until
        /// the player leaves or ScanRoutine changes the state.
        /// </summary>
        public void TryInteract()
        {
            // Лог: Попытка открыть магазин
            UnityEngine.Debug.Log($"[Shop] state={_state} | shopOpen={_shopOpen} | isPaused={_isPaused} | " +
                      $"data={_characterRuntimeData != null} | " +
                      $"UIInstance={ShopUIController.Instance != null}");
            UnityEngine.Debug.Log($"[Shop] PlayerController.Instance={PlayerController.Instance != null} | " +
                      $"PlayerManager.Instance={PlayerManager.Instance != null} | " +
                      $"PlayerManager.Current={PlayerManager.Instance?.Current != null}");

            if (_state == MerchantState.Flee) return;
            // Player data is re-read from PlayerManager on every attempt, replacing what OnEnable
            // took from PlayerController, and may be null.
            _characterRuntimeData = PlayerManager.Instance?.Current;
            SetState(MerchantState.Interact);
            if (_ai != null) _ai.isStopped = true;
            FaceTarget(_player);

            if (!_shopOpen || _characterRuntimeData == null)
            {
                ShowReplica(GetRandom(_data.ShopClosedLines), GetRandom(_data.DangerSounds));
                return;
            }

            ShowReplica(GetRandom(_data.GreetLines), GetRandom(_data.GreetSounds));

            var offer = ShopSystem.GenerateOffer(_cardPool, _staticCard1, _staticCard2, _characterRuntimeData);
            ShopUIController.Instance?.ShowOffer(offer, _cardPool, _characterRuntimeData);
            _isPaused = true;
            if (_ai != null) _ai.isStopped = true;
        }

        void OnPlayerExited()
        {
            // Dropping Interact here lets WanderRoutine resume once the pause is cleared; Flee and
            // Wait are left unchanged.
            EventShop.RaiseShopClosed();
            HideReplica();
            _playerController?.SetNearbyInteractable(null);
            _interactHint.SetActive(false);
            if (_state == MerchantState.Interact)
                SetState(MerchantState.Wander);
        }

        // ── Редкие реплики ────────────────────────────────────────────────────────
        IEnumerator IdleReplicaRoutine()
        {
            // Every 8 to 15 s, a line plays only if the merchant is waiting at a waypoint with no
            // player or enemies near. The replica cooldown may still drop it.
            while (true)
            {
                yield return new WaitForSeconds(Random.Range(8f, 15f));
                if (_state == MerchantState.Wait && !_playerNearby && !_enemiesNearby)
                    ShowReplica(GetRandom(_data.IdleLines), GetRandom(_data.IdleSounds));
            }
        }

        // ── Показ реплики ─────────────────────────────────────────────────────────
        void ShowReplica(string text, AudioClip clip)
        {
            // Lines that arrive during the cooldown are discarded, not queued.
            if (_replicaOnCooldown) return;
            if (string.IsNullOrEmpty(text) && clip == null) return;
            if (_replicaCoroutine != null) StopCoroutine(_replicaCoroutine);
            if (_player != null) FaceTarget(_player);
            _replicaCoroutine = StartCoroutine(ShowReplicaRoutine(text, clip));
        }

        IEnumerator ShowReplicaRoutine(string text, AudioClip clip)
        {
            _replicaOnCooldown = true;

            if (_replicaBubble != null)
                _replicaBubble.SetActive(true);

            if (_replicaText != null)
                _replicaText.text = text;

            // Звук реплики проигрывается через событие торговца
            if (clip != null)
                EventMerchant.RaisePlaySFX(clip);

            // The bubble shows for the clip length but at least 2 s, or 4 s when there is no clip.
            // A 1.2 s clip shows for 2 s and a 3 s clip for 3 s. The random cooldown starts after
            // the bubble hides.
            float displayTime = clip != null ? Mathf.Max(clip.length, 2f) : 4f;
            yield return new WaitForSeconds(displayTime);

            HideReplica();

            yield return new WaitForSeconds(
                Random.Range(_data.ReplicaCooldownMin, _data.ReplicaCooldownMax));

            _replicaOnCooldown = false;
        }

        void HideReplica()
        {
            if (_replicaBubble != null)
                _replicaBubble.SetActive(false);
        }

        // ── UI ────────────────────────────────────────────────────────────────────
        void UpdateShopIcon()
        {
            if (_shopIcon == null || _data == null) return;
            _shopIcon.sprite = _shopOpen ? _data.ShopOpenIcon : _data.ShopClosedIcon;
        }

        /// <summary>
        /// Visits every node of every graph loaded at the time of the call.
        /// </summary>
        void CacheWalkableNodes()
        {
            _cachedWalkableNodes.Clear();
            if (AstarPath.active == null) return;

            foreach (var graph in AstarPath.active.graphs)
                graph.GetNodes(node => { if (node != null && node.Walkable) _cachedWalkableNodes.Add(node); });
            _nodesCached = _cachedWalkableNodes.Count > 0;
            UnityEngine.Debug.Log($"[MerchantAI] Ноды закешированы: {_cachedWalkableNodes.Count}");
        }
        /// <summary>Загружает аудио-данные всех клипов торговца в память заранее.</summary>
        void PrewarmAudio()
        {
            if (_data == null) return;
            WarmClips(_data.GreetSounds);
            WarmClips(_data.IdleSounds);
            WarmClips(_data.DangerSounds);
            WarmClips(_footstepClips);
        }

        void WarmClips(AudioClip[] clips)
        {
            if (clips == null) return;
            foreach (var c in clips) c?.LoadAudioData();
        }

        /// <summary>Заранее строит меш текста реплики при Awake.</summary>
        void PrewarmTMP()
        {
            if (_replicaText == null) return;
            // A single space plus a forced mesh update builds the text once; the text is then
            // cleared so the bubble starts empty.
            _replicaText.text = " ";
            _replicaText.ForceMeshUpdate(false, false);
            _replicaText.text = "";
        }

        /// <summary>Заранее вызывает ShowText на объекте текста через SendMessage.
        /// Если получателя нет — SendMessage проходит молча, поведение не меняется.</summary>
        void PrewarmTextAnimator()
        {
            if (_replicaBubble == null || _replicaText == null) return;
            // The bubble is switched on around the call so the text object is active while the
            // message is sent.
            _replicaBubble.SetActive(true);
            _replicaText.gameObject.SendMessage("ShowText", " ", SendMessageOptions.DontRequireReceiver);
            _replicaBubble.SetActive(false);
        }

        // ── Утилиты ───────────────────────────────────────────────────────────────
        void SetState(MerchantState next)
        {
            if (_state == next) return;   // нет повода менять — выходим
            _state = next;
        }
        void UpdateAnimator()
        {
            if (_isPaused) return;
            float speed = _ai != null ? _ai.velocity.magnitude : 0f;

            // Speeds above WanderSpeed + 0.5 play Run, above 0.1 Walk, otherwise Idle. With
            // WanderSpeed 2, speed 3 gives Run and speed 2 gives Walk.
            if (speed > _data.WanderSpeed + 0.5f) PlayAnim(AnimRun);
            else if (speed > 0.1f) PlayAnim(AnimWalk);
            else PlayAnim(AnimIdle);
        }

        void FaceTarget(Transform target)
        {
            if (target == null) return;
            Vector3 dir = (target.position - transform.position).normalized;
            // Zeroing y after normalizing keeps rotation to yaw only. A target straight above
            // gives a zero vector, and the merchant does not turn.
            dir.y = 0;
            if (dir != Vector3.zero)
                transform.rotation = Quaternion.LookRotation(dir);
        }

        void PlayAnim(string stateName)
        {
            // Skipping the state already playing keeps the 0.15 s crossfade from restarting every
            // frame.
            if (_animator == null || _currentAnim == stateName) return;
            _currentAnim = stateName;
            _animator.CrossFadeInFixedTime(stateName, 0.15f);
        }

        void PlayFootstep()
        {
            // Защита 1: объект мерчанта не назначен в инспекторе
            if (_objectMerchant == null) return;

            // Защита 2: массив инспектора не заполнен или пуст
            if (_footstepClips == null || _footstepClips.Length == 0) return;

            // Воспроизводим случайный шаг, привязанный к объекту _objectMerchant
            EventMerchant.RaisePlaySFXAttached(
                _footstepClips[Random.Range(0, _footstepClips.Length)],
                _objectMerchant.transform);
        }

        /// <summary>
        /// Returns an empty string, and the overload below returns null. When both are empty,
        /// ShowReplica does nothing.
        /// </summary>
        string GetRandom(string[] lines)
        {
            if (lines == null || lines.Length == 0) return "";
            return lines[Random.Range(0, lines.Length)];
        }

        AudioClip GetRandom(AudioClip[] clips)
        {
            if (clips == null || clips.Length == 0) return null;
            return clips[Random.Range(0, clips.Length)];
        }
    }
}
