/*
 * Exercises the traps of LV_01 by steering the player with aim and held W, stepping frames, and
 * reading health plus armor, BurnEffect components, animator flags, sounds and log lines. Walk
 * moves until the player arrives or a stop condition holds, and WaitFor asserts that a condition
 * becomes true in time. Interval checks take Time.time between flag changes and allow about ±0.05
 * s.
 */
using System;
using System.Linq;
using TheRebirthKnight.Host;
using UnityEngine;
using Xunit;

namespace TheRebirthKnight.Tests
{
    /// <summary>Issue 8: spikes, pendulum, fire, lava, burn and explosive barrels in LV_01 (traps west of the start).</summary>
    public class TrapTests
    {
        /// <summary>LV_01 with its enemies put away (unless kept), so only the traps hurt the player.</summary>
        static GameHost Level(bool enemies = false)
        {
            GameHost host = Play.Level();
            // Enemies spawned later, like the arena guards in the chest test, are not affected.
            if (!enemies) foreach (EnemyBase e in UnityEngine.Object.FindObjectsByType<EnemyBase>(FindObjectsSortMode.None)) e.gameObject.SetActive(false);
            return host;
        }

        /// <summary>
        /// Summing health and armor lets the damage checks hold whichever of the two takes a hit.
        /// </summary>
        static float Life => PlayerManager.Instance.Current.currentHealth + PlayerManager.Instance.Current.currentArmor;
        static Vector3 Pos => PlayerController.Instance.transform.position;
        static float Flat(Vector3 a, Vector3 b) { Vector3 d = a - b; d.y = 0f; return d.magnitude; }

        /// <summary>Aims at (x, z) and holds W until the player is there (or <paramref name="stop"/> holds).</summary>
        static void Walk(GameHost host, float x, float z, Func<bool> stop = null)
        {
            var at = new Vector3(x, 0f, z);
            // Invariant formatting keeps a decimal point in values such as 28.5 whatever the
            // machine's culture.
            host.Execute(FormattableString.Invariant($"aim {x} 1.6 {z}"));
            host.Execute("hold W");
            // Stops within 0.3 m on the ground plane, when stop returns true, or after 1000
            // frames; W is released in each case.
            for (int i = 0; i < 1000 && Flat(Pos, at) > 0.3f && !(stop?.Invoke() ?? false); i++) host.Frames(1);
            host.Execute("release W");
        }

        static void WaitFor(GameHost host, Func<bool> done, float seconds = 5f) => Assert.True(host.Until(done, seconds));

        static int Burns => PlayerController.Instance.GetComponentsInChildren<BurnEffect>().Length;

        [Fact]
        public void SpikesRiseAndFallHurtWhileUpAndStopWhenSteppedOff()
        {
            GameHost host = Level();
            var spikes = Play.Find<Animator>("SpikeTrap");
            Walk(host, -25f, -36f);
            WaitFor(host, () => spikes.GetBool("IsActive"));
            WaitFor(host, () => !spikes.GetBool("IsActive"));
            // After one full cycle, the next down phase must last 1.5 s and the rise costs 10; the
            // 1 s up phase then adds another 10.
            float life = Life, down = Time.time;
            WaitFor(host, () => spikes.GetBool("IsActive"));
            Assert.InRange(Time.time - down, 1.45f, 1.55f);
            Assert.Equal(life - 10f, Life);
            float up = Time.time;
            WaitFor(host, () => !spikes.GetBool("IsActive"));
            Assert.InRange(Time.time - up, 0.95f, 1.05f);
            Assert.Equal(life - 20f, Life);
            // At x -20 the player is off the spikes and loses nothing over several cycles.
            Walk(host, -20f, -36f);
            life = Life;
            host.Wait(5f);
            Assert.Equal(life, Life);
            WaitFor(host, () => spikes.GetBool("IsActive"));
            PlayerController.Instance.transform.position = new Vector3(-25f, 0f, -36f); // onto spikes that are up
            // Arriving on raised spikes costs 10 within two frames and another 10 within 0.5 s.
            host.Frames(2);
            Assert.Equal(life - 10f, Life);
            host.Wait(0.5f);
            Assert.Equal(life - 20f, Life);
        }

        [Fact]
        public void TrapWithoutStatsUsesFallbackDamageAndCooldown()
        {
            GameHost host = Level();
            var spikes = Play.Find<SpikeTrap>("SpikeTrap");
            // With stats cleared the trap uses its own values: a 2 s down phase instead of 1.5 s,
            // and 20 per rise instead of 10.
            Kit.Set(spikes, "stats", null);
            Walk(host, -25f, -36f);
            var anim = spikes.GetComponent<Animator>();
            WaitFor(host, () => anim.GetBool("IsActive"));
            WaitFor(host, () => !anim.GetBool("IsActive"));
            float life = Life, down = Time.time;
            WaitFor(host, () => anim.GetBool("IsActive"));
            Assert.InRange(Time.time - down, 1.95f, 2.05f);
            Assert.Equal(life - 20f, Life);
        }

        /// <summary>The blade's sideways sweep (m) and the swing sounds (one per pass) over 7 s.</summary>
        static (float sweep, int passes) Swing(GameHost host)
        {
            int passes = 0;
            // Unsubscribed before returning, so the static bus counts nothing into later frames or
            // tests.
            Action<AudioClip, float> count = (clip, volume) => { if (clip.name == "PendulumSwing") passes++; };
            TrapEventBus.OnPlaySFX += count;
            Transform blade = Play.Find<PendulumTrap>().transform;
            float min = float.MaxValue, max = float.MinValue;
            // 350 frames are read as 7 s. The chord of ±15° on 4.5 m is 2·4.5·sin 15° ≈ 2.33 m and
            // of ±20° ≈ 3.08 m; 7 s holds 7/π ≈ 2.2 passes, or ≈ 4.5 at π/2 s.
            for (int i = 0; i < 350; i++) { host.Frames(1); min = Math.Min(min, blade.position.x); max = Math.Max(max, blade.position.x); }
            TrapEventBus.OnPlaySFX -= count;
            return (max - min, passes);
        }

        [Fact]
        public void PendulumSwingsWithItsSoundAndKnocksThePlayerBack()
        {
            GameHost host = Level();
            var (sweep, passes) = Swing(host);
            Assert.InRange(sweep, 2.2f, 2.4f); // ±15° on a 4.5 m arm
            Assert.InRange(passes, 2, 3);      // a pass every π s at speed 1
            float life = Life;
            // Walking stops once health drops; the hit costs 15, and within 0.4 s the player is
            // over 1.5 m from the aim point.
            Walk(host, -25f, -28f, () => Life < life);
            WaitFor(host, () => Life < life);
            Assert.Equal(life - 15f, Life);
            Assert.Contains("PendulumHit", host.Execute("sounds"));
            host.Wait(0.4f);
            Assert.True(Flat(Pos, new Vector3(-25f, 0f, -28f)) > 1.5f);
        }

        [Fact]
        public void PendulumSwingsWiderAndFasterAfterTheEntryChest()
        {
            GameHost host = Level();
            PlayerManager.Instance.AddCoins(10);
            Walk(host, 0f, 24f); // into the arena: the gates close, two guards come
            WaitFor(host, () => UnityEngine.Object.FindObjectsByType<EnemyBase>(FindObjectsSortMode.None).Length == 2);
            foreach (EnemyBase e in UnityEngine.Object.FindObjectsByType<EnemyBase>(FindObjectsSortMode.None)) e.TakeDamage(9999f);
            // The chest appears as a clone once both guards are dead, so they are killed outright;
            // opening it must log the finished-chest line before the swing is measured again.
            WaitFor(host, () => Play.Find<ChestInteractable>("ArenaChest(Clone)") != null);
            Walk(host, 0f, 28.5f);
            host.Execute("key E");
            host.Wait(3f);
            Assert.Null(host.Execute("click Chest_Button"));
            Assert.Contains("[LevelManager] ✅ Сундук отработал — продолжаем", host.Log);
            var (sweep, passes) = Swing(host);
            Assert.InRange(sweep, 3f, 3.2f);   // ±20°
            Assert.InRange(passes, 4, 5);      // a pass every π/2 s at speed 2
        }

        [Fact]
        public void FireBurnsWhileInsideAndForItsDurationAfterLeaving()
        {
            GameHost host = Level();
            // Two seconds inside cost at least 4; after leaving, the one burn still takes at least
            // 5 over 3 s, ends within another 1.5 s, and then health stays put.
            float life = Life;
            Walk(host, -25f, -20f);
            host.Wait(2f);
            Assert.Equal(1, Burns);
            Assert.True(Life <= life - 4f);
            Walk(host, -20f, -20f);
            life = Life;
            host.Wait(3f);
            Assert.Equal(1, Burns);
            Assert.True(Life <= life - 5f);
            host.Wait(1.5f);
            Assert.Equal(0, Burns);
            life = Life;
            host.Wait(2f);
            Assert.Equal(life, Life);
        }

        [Fact]
        public void BurnRefreshedWhileRunningRestartsItsDurationWithoutASecondBurn()
        {
            GameHost host = Level();
            Walk(host, -25f, -20f);
            Walk(host, -20f, -20f);
            host.Wait(2f);
            // Re-entering while burning keeps one BurnEffect and one rate, but restarts its
            // duration, so it ends only 4.5 s after this second exit.
            float life = Life, t = Time.time;
            Walk(host, -25f, -20f);
            Walk(host, -20f, -20f);
            Assert.Equal(1, Burns);
            Assert.Equal((Time.time - t) / 0.5f, life - Life, 1f); // still one tick of 1 each 0.5 s
            host.Wait(3f);
            Assert.Equal(1, Burns);            // the first burn would have ended by now
            host.Wait(1.5f);
            Assert.Equal(0, Burns);
        }

        [Fact]
        public void LavaHitsThrowsUpBurnsAndTicksWhileInside()
        {
            GameHost host = Level();
            float life = Life, top = 0f;
            // Walking stops on the first hit log; within 40 frames the player rises above 0.8 m,
            // and inside the lava ticks of 4 are logged until the exit log, then stop.
            Walk(host, -25f, -12f, () => host.Log.Any(l => l.EndsWith("lava hit: 20")));
            Assert.Equal(life - 22f, Life, 1f); // and the burn's first tick
            for (int i = 0; i < 40; i++) { host.Frames(1); top = Math.Max(top, Pos.y); }
            Assert.True(top > 0.8f);
            Assert.Equal(1, Burns);
            host.Wait(1f);
            Assert.Contains(host.Log, l => l.EndsWith("lava tick: 4"));
            Walk(host, -20f, -12f);
            Assert.Contains("LavaTrap Player exited lava", host.Log);
            int ticks = host.Log.Count(l => l.Contains("lava tick"));
            host.Wait(3f);
            Assert.Equal(ticks, host.Log.Count(l => l.Contains("lava tick")));
        }

        [Fact]
        public void BarrelWarnsFallsExplodesOnTheSpotAndIsReused()
        {
            GameHost host = Level(enemies: true);
            EnemyBase enemy = UnityEngine.Object.FindObjectsByType<EnemyBase>(FindObjectsSortMode.None).First();
            foreach (EnemyBase e in UnityEngine.Object.FindObjectsByType<EnemyBase>(FindObjectsSortMode.None)) if (e != enemy) e.gameObject.SetActive(false);
            Walk(host, -38f, -40f);
            Walk(host, -38f, -38.5f);
            // With its script off, this enemy stays 1.5 m from the player to share the blast.
            enemy.transform.position = new Vector3(-36.5f, 0f, -40f);
            enemy.enabled = false; // stands there
            GameObject warning = Play.Find<BarrelSpawner>().transform.Find("BarrelWarning").gameObject;
            // Waiting for the warning to go and return starts timing at a fresh warning; the
            // barrel follows 1 s later and explodes within 3 s, costing player and enemy 25 each.
            WaitFor(host, () => !warning.activeSelf, 2f);
            WaitFor(host, () => warning.activeSelf, 5f);
            float warned = Time.time, life = Life;
            WaitFor(host, () => Play.Find<ExplosiveBarrel>() != null, 2f);
            Assert.InRange(Time.time - warned, 0.95f, 1.05f);
            GameObject barrel = Play.Find<ExplosiveBarrel>().gameObject;
            WaitFor(host, () => !barrel.activeSelf, 3f);
            Assert.Contains("BarrelExplosion", host.Execute("sounds"));
            Assert.Equal(life - 25f, Life);
            Assert.Contains(host.Log, l => l.StartsWith($"[EnemyBase] {enemy.name}: dmg=25"));
            host.Wait(0.4f);
            Assert.True(Pos.z > -38.3f);
            WaitFor(host, () => barrel.activeSelf, 5f);
            // The exploded barrel comes back as the same GameObject, so it is reused, not spawned
            // anew.
            Assert.Same(barrel, Play.Find<ExplosiveBarrel>().gameObject);
        }
    }
}
