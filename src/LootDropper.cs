/*
 * Drops loot when TryDropLoot is called. Health, ammo, armor and coin entries each roll their own
 * chance independently, so one call can spawn anywhere from none to all four. Each spawned object
 * comes from the LeanPool and flies along a curved DOTween path to a random point around the drop
 * center. Its collider stays off until landing, and it gets a scale punch on arrival. A spawned
 * coin receives the enemy's CoinReward as its value.
 */
using System;
using Lean.Pool;
using UnityEngine;
using DG.Tweening;

namespace TheRebirthKnight
{
    #region STRUCT

    [Serializable]
    public class LootEntry
    {
        public GameObject prefab;
        /// <summary>
        /// This is the probability of one drop per TryDropLoot call. A value of 1 always drops,
        /// since Random.value never exceeds 1.
        /// </summary>
        [Range(0f, 1f)] public float dropChance = 0.3f;
    }
    #endregion
    
    public class LootDropper : MonoBehaviour
    {
        [Header("Лут")]
        [SerializeField] private LootEntry _healthLoot;
        [SerializeField] private LootEntry _ammoLoot;
        [SerializeField] private LootEntry _coinLoot;
        [SerializeField] private LootEntry _armorLoot;
        
        [Header("Спавн")]
        [SerializeField] private Transform _spawnPoint;
        [SerializeField] private float _spawnOffsetY = 0.5f;
       
        
        [Header("Дуга полёта")]
        [SerializeField] private float _arcHeight = 1.2f;
        [SerializeField] private float _flyDuration = 0.5f;
        [SerializeField] private float _minOffset = 0.5f; // минимальный радиус разлёта
        [SerializeField] private float _maxOffset = 1.5f; // максимальный радиус разлёта

        private EnemyBase _enemy;

        private void Awake()
        {
            // The coin value is read from the EnemyBase on the same GameObject.
            _enemy = GetComponent<EnemyBase>();
        }

        #region PUBLIC METHODS

        public void TryDropLoot()
        {
            // An assigned spawn point wins. Otherwise the center is the object's position raised
            // by _spawnOffsetY.
            Vector3 center = _spawnPoint ? _spawnPoint.position : transform.position + Vector3.up * _spawnOffsetY;

            TrySpawn(_healthLoot, center);
            TrySpawn(_ammoLoot, center);
            TrySpawn(_armorLoot, center);
            
            var coin = TrySpawn(_coinLoot, center);
            // Only the coin needs post-spawn setup. The null-conditionals skip Init when no coin
            // dropped or the prefab has no CoinPickup.
            coin?.GetComponent<CoinPickup>()?.Init(_enemy.CoinReward);
        }

        #endregion

        #region PRIVATE METHODS
        
        private GameObject TrySpawn(LootEntry entry, Vector3 center)
        {
            // An entry that is missing or has no prefab never drops.
            if (entry?.prefab == null)
            {
                return null;
            }

            // Example: with dropChance 0.3, a roll of 0.25 spawns and a roll of 0.6 returns null.
            if (UnityEngine.Random.value > entry.dropChance)
            {
                return null;
            }

            return SpawnWithArc(entry.prefab, center);
        }

        private GameObject SpawnWithArc(GameObject prefab, Vector3 spawnPos)
        {
            // направление разлёта по горизонтали — нормализованный вектор
            Vector3 rndOffset = new Vector3(
                UnityEngine.Random.Range(-1f, 1f),
                0f,
                UnityEngine.Random.Range(-1f, 1f)
            ).normalized;
            
            // реальный радиус — минимум + случайная надбавка
            Vector3 targetPos = spawnPos + rndOffset * UnityEngine.Random.Range(_minOffset, _maxOffset);

            // Spawning happens at the center, and the tween moves the object out from there.
            var go = LeanPool.Spawn(prefab, spawnPos, Quaternion.identity);
            if (go == null)
            {
                return null;
            }

            // Коллайдер выключен до приземления
            var col = go.GetComponent<Collider>();
            if (col != null)
            {
                // Keeping the collider off during flight stops the pickup's trigger from
                // collecting it mid-air.
                col.enabled = false;
            }

            // The control point sits halfway along the ground line and lifted by _arcHeight. For
            // example, spawnPos (0,0,0) and target (1,0,0) with height 1.2 give mid (0.5,1.2,0).
            Vector3 mid = Vector3.Lerp(spawnPos, targetPos, 0.5f) + Vector3.up * _arcHeight;

            // A Catmull-Rom path through the three points, with resolution 10, makes a smooth arc
            // over _flyDuration seconds. OutQuad slows it near landing.
            go.transform.DOPath(new[] { spawnPos, mid, targetPos },
                    _flyDuration, PathType.CatmullRom, PathMode.Full3D, 10)
                .SetEase(Ease.OutQuad)
                .OnComplete(() =>
                {
                    if (col != null)
                    {
                        col.enabled = true;
                    }
                    
                    // After landing, the scale punches by 0.3 over 0.2 seconds with vibrato 2 and
                    // elasticity 0.5.
                    go.transform.DOPunchScale(
                        Vector3.one * 0.3f, 
                        0.2f, 
                        2, 
                        0.5f
                    );
                });

            return go;
        }
        
        #endregion
    }
}
