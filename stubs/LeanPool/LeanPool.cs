// Stand-in for Lean Pool: LeanPool, which spawns clones of prefabs and reuses despawned ones.
using System.Collections.Generic;
using UnityEngine;

namespace Lean.Pool
{
    public static class LeanPool
    {
        static readonly Dictionary<GameObject, GameObject> _prefabOf = new Dictionary<GameObject, GameObject>(ReferenceEqualityComparer.Instance);
        static readonly Dictionary<GameObject, List<GameObject>> _despawned = new Dictionary<GameObject, List<GameObject>>(ReferenceEqualityComparer.Instance);
        static readonly List<(GameObject clone, float at)> _delayed = new List<(GameObject, float)>();


        public static GameObject Spawn(GameObject prefab, Transform parent = null, bool worldPositionStays = false)
        {
            if (prefab == null) { Debug.LogError("Attempting to spawn a null prefab."); return null; }
            Transform p = prefab.transform;
            if (worldPositionStays || parent == null) return Spawn(prefab, p.position, p.rotation, parent);
            return Spawn(prefab, parent.TransformPoint(p.localPosition), parent.rotation * p.localRotation, parent);
        }

        public static GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation, Transform parent = null)
        {
            if (prefab == null) { Debug.LogError("Attempting to spawn a null prefab."); return null; }
            if (_despawned.TryGetValue(prefab, out var free))
            {
                free.RemoveAll(c => c == null);
                if (free.Count > 0)
                {
                    GameObject clone = free[free.Count - 1];
                    free.RemoveAt(free.Count - 1);
                    clone.transform.SetParent(parent, false);
                    clone.transform.position = position;
                    clone.transform.rotation = rotation;
                    // No IPoolable or OnSpawn/OnDespawn notification is sent here, whether a clone
                    // is reused or newly made, unlike Lean Pool, whose pools can send one.
                    clone.SetActive(true);
                    return clone;
                }
            }
            foreach (GameObject gone in new List<GameObject>(_prefabOf.Keys)) if (gone == null) _prefabOf.Remove(gone);
            var made = (GameObject)Cloner.Clone(prefab, parent, position, rotation);
            _prefabOf[made] = prefab;
            return made;
        }

        public static void Despawn(Component clone, float delay = 0f)
        {
            if (clone != null) Despawn(clone.gameObject, delay);
        }

        public static void Despawn(GameObject clone, float delay = 0f)
        {
            if (clone == null) { Debug.LogWarning("You're attempting to despawn a null gameObject."); return; }
            if (!_prefabOf.ContainsKey(clone))
            {
                Debug.LogWarning("You're attempting to despawn " + clone.name + ", but it wasn't spawned from a pool, so it will be destroyed.", clone);
                if (clone.IsAsset) Debug.LogError("Destroying assets is not permitted to avoid data loss.");
                else Object.Destroy(clone, delay);
                return;
            }
            if (delay > 0f) _delayed.Add((clone, Time.time + delay));
            else DespawnNow(clone);
        }

        static void DespawnNow(GameObject clone)
        {
            _delayed.RemoveAll(d => ReferenceEquals(d.clone, clone));
            if (clone == null || !_prefabOf.TryGetValue(clone, out GameObject prefab)) return;
            if (!_despawned.TryGetValue(prefab, out var free)) _despawned[prefab] = free = new List<GameObject>();
            if (free.Contains(clone)) { Debug.LogWarning("You're attempting to despawn " + clone.name + ", but it's already despawned.", clone); return; }
            clone.SetActive(false);
            free.Add(clone);
        }

        /// <summary>Engine.Reset: the clones of the old run are forgotten.</summary>
        internal static void Reset() { _prefabOf.Clear(); _despawned.Clear(); _delayed.Clear(); }

        /// <summary>Run by the engine every frame after coroutines: delayed despawns come due.</summary>
        internal static void Update()
        {
            foreach (var d in _delayed.ToArray())
                if (d.at <= Time.time + 1e-5f) DespawnNow(d.clone);
        }
    }
}
