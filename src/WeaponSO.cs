/*
 * Asset describing a weapon: bolt prefab, shot and reload clip arrays, name, reload time, bolt
 * speed, range, magazine and reserve sizes, and fire rate in shots per second.
 */
using UnityEngine;

namespace TheRebirthKnight
{
    [CreateAssetMenu(fileName = "WeaponSO", menuName = "TheRebirthKnight/WeaponSO")]
    public class WeaponSO : ScriptableObject
    {
        [Header("Визуал")]
        public GameObject boltPrefab;
        public AudioClip[] shootSound;
        public AudioClip[] reloadSound;

        public string weaponName  = "Crossbow";
        public float reloadTime   = 2.5f;
        public float boltSpeed    = 30f;
        public float maxRange     = 100f;
        public int maxAmmo        = 10; // размер магазина (фиксированный)
        public int startReserve   = 20;
        public int maxReserve     = 60;

        [Header("Скорострельность")]
        [Tooltip("Выстрелов в секунду. 1 = раз в секунду, 3 = три раза в секунду")]
        public float fireRate     = 1f;

        /// <summary>
        /// Gives code read-only access to the serialized maxAmmo.
        /// </summary>
        public int MaxAmmo => maxAmmo;
    }
}
