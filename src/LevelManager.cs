/*
 * Runs one level as a chain of coroutines: an optional arena entry phase, then each configured
 * wave in order, a boss after the last wave, and finally completion with a load of the next scene.
 * Enemies spawn at spawn points or inside zones. They are tracked in a registered set and an alive
 * set, and their death callbacks remove them again. Most steps of the flow wait by polling until
 * the alive set is empty. Progress is announced through the public events. Music is chosen from
 * clip sets with a no-repeat random bag, and one tracked transition coroutine cross-fades the
 * shared AudioManager source.
 */
using System.Collections;
using System.Collections.Generic;
using Lean.Pool;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TheRebirthKnight
{
    public class LevelManager : MonoBehaviour, IBossSpawner
    {
        [Header("Настройки уровня")]
        [SerializeField] private LevelSO _levelData;
        /// <summary>
        /// Zones spawn enemies at positions chosen by the zone and supply patrol positions. Points
        /// hold at most one live enemy each while it is tracked in _occupiedPoints.
        /// </summary>
        [SerializeField] private WaveSpawnZone[] _spawnZones;
        [SerializeField] private WaveSpawnPoint[] _spawnPoints;

        [Header("Арена — вход")]
        [SerializeField] private ArenaTrigger _arenaTrigger;
        [SerializeField] private ArenaGate[] _arenaGates;

        [Header("Ловушки")]
        [SerializeField] private Transform _trapsParent;
        /// <summary>
        /// Applied to every pendulum trap only after the entry chest sequence finishes.
        /// </summary>
        [SerializeField] private float _trapsAmplitudeAfterChest = 20f;
        [SerializeField] private float _trapsSpeedAfterChest = 2f;
        /// <summary>
        /// Filled in Awake from _trapsParent, including inactive children.
        /// </summary>
        private PendulumTrap[] _pendulumTraps;

        [Header("Первые враги (до сундука)")]
        [SerializeField] private bool _useArenaEntryPhase = true;
        [SerializeField] private WaveEnemyGroup[] _entryEnemyGroups;
        [SerializeField] private bool _spawnEntryChest = true;

        [Header("Название волны")]
        [SerializeField] private float _waveNameDisplayDuration = 2.5f;

        [Header("Босс")]
        [SerializeField] private GameObject _bossPrefab;
        [SerializeField] private Transform _bossSpawnPoint;

        [Header("Сундук после волны")]
        [SerializeField] private GameObject _chestPrefab;
        [SerializeField] private Transform _chestSpawnPoint;

        [Header("Музыка")]
        [SerializeField] private float _musicFadeDuration = 2f;
        [SerializeField] private float _musicTargetVolume = 1f;

        /// <summary>
        /// Live enemies counted by every "wait until cleared" step. An entry is removed only
        /// through an enemy's OnDeath callback.
        /// </summary>
        private readonly HashSet<GameObject> _aliveEnemies = new();
        /// <summary>
        /// Guards against registering the same object twice. Entries are removed on death so that a
        /// pooled object can be registered again when it is reused.
        /// </summary>
        private readonly HashSet<GameObject> _registeredEnemies = new();
        /// <summary>
        /// Indices into _currentMusicSet that have not been played yet. Clips are drawn from it
        /// without repeats until it is empty.
        /// </summary>
        private readonly List<int> _musicBag = new();
        private Coroutine _musicTransitionRoutine;
        private AudioClip[] _currentMusicSet;
        private AudioClip _currentTargetClip;
        private bool _isCompleted;
        private bool _arenaEntered;
        private int _completedWaves;
        private int _currentWaveIndex = -1;
        /// <summary>
        /// Points whose enemy is still alive. SpawnAtPoints skips them, and they are freed by the
        /// death handler of the three-argument RegisterEnemy.
        /// </summary>
        private readonly HashSet<WaveSpawnPoint> _occupiedPoints = new();
        private readonly HashSet<GameObject> _bossMinions = new();
        /// <summary>
        /// Set by HandleBossDied, and also by SpawnBossAfterWave whenever no boss can be run, so
        /// the last-wave wait never blocks on a boss that does not exist.
        /// </summary>
        private bool _bossIsDead;

        public static LevelManager Instance { get; private set; }

        /// <summary>
        /// Boss minions are tracked separately so HandleBossDied can kill the survivors. They also
        /// count as alive enemies.
        /// </summary>
        public void RegisterMinionSpawn(GameObject minion)
        {
            if (minion == null) return;
            _bossMinions.Add(minion);
            RegisterEnemy(minion, null);
        }

        public int AliveCount => _aliveEnemies.Count;
        public bool IsCompleted => _isCompleted;
        public int TotalWaves => _levelData != null ? _levelData.waves.Length : 0;
        public int CompletedWaves => _completedWaves;

        public event System.Action OnLevelStarted;
        public event System.Action<int> OnEnemyDied;
        public event System.Action<string, string, int> OnWaveNameShow;
        public event System.Action<int> OnWaveStarted;
        public event System.Action<int> OnWaveEnemiesCleared;
        public event System.Action<int> OnWaveCompleted;
        public event System.Action<GameObject> OnChestSpawned;
        public event System.Action OnLevelComplete;
        public event System.Action<int> OnWaveAllEnemiesSpawned;

        private void Awake()
        {
            // A second LevelManager destroys its own GameObject and leaves the existing Instance
            // in place.
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
            // _trapsParent must be assigned, because this runs before any null check.
            _pendulumTraps = _trapsParent.GetComponentsInChildren<PendulumTrap>(true);
        }

        private void Start()
        {
            if (_levelData == null)
            {
                return;
            }

            // The flow runs on a runtime clone of the LevelSO, so runtime changes to _levelData
            // affect the clone and not the asset.
            _levelData = Instantiate(_levelData);
            StartCoroutine(LevelFlowRoutine());
        }

        private void OnEnable()
        {
            // The subscribe here and the unsubscribe in OnDisable must stay paired, because the
            // bus event is static and would otherwise keep calling a disabled or destroyed
            // manager.
            EnemyEventBus.OnBossDied += HandleBossDied;
        }

        private void OnDisable()
        {
            EnemyEventBus.OnBossDied -= HandleBossDied;
        }

        private IEnumerator LevelFlowRoutine()
        {
            OnLevelStarted?.Invoke();

            // Each step is awaited in turn, so wave 0 cannot start until the entry phase,
            // including any entry chest, has finished.
            yield return StartCoroutine(HandleArenaEntryPhase());

            for (int i = 0; i < _levelData.waves.Length; i++)
                yield return StartCoroutine(RunWaveRoutine(i));

            // With this flag off, the level can complete while stragglers from earlier waves are
            // still alive.
            if (_levelData.completeOnAllEnemiesDead)
                yield return new WaitUntil(() => _aliveEnemies.Count == 0);

            yield return StartCoroutine(CompleteLevel());
        }

        private IEnumerator HandleArenaEntryPhase()
        {
            if (!_useArenaEntryPhase || _arenaTrigger == null)
                yield break;

            _arenaEntered = false;
            _arenaTrigger.OnPlayerEntered += HandleArenaEntered;
            // Polls every frame until HandleArenaEntered flips the flag. Gates close and the first
            // batch spawns only after that.
            yield return new WaitUntil(() => _arenaEntered);

            CloseArenaGates();

            PlayMusicSet(_levelData.battleMusic, forceChange: true);

            if (_entryEnemyGroups != null && _entryEnemyGroups.Length > 0)
            {
                // A throwaway config so the entry batch reuses SpawnWave. With a 0.3s interval, a
                // group of 3 spawns one enemy every 0.1s.
                var entryWave = new WaveConfig
                {
                    enemyGroups = _entryEnemyGroups,
                    spawnInterval = 0.3f,
                    waitForPreviousToDie = false,
                    spawnChestAfterWave = false
                };
                yield return StartCoroutine(SpawnWave(entryWave));

                OnWaveAllEnemiesSpawned?.Invoke(_aliveEnemies.Count);
                // Release comes after spawning finishes, so the entry batch starts acting
                // together, each enemy after its own random delay.
                ReleaseWave();

                yield return new WaitUntil(() => _aliveEnemies.Count == 0);
            }

            yield return StartCoroutine(StopMusicWithFade());

            if (_spawnEntryChest)
            {
                // No chestPrefabOverride is set here, so HandleChest falls back to _chestPrefab.
                var chestWave = new WaveConfig { spawnChestAfterWave = true };
                yield return StartCoroutine(HandleChest(chestWave));

                SetTrapsAmplitude(_trapsAmplitudeAfterChest);
                SetTrapsSpeed(_trapsSpeedAfterChest);
            }
        }

        private void HandleArenaEntered()
        {
            _arenaEntered = true;
            // Unsubscribes after the first entry so that re-entering the trigger does nothing.
            _arenaTrigger.OnPlayerEntered -= HandleArenaEntered;
            Debug.Log("[LevelManager] Игрок вошёл на арену — ворота закрываются");
        }

        private void CloseArenaGates()
        {
            if (_arenaGates == null)
            {
                return;
            }

            foreach (var gate in _arenaGates)
            {
                gate?.Close();
            }
        }

        /// <summary>
        /// Waits, announces the wave, spawns, and releases it. A chest sequence follows if
        /// configured, and on the last wave the boss fight follows too. The wave counts as
        /// completed only after all of that.
        /// </summary>
        private IEnumerator RunWaveRoutine(int waveIndex)
        {
            _currentWaveIndex = waveIndex;

            var wave = _levelData.waves[waveIndex];
            bool isLastWave = waveIndex == _levelData.waves.Length - 1;

            // Wave 0 never waits here. Any survivors from the entry phase are already gone,
            // because that phase waits for an empty alive set.
            if (wave.waitForPreviousToDie && waveIndex > 0)
                yield return new WaitUntil(() => _aliveEnemies.Count == 0);

            yield return new WaitForSeconds(SanitizeDelay(wave.startDelay));
            yield return StartCoroutine(ShowWaveNameRoutine(wave, waveIndex));

            OnWaveStarted?.Invoke(waveIndex);
            PlayMusicSet(_levelData.battleMusic, forceChange: true);

            yield return StartCoroutine(SpawnWave(wave));

            OnWaveAllEnemiesSpawned?.Invoke(_aliveEnemies.Count);
            ReleaseWave();

            // Short pause before the optional chest and boss checks.
            yield return new WaitForSeconds(0.5f);

            if (wave.spawnChestAfterWave)
            {
                // The chest appears only once the wave is fully cleared. Music fades out, the
                // cleared set plays during the chest choice, and it fades out again afterwards.
                yield return new WaitUntil(() => _aliveEnemies.Count == 0);
                OnWaveEnemiesCleared?.Invoke(waveIndex);

                yield return StartCoroutine(StopMusicWithFade());
                PlayMusicSet(_levelData.clearedMusic, forceChange: true);

                yield return StartCoroutine(HandleChest(wave));

                yield return StartCoroutine(StopMusicWithFade());
            }

            if (isLastWave)
            {
                // The boss spawns only when every enemy, including earlier stragglers, is dead.
                yield return new WaitUntil(() => _aliveEnemies.Count == 0);

                PlayMusicSet(_levelData.battleMusic, forceChange: true);

                yield return StartCoroutine(SpawnBossAfterWave());
                // HandleBossDied also starts CompleteLevel here, so the level can finish and load
                // the next scene before this routine reaches its own CompleteLevel. The
                // _isCompleted guard keeps completion to one run.
                yield return new WaitUntil(() => _bossIsDead);

                yield return StartCoroutine(StopMusicWithFade());
            }

            _completedWaves++;
            OnWaveCompleted?.Invoke(waveIndex);
        }

        private IEnumerator ShowWaveNameRoutine(WaveConfig wave, int waveIndex)
        {
            // A wave without a name neither raises OnWaveNameShow nor waits for the display
            // duration.
            if (string.IsNullOrEmpty(wave.waveName)) yield break;

            OnWaveNameShow?.Invoke(wave.waveName,wave.waveDescription, waveIndex);
            yield return new WaitForSeconds(SanitizeDelay(_waveNameDisplayDuration));
        }

        private IEnumerator SpawnBossAfterWave()
        {
            if (_bossPrefab == null || _bossSpawnPoint == null)
            {
                Debug.LogWarning("[LevelManager] Босс не заспавнен: не задан _bossPrefab или _bossSpawnPoint");
                _bossIsDead = true;
                yield break;
            }

            _bossIsDead = false;

            // The boss is spawned from the LeanPool pool with no parent.
            var boss = LeanPool.Spawn(_bossPrefab, _bossSpawnPoint.position,
                _bossSpawnPoint.rotation, null);
            
            boss.TryGetComponent(out IBossSpawner spawner);

            // A SkeletonBoss gets this manager as its minion registrar, so its minions come back
            // through RegisterMinionSpawn.
            if (boss.TryGetComponent<SkeletonBoss>(out var skeletonBoss))
                skeletonBoss.SetMinionRegistrar(this);

            if (boss == null)
            {
                Debug.LogError("[LevelManager] ❌ LeanPool.Spawn вернул null для босса");
                _bossIsDead = true;
                yield break;
            }

            Debug.Log($"[LevelManager] ✅ Босс заспавнен: {boss.name}");

            // Запускаем логику босса (Init)
            if (boss.TryGetComponent<EnemyBase>(out var bossEnemy))
                bossEnemy.Init(null);
            else
            {
                Debug.LogError($"[LevelManager] ❌ На {boss.name} нет EnemyBase!");
                // Without EnemyBase the boss can never report death, so the flag is set here to
                // stop the last-wave wait from hanging.
                _bossIsDead = true;
            }
        }

        private void HandleBossDied(EnemyBase bossEnemy)
        {
            Debug.Log("[LevelManager] Босс мёртв — чистим миньонов");

            // Surviving minions get 999 damage so they die through their own death handling, which
            // also removes them from the alive set.
            foreach (var minion in _bossMinions)
            {
                if (minion == null) continue;
                if (minion.TryGetComponent<EnemyBase>(out var e) &&
                    e.State != EnemyBase.EnemyState.Dead)
                {
                    e.TakeDamage(999f);
                }
            }
            _bossMinions.Clear();
            _bossIsDead = true;
            StartCoroutine(CompleteLevel());
        }

        private IEnumerator HandleChest(WaveConfig wave)
        {
            // A per-wave override replaces the default chest prefab.
            var chestPrefab = wave.chestPrefabOverride != null
                ? wave.chestPrefabOverride
                : _chestPrefab;

            // With no prefab or no spawn point, the chest step is skipped without waiting.
            if (chestPrefab == null || _chestSpawnPoint == null)
            {
                Debug.LogWarning("[LevelManager] ⚠️ Нет chestPrefab или chestSpawnPoint — пропускаем сундук");
                yield break;
            }

            var chestGO = LeanPool.Spawn(chestPrefab, _chestSpawnPoint.position,
                _chestSpawnPoint.rotation, null);

            OnChestSpawned?.Invoke(chestGO);

            var interactable = chestGO.GetComponentInChildren<ChestInteractable>();

            if (interactable == null)
            {
                Debug.LogError($"[LevelManager] ❌ ChestInteractable не найден в '{chestGO.name}'");
                yield break;
            }

            bool sequenceDone = false;
            // The local handler only flips the flag. It is removed after the wait, so a later
            // spawn of the same pooled chest cannot touch this finished routine.
            void OnDone() => sequenceDone = true;
            interactable.OnSequenceCompleted += OnDone;

            Debug.Log("[LevelManager] 📦 Сундук появился — ждём выбора карточки");

            yield return new WaitUntil(() => sequenceDone);

            interactable.OnSequenceCompleted -= OnDone;
            Debug.Log("[LevelManager] ✅ Сундук отработал — продолжаем");
        }

        private IEnumerator SpawnWave(WaveConfig wave)
        {
            if (wave == null) { Debug.LogError("[LevelManager] ❌ SpawnWave: wave == null"); yield break; }
            if (wave.enemyGroups == null || wave.enemyGroups.Length == 0)
            {
                Debug.LogWarning("[LevelManager] ⚠️ SpawnWave: enemyGroups пустой"); yield break;
            }

            Debug.Log($"[LevelManager] ── SpawnWave START, групп: {wave.enemyGroups.Length} ──");

            // Sanitized once per wave, so a negative or NaN interval spawns without delay.
            float safeInterval = SanitizeDelay(wave.spawnInterval);

            // Groups run strictly one after another, and each group's coroutine finishes before
            // the next one starts.
            foreach (var group in wave.enemyGroups)
            {
                if (!IsValidGroup(group)) continue;

                if (group.spawnMode == SpawnMode.Point)
                    yield return StartCoroutine(SpawnAtPoints(group, safeInterval));
                else
                    yield return StartCoroutine(SpawnInZones(group, safeInterval));
            }

            Debug.Log($"[LevelManager] ── SpawnWave END, живых: {_aliveEnemies.Count} ──");
        }

        private IEnumerator SpawnAtPoints(WaveEnemyGroup group, float interval)
        {
            // Points already holding a live enemy from an earlier group or wave are excluded.
            var points = GetPointsByZoneType(group.zoneType);

            // Фильтруем свободные
            var freePoints = new List<WaveSpawnPoint>();
            foreach (var p in points)
            {
                if (!_occupiedPoints.Contains(p))
                    freePoints.Add(p);
            }

            Debug.Log($"[SpawnAtPoints] Нужно: {group.count}, свободных точек: {freePoints.Count}, тип зоны: {group.zoneType}");

            if (freePoints.Count == 0)
            {
                yield break;
            }

            // Перемешиваем 
            for (int i = freePoints.Count - 1; i > 0; i--)
            {
                int randIndex = Random.Range(0, i + 1);
                (freePoints[i], freePoints[randIndex]) = (freePoints[randIndex], freePoints[i]);
            }

            // The wave interval is split across the group. For example, an interval of 0.3 with
            // count 3 gives 0.1s between spawns. The group yields at most min(count, free points)
            // enemies.
            float delay = SanitizeDelay(interval / Mathf.Max(1, group.count));
            int spawned = 0;

            foreach (var sp in freePoints)
            {
                if (spawned >= group.count) break;

                var prefab = GetRandomPrefab(group.enemyPrefabs);
                if (prefab == null) continue;

                var firstPoint = sp.GetFirstSpawnPoint();

                // Registration happens in the spawn callback. The three-argument overload records
                // the point and frees it again on death.
                sp.SpawnEnemy(prefab, firstPoint, go =>
                {
                    RegisterEnemy(go, null, sp);
                });
                
                // Marked occupied right away, before the enemy may have registered, so later
                // groups in the same wave skip this point.
                _occupiedPoints.Add(sp);
                spawned++;
                yield return new WaitForSeconds(delay);
            }

            Debug.Log($"[SpawnAtPoints] Заспавнено: {spawned}/{group.count}");
        }

        private IEnumerator SpawnInZones(WaveEnemyGroup group, float interval)
        {
            var zones = GetZonesByZoneType(group.zoneType);
            if (zones.Count == 0)
            {
                Debug.LogError($"[LevelManager] ❌ Нет WaveSpawnZone типа {group.zoneType}"); yield break;
            }

            // group.count is at least 1 here because IsValidGroup rejects zero and negative
            // values.
            float delay = SanitizeDelay(interval / group.count);

            for (int i = 0; i < group.count; i++)
            {
                var prefab = GetRandomPrefab(group.enemyPrefabs);
                if (prefab == null) continue;

                // Each spawn picks a random zone of the matching type and a random yaw. The
                // callback passes the zone back so the enemy patrols that zone's positions.
                zones[Random.Range(0, zones.Count)].SpawnEnemy(prefab, Quaternion.Euler(0f, Random.Range(0f, 360f), 0f), (enemy, z) =>
                {
                    RegisterEnemy(enemy, z);
                });
                yield return new WaitForSeconds(delay);
            }
        }

        /// <summary>
        /// Two-argument calls, including the one from RegisterMinionSpawn and from zone spawns,
        /// resolve to this overload under C# overload rules, since it needs no default argument.
        /// </summary>
        private void RegisterEnemy(GameObject enemy, WaveSpawnZone zone)
        {
            // A repeated registration is ignored, so one object never gets two death handlers.
            if (!_registeredEnemies.Add(enemy))
            {
                Debug.LogWarning($"[LevelManager] ⚠️ {enemy.name} уже зарегистрирован — пропуск");
                return;
            }

            if (!enemy.TryGetComponent<EnemyBase>(out var enemyComponent))
            {
                Debug.LogError($"[LevelManager] ❌ На {enemy.name} нет EnemyBase!");
                // The registration is rolled back so that the object is not treated as a
                // registered enemy.
                _registeredEnemies.Remove(enemy);
                return;
            }

            _aliveEnemies.Add(enemy);
            Debug.Log($"[LevelManager] ✅ Зарегистрирован {enemy.name}, живых: {_aliveEnemies.Count}");

            enemyComponent.Init(zone != null ? zone.GetPatrolPositions() : null);
            // EnemyBase drops its death handlers when it dies, so a pooled object's next
            // registration starts with none.
            enemyComponent.OnDeath += () => OnEnemyKilled(enemy);
        }
        
        /// <summary>
        /// Used only by point spawns, with no logging. Its death handler also frees the point, so
        /// the point can be reused by a later group or wave.
        /// </summary>
        private void RegisterEnemy(GameObject enemy, WaveSpawnZone zone, WaveSpawnPoint point = null)
        {
            if (!_registeredEnemies.Add(enemy)) return;
            if (!enemy.TryGetComponent<EnemyBase>(out var enemyComponent)) return;

            _aliveEnemies.Add(enemy);

            if (point != null)
                _occupiedPoints.Add(point);

            enemyComponent.Init(zone != null ? zone.GetPatrolPositions() : null);
            enemyComponent.OnDeath += () =>
            {
                OnEnemyKilled(enemy);
                if (point != null) _occupiedPoints.Remove(point);
            };
        }

        /// <summary>
        /// Clears both sets so a pooled object can be registered again, then reports how many
        /// enemies remain.
        /// </summary>
        private void OnEnemyKilled(GameObject enemy)
        {
            _aliveEnemies.Remove(enemy);
            _registeredEnemies.Remove(enemy);
            OnEnemyDied?.Invoke(_aliveEnemies.Count);
        }

        private void ReleaseWave()
        {
            // Works on a snapshot of the alive set. Each enemy gets its own random delay of
            // 0–1.5s.
            foreach (var enemy in new List<GameObject>(_aliveEnemies))
            {
                if (enemy != null && enemy.TryGetComponent<EnemyBase>(out var e))
                    StartCoroutine(ReleaseDelayed(e, Random.Range(0f, 1.5f)));
            }
        }

        private IEnumerator CompleteLevel()
        {
            // The guard lets the level flow and HandleBossDied both call this, while the event and
            // scene load happen once.
            if (_isCompleted) yield break;
            _isCompleted = true;
            OnLevelComplete?.Invoke();
            yield return new WaitForSeconds(2f);
            // After a 2s pause the named scene is loaded. An empty nextScene leaves the player in
            // this scene.
            if (!string.IsNullOrEmpty(_levelData.nextScene))
                SceneManager.LoadScene(_levelData.nextScene);
        }

        private IEnumerator ReleaseDelayed(EnemyBase enemy, float delay)
        {
            yield return new WaitForSeconds(SanitizeDelay(delay));
            // The enemy is checked again after the delay, because it may have died or been
            // despawned while waiting.
            if (enemy != null && enemy.gameObject.activeInHierarchy &&
                enemy.State != EnemyBase.EnemyState.Dead)
                enemy.Release();
        }

        private List<WaveSpawnPoint> GetPointsByZoneType(EnumSpawnType zoneType)
        {
            var result = new List<WaveSpawnPoint>();
            foreach (var sp in _spawnPoints)
                if (sp != null && sp.ZoneType == zoneType) result.Add(sp);
            return result;
        }

        private List<WaveSpawnZone> GetZonesByZoneType(EnumSpawnType zoneType)
        {
            var result = new List<WaveSpawnZone>();
            foreach (var z in _spawnZones)
                if (z != null && z.ZoneType == zoneType) result.Add(z);
            return result;
        }

        private static bool IsValidGroup(WaveEnemyGroup group)
        {
            if (group == null) { Debug.LogError("[LevelManager] ❌ group == null"); return false; }
            // Groups with a count of zero or less are skipped. This also keeps the divisions by
            // count in the spawn routines safe.
            if (group.count <= 0) { Debug.LogWarning($"[LevelManager] ⚠️ count = {group.count}"); return false; }
            if (group.enemyPrefabs == null || group.enemyPrefabs.Length == 0)
            {
                Debug.LogError("[LevelManager] ❌ enemyPrefabs пустой"); return false;
            }
            return true;
        }

        private static GameObject GetRandomPrefab(GameObject[] prefabs)
        {
            if (prefabs == null || prefabs.Length == 0) return null;
            // Null entries in the array can be returned, and callers skip them.
            return prefabs[Random.Range(0, prefabs.Length)];
        }

        /// <summary>
        /// NaN, infinity and negative values become 0. For example, -1 becomes 0 and 2.5 stays 2.5.
        /// </summary>
        private static float SanitizeDelay(float value) =>
            float.IsNaN(value) || float.IsInfinity(value) || value < 0f ? 0f : value;
        
        private void SetTrapsAmplitude(float amplitude)
        {
            if (_pendulumTraps == null) return;
            foreach (var trap in _pendulumTraps)
            {
                if (trap != null)
                    trap.SetAmplitude(amplitude);
            }
        }
        private void SetTrapsSpeed(float speed)
        {
            if (_pendulumTraps == null) return;
            foreach (var trap in _pendulumTraps)
            {
                if (trap != null)
                    trap.SetSpeed(speed);
            }
        }

        #region MusicController

        /// <summary>
        /// Sets are compared by array reference, so passing the same array again keeps its bag.
        /// Without forceChange, a source already playing any clip from the set is left alone.
        /// </summary>
        private void PlayMusicSet(AudioClip[] clips, bool forceChange = false)
        {
            if (clips == null || clips.Length == 0 || AudioManager.Instance == null)
            {
                return;
            }

            var musicSource = AudioManager.Instance.MusicSource;
            if (musicSource == null)
            {
                return;
            }

            bool newSet = _currentMusicSet != clips;
            if (newSet)
            {
                _currentMusicSet = clips;
                // The bag is rebuilt without the clip now playing, so switching sets doesn't
                // immediately repeat it.
                RebuildMusicBag(clips, musicSource.clip);
            }

            if (!forceChange && !newSet && musicSource.isPlaying && musicSource.clip != null &&
                System.Array.IndexOf(clips, musicSource.clip) >= 0)
            {
                return;
            }

            var nextClip = GetNextClipFromBag(clips, musicSource.clip);
            if (nextClip == null)
            {
                return;
            }

            if (!forceChange && musicSource.clip == nextClip && musicSource.isPlaying)
            {
                return;
            }

            _currentTargetClip = nextClip;
            // Only one transition runs at a time. A newer request stops the older fade partway
            // through.
            if (_musicTransitionRoutine != null)
            {
                StopCoroutine(_musicTransitionRoutine);
            }
            _musicTransitionRoutine = StartCoroutine(FadeToMusicRoutine(nextClip));
        }
        
        private IEnumerator StopMusicWithFade()
        {
            if (AudioManager.Instance == null) yield break;

            var musicSource = AudioManager.Instance.MusicSource;
            if (musicSource == null || !musicSource.isPlaying) yield break;

            if (_musicTransitionRoutine != null)
            {
                StopCoroutine(_musicTransitionRoutine);
                _musicTransitionRoutine = null;
            }

            // Clearing the set and bag makes the next PlayMusicSet treat even the same array as a
            // new set. If the source is not playing, nothing is cleared.
            _currentMusicSet = null;
            _currentTargetClip = null;
            _musicBag.Clear();

            yield return StartCoroutine(FadeOut(musicSource, SanitizeDelay(_musicFadeDuration)));
        }

        private void RebuildMusicBag(AudioClip[] clips, AudioClip excludeClip = null)
        {
            _musicBag.Clear();

            for (int i = 0; i < clips.Length; i++)
            {
                if (clips[i] == null)
                {
                    continue;
                }

                // The current clip is left out only when the array has more than one entry. For
                // example, [A, B, C] with B playing gives the bag {0, 2}.
                if (excludeClip != null && clips[i] == excludeClip && clips.Length > 1)
                {
                    continue;
                }

                _musicBag.Add(i);
            }

            // Fallback for when exclusion emptied the bag. For example, [A, null] with A playing
            // skips both entries, so index 0 is added back. If every entry is null, the bag stays
            // empty and GetNextClipFromBag returns null.
            if (_musicBag.Count == 0)
            {
                for (int i = 0; i < clips.Length; i++)
                {
                    if (clips[i] != null)
                    {
                        _musicBag.Add(i);
                    }
                }
            }
        }

        private AudioClip GetNextClipFromBag(AudioClip[] clips, AudioClip currentClip = null)
        {
            if (_musicBag.Count == 0)
            {
                RebuildMusicBag(clips, currentClip);
            }

            if (_musicBag.Count == 0)
            {
                return null;
            }

            // Draws a random remaining index and removes it, so each clip plays once per cycle
            // before the bag refills.
            int randomBagIndex = Random.Range(0, _musicBag.Count);
            int clipIndex = _musicBag[randomBagIndex];
            _musicBag.RemoveAt(randomBagIndex);
            return clips[clipIndex];
        }

        private IEnumerator FadeToMusicRoutine(AudioClip nextClip)
        {
            var musicSource = AudioManager.Instance.MusicSource;

            if (musicSource == null || nextClip == null)
            {
                yield break;
            }

            float fadeDuration = SanitizeDelay(_musicFadeDuration);

            // If the target clip is already playing, the volume snaps to the target instead of
            // restarting the clip.
            if (musicSource.clip == nextClip && musicSource.isPlaying)
            {
                musicSource.volume = _musicTargetVolume;
                yield break;
            }

            if (!musicSource.isPlaying || musicSource.clip == null)
            {
                yield return StartCoroutine(FadeIn(musicSource, nextClip, fadeDuration));
                yield break;
            }

            // A full switch takes twice the fade duration. With 2s, that is 2s down and then 2s
            // up.
            yield return StartCoroutine(FadeOut(musicSource, fadeDuration));
            yield return StartCoroutine(FadeIn(musicSource, nextClip, fadeDuration));
        }

        private IEnumerator FadeOut(AudioSource source, float duration)
        {
            // A zero duration, which includes sanitized negative values, stops the clip at once.
            if (duration <= 0f)
            {
                source.Stop();
                yield break;
            }

            float startVolume = source.volume;

            for (float t = 0f; t < duration; t += Time.deltaTime)
            {
                // Volume falls linearly from its current level. With a duration of 2 and a start
                // of 1, it is about 0.5 at t = 1.
                source.volume = Mathf.Lerp(startVolume, 0f, t / duration);
                yield return null;
            }

            source.Stop();
            source.volume = 0f;
        }

        private IEnumerator FadeIn(AudioSource source, AudioClip clip, float duration)
        {
            // The clip starts playing at volume 0 and is then raised toward _musicTargetVolume.
            source.clip = clip;
            source.volume = 0f;
            source.Play();

            if (duration <= 0f)
            {
                source.volume = _musicTargetVolume;
                yield break;
            }

            for (float t = 0f; t < duration; t += Time.deltaTime)
            {
                source.volume = Mathf.Lerp(0f, _musicTargetVolume, t / duration);
                yield return null;
            }

            // Sets the exact target at the end, since the last loop step stops just short of t =
            // duration.
            source.volume = _musicTargetVolume;
        }
        #endregion
    }
}
