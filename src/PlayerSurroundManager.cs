/*
 * Hands out target positions on two rings around the player: an inner combat ring and an outer
 * waiting ring, each with evenly spaced points. Enemies ask through GetTargetPosition or an
 * EnemyEventBus combat-slot request. Each call keeps an enemy's combat slot, or claims the nearest
 * free one, or else falls back to a waiting slot. Assignments live in two dictionaries keyed by
 * enemy and are freed on death or ReleaseSlot. World positions are recomputed from the player's
 * current position on every call, so the rings follow the player.
 */
namespace TheRebirthKnight
{
    using System.Collections.Generic;
    using UnityEngine;

    public class PlayerSurroundManager : MonoBehaviour
    {
        public static PlayerSurroundManager Instance { get; private set; }

        [Header("Боевые слоты (атака)")]
        [SerializeField] private int _maxSlots = 8;
        [SerializeField] private float _slotRadius = 2.5f;

        [Header("Слоты ожидания (внешний круг)")]
        [SerializeField] private int _maxWaitSlots = 12;
        [SerializeField] private float _waitRadius = 5f;

        [Header("Игрок")]
        [SerializeField] private Transform _player;

        [Header("Допуск")]
        [SerializeField] private float _slotReachedDistance = 0.6f;

        /// <summary>
        /// Each enemy holds at most one index in each map, from 0 to the ring's count minus one.
        /// </summary>
        private readonly Dictionary<EnemyBase, int> _combatSlots = new();
        private readonly Dictionary<EnemyBase, int> _waitSlots = new();

        private void Awake()
        {
            if (Instance != null) { Destroy(gameObject); return; }
            Instance = this;
        }

        private void OnEnable()
        {
            EnemyEventBus.OnEnemyDied += HandleEnemyDied;
            EnemyEventBus.OnRequestCombatSlot += HandleCombatSlotRequest;
        }

        private void OnDisable()
        {
            EnemyEventBus.OnEnemyDied -= HandleEnemyDied;
            EnemyEventBus.OnRequestCombatSlot -= HandleCombatSlotRequest;
        }

        public Vector3 GetTargetPosition(EnemyBase enemy)
        {
            // A held combat slot is kept even if a nearer one has since been freed.
            if (_combatSlots.ContainsKey(enemy))
                return CombatSlotToWorld(_combatSlots[enemy]);

            // Waiting enemies try for a combat slot on every call, so one is promoted as soon as a
            // combat slot frees up.
            int combatIndex = FindNearestFreeSlot(enemy.transform.position, _combatSlots, _maxSlots, CombatSlotToWorld);
            if (combatIndex >= 0)
            {
                // The waiting slot is dropped on promotion so another enemy can claim its index.
                _waitSlots.Remove(enemy);
                _combatSlots[enemy] = combatIndex;
                return CombatSlotToWorld(combatIndex);
            }

            // Once given, a waiting slot is kept until promotion or release.
            if (!_waitSlots.ContainsKey(enemy))
            {
                int waitIndex = FindNearestFreeSlot(enemy.transform.position, _waitSlots, _maxWaitSlots, WaitSlotToWorld);
                // When every waiting slot is taken a random index is used, so with 12 waiting
                // slots a 13th waiting enemy shares a point with another enemy.
                _waitSlots[enemy] = waitIndex >= 0 ? waitIndex : Random.Range(0, _maxWaitSlots);
            }

            return WaitSlotToWorld(_waitSlots[enemy]);
        }

        public bool IsAtCombatSlot(EnemyBase enemy)
        {
            if (!_combatSlots.TryGetValue(enemy, out int slot))
                return false;

            Vector3 target = CombatSlotToWorld(slot);
            // Full 3D distance, so a height gap between enemy and player counts against the
            // tolerance, since slot points share the player's y.
            return Vector3.Distance(enemy.transform.position, target) <= _slotReachedDistance;
        }

        public void ReleaseSlot(EnemyBase enemy)
        {
            _combatSlots.Remove(enemy);
            _waitSlots.Remove(enemy);
        }

        private void HandleEnemyDied(EnemyBase enemy) => ReleaseSlot(enemy);
        private void HandleCombatSlotRequest(EnemyBase enemy, System.Action<Vector3, bool> callback)
        {
            Vector3 target = GetTargetPosition(enemy);
            bool isAtSlot = IsAtCombatSlot(enemy);
            // The callback runs synchronously with the target point and whether the enemy has
            // reached a combat slot.
            callback(target, isAtSlot);
        }

        private int FindNearestFreeSlot(
            Vector3 enemyPos,
            Dictionary<EnemyBase, int> slots,
            int maxCount,
            System.Func<int, Vector3> slotToWorld)
        {
            // The set of taken indices is rebuilt from the map on each call.
            var taken = new HashSet<int>(slots.Values);
            int nearest = -1;
            float nearestDist = float.MaxValue;

            for (int i = 0; i < maxCount; i++)
            {
                if (taken.Contains(i)) continue;
                float dist = Vector3.Distance(enemyPos, slotToWorld(i));
                // Strict less-than sends ties to the lower index, and -1 comes back when every
                // slot is taken.
                if (dist < nearestDist) { nearestDist = dist; nearest = i; }
            }
            return nearest;
        }

        private Vector3 CombatSlotToWorld(int index)
        {
            // Index 0 lies along +z from the player. With 8 slots and radius 2.5, index 2 is at 90
            // degrees, so sin is 1, cos is 0, and the offset is (2.5, 0, 0).
            float angle = index * (360f / _maxSlots) * Mathf.Deg2Rad;
            Vector3 offset = new Vector3(Mathf.Sin(angle), 0f, Mathf.Cos(angle)) * _slotRadius;
            return _player.position + offset;
        }

        private Vector3 WaitSlotToWorld(int index)
        {
            // Same layout as the combat ring but with the waiting count and radius.
            float angle = index * (360f / _maxWaitSlots) * Mathf.Deg2Rad;
            Vector3 offset = new Vector3(Mathf.Sin(angle), 0f, Mathf.Cos(angle)) * _waitRadius;
            return _player.position + offset;
        }

        private void OnDrawGizmos()
        {
            // Editor-only drawing of every slot point, skipped until a player is assigned.
            if (_player == null) return;

            // Боевые слоты — оранжевые
            Gizmos.color = new Color(1f, 0.3f, 0f, 0.5f);
            for (int i = 0; i < _maxSlots; i++)
                Gizmos.DrawSphere(CombatSlotToWorld(i), 0.2f);

            // Слоты ожидания — синие
            Gizmos.color = new Color(0.3f, 0.3f, 1f, 0.3f);
            for (int i = 0; i < _maxWaitSlots; i++)
                Gizmos.DrawSphere(WaitSlotToWorld(i), 0.15f);
        }
    }
}
