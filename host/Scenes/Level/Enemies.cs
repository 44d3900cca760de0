/*
 * Builds the combat content: pooled templates for loot, projectiles and four skeleton kinds, then
 * five placed guards and three pickups. The templates are made inside one Engine.Assets() scope
 * and published through lv.Shared under "<Name>Prefab" keys. Place, the level flow and the extras
 * part read those keys back by name. Loot must run before any EnemyPrefab call, and lv.Player must
 * be set.
 */
using System.Linq;
using HighlightPlus;
using Lean.Pool;
using UnityEngine;

namespace TheRebirthKnight.Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// The PlayerSurroundManager around the player, the enemy prefabs (lv.Shared["SkeletonLightPrefab"], ...Heavy,
        /// ...Archer, ...Sniper; the light one's stats as "SkeletonLightStats"), the boss's projectile prefabs
        /// ("EmaristenProjectilePrefab", "BossHomingProjectilePrefab"), pickups and soul (see Loot); placed enemies at
        /// z -20..0 facing the start, a health, armor and ammo pickup at z -48 (x 4, 12, 20).
        /// </summary>
        static void BuildEnemies(Level lv)
        {
            var surround = Kit.Add<PlayerSurroundManager>("PlayerSurroundManager");
            Kit.Set(surround, "_player", lv.Player.transform);

            using (Engine.Assets())
            {
                // Loot runs first because every EnemyPrefab call below reads "SoulPrefab" and
                // casts the pickup templates, and those keys exist only after it.
                Loot(lv);
                // Archer arrows and sniper bolts share the EnemyArrow component; only the bolt's
                // _speed is set, to 60.
                var arrow = Kit.Add<EnemyArrow>("EnemyArrow");
                var bolt = Kit.Add<EnemyArrow>("SniperBolt");
                Kit.Set(bolt, "_speed", 60f);
                var emaristen = Kit.Obj("EmaristenProjectile");
                emaristen.AddComponent<SphereCollider>().isTrigger = true;
                emaristen.AddComponent<EmaristenProjectile>();
                lv.Shared["EmaristenProjectilePrefab"] = emaristen;
                lv.Shared["BossHomingProjectilePrefab"] = Kit.Add<BossHomingProjectile>("BossHomingProjectile").gameObject;

                // These are the shared movement states, and each kind appends its own. The light
                // skeleton ends with Run, Attack, Kick, Slash and Block (10 states), while the
                // archer and sniper add only Shoot.
                string[] move = { "Idle", "Spawn", "Walk", "Jump", "Land" };
                // Kept in a local because it is also stored on its own as "SkeletonLightStats",
                // which the extras part copies for its path skeleton.
                EnemyStatsSO lightStats = Data.SkeletonLightStats();
                var light = EnemyPrefab<SkeletonLight>(lv, "SkeletonLight", lightStats, move.Concat(new[] { "Run", "Attack", "Kick", "Slash", "Block" }));
                // The shield is a hidden child 1 up and 0.4 forward, given to the light skeleton
                // as _shieldVisual.
                GameObject shield = Kit.Obj("Shield", light.transform, new Vector3(0f, 1f, 0.4f));
                shield.SetActive(false);
                Kit.Set(light, "_shieldVisual", shield);

                var heavy = EnemyPrefab<SkeletonHeavy>(lv, "SkeletonHeavy", Data.SkeletonHeavyStats(), move.Concat(new[] { "HeavyAttack", "GroundSlam" }));
                // Bone wall rings burst 8 particles at once, while the warning rings get no burst.
                Kit.Set(heavy, "_boneWallCirclePrefab", Rings("BoneWallCircle", true));
                Kit.Set(heavy, "_warningsBonePrefab", Rings("WarningsBone", false));
                Kit.Set(heavy, "_dashChargeSound", Kit.Clip("DashCharge", 1f));
                GameObject charge = Kit.Add<ParticleSystem>("DashCharge", heavy.transform).gameObject;
                charge.SetActive(false);
                Kit.Set(heavy, "_dashChargeVFX", charge);

                var archer = EnemyPrefab<SkeletonArcher>(lv, "SkeletonArcher", Data.SkeletonArcherStats(), move.Append("Shoot"));
                Kit.Set(archer, "_arrowPrefab", arrow.gameObject);
                Kit.Set(archer, "_shootPoint", Kit.Obj("ShootPoint", archer.transform, new Vector3(0f, 1.5f, 0.5f)).transform);

                var sniper = EnemyPrefab<SkeletonSniper>(lv, "SkeletonSniper", Data.SkeletonSniperStats(), move.Append("Shoot"));
                Kit.Set(sniper, "_boltPrefab", bolt.gameObject);
                Kit.Set(sniper, "_shootPoint", Kit.Obj("ShootPoint", sniper.transform, new Vector3(0f, 1.5f, 0.5f)).transform);
                Kit.Set(sniper, "_detectionRange", 25f); // the 18–22 m firing band and a little more
                sniper.gameObject.AddComponent<LineRenderer>().enabled = false;
                // The keys come from each object's name, so SkeletonLight's template is stored as
                // "SkeletonLightPrefab", the spelling Place and the level flow use.
                foreach (EnemyBase e in new EnemyBase[] { light, heavy, archer, sniper }) lv.Shared[e.name + "Prefab"] = e.gameObject;
                lv.Shared["SkeletonLightStats"] = lightStats;
            }

            // Placed guards stand and look around (no route), so the stuck check is off for them.
            Transform root = Kit.Obj("Enemies").transform;
            // The placed guards span x -18..22 and z -20..-2.
            Place(lv, root, "SkeletonLight", "1", new Vector3(-16f, 0f, -16f));
            Place(lv, root, "SkeletonLight", "2", new Vector3(-18f, 0f, -12f));
            Place(lv, root, "SkeletonHeavy", "1", new Vector3(0f, 0f, -12f));
            Place(lv, root, "SkeletonArcher", "1", new Vector3(16f, 0f, -20f));
            Place(lv, root, "SkeletonSniper", "1", new Vector3(22f, 0f, -2f));

            Transform pickups = Kit.Obj("Pickups").transform;
            string[] kinds = { "HealthPickup", "ArmorPickup", "AmmoPickup" };
            for (int i = 0; i < kinds.Length; i++)
                LeanPool.Spawn((GameObject)lv.Shared[kinds[i] + "Prefab"], new Vector3(4f + 8f * i, 0f, -48f), Quaternion.identity, pickups);
        }

        /// <summary>A placed enemy named kind_id facing the start, its stuck check off.</summary>
        static EnemyBase Place(Level lv, Transform parent, string kind, string id, Vector3 at)
        {
            // Object.Instantiate copies the template rather than spawning from the pool;
            // LookRotation(Vector3.back) turns the guard to face -z.
            GameObject go = Object.Instantiate((GameObject)lv.Shared[kind + "Prefab"], at, Quaternion.LookRotation(Vector3.back));
            go.name = kind + "_" + id;
            // Passing true keeps the world position when the guard moves under the parent.
            go.transform.SetParent(parent, true);
            // Kit.Set returns the component it changed, so this returns the guard's EnemyBase with
            // _stuckTimeout set to 0.
            return Kit.Set(go.GetComponent<EnemyBase>(), "_stuckTimeout", 0f);
        }

        /// <summary>The soul and pickup prefabs enemies drop (lv.Shared["SoulPrefab"], "HealthPickupPrefab", "AmmoPickupPrefab", ...).</summary>
        static void Loot(Level lv)
        {
            var soul = Kit.Add<SoulPickup>("Soul");
            Kit.Set(soul, "size", Vector3.one * 0.3f);
            lv.Shared["SoulPrefab"] = soul.gameObject;
            // Keys are name + "Prefab", the pattern BuildEnemies uses for its row of pickups.
            lv.Shared["HealthPickupPrefab"] = Pickup<HealthPickup>("HealthPickup");
            lv.Shared["AmmoPickupPrefab"] = Pickup<AmmoPickup>("AmmoPickup");
            lv.Shared["ArmorPickupPrefab"] = Pickup<ArmorPickup>("ArmorPickup");
            lv.Shared["CoinPickupPrefab"] = Pickup<CoinPickup>("CoinPickup");
        }

        /// <summary>An enemy: capsule hitbox on the Enemy layer, A* agent, hit flash, loot, and under it the model (renderer, animator).</summary>
        static T EnemyPrefab<T>(Level lv, string name, EnemyStatsSO stats, System.Collections.Generic.IEnumerable<string> states) where T : EnemyBase
        {
            GameObject go = Kit.Obj(name);
            // The root carries the layer, hitbox and logic; the visible model is a child 1 up with
            // its own animator.
            go.layer = EnemyLayer;
            var body = go.AddComponent<CapsuleCollider>();
            body.center = new Vector3(0f, 1f, 0f);
            body.radius = 0.4f;
            go.AddComponent<HighlightEffect>();
            GameObject model = Kit.Obj("Model", go.transform, new Vector3(0f, 1f, 0f));
            model.AddComponent<MeshRenderer>();
            // Each state gets its length from ClipLength, e.g. GroundSlam 1.4, Jump 0.5 and Block,
            // which is not listed, 1.
            var anim = Kit.Animator(model, states.Select(s => (s, ClipLength(s))).ToArray());

            T enemy = go.AddComponent<T>();
            Kit.Set(enemy, "_stats", stats);
            Kit.Set(enemy, "_animator", anim);
            Kit.Set(enemy, "_hitboxColliders", new Collider[] { body });
            Kit.Set(enemy, "_playerMask", Mask(PlayerLayer));
            Kit.Set(enemy, "_obstacleMask", Mask(0));
            Kit.Set(enemy, "_soulPrefab", lv.Shared["SoulPrefab"]);

            var loot = go.AddComponent<LootDropper>();
            // Drop chances per entry are health 0.3, ammo 0.4, armor 0.2 and coins 1.
            Kit.Set(loot, "_healthLoot", new LootEntry { prefab = (GameObject)lv.Shared["HealthPickupPrefab"], dropChance = 0.3f });
            Kit.Set(loot, "_ammoLoot", new LootEntry { prefab = (GameObject)lv.Shared["AmmoPickupPrefab"], dropChance = 0.4f });
            Kit.Set(loot, "_armorLoot", new LootEntry { prefab = (GameObject)lv.Shared["ArmorPickupPrefab"], dropChance = 0.2f });
            Kit.Set(loot, "_coinLoot", new LootEntry { prefab = (GameObject)lv.Shared["CoinPickupPrefab"], dropChance = 1f });
            return enemy;
        }

        /// <summary>
        /// Any state not listed, such as Idle, Walk, Block, Shoot, Ult or Death, gets 1, the same
        /// as Spawn and HeavyAttack.
        /// </summary>
        static float ClipLength(string state) => state switch
        {
            "Spawn" => 1f, "Run" => 0.7f, "Attack" => 0.8f, "Kick" => 0.7f, "Slash" => 0.9f, "HeavyAttack" => 1f,
            "GroundSlam" => 1.4f, "Jump" => 0.5f, "Land" => 0.4f, _ => 1f,
        };

        static GameObject Pickup<T>(string name) where T : PickupBase
        {
            GameObject go = Kit.Obj(name);
            // A trigger sphere raised 0.5, so the pickup is entered rather than collided with.
            var col = go.AddComponent<SphereCollider>();
            col.isTrigger = true;
            col.center = new Vector3(0f, 0.5f, 0f);
            // A one-element array holding a clip named name + "Sound", e.g. "HealthPickupSound".
            Kit.Set(go.AddComponent<T>(), "_pickupSound", new[] { Kit.Clip(name + "Sound", 0.5f) });
            return go;
        }

        /// <summary>A ring of bone spikes (or of warnings): a particle system whose shape radius the heavy sets.</summary>
        static GameObject Rings(string name, bool burst)
        {
            var ps = Kit.Add<ParticleSystem>(name);
            ps.playOnAwake = false;
            // A single burst of 8 particles at time 0.
            if (burst) ps.emission.SetBursts(new[] { new ParticleSystem.Burst(0f, 8f) });
            return ps.gameObject;
        }
    }
}
