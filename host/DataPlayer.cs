using UnityEngine;

namespace TheRebirthKnight.Host
{
    public static partial class Data
    {
        /// <summary>The crossbow's data with its bolt prefab (an asset).</summary>
        public static WeaponSO Crossbow()
        {
            var so = ScriptableObject.CreateInstance<WeaponSO>();
            so.name = "CrossbowSO";
            so.reloadTime = 2f;
            so.boltSpeed = 40f;
            so.maxRange = 60f;
            so.maxAmmo = 5;
            so.startReserve = 10;
            so.maxReserve = 30;
            so.fireRate = 2f;
            so.shootSound = new[] { Kit.Clip("CrossbowShot", 0.3f) };
            so.reloadSound = new[] { Kit.Clip("CrossbowReload", 0.8f) };
            using (Engine.Assets()) so.boltPrefab = Kit.Add<CrossbowBolt>("CrossbowBolt").gameObject;
            return so;
        }
    }
}
