using UnityEngine;

namespace TheRebirthKnight.Host
{
    /// <summary>Trap and barrel data assets.</summary>
    public static partial class Data
    {
        public static TrapStatsSO TrapStats(string name, float damage, float cooldown, AudioClip hit = null, AudioClip swing = null, ParticleSystem effect = null)
        {
            var so = ScriptableObject.CreateInstance<TrapStatsSO>();
            so.name = so.trapName = name;
            so.damage = damage;
            so.cooldown = cooldown;
            so.hitSound = hit;
            so.swingSound = swing;
            so.effectPrefab = effect;
            return so;
        }

        public static BarrelTrapSO BarrelTrap()
        {
            var so = ScriptableObject.CreateInstance<BarrelTrapSO>();
            so.name = "BarrelTrap";
            so.playerMask = LayerMask.GetMask("Player");
            so.enemyMask = LayerMask.GetMask("Enemy");
            so.groundMask = LayerMask.GetMask("Ground");
            so.explosionSound = Kit.Clip("BarrelExplosion", 1.2f);
            so.spawnDelay = 1f;
            so.spawnInterval = 4f;
            so.damage = 25f;
            so.explosionRadius = 4f;
            so.knockbackForce = 8f;
            return so;
        }
    }
}
