/*
 * Plays LV_01's arena from the start through the test host. It covers the entry that closes the
 * gates, the waves and their HUD, the chests between them, the boss and its totems, the level's
 * end and the exits to later levels, and the music sets. The helpers build on each other. Arena()
 * walks in. ToWaves() clears the entry enemies and takes the chest. ToBossWave() clears waves 1
 * and 2 and takes their chest. KillArena() stands in for combat by killing every enemy past z = 20
 * except the boss.
 */
using System.Collections.Generic;
using System.Linq;
using TheRebirthKnight.Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TheRebirthKnight.Tests
{
    /// <summary>Issue 7: the level flow of LV_01 (arena entry, waves, chests, boss, level end, music), from the start.</summary>
    public class LevelFlowTests
    {
        /// <summary>
        /// The colour a finished wave's dot must show.
        /// </summary>
        static readonly Color Done = new Color(0.25f, 0.80f, 0.30f, 1f);
        static LevelManager Lm => LevelManager.Instance;
        /// <summary>
        /// Moves by setting the position directly, with no walking.
        /// </summary>
        static void PlayerAt(Vector3 p) => Play.Find<PlayerController>().transform.position = p;

        /// <summary>Menu → No → LV_01, then from just before the arena trigger walk into it.</summary>
        static GameHost Arena()
        {
            GameHost host = Play.Level();
            // Starts at z = 18, faces +z and walks for 1 s into the trigger.
            PlayerAt(new Vector3(0f, 0f, 18f));
            host.Execute("aim 0 1.6 45");
            host.Execute("key W 1");
            return host;
        }

        static void KillArena(GameHost host)
        {
            // Enemies past z = 20 count as the arena's. The boss is left alive so that boss tests
            // decide when it dies.
            foreach (EnemyBase e in Object.FindObjectsByType<EnemyBase>(FindObjectsSortMode.None))
                if (e.transform.position.z > 20f && !(e is SkeletonBoss)) e.TakeDamage(999f);
            host.Wait(0.3f);
        }

        /// <summary>Pays for the arena chest, opens it with E, takes the first card.</summary>
        static void OpenChest(GameHost host)
        {
            // Gives 10 coins first so that paying for the chest does not fail for lack of money.
            PlayerManager.Instance.AddCoins(10);
            // Stands 1 m toward −z from the chest before E is pressed.
            PlayerAt(Play.Find<ChestInteractable>("ArenaChest(Clone)").transform.position + Vector3.back);
            host.Wait(0.1f);
            host.Execute("key E");
            host.Wait(3f);
            // A null reply from the click counts as success.
            Assert.Null(host.Execute("click Chest_Button"));
            host.Wait(0.5f);
        }

        static GameHost ToWaves()
        {
            GameHost host = Arena();
            KillArena(host);
            host.Wait(1.2f);
            OpenChest(host);
            return host;
        }

        /// <summary>Waves 1 and 2 cleared, their chest taken: the boss wave comes.</summary>
        static GameHost ToBossWave()
        {
            GameHost host = ToWaves();
            host.Wait(2.2f);
            KillArena(host);
            host.Wait(2.5f);
            KillArena(host);
            host.Wait(1.2f);
            OpenChest(host);
            return host;
        }

        [Fact]
        public void EnteringTheArenaClosesGatesStartsBattleMusicAndAfterTheEntryEnemiesTheChest()
        {
            GameHost host = Arena();
            Assert.Contains("[LevelManager] Игрок вошёл на арену — ворота закрываются", host.Log);
            host.Wait(1.5f);
            // After 1.5 s the west gate must stand at y 2.5, compared to two decimals.
            Assert.Equal(2.5f, Play.Find<ArenaGate>("ArenaGate_West").transform.position.y, 2);
            Assert.Matches("Audio_Music: Battle_\\d", host.Execute("sounds"));
            // Two entry enemies are alive and no chest has appeared yet.
            Assert.Equal(2, Lm.AliveCount);
            Assert.Null(Play.Find<ChestInteractable>("ArenaChest(Clone)"));

            KillArena(host);
            host.Wait(1.2f);
            // Clearing the entry enemies stops the battle music.
            Assert.DoesNotContain("Audio_Music", host.Execute("sounds"));
            // The chest appears exactly at Scenes.ChestSpawn, with its notice.
            Assert.Equal(Scenes.ChestSpawn, Play.Find<ChestInteractable>("ArenaChest(Clone)").transform.position);
            Assert.StartsWith("ChestNoticeText: 📦  Сундук появился!", host.Line("ChestNoticeText"));
        }

        [Fact]
        public void WavesShowTheirNamesSpawnMoveTheBarAndWaitForTheChest()
        {
            GameHost host = ToWaves();
            int reports = 0;
            Lm.OnEnemyDied += _ => reports++; // once a death, reused pooled enemies included
            Assert.True(host.Until(() => host.Line("WaveName") != null, 3f));
            Assert.Equal("WaveName: Авангард", host.Line("WaveName"));
            Assert.Equal("WaveTitle: Волна 1", host.Line("WaveTitle"));
            Assert.True(host.Until(() => host.Line("WaveName") == "WaveName: Стрелки", 4f));
            Assert.True(host.Until(() => Play.Find<SkeletonArcher>("SkeletonArcher(Clone)") != null, 2f));
            Vector3 a = Play.Find<SkeletonArcher>("SkeletonArcher(Clone)").transform.position, node = new Vector3(2f * System.MathF.Round(a.x / 2f), 0f, 2f * System.MathF.Round(a.z / 2f));
            // x and z are snapped to the nearest multiple of 2: x 5.1 becomes node 6, 0.9 away,
            // and would fail. The archer must sit within 0.01 of a node with z between 62 and 66
            // and |x| at most 12.
            Assert.True(Vector3.Distance(a, node) < 0.01f && node.z >= 62f && node.z <= 66f && System.MathF.Abs(node.x) <= 12f); // a node of the elevated zone
            // The end of the spawn must log four alive.
            Assert.True(host.Until(() => host.Log.Contains("[LevelManager] ── SpawnWave END, живых: 4 ──"), 3f));
            host.Wait(0.1f);
            Object.FindObjectsByType<SkeletonLight>(FindObjectsSortMode.None).First(e => e.transform.position.z > 20f).TakeDamage(999f);
            host.Wait(1f);
            // After one of the four dies the bar must be between 0.4 and 0.6, and the first dot
            // must be marked done.
            Assert.InRange(Play.Find<Image>("WaveBarFill").fillAmount, 0.4f, 0.6f);
            Assert.Equal(Done, Play.Find<Image>("Dot_0").color);
            KillArena(host);
            host.Wait(1.2f);
            Assert.StartsWith("ChestNoticeText: 📦", host.Line("ChestNoticeText"));
            // After the clear the fill is 0.67, which is 2/3 rounded. One wave is completed, and
            // the four spawned deaths have been reported once each.
            Assert.Equal("WaveBarFill: fill 0.67", host.Line("WaveBarFill"));
            Assert.Equal(1, Lm.CompletedWaves);
            Assert.Equal(4, reports);
            OpenChest(host);
            host.Wait(1f);
            // Dot_1 turns done only after the chest has been taken.
            Assert.Equal(Done, Play.Find<Image>("Dot_1").color);
        }

        [Fact]
        public void AWaveNotWaitingStartsWhileEnemiesLiveSkipsOccupiedPointsAndNullMinionsAreIgnored()
        {
            GameHost host = ToWaves();
            var aliveAtStart = new Dictionary<int, int>();
            // Records the alive count each time a wave starts.
            Lm.OnWaveStarted += i => aliveAtStart[i] = Lm.AliveCount;
            Assert.True(host.Until(() => host.Log.Contains("[SpawnAtPoints] Заспавнено: 1/2"), 7f));
            // Wave 1 starts with two enemies still alive, so this wave does not wait for a clear.
            Assert.Equal(2, aliveAtStart[1]);
            // Two enemies were needed but only one point was free, so one spawned.
            Assert.Contains("[SpawnAtPoints] Нужно: 2, свободных точек: 1, тип зоны: Ground", host.Log);
            var lights = Object.FindObjectsByType<SkeletonLight>(FindObjectsSortMode.None).Where(e => e.transform.position.z > 20f);
            // The three arena light skeletons stand at three different positions, so no spawn
            // point was used twice.
            Assert.Equal(3, lights.Select(e => e.transform.position).Distinct().Count());
            Lm.RegisterMinionSpawn(null);
            // Registering a null minion leaves the count at 4.
            Assert.Equal(4, Lm.AliveCount);
        }

        [Fact]
        public void TheBossComesWithTotemsCastsSummonsAndItsDeathKillsItsMinionsAndEndsTheLevel()
        {
            GameHost host = ToBossWave();
            host.Wait(3.5f);
            KillArena(host);
            host.Wait(0.5f);
            var boss = Play.Find<SkeletonBoss>("SkeletonBoss(Clone)");
            Assert.Contains("[LevelManager] ✅ Босс заспавнен: SkeletonBoss(Clone)", host.Log);
            BossTotem[] totems = Object.FindObjectsByType<BossTotem>(FindObjectsSortMode.None);
            // The boss brings exactly three totems.
            Assert.Equal(3, totems.Length);
            Vector3 was = totems[0].transform.position;
            foreach (PickupBase p in Object.FindObjectsByType<PickupBase>(FindObjectsSortMode.None))
                if (p.transform.position.z > 20f) { PlayerAt(p.transform.position); host.Wait(0.2f); } // the loot, picked up
            Image bar = Play.Find<Image>("BossHpFill");
            PlayerAt(boss.transform.position + boss.transform.forward * 8f); // in its view
            Assert.True(host.Until(() => Play.Find<EmaristenProjectile>() != null, 3f));
            Assert.NotEqual(was, totems[0].transform.position);
            // The moved totem must be 4 m from a point 2 m above the boss, to one decimal.
            Assert.Equal(4f, Vector3.Distance(totems[0].transform.position, boss.transform.position + Vector3.up * 2f), 1);
            Assert.InRange(bar.fillAmount, 0.6f, 0.9f); // 200 of 260 (three totems), healed by the totems

            totems[0].TakeDamage(100f);
            // 100 damage puts the totem into recharge.
            Assert.True(totems[0].IsRecharging);
            boss.TakeDamage(120f); // below half: the ultimate, then homing shots
            host.Wait(0.5f);
            Assert.InRange(totems[0].GetRechargeProgress(), 0.05f, 0.15f); // 0.5 s of its 6 s
            Assert.InRange(bar.fillAmount, 0.2f, 0.5f);
            Assert.True(host.Until(() => Lm.AliveCount == 3, 4f));
            Assert.True(host.Until(() => Play.Find<BossHomingProjectile>() != null, 5f));
            // The totem must be active again within 3 s.
            Assert.True(host.Until(() => totems[0].IsActive, 3f));

            Vector3 diedAt = boss.transform.position;
            boss.TakeDamage(999f);
            host.Wait(0.3f);
            Assert.Contains("[LevelManager] Босс мёртв — чистим миньонов", host.Log);
            Assert.Equal(diedAt, Play.Find<ParticleSystem>("BossDeathVFX(Clone)").transform.position);
            Assert.Equal(0, Lm.AliveCount);
            // The boss's death kills its minions, plays its VFX where it died and removes the boss
            // bar.
            Assert.Null(host.Line("BossHpFill"));
            host.Wait(1.2f);
            Assert.Equal(Done, Play.Find<Image>("Dot_2").color);
            host.Wait(2f);
            Assert.True(Lm.IsCompleted);
            // Two seconds on the level is completed and still on LV_01, and no error line has been
            // logged.
            Assert.StartsWith("scenes: LV_01 (active LV_01)", host.Execute("screen"));
            Assert.DoesNotContain(host.Log, l => l.StartsWith("[error]"));
            PlayerAt(Scenes.ExitPosition);
            host.Wait(0.5f);
            Assert.StartsWith("scenes: LV_02 (active LV_02)", host.Execute("screen"));
            // The exit must load LV_02 exactly once.
            Assert.Single(host.Log, l => l.StartsWith("[Bootstrap] Уровень 2 загружен"));
        }

        [Fact]
        public void TheExitTeleportLoadsTheNextLevelAndAfterTheLastOneTheMenu()
        {
            GameHost host = Play.Level();
            // Nine exits take LV_01 to LV_10, and each level must hold exactly one player.
            for (int n = 2; n <= 10; n++)
            {
                PlayerAt(Scenes.ExitPosition);
                host.Wait(0.5f);
                Assert.Contains($"[Bootstrap] Уровень {n} загружен: LV_{n:00}", host.Log);
                Assert.Single(Object.FindObjectsByType<PlayerController>(FindObjectsSortMode.None));
            }
            // The level left behind is unloaded, as LV_09 shows.
            Assert.Contains("[Bootstrap] Выгружена сцена: LV_09", host.Log);
            PlayerAt(Scenes.ExitPosition);
            host.Wait(0.5f);
            Assert.Contains("[Bootstrap] Все уровни пройдены!", host.Log);
            // The exit after LV_10 ends the run in the main menu.
            Assert.StartsWith("scenes: LV_MainMenu", host.Execute("screen"));
        }

        [Fact]
        public void BattleAndClearedMusicPlayEachTrackOfASetBeforeRepeatingWithFades()
        {
            GameHost host = Arena();
            AudioSource music = AudioManager.Instance.MusicSource;
            var played = new List<string>();
            var volumes = new List<float>();
            void Run(float s)
            {
                for (float t = 0f; t < s; t += 0.1f)
                {
                    host.Wait(0.1f);
                    if (!music.isPlaying || music.clip.name.StartsWith("Music_")) continue; // the level's own music before the arena
                    volumes.Add(music.volume);
                    if (played.LastOrDefault() != music.clip.name) played.Add(music.clip.name);
                }
            }
            Run(1.5f);
            KillArena(host);
            Run(1.2f);
            OpenChest(host);
            Run(5f);
            KillArena(host);
            Run(0.5f);
            KillArena(host);
            Run(2.5f);
            OpenChest(host);
            Run(3f);
            // Battle tracks play through the entry and waves, a Cleared track plays while waiting,
            // then Battle again.
            Assert.Equal(new[] { "Battle", "Battle", "Battle", "Cleared", "Battle" }, played.Select(c => c.Split('_')[0]));
            // The first three battle tracks must all differ, so a set plays through before
            // repeating.
            Assert.Equal(3, played.Take(3).Distinct().Count());
            Assert.Contains(volumes, v => v > 0.05f && v < 0.75f);
            // A volume between 0.05 and 0.75 catches a fade, and the peak is the full 0.8.
            Assert.Equal(0.8f, volumes.Max(), 2);
        }
    }
}
