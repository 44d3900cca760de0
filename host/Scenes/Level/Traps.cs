using UnityEngine;

namespace TheRebirthKnight.Host
{
    public static partial class Scenes
    {
        /// <summary>A trap object: a trigger box (y from the ground up) and the trap component.</summary>
        static T Trap<T>(string name, Transform parent, Vector3 at, Vector3 size) where T : TrapBase
        {
            GameObject go = Kit.Obj(name, parent, at);
            Kit.Trigger(go, size, new Vector3(0f, size.y * 0.5f, 0f));
            return go.AddComponent<T>();
        }

        /// <summary>A spike trap (levels and tutorial): a 3×1×3 m trigger, 10 damage, its animator.</summary>
        static SpikeTrap Spikes(string name, Transform parent, Vector3 at, float cooldown)
        {
            var spikes = Trap<SpikeTrap>(name, parent, at, new Vector3(3f, 1f, 3f));
            Kit.Set(spikes, "stats", Data.TrapStats("Spikes", 10f, cooldown, Kit.Clip("SpikeHit", 0.5f)));
            Kit.Set(spikes, "_animator", spikes.gameObject.AddComponent<Animator>());
            return spikes;
        }

        /// <summary>
        /// Traps west of the start (x -40..-20, z -40..0), south to north: spikes, pendulum, fire, lava; the barrel
        /// spawner over a spot at (-38, 0, -40) (due west of the start). All under the level flow's "Traps" (lv.Shared["TrapsParent"]).
        /// </summary>
        static void BuildTraps(Level lv)
        {
            var traps = (Transform)lv.Shared["TrapsParent"];

            BurnEffect burn;
            ParticleSystem bubbles;
            GameObject barrel;
            using (Engine.Assets())
            {
                burn = Kit.Add<BurnEffect>("BurnEffect");
                bubbles = Kit.Add<ParticleSystem>("LavaBubbles");
                barrel = Kit.Obj("ExplosiveBarrel");
                barrel.AddComponent<Rigidbody>().mass = 20f;
                barrel.AddComponent<BoxCollider>().size = new Vector3(0.8f, 1.2f, 0.8f);
                barrel.AddComponent<ExplosiveBarrel>();
            }

            Spikes("SpikeTrap", traps, new Vector3(-25f, 0f, -36f), 1.5f);

            // The pivot hangs 5 m up; the blade (trigger and trap) swings under it around the pivot's z axis.
            Transform pivot = Kit.Obj("PendulumPivot", traps, new Vector3(-25f, 5f, -28f)).transform;
            var pendulum = Trap<PendulumTrap>("PendulumTrap", pivot, new Vector3(0f, -4.5f, 0f), new Vector3(0.6f, 1.2f, 2.5f));
            Kit.Set(pendulum, "stats", Data.TrapStats("Pendulum", 15f, 2f, Kit.Clip("PendulumHit", 0.5f), Kit.Clip("PendulumSwing", 0.6f)));
            Kit.Set(pendulum, "_pivot", pivot);
            Kit.Set(pendulum, "_amplitude", 15f);
            Kit.Set(pendulum, "_speed", 1f);
            Kit.Set(pendulum, "_isActive", true);

            var fire = Trap<FireTrap>("FireTrap", traps, new Vector3(-25f, 0f, -20f), new Vector3(3f, 1.5f, 3f));
            Kit.Set(fire, "stats", Data.TrapStats("Fire", 5f, 1f, Kit.Clip("FireHit", 0.5f)));
            Kit.Set(fire, "burnEffectPrefab", burn);

            var lava = Trap<LavaTrap>("LavaTrap", traps, new Vector3(-25f, -0.5f, -12f), new Vector3(4f, 3f, 4f));
            Kit.Set(lava, "stats", Data.TrapStats("Lava", 20f, 1f, Kit.Clip("LavaHit", 0.5f), effect: bubbles));
            Kit.Set(lava, "lavaDamage", 20f);
            Kit.Set(lava, "burnDuration", 3f);
            Kit.Set(lava, "burnDamageMultiplier", 0.1f);
            Kit.Set(lava, "_burnEffectPrefab", burn);

            var spawner = Kit.Add<BarrelSpawner>("BarrelSpawner", traps, new Vector3(-38f, 8f, -40f));
            Kit.Set(spawner, "stats", Data.BarrelTrap());
            Kit.Set(spawner, "barrelPrefab", barrel);
            Kit.Set(spawner, "warningIndicator", Kit.Obj("BarrelWarning", spawner.transform, new Vector3(0f, -8f, 0f)));
        }
    }
}
