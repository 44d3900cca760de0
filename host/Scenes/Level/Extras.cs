using System;
using Pathfinding;
using PolygonArsenal;
using UnityEngine;
using Object = UnityEngine.Object;

namespace TheRebirthKnight.Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Sound and the remaining components, east of the level (x 25..45, z -20..20): the level's music and ambience,
        /// the player's sounds, sound spawners, a sound trigger, the companion beside the player, a beam between two
        /// pylons, billboards on world-space UI, an enemy path over a jump link, a stuck-enemy zone, a collider remover
        /// and a looping effect.
        /// </summary>
        static void BuildExtras(Level lv)
        {
            Transform root = Kit.Obj("Extras").transform;
            Kit.Set(Kit.Add<LevelAudioStarter>("LevelAudioStarter", root), "_config", Data.LevelAudio(lv.Name));

            BuildPlayerAudio(lv);
            BuildCompanion(lv.Player.transform.position + new Vector3(2f, 0f, 1f), root);

            Type mode = typeof(SFXSpawner).GetNestedType("SFXMode", System.Reflection.BindingFlags.NonPublic);
            string[] modes = { "AtPoint", "Attached", "Global" };
            for (int i = 0; i < modes.Length; i++)
            {
                var sfx = Kit.Add<SFXSpawner>("SFX_" + modes[i], root, new Vector3(28f + 4f * i, 1f, 18f));
                Kit.Set(sfx, "_clip", Kit.Clip("Spawn_" + modes[i], 4f));
                Kit.Set(sfx, "_volume", 0.8f);
                Kit.Set(sfx, "_mode", Enum.Parse(mode, modes[i]));
            }

            var zone = Kit.Add<TriggerZone>("SoundTrigger", root, new Vector3(27f, 1.5f, -18f));
            zone.transform.localScale = new Vector3(6f, 3f, 6f);
            Kit.Set(zone, "_clip", Kit.Clip("Zone_Whisper", 3f));
            Kit.Set(zone, "_playerMask", Mask(PlayerLayer));

            Transform pylonA = Kit.Obj("Pylon_A", root, new Vector3(38f, 2f, -16f)).transform;
            Transform pylonB = Kit.Obj("Pylon_B", root, new Vector3(44f, 2f, -16f)).transform;
            var beam = Kit.Add<BeamRenderer>("Beam", root, new Vector3(41f, 2f, -16f));
            Kit.Set(beam, "_from", pylonA);
            Kit.Set(beam, "_to", pylonB);
            Kit.Set(beam, "_color", new Color(0.5f, 0.8f, 1f, 1f));

            // World-space UI of the chest/shop part (the chest's hint, the merchant's bubble) faces the camera.
            foreach (string key in new[] { "ChestPrefab", "Chest", "Merchant" })
                if (Shared(lv, key) is GameObject go)
                    foreach (Canvas c in go.GetComponentsInChildren<Canvas>(true)) c.gameObject.AddComponent<BillboardUI>();

            BuildEnemyPaths(lv, root);

            var remover = Kit.Add<RemoveNonTriggerColliders>("ColliderRemover", root, new Vector3(42f, 0.5f, 4f));
            remover.gameObject.AddComponent<BoxCollider>();
            Kit.Obj("Rubble", remover.transform, new Vector3(0f, 0f, 1f)).AddComponent<SphereCollider>();
            Kit.Obj("Rubble_Sensor", remover.transform, new Vector3(0f, 0f, -1f)).AddComponent<BoxCollider>().isTrigger = true;

            GameObject effect;
            using (Engine.Assets())
            {
                effect = Kit.Obj("Effect_Sparks");
                effect.AddComponent<ParticleSystem>();
            }
            var loop = Kit.Add<PolygonLoopScript>("EffectLoop", root, new Vector3(42f, 0.5f, -4f));
            loop.chosenEffect = effect;
            loop.loopTimeLimit = 2f;
        }

        /// <summary>The player's steps and jumps (PlayerAudio), in the levels and the tutorial.</summary>
        static void BuildPlayerAudio(Level lv)
        {
            var audio = lv.Player.AddComponent<PlayerAudio>();
            Kit.Set(audio, "_walkSounds", Data.Clips("Step_Walk", 3, 0.1f));
            Kit.Set(audio, "_sprintSounds", Data.Clips("Step_Sprint", 3, 0.1f));
            Kit.Set(audio, "_jumpSounds", Data.Clips("Jump", 2, 0.4f));
        }

        /// <summary>The companion: a FollowerEntity agent with a model whose animator has the companion's states.</summary>
        static void BuildCompanion(Vector3 position, Transform root)
        {
            var companion = Kit.Add<Companion>("Companion", root, position);
            Kit.Set(companion, "_enemyMask", Mask(EnemyLayer));
            Kit.Set(companion, "_animator", Kit.Animator(Kit.Obj("Companion_Model", companion.transform),
                ("Idle", 1f), ("Walk", 0.8f), ("Run", 0.6f), ("Attack", 0.8f), ("Death", 1.2f), ("Revive", 1.5f)));
        }

        /// <summary>
        /// Two spawn points for the enemies part's light skeleton: one walks its patrol over a NodeLink2 gap with an
        /// EnemyJumpLink, the other stands on its patrol point inside a DestroyEnemyZone.
        /// </summary>
        static void BuildEnemyPaths(Level lv, Transform root)
        {
            var link = Kit.Add<NodeLink2>("JumpLink", root, new Vector3(30f, 0f, 6f));
            link.end = Kit.Obj("JumpLink_End", root, new Vector3(30f, 0f, 2f)).transform;
            Kit.Set(link.gameObject.AddComponent<EnemyJumpLink>(), "_arcHeight", 1.5f);

            var stuck = Kit.Add<DestroyEnemyZone>("StuckZone", root, new Vector3(40f, 1f, 12f));
            stuck.GetComponent<BoxCollider>().size = new Vector3(4f, 2f, 4f);
            Kit.Set(stuck, "_deathDelay", 5f);

            // A variant of the enemies part's light skeleton that gives no score or coins, so these deaths leave the HUD be.
            GameObject prefab;
            using (Engine.Assets())
            {
                prefab = Object.Instantiate((GameObject)lv.Shared["SkeletonLightPrefab"]);
                prefab.name = "PathSkeleton";
                var stats = Object.Instantiate((EnemyStatsSO)lv.Shared["SkeletonLightStats"]);
                stats.scoreReward = stats.coinReward = 0;
                Kit.Set(prefab.GetComponent<EnemyBase>(), "_stats", stats);
            }
            SpawnOnPath("JumpPath", new Vector3(30f, 0f, 12f), new Vector3(30f, 0f, -2f), prefab, root);
            SpawnOnPath("StuckPath", new Vector3(40f, 0f, 12f), new Vector3(40f, 0f, 12f), prefab, root);
        }

        /// <summary>A WaveSpawnPoint that places one enemy at <paramref name="spawn"/> to patrol to <paramref name="patrol"/>.</summary>
        static void SpawnOnPath(string name, Vector3 spawn, Vector3 patrol, GameObject prefab, Transform root)
        {
            var patrolZone = Kit.Add<PatrolZone>(name + "_Patrol", root, patrol);
            Kit.Set(patrolZone, "_size", new Vector3(0.1f, 1f, 0.1f));
            Kit.Set(patrolZone, "_pointCount", 1);
            var waveZone = patrolZone.gameObject.AddComponent<WaveSpawnZone>();
            Kit.Set(waveZone, "_patrolZone", patrolZone);
            var point = Kit.Add<WaveSpawnPoint>(name + "_Spawn", root, spawn);
            Kit.Set(point, "_spawnPoints", new[] { point.transform });
            Kit.Set(point, "_waveZone", waveZone);
            point.enemyPrefabFromLevel = prefab;
            point.totalToSpawnFromLevel = 1;
        }
    }
}
