/*
 * Builds the level's wave flow, from the arena entrance through the boss to the exit teleport. It
 * reads the enemy and projectile templates that the enemies part stored in lv.Shared, and the HUD
 * canvas in lv.Canvas. It then builds the boss and arena-chest templates and lays out spawn zones
 * and points, the arena trigger and the gates. All of these go to one LevelManager, and the local
 * helpers Zone and Point place their objects under the shared "LevelFlow" root.
 */
using HighlightPlus;
using UnityEngine;

namespace TheRebirthKnight.Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// The arena is laid out along z at x 0: chest spawn at 30, arena centre at 45, boss at 58
        /// and exit at 80.
        /// </summary>
        public static readonly Vector3 ArenaCenter = new Vector3(0f, 0f, 45f), ChestSpawn = new Vector3(0f, 0f, 30f),
            BossSpawn = new Vector3(0f, 0f, 58f), ExitPosition = new Vector3(0f, 0f, 80f);

        /// <summary>
        /// Returns a stored GameObject as is, or a stored Component's gameObject, and null for a
        /// missing key or any other value. For example, "Merchant" holds a MerchantAI and yields
        /// its GameObject.
        /// </summary>
        static GameObject Shared(Level lv, string key) => lv.Shared.TryGetValue(key, out object o) ? o as GameObject ?? (o as Component)?.gameObject : null;

        /// <summary>
        /// The level's flow: LevelManager with this level's LevelSO (no next scene: the exit teleport leads on), three
        /// ground and two elevated spawn points, a ground and an elevated spawn zone (each with a patrol zone), the arena
        /// trigger at z 22 with two raised gates behind it (they drop on entry), the arena's chest (10 coins, the enemies
        /// there pay it) and boss spawn points, the boss prefab, the WaveHUD on the HUD canvas and the teleport at the
        /// exit (0, 0, 80). "Traps" (lv.Shared["TrapsParent"]) is made here for the traps part, built later.
        /// </summary>
        static void BuildLevelFlow(Level lv)
        {
            // The level number comes from the name's place in Levels: Levels[0] gives 1, and a
            // name not in Levels gives -1 + 1 = 0.
            int n = System.Array.IndexOf(Levels, lv.Name) + 1;
            // Shared returns null rather than failing if a template is missing, but EnemyPrefab,
            // called from BossPrefab, still indexes lv.Shared directly.
            GameObject light = Shared(lv, "SkeletonLightPrefab"), heavy = Shared(lv, "SkeletonHeavyPrefab"), archer = Shared(lv, "SkeletonArcherPrefab"),
                chest, boss;
            using (Engine.Assets())
            {
                boss = BossPrefab(lv, light);
                // The arena chest costs 10 coins, against 50 for the one in the chest part.
                chest = ChestPrefab(10);
                chest.name = "ArenaChest";
            }
            // Made now so LevelManager can hold it; the traps part later reads the same Transform
            // from lv.Shared.
            lv.Shared["TrapsParent"] = Kit.Obj("Traps").transform;
            Transform root = Kit.Obj("LevelFlow").transform;

            WaveSpawnZone Zone(string name, EnumSpawnType type, Vector3 at, Vector3 size)
            {
                var patrol = Kit.Add<PatrolZone>(name + "_Patrol", root, at);
                // The patrol area is 6 larger on x and z than its spawn zone. For example, the
                // ground zone of 16 x 2 x 12 gets a 22 x 2 x 18 patrol zone, both centred at the
                // same point.
                Kit.Set(patrol, "_size", size + new Vector3(6f, 0f, 6f));
                var zone = Kit.Add<WaveSpawnZone>(name, root, at);
                Kit.Set(zone, "_size", size);
                Kit.Set(zone, "_zoneType", type);
                Kit.Set(zone, "_patrolZone", patrol);
                return zone;
            }
            WaveSpawnPoint Point(string name, EnumSpawnType type, Vector3 at)
            {
                var p = Kit.Add<WaveSpawnPoint>(name, root, at);
                // Points face -z, and each lists only its own transform as a spawn position.
                p.transform.rotation = Quaternion.LookRotation(Vector3.back);
                Kit.Set(p, "_zoneType", type);
                Kit.Set(p, "_spawnPoints", new[] { p.transform });
                return p;
            }

            var lm = Kit.Add<LevelManager>("LevelManager", root);
            Kit.Set(lm, "_levelData", Data.Level(n, light, heavy, archer));
            Kit.Set(lm, "_spawnZones", new[] {
                Zone("SpawnZone_Ground", EnumSpawnType.Ground, ArenaCenter, new Vector3(16f, 2f, 12f)),
                Zone("SpawnZone_Elevated", EnumSpawnType.Elevated, new Vector3(0f, 0f, 64f), new Vector3(24f, 2f, 4f)) });
            Kit.Set(lm, "_spawnPoints", new[] {
                Point("SpawnPoint_Ground_1", EnumSpawnType.Ground, new Vector3(-10f, 0f, 48f)),
                Point("SpawnPoint_Ground_2", EnumSpawnType.Ground, new Vector3(10f, 0f, 48f)),
                Point("SpawnPoint_Ground_3", EnumSpawnType.Ground, new Vector3(0f, 0f, 54f)),
                Point("SpawnPoint_Elevated_1", EnumSpawnType.Elevated, new Vector3(-18f, 0f, 62f)),
                Point("SpawnPoint_Elevated_2", EnumSpawnType.Elevated, new Vector3(18f, 0f, 62f)) });

            var trigger = Kit.Add<ArenaTrigger>("ArenaTrigger", root, new Vector3(0f, 1.5f, 22f));
            // A 100 x 3 x 2 box across the way at z 22, 1.5 up.
            Kit.Trigger(trigger.gameObject, new Vector3(100f, 3f, 2f));
            Kit.Set(lm, "_arenaTrigger", trigger);
            var gates = new ArenaGate[2];
            for (int i = 0; i < 2; i++)
            {
                // West sits at x -25 and east at x 25, each 50 wide, so together they span x
                // -50..50 like the trigger; both are at z 20, raised to y 6.5.
                gates[i] = Kit.Add<ArenaGate>(i == 0 ? "ArenaGate_West" : "ArenaGate_East", root, new Vector3(i == 0 ? -25f : 25f, 6.5f, 20f));
                gates[i].gameObject.AddComponent<BoxCollider>().size = new Vector3(50f, 5f, 1f);
                // _closedOffset lowers the gate by 4 relative to _openOffset, which is zero.
                Kit.Set(gates[i], "_closedOffset", new Vector3(0f, -4f, 0f));
                Kit.Set(gates[i], "_openOffset", Vector3.zero);
            }
            Kit.Set(lm, "_arenaGates", gates);
            Kit.Set(lm, "_trapsParent", lv.Shared["TrapsParent"]);
            // The entry group is two light skeletons of the Ground type in Point mode.
            Kit.Set(lm, "_entryEnemyGroups", new[] { Data.Group("Стража", EnumSpawnType.Ground, SpawnMode.Point, 2, light) });
            Kit.Set(lm, "_waveNameDisplayDuration", 1f);
            Kit.Set(lm, "_bossPrefab", boss);
            Transform bossPoint = Kit.Obj("BossSpawnPoint", root, BossSpawn).transform;
            // The boss faces -z, back toward the arena centre at z 45.
            bossPoint.rotation = Quaternion.LookRotation(Vector3.back);
            Kit.Set(lm, "_bossSpawnPoint", bossPoint);
            Kit.Set(lm, "_chestPrefab", chest);
            Kit.Set(lm, "_chestSpawnPoint", Kit.Obj("ChestSpawnPoint", root, ChestSpawn).transform);
            Kit.Set(lm, "_musicFadeDuration", 1f);
            Kit.Set(lm, "_musicTargetVolume", 0.8f);

            // Needs lv.Canvas from BuildHud, because the wave HUD goes onto the same canvas.
            BuildWaveHud(lv.Canvas);

            // The teleport sits 1 up at (0, 1, 80) with a 4 x 2 x 4 trigger.
            var exit = Kit.Add<Teleport>("Teleport", root, ExitPosition + Vector3.up);
            Kit.Trigger(exit.gameObject, new Vector3(4f, 2f, 4f));
        }

        /// <summary>The wave banner (title and name in a fading group), the progress bar and its dots, the chest notice.</summary>
        static void BuildWaveHud(Transform canvas)
        {
            var hud = Kit.UI("WaveHUD", canvas).gameObject.AddComponent<WaveHUD>();
            Transform t = hud.transform;
            CanvasGroup banner = Kit.Panel("WaveBanner", t);
            Kit.Set(hud, "_waveNameGroup", banner);
            Kit.Set(hud, "_waveTitleText", Kit.Text("WaveTitle", banner.transform));
            Kit.Set(hud, "_waveNameText", Kit.Text("WaveName", banner.transform));
            Kit.Set(hud, "_barFill", Kit.Image("WaveBarFill", t, true, 0f));
            RectTransform dots = Kit.UI("WaveDots", t);
            dots.sizeDelta = new Vector2(400f, 40f);
            Kit.Set(hud, "_dotsContainer", dots);
            Kit.Set(hud, "_dotSprite", Kit.Sprite("WaveDot"));
            Kit.Set(hud, "_bossSprite", Kit.Sprite("BossSkull"));
            CanvasGroup notice = Kit.Panel("ChestNotice", t);
            Kit.Set(hud, "_chestNotifGroup", notice);
            Kit.Set(hud, "_chestNotifText", Kit.Text("ChestNoticeText", notice.transform));
        }

        /// <summary>
        /// The skeleton king: an enemy of the enemies part's kind with a cast point, magic and homing projectiles, light
        /// skeletons to summon, three orbiting totems (Enemy layer, beam, short recharge) and an HP bar over its head.
        /// </summary>
        static GameObject BossPrefab(Level lv, GameObject minion)
        {
            // Built through EnemyPrefab, so it gets the same hitbox, loot and Enemy layer as the
            // skeletons; its states add Ult and Death.
            var boss = EnemyPrefab<SkeletonBoss>(lv, "SkeletonBoss", Data.SkeletonBossStats(), new[] { "Idle", "Spawn", "Walk", "Attack", "Ult", "Death" });
            Transform b = boss.transform;
            // The totem template sits on the Enemy layer with its own box collider, LineRenderer
            // and HighlightEffect.
            GameObject totem = Kit.Obj("BossTotem");
            totem.layer = EnemyLayer;
            totem.AddComponent<BoxCollider>().size = new Vector3(0.8f, 1.2f, 0.8f);
            var bt = totem.AddComponent<BossTotem>();
            Kit.Set(bt, "_beamLine", totem.AddComponent<LineRenderer>());
            Kit.Set(bt, "_highlight", totem.AddComponent<HighlightEffect>());
            // Totem values are 25 health, 6 recharge and 2 HP per second bonus, and the boss adds
            // _totemHPBonus 20.
            Kit.Set(bt, "_health", 25f);
            Kit.Set(bt, "_rechargeTime", 6f);
            Kit.Set(bt, "_hpBonusPerSecond", 2f);
            Kit.Set(boss, "_totemPrefab", totem);
            Kit.Set(boss, "_totemHPBonus", 20f);
            Kit.Set(boss, "_totemBeamTarget", Kit.Obj("BeamTarget", b, new Vector3(0f, 1.5f, 0f)).transform);
            Kit.Set(boss, "_magicProjectilePrefab", Shared(lv, "EmaristenProjectilePrefab"));
            Kit.Set(boss, "_homingProjectilePrefab", Shared(lv, "BossHomingProjectilePrefab"));
            Kit.Set(boss, "_castPoint", Kit.Obj("CastPoint", b, new Vector3(0f, 2f, 1f)).transform);
            // Summons are 3 copies of the light skeleton template passed in as minion.
            Kit.Set(boss, "_summonPrefabs", new[] { minion });
            Kit.Set(boss, "_summonCount", 3);
            Kit.Set(boss, "_ultaCooldown", 10f);
            Kit.Set(boss, "_ultaWindup", 0.6f); // of the 1 s Ult clip, stretched to 3.4 s: the summon comes at 2 s
            Kit.Set(boss, "_ultaSound", Kit.Clip("BossUlt", 2f));
            foreach (string vfx in new[] { "_castVFX", "_ultaVFX" })
            {
                // TrimStart names the children "castVFX" and "ultaVFX", and both start inactive
                // under the boss; the death VFX below is made without a parent.
                GameObject fx = Kit.Add<ParticleSystem>(vfx.TrimStart('_'), b).gameObject;
                fx.SetActive(false);
                Kit.Set(boss, vfx, fx);
            }
            Kit.Set(boss, "_vfxDeath", Kit.Add<ParticleSystem>("BossDeathVFX").gameObject);
            Kit.Set(boss, "_detectionRange", 40f);
            // Stuck check off, as for the placed guards.
            Kit.Set(boss, "_stuckTimeout", 0f);
            // The HP bar canvas sits 3.5 above the boss, with its fill starting at 1.
            Transform hp = Kit.Canvas("BossHUD", b);
            hp.localPosition = new Vector3(0f, 3.5f, 0f);
            Kit.Set(boss, "_bossHUDRoot", hp.gameObject);
            Kit.Set(boss, "_hpFill", Kit.Image("BossHpFill", hp, true, 1f));
            return boss.gameObject;
        }
    }
}
