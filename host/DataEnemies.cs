using UnityEngine;

namespace TheRebirthKnight.Host
{
    public static partial class Data
    {
        static EnemyStatsSO Enemy(string name, float health, float damage, float range, float speed, float cooldown, int score, int coins)
        {
            var so = ScriptableObject.CreateInstance<EnemyStatsSO>();
            so.name = name + "Stats";
            so.enemyName = name;
            so.maxHealth = health;
            so.damage = damage;
            so.attackRange = range;
            so.moveSpeed = speed;
            so.attackCooldown = cooldown;
            so.scoreReward = score;
            so.coinReward = coins;
            so.hitSounds = new[] { Kit.Clip(name + "Hit", 0.3f) };
            so.deathSounds = new[] { Kit.Clip(name + "Death", 0.8f) };
            so.footsteps = new[] { Kit.Clip("BoneStep", 0.2f) };
            return so;
        }

        // The light skeleton's reach covers its combat slot (2.5 m ring); archer and sniper reach their firing range.
        public static EnemyStatsSO SkeletonLightStats() => Enemy("SkeletonLight", 60f, 10f, 3f, 3f, 1.5f, 100, 5);
        public static EnemyStatsSO SkeletonHeavyStats() => Enemy("SkeletonHeavy", 150f, 20f, 2f, 2.5f, 3f, 200, 15);
        public static EnemyStatsSO SkeletonArcherStats() => Enemy("SkeletonArcher", 50f, 8f, 11.5f, 3f, 2f, 120, 8);
        public static EnemyStatsSO SkeletonSniperStats() => Enemy("SkeletonSniper", 40f, 25f, 22f, 3f, 3f, 150, 10);
        public static EnemyStatsSO SkeletonBossStats() => Enemy("SkeletonBoss", 200f, 8f, 14f, 1.5f, 2.5f, 1000, 50);
        /// <summary>The tutorial's light skeleton: its kill is worth the first hero's heir threshold, so the trap's kill passes to the heir.</summary>
        public static EnemyStatsSO TutorialSkeletonStats() => Enemy("SkeletonLight", 60f, 10f, 3f, 3f, 1.5f, 300, 5);
    }
}
