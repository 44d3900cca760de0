/*
 * Spawns pooled barrels at this object's position on a fixed interval taken from the shared barrel
 * stats asset, and passes each barrel those stats so it can explode. A warning object is shown
 * only during the last second before each spawn.
 */
using Lean.Pool;
using UnityEngine;

namespace TheRebirthKnight
{
    public class BarrelSpawner : MonoBehaviour
    {
        [Header("Данные")]
        [SerializeField] private BarrelTrapSO  stats;
        [SerializeField] private GameObject    barrelPrefab;

        [Header("Префаб предупреждения")]
        [SerializeField] private GameObject    warningIndicator;

        private float _timer;
        private bool  _warned;

        private void Start()
        {
            // A negative start delays only the first spawn: with spawnDelay 2 and spawnInterval 5,
            // the first barrel appears after 7 seconds and later ones every 5.
            _timer = -stats.spawnDelay;
            if (warningIndicator) warningIndicator.SetActive(false);
        }

        private void Update()
        {
            _timer += Time.deltaTime;

            float timeUntilSpawn = stats.spawnInterval - _timer;
            if (warningIndicator)
                warningIndicator.SetActive(timeUntilSpawn <= 1f && timeUntilSpawn > 0f);

            if (_timer < stats.spawnInterval) return;

            _timer = 0f;
            SpawnBarrel();
        }

        private void SpawnBarrel()
        {
            var barrel = LeanPool.Spawn(barrelPrefab, transform.position, Quaternion.identity);
            if (barrel.TryGetComponent<ExplosiveBarrel>(out var eb))
                eb.Init(stats);
        }
    }
}
