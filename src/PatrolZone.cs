/*
 * Produces patrol waypoints for enemies by sampling random points on the zone's flat rectangle,
 * which is _size scaled and rotated by the transform, and snapping each to the nearest walkable A*
 * node. Sampling stops when enough points are found or after five tries per wanted point. Callers
 * may therefore get fewer than _pointCount points, and get none when no A* graph is active. The
 * gizmo draws the same box in the editor.
 */
using Pathfinding;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TheRebirthKnight {
    /// <summary>
    /// Зона патрулирования врагов по полю.
    /// Scale/Rotation объекта задают область патруля.
    /// </summary>
    public class PatrolZone : MonoBehaviour {
        [Header("Геометрия")]
        [SerializeField] Vector3 _size = new(10f, 1f, 10f);

        [Header("Настройки")]
        [SerializeField] int _pointCount = 6;

        /// <summary>
        /// Генерирует точки патруля: случайные точки внутри зоны,
        /// ближайшие Walkable-узлы из A* графа.
        /// </summary>
        public Vector3[] GeneratePatrolPoints()
        {
            if (AstarPath.active == null)
            {
                Debug.LogWarning("[PatrolZone] AstarPath не инициализирован!");
                return Array.Empty<Vector3>();
            }

            List<Vector3> valid = new(_pointCount);
            // For example, _pointCount 6 allows 30 samples. Samples with no walkable node are
            // dropped, and samples that snap to the same node add duplicate points.
            int maxAttempts = _pointCount * 5;

            for (int i = 0; i < maxAttempts && valid.Count < _pointCount; i++)
            {
                Vector3 rawTarget = GetRandomPointInZone();
                var nearest = AstarPath.active.GetNearest(rawTarget, NearestNodeConstraint.Walkable);
                if (nearest.node != null)
                    valid.Add(nearest.position);
            }

            if (valid.Count < _pointCount)
                Debug.LogWarning($"[PatrolZone] {name}: сгенерировано {valid.Count}/{_pointCount} точек.");

            return valid.ToArray();
        }

        Vector3 GetRandomPointInZone()
        {
            // Only the X and Z of _size are sampled; the point lies on the zone's local y = 0
            // plane before the transform moves it into the world.
            Vector3 half = _size * 0.5f;
            Vector3 localPoint = new(
                UnityEngine.Random.Range(-half.x, half.x),
                0f,
                UnityEngine.Random.Range(-half.z, half.z)
            );
            return transform.TransformPoint(localPoint);
        }

        void OnDrawGizmos()
        {
            Gizmos.color = new Color(0f, 1f, 0.5f, 0.15f);
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.DrawCube(Vector3.zero, _size);
            Gizmos.color = new Color(0f, 1f, 0.5f, 0.8f);
            Gizmos.DrawWireCube(Vector3.zero, _size);
        }
    }
}
