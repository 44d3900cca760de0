/*
 * Kills enemies that stay too long inside a box volume. Update polls every _checkInterval seconds.
 * Each poll finds active EnemyBase colliders on the "Enemy" layer inside the box's world-space
 * bounds and adds one interval to each one's tracked time. Once an enemy's total reaches
 * _deathDelay, the poll deals _damageAmount to it. Enemies missing from a poll lose their
 * accumulated time, so only an unbroken stay counts, and all tracking is dropped when the
 * component is disabled.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TheRebirthKnight
{
    [RequireComponent(typeof(BoxCollider))]
    public class DestroyEnemyZone : MonoBehaviour
    {
        [Header("Зона убийства застрявших врагов (для спавн-поинтов)")]
        [Tooltip("Сколько секунд враг должен находиться в зоне, чтобы его убить")]
        [SerializeField] private float _deathDelay = 8f;

        [Tooltip("Какой урон наносить (9999 = мгновенная смерть)")]
        [SerializeField] private float _damageAmount = 9999f;

        [Tooltip("Как часто проверять зону (0.2 = каждые 5 кадров)")]
        [SerializeField] private float _checkInterval = 0.2f;

        [Header("── DEBUG ──")]
        [SerializeField] private bool _debugMode = true;

        /// <summary>
        /// Time per enemy is counted in whole check intervals, not measured. After a poll, entries
        /// remain only for enemies seen in that poll and not yet damaged.
        /// </summary>
        private readonly Dictionary<EnemyBase, float> _enemiesInZone = new Dictionary<EnemyBase, float>();
        private float _timer;
        private BoxCollider _boxCollider;

        private void Awake()
        {
            _boxCollider = GetComponent<BoxCollider>();

            // На всякий случай если кто-то убрал BoxCollider
            if (_boxCollider == null)
            {
                Debug.LogError($"[DestroyEnemyZone] ❌ НЕТ BoxCollider на объекте!", this);
                enabled = false;
                return;
            }
            // Detection uses OverlapBox, not trigger messages; the collider is set to a trigger here
            // so the zone never stands as a solid wall at its spawn point.
            _boxCollider.isTrigger = true;

            if (_debugMode)
                Debug.Log($"[StuckZone] ✅ Зона готова (OverlapBox). Delay = {_deathDelay} сек | Size = {_boxCollider.size}", this);
        }

        private void Update()
        {
            _timer += Time.deltaTime;
            // The timer resets to zero rather than subtracting the interval, so overshoot is
            // dropped. With the default 0.2 s, a 0.25 s frame starts the next count from 0.
            if (_timer >= _checkInterval)
            {
                SelfCheckWithOverlapBox();
                _timer = 0f;
            }
        }

        // ======================== ГЛАВНЫЙ МЕТОД ========================
        private void SelfCheckWithOverlapBox()
        {
            // Awake disables the component when the collider is missing; this guard also covers a
            // collider removed later.
            if (_boxCollider == null) return;

            // In world space, as the collider and its gizmo: scaled, rotated, centre offset included.
            Vector3 boxCenter = transform.TransformPoint(_boxCollider.center);
            // Half-extents include the full world scale. For example, size (2,1,4) with scale
            // (2,2,2) gives (2,1,4).
            Vector3 halfSize = Vector3.Scale(_boxCollider.size, transform.lossyScale) * 0.5f;

            // Ищем только врагов в пределах BoxCollider
            Collider[] hits = Physics.OverlapBox(
                boxCenter,
                halfSize,
                transform.rotation,
                LayerMask.GetMask("Enemy")
            );

            HashSet<EnemyBase> currentEnemies = new HashSet<EnemyBase>();
            List<EnemyBase> toRemove = new List<EnemyBase>();

            foreach (Collider hit in hits)
            {
                // A collider without EnemyBase, or an inactive enemy, is skipped, so it counts as
                // having left and its time is dropped below.
                if (!hit.TryGetComponent(out EnemyBase enemy)) continue;
                if (!enemy.isActiveAndEnabled) continue;

                currentEnemies.Add(enemy);

                // With the default 8 s delay and 0.2 s interval, an enemy starts at 0.2 and is
                // damaged after about 40 consecutive polls.
                if (_enemiesInZone.ContainsKey(enemy))
                    _enemiesInZone[enemy] += _checkInterval;
                else
                {
                    _enemiesInZone[enemy] = _checkInterval;
                    if (_debugMode)
                        Debug.Log($"[StuckZone] {enemy.name} обнаружен в зоне спавна", this);
                }

                float time = _enemiesInZone[enemy];
                if (_debugMode)
                    Debug.Log($"[StuckZone] {enemy.name} в зоне: {time:F1}/{_deathDelay:F1} сек", this);

                if (time >= _deathDelay)
                {
                    if (_debugMode)
                        Debug.Log($"[StuckZone] 🔥 УБИВАЕМ ЗАСТРЯВШЕГО {enemy.name} (OverlapBox)", this);

                    enemy.TakeDamage(_damageAmount);
                    // Damaged enemies leave tracking at once. If the hit does not kill, the enemy
                    // starts over from one interval on the next poll.
                    toRemove.Add(enemy);
                }
            }

            // Удаляем тех, кого убили или кто вышел
            foreach (var pair in _enemiesInZone)
            {
                if (!currentEnemies.Contains(pair.Key))
                    toRemove.Add(pair.Key);
            }

            // Removal waits until both loops finish because the dictionary cannot be changed while
            // it is being enumerated.
            foreach (var enemy in toRemove)
                _enemiesInZone.Remove(enemy);
        }

        // ======================== GIZMOS ===============================
        private void OnDrawGizmosSelected()
        {
            // The collider is read here because _boxCollider is set only in Awake, which does not
            // run in edit mode. Drawing in the transform's matrix shows the same box that
            // OverlapBox tests.
            BoxCollider col = GetComponent<BoxCollider>();
            if (col == null) return;

            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.color = new Color(1f, 0.0f, 0.0f, 0.35f);
            Gizmos.DrawCube(col.center, col.size);
        }

        private void OnDisable()
        {
            if (_debugMode)
                Debug.Log($"[StuckZone] Зона отключена", this);

            _enemiesInZone.Clear();
        }
    }
}
