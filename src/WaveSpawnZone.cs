/*
 * Picks spawn and teleport positions for enemies inside a box zone. It samples random points on
 * the zone's flat rectangle, snaps each to the nearest walkable A* node, and rejects nodes whose
 * height differs from the sample by more than _maxYDeviation. If no sample is accepted within
 * _maxAttempts, the walkable node nearest the zone centre, or the centre itself, is used instead,
 * so SpawnEnemy and TeleportToZone always place the enemy. Placed enemies are then teleported as
 * A* agents. The zone also hands out patrol points from a linked PatrolZone and previews its
 * sampling as gizmos.
 */
using Lean.Pool;
using Pathfinding;
using System;
using UnityEngine;

namespace TheRebirthKnight
{
    /// <summary>
    /// Скрипт зоны спавна для системы волн.
    /// На сцене — пустой объект с этим компонентом и трансформом.
    /// Scale/Rotation объекта задают область появления врагов.
    /// Поиск валидных точек делегирован A* через GetNearest + Mathf.Abs(delta.y).
    /// </summary>
    public class WaveSpawnZone : MonoBehaviour
    {
        [Header("Геометрия зоны")]
        [SerializeField] Vector3 _size = new(4f, 2f, 4f);

        [Header("A* Pathfinding")]
        [Tooltip("Макс. отклонение по Y между кандидатом и ближайшим узлом графа")]
        [SerializeField] float _maxYDeviation = 2f;
        /// <summary>
        /// Samples per TryGetRandomPoint call; zero or less makes the search fail at once, so
        /// callers use the centre fallback.
        /// </summary>
        [SerializeField] int _maxAttempts = 15;

        [Header("Тип зоны")]
        [SerializeField] EnumSpawnType _zoneType;

        [Header("Патрулирование на поле")]
        [SerializeField] PatrolZone _patrolZone;
        public EnumSpawnType ZoneType => _zoneType;

        public Vector3[] GetPatrolPositions()
        {
            // Without a PatrolZone this returns null rather than an empty array; otherwise each
            // call generates a new random set.
            if (_patrolZone == null) return null;
            return _patrolZone.GeneratePatrolPoints();
        }

        /// <summary>
        /// Случайная точка внутри зоны.
        /// A* валидация.
        /// </summary>
        public bool TryGetRandomPoint(out Vector3 result)
        {
            if (AstarPath.active == null)
            {
                // Logged on every call while no A* graph is active.
                Debug.LogError($"[WaveSpawnZone] {name}: AstarPath.active == null");
                result = Vector3.zero;
                return false;
            }

            NearestNodeConstraint constraint = NearestNodeConstraint.Walkable;

            for (int i = 0; i < _maxAttempts; i++)
            {
                Vector3 rawTarget = GetRandomPointInBounds();

                var nearest = AstarPath.active.GetNearest(rawTarget, constraint);

                if (nearest.node == null)
                    continue;
                // Rejects snaps to another level of the map: with the zone plane at y = 0 and
                // _maxYDeviation 2, a node at y = 2.5 is skipped and one at y = 1.8 is accepted.
                if (Mathf.Abs(nearest.position.y - rawTarget.y) > _maxYDeviation)
                    continue;

                // Returns the node position, not the raw sample, so the result lies on the graph.
                result = nearest.position;
                return true;
            }

            result = Vector3.zero;
            return false;
        }

        /// <summary>
        /// Спавн с A* валидацией + Teleport.
        /// </summary>
        public void SpawnEnemy(GameObject prefab, Quaternion rotation, Action<GameObject, WaveSpawnZone> onSpawned)
        {
            GameObject newEnemy;
            Vector3 spawnPos;

            // A failed search still spawns, at the position from GetCenterFallback.
            if (TryGetRandomPoint(out spawnPos))
            {
                newEnemy = LeanPool.Spawn(prefab, spawnPos, rotation);
            }
            else
            {
                spawnPos = GetCenterFallback();
                newEnemy = LeanPool.Spawn(prefab, spawnPos, rotation);
            }

            if (newEnemy == null)
            {
                Debug.LogError($"[WaveSpawnZone] {name}: LeanPool вернул null для {prefab.name}");
                return;
            }

            // Moves the A* agent itself to the spawn position, with movement stopped around the
            // call.
            if (newEnemy.TryGetComponent<IAstarAI>(out var ai))
            {
                ai.isStopped = true;
                ai.Teleport(spawnPos);
                ai.isStopped = false;
            }

            Debug.DrawRay(spawnPos, Vector3.up * 2f, Color.green, 5f);
            // Passes this zone along with the enemy.
            onSpawned?.Invoke(newEnemy, this);
        }

        /// <summary>
        /// Телепортация существующего врага + валидация.
        /// </summary>
        public bool TeleportToZone(GameObject enemy)
        {
            // Always returns true: a failed search only swaps in the centre fallback and logs a
            // warning.
            if (!TryGetRandomPoint(out Vector3 spawnPos))
            {
                spawnPos = GetCenterFallback();
                Debug.LogWarning($"[WaveSpawnZone] {name}: TryGetRandomPoint провалился, фолбек: {spawnPos}");
            }

            // The transform is set first, which covers objects without an A* agent; agents are
            // then also teleported, without being stopped.
            enemy.transform.position = spawnPos;

            // A* Teleport если есть сразу
            if (enemy.TryGetComponent<IAstarAI>(out var ai))
                ai.Teleport(spawnPos);

            return true;
        }

        // ── Fallback ───────────────────────────────────────────────────────────
        public Vector3 GetCenterFallback()
        {
            // Without A*, or with no walkable node found, the raw centre is returned, which may be
            // off the graph.
            if (AstarPath.active == null)
                return transform.position;

            var nearest = AstarPath.active.GetNearest(transform.position, NearestNodeConstraint.Walkable);
            if (nearest.node == null)
                return transform.position;

            return nearest.position;
        }

        // ── Геометрия внутренняя ───────────────────────────────────────────────
        /// <summary>
        /// Чистая геометрия — случайная точка внутри OBB зоны.
        /// Без физического cast'а в воздух.
        /// </summary>
        Vector3 GetRandomPointInBounds()
        {
            // _size.y only affects the gizmo; samples lie on the local y = 0 plane, scaled and
            // rotated by the transform.
            Vector3 half = _size * 0.5f;
            Vector3 localPoint = new(
                UnityEngine.Random.Range(-half.x, half.x),
                0f,
                UnityEngine.Random.Range(-half.z, half.z)
            );
            return transform.TransformPoint(localPoint);
        }

        // ── Gizmos ──────────────────────────────────────────────────────────────

        /// <summary>
        /// Зелёная сфера = A* нашёл Walkable в пределах Y.
        /// Красная сфера = кандидат отклонён (нет узла или Y).
        /// Жёлтая линия = от кандидата до найденного узла (если было смещение).
        /// </summary>
        void OnDrawGizmos()
        {
            // Order matters: DrawZoneBounds resets Gizmos.matrix to identity, and the preview
            // needs that because it draws world positions.
            DrawZoneBounds();
            DrawSpawnPointPreview();
        }

        void DrawZoneBounds()
        {
            Gizmos.color = new Color(0f, 1f, 0f, 0.15f);
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.DrawCube(Vector3.zero, _size);

            Gizmos.color = Color.green;
            Gizmos.DrawWireCube(Vector3.zero, _size);

            // Returns to world space for the centre dot and for the preview drawn next.
            Gizmos.matrix = Matrix4x4.identity;
            Gizmos.color = Color.white;
            Gizmos.DrawSphere(transform.position, 0.1f);
        }

        void DrawSpawnPointPreview()
        {
            if (AstarPath.active == null)
                return;

            NearestNodeConstraint constraint = NearestNodeConstraint.Walkable;

            // Draws five new random samples on every gizmo repaint, so the dots move between
            // redraws; they are judged by the same Y rule as TryGetRandomPoint.
            for (int i = 0; i < 5; i++)
            {
                Vector3 rawTarget = GetRandomPointInBounds();
                var nearest = AstarPath.active.GetNearest(rawTarget, constraint);

                bool valid = nearest.node != null &&
                             Mathf.Abs(nearest.position.y - rawTarget.y) <= _maxYDeviation;

                Gizmos.color = valid ? Color.green : Color.red;
                Gizmos.DrawSphere(valid ? nearest.position : rawTarget, 0.15f);

                // The yellow line is skipped when the snap moved the point 0.05 units or less.
                if (valid && Vector3.Distance(rawTarget, nearest.position) > 0.05f)
                {
                    Gizmos.color = Color.yellow;
                    Gizmos.DrawLine(rawTarget, nearest.position);
                }
            }
        }
    }
}
