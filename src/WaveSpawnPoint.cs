/*
 * Keeps one live enemy per spawn transform until a quota is used up. Once LevelManager exists and
 * the level has set the prefab field, each spawn transform gets an enemy. When an enemy dies, its
 * slot is freed and, if the quota still allows, refilled after _respawnDelay. Spawned enemies are
 * teleported onto the A* graph, given patrol points from the linked WaveSpawnZone and announced
 * through OnEnemySpawned, while SpawnEnemy spawns any prefab without counting it or tracking its
 * death.
 */
using Lean.Pool;
using Pathfinding;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TheRebirthKnight
{
    /// <summary>
    /// Точка спавна врага.
    /// Хранит спавн-трансформы, подписывается на смерть врагов
    /// и даёт событие OnEnemySpawned выше по дереву.
    /// </summary>
    public class WaveSpawnPoint : MonoBehaviour
    {
        [Header("Тип зоны (должен совпадать с WaveEnemyGroup.zoneType)")]
        [SerializeField] EnumSpawnType _zoneType;

        [Header("Точки спавна")]
        [SerializeField] Transform[] _spawnPoints;

        [Header("Патруль (опционально)")]
        [SerializeField] WaveSpawnZone _waveZone;

        [Header("Респавн")]
        [SerializeField] float _respawnDelay = 3f;

        /// <summary>
        /// Set from outside. Spawning waits until the prefab is non-null, and the quota caps how
        /// many enemies this point ever spawns, respawns included.
        /// </summary>
        [HideInInspector] public GameObject enemyPrefabFromLevel;
        [HideInInspector] public int totalToSpawnFromLevel;

        int _spawnedCount;
        Vector3[] _patrolPoints;

        /// <summary>
        /// Maps each spawn transform to its current live enemy; a point with an entry gets no new
        /// spawn.
        /// </summary>
        readonly Dictionary<Transform, EnemyBase> _activeByPoint = new();

        public EnumSpawnType ZoneType => _zoneType;

        public event Action<GameObject> OnEnemySpawned;

        public Transform GetFirstSpawnPoint()
        {
            // Falls back to this object's own transform when no spawn transforms are set.
            if (_spawnPoints != null && _spawnPoints.Length > 0)
                return _spawnPoints[0];
            return transform;
        }

        void Awake()
        {
            if (_waveZone != null)
                _patrolPoints = _waveZone.GetPatrolPositions();
        }

        void Start()
        {
            // Each call generates a new random set, so this array replaces the one fetched in
            // Awake.
            if (_waveZone != null)
                _patrolPoints = _waveZone.GetPatrolPositions();

            StartCoroutine(WaitForLevelManager());
        }

        IEnumerator WaitForLevelManager()
        {
            // Checks each frame until both conditions hold; if the prefab is never assigned, no
            // enemy spawns.
            yield return new WaitUntil(() => LevelManager.Instance != null);
            yield return new WaitUntil(() => enemyPrefabFromLevel != null);

            InitialSpawn();
        }

        void InitialSpawn()
        {
            if (_spawnPoints == null || _spawnPoints.Length == 0)
                return;

            foreach (Transform point in _spawnPoints)
            {
                if (point == null) continue;
                TrySpawnAtPoint(point);
            }
        }

        bool CanSpawnMore()
        {
            // Counts successful spawns only: with 3 points and a quota of 5, 3 enemies spawn at
            // first and 2 more as respawns, after which deaths leave their points empty.
            return _spawnedCount < totalToSpawnFromLevel;
        }

        void TrySpawnAtPoint(Transform point)
        {
            if (!CanSpawnMore()) return;

            // Не спавним если в этой точке уже есть живой враг
            if (_activeByPoint.ContainsKey(point)) return;

            GameObject newEnemy = LeanPool.Spawn(enemyPrefabFromLevel, point.position, point.rotation);
            if (newEnemy == null)
            {
                Debug.LogError("[WaveSpawnPoint] LeanPool вернул null");
                return;
            }

            EnemyBase enemy = newEnemy.GetComponent<EnemyBase>();
            if (enemy == null)
            {
                Debug.LogError($"[WaveSpawnPoint] нет EnemyBase на {newEnemy.name}");
                return;
            }

            // Counted and recorded only after the pooled object proved to have an EnemyBase.
            _spawnedCount++;
            _activeByPoint[point] = enemy;

            // Телепорт к точке спавна
            if (newEnemy.TryGetComponent<IAstarAI>(out var ai))
            {
                // Teleport moves the A* agent itself to the point, with the agent stopped around
                // the call.
                ai.isStopped = true;
                ai.Teleport(point.position);
                ai.isStopped = false;
            }

            // Without patrol points, Init is not called.
            if (_patrolPoints != null && _patrolPoints.Length > 0)
                enemy.Init(_patrolPoints);

            OnEnemySpawned?.Invoke(newEnemy);

            // The handler captures this enemy and this point, so the death frees exactly this
            // slot.
            enemy.OnDeath += () =>
            {
                OnEnemyDeath(enemy, point);
            };
        }

        /// <summary>
        /// Unlike TrySpawnAtPoint, ignores the quota, the slot map and death tracking. A null point
        /// spawns nothing, and the spawned object goes only to onSpawned.
        /// </summary>
        public void SpawnEnemy(GameObject prefab, Transform point, Action<GameObject> onSpawned)
        {
            if (point == null) return;

            GameObject newEnemy = LeanPool.Spawn(prefab, point.position, point.rotation);
            if (newEnemy == null)
            {
                Debug.LogError($"[WaveSpawnPoint] {name}: LeanPool вернул null для {prefab.name}");
                return;
            }

            if (newEnemy.TryGetComponent<IAstarAI>(out var ai))
            {
                ai.isStopped = true;
                ai.Teleport(point.position);
                ai.isStopped = false;
            }

            Debug.DrawRay(point.position, Vector3.up * 2f, Color.cyan, 5f);
            onSpawned?.Invoke(newEnemy);
        }

        void OnEnemyDeath(EnemyBase enemy, Transform point)
        {
            // Убираем из словаря
            if (_activeByPoint.ContainsKey(point) && _activeByPoint[point] == enemy)
                _activeByPoint.Remove(point);

            // The quota is checked now and again inside TrySpawnAtPoint after the delay.
            if (CanSpawnMore())
                StartCoroutine(RespawnAfterDelay(point));
        }

        IEnumerator RespawnAfterDelay(Transform point)
        {
            yield return new WaitForSeconds(_respawnDelay);
            TrySpawnAtPoint(point);
        }
    }
}
