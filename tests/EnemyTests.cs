/*
 * Plays LV_01 through the test host and checks the enemies and the player's run around them. It
 * covers combat slots and patrols, each skeleton type's attacks, death with score, souls and loot,
 * pickups, and the chain of heirs up to full death. Most tests start from Level(), then move the
 * player with typed aim and key commands through Go(), and wait with Until or Wait. Their
 * assertions read log lines, HUD lines and live objects. The last four tests build only the
 * objects they need instead of playing the level.
 */
using System;
using System.Linq;
using TheRebirthKnight.Host;
using UnityEngine;
using Xunit;
using static System.FormattableString;

namespace TheRebirthKnight.Tests
{
    /// <summary>Issue 5: enemies and combat slots, death, souls, loot and pickups, heirs and full death.</summary>
    public class EnemyTests
    {
        // LV_01 without the companion and the stuck zone (extras), so only the player and the enemies fight and score.
        static GameHost Level()
        {
            // Turning the companion and the stuck zone off after the level starts keeps them from
            // taking part in any test that uses Level().
            GameHost h = Play.Level();
            foreach (string extra in new[] { "Companion", "StuckZone" }) Play.Find<Transform>(extra).gameObject.SetActive(false);
            return h;
        }

        /// <summary>
        /// Drops the height so distances compare ground positions only, whatever the player's and
        /// enemies' y.
        /// </summary>
        static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z);
        static EnemyBase Enemy(string name) => Play.Find<EnemyBase>(name);
        static CharacterRuntimeData Hero => PlayerManager.Instance.Current;
        /// <summary>
        /// Health plus armor; the hero starts at 100 + 25 = 125, which is why the tests compare
        /// life with 125, 101 and 100.
        /// </summary>
        static float Life => Hero.currentHealth + Hero.currentArmor;
        static Vector3 PlayerAt => PlayerController.Instance.transform.position;
        static float Dist(Component a) => Vector3.Distance(Flat(a.transform.position), Flat(PlayerAt));
        /// <summary>
        /// Matches exact names, so spawned copies must be asked for with their "(Clone)" suffix.
        /// </summary>
        static int Live(string name) => Engine.LiveObjects.Count(g => g.name == name);

        // Turns the view to (x, z) and walks there at 5 m/s, as typed commands.
        static void Go(GameHost h, float x, float z)
        {
            // W is held for distance / 5 seconds, so at 5 m/s the player arrives: from (0, -30) to
            // (3, -26) is 5 m and 1 s. Invariant keeps decimal points in the commands whatever the
            // current culture.
            float d = Vector3.Distance(Flat(PlayerAt), new Vector3(x, 0f, z));
            h.Execute(Invariant($"aim {x} 1.6 {z}"));
            h.Execute(Invariant($"key W {d / 5f}"));
        }

        [Fact]
        public void EnemySeesThePlayerTakesAnInnerSlotAndPatrolsItsRouteOtherwise()
        {
            GameHost h = Level();
            EnemyBase light = Enemy("SkeletonLight_1"), guard = Enemy("SkeletonLight_2");
            Vector3 a = new Vector3(-18f, 0f, -6f), b = new Vector3(-12f, 0f, -6f);
            // Gives the second skeleton a two-point route, a to b, 6 m apart along x.
            guard.Init(new[] { a, b });
            Go(h, -16f, -30f);
            // The skeleton that sees the player must claim a slot within 15 s. It must then stand
            // 1.8–3.2 m away, around the 2.5 m inner ring radius checked in
            // SlotsFillTheInnerRingThenTheOuter.
            Assert.True(h.Until(() => Play.Find<PlayerSurroundManager>().IsAtCombatSlot(light), 15f));
            Assert.InRange(Dist(light), 1.8f, 3.2f);
            // Meanwhile the guard must reach b and then come back to a, each within 5 s and 0.6 m,
            // so it walks its route both ways.
            Assert.True(h.Until(() => Vector3.Distance(guard.transform.position, b) < 0.6f, 5f));
            Assert.True(h.Until(() => Vector3.Distance(guard.transform.position, a) < 0.6f, 5f));
        }

        [Fact]
        public void LightSkeletonCombosThePlayerAndShieldsAtLowHealth()
        {
            GameHost h = Level();
            EnemyBase light = Enemy("SkeletonLight_1");
            Go(h, -16f, -30f);
            Assert.True(h.Until(() => Life < 125f, 20f)); // the combo hurts
            light.TakeDamage(40f); // 20 of 60 left: below 35 %, the shield goes up
            light.TakeDamage(10f);
            // Health 60 minus 40 leaves 20. Behind the shield the 10-point hit is logged as
            // dmg=3.99 and takes 20 to 16, so only about 40 % of it gets through.
            Assert.EndsWith("hp 20 → 16", h.Log.Last(l => l.StartsWith("[EnemyBase] SkeletonLight_1: dmg=3.99")));
        }

        [Fact]
        public void HeavySkeletonDashesStrikesThenSlamsWithRings()
        {
            GameHost h = Level();
            Go(h, 0f, -26f);
            Assert.True(h.Until(() => Dist(Enemy("SkeletonHeavy_1")) < 2f, 15f)); // the dash ends 1 m short
            Assert.True(h.Until(() => Life <= 105f, 2f)); // strike: 20
            // Recorded before the slam so the push can be measured afterwards.
            float z = PlayerAt.z;
            Assert.True(h.Until(() => Life <= 75f, 3f)); // slam: 20 × 1.5, and a push away
            h.Wait(0.5f);
            Assert.True(PlayerAt.z < z - 0.5f);
            // Right after the slam there must be exactly three warning markers, and within 1 s
            // three bone rings.
            Assert.Equal(3, Live("WarningsBone(Clone)"));
            Assert.True(h.Until(() => Live("BoneWallCircle(Clone)") == 3, 1f));
        }

        [Fact]
        public void ArcherShootsInVolleysAndRetreatsFromAClosePlayer()
        {
            GameHost h = Level();
            Go(h, 16f, -32f);
            Assert.True(h.Until(() => Life < 125f, 15f));
            // After 3 s a whole volley has landed: 125 − 3 × 8 = 101 at most.
            h.Wait(3f);
            Assert.True(Life <= 101f); // a volley: 3 arrows of 8 within 3 s
            // 24 of damage can still leave 1 armor and full health, so more hits must lower the
            // health line within 5 s.
            Assert.True(h.Until(() => h.Line("hpText") != "hpText: 100 / 100", 5f));
            EnemyBase archer = Enemy("SkeletonArcher_1");
            // Walks to 4 m from the archer on its lower-z side.
            Go(h, archer.transform.position.x, archer.transform.position.z - 4f);
            Assert.True(h.Until(() => Dist(archer) > 8f, 6f)); // too close: it retreats

            // Followed to the end of its retreat, then left standing close by: it retreats again and shoots.
            Transform player = PlayerController.Instance.transform;
            // The position is reset every frame to 3 m from the archer along their current line,
            // so the archer cannot leave close range whichever way it moves.
            for (int i = 0; i < 200; i++)
            {
                player.position = archer.transform.position + (player.position - archer.transform.position).normalized * 3f;
                h.Frames(1);
            }
            // A live arrow within 10 s shows that it shot again.
            Assert.True(h.Until(() => Play.Find<EnemyArrow>("EnemyArrow(Clone)") != null, 10f));
        }

        [Fact]
        public void SniperAimsThenFiresAndFleesAClosePlayer()
        {
            GameHost h = Level();
            EnemyBase sniper = Enemy("SkeletonSniper_1");
            // The sniper's aim is shown by its LineRenderer, so enabled means it is aiming.
            var line = sniper.GetComponent<LineRenderer>();
            // Three walks lead around to (34, -20), and the view is then turned.
            Go(h, 0f, -43f); Go(h, 34f, -43f); Go(h, 34f, -20f);
            h.Execute("aim 22 1.6 -2");
            Assert.True(h.Until(() => line.enabled, 12f));
            h.Wait(2.3f); // aims 2.5 s at the player's body
            // After 2.3 of its 2.5 s the sniper still aims and nothing has hit yet, so life is the
            // full 125.
            Assert.True(line.enabled && Life == 125f);
            // The far end of the line must be within 0.2 m of a point 1 m above the player's feet.
            Assert.InRange(Vector3.Distance(line.GetPosition(1), PlayerAt + Vector3.up), 0f, 0.2f);
            Assert.True(h.Until(() => !line.enabled, 0.5f));
            // One bolt of 25 takes life from 125 to 100.
            Assert.True(h.Until(() => Life == 100f, 1f)); // the bolt: 25
            Go(h, 28f, -4f);
            // Walking in to (28, -4) must make the sniper flee beyond 12 m within 5 s.
            Assert.True(h.Until(() => Dist(sniper) > 12f, 5f));
        }

        [Fact]
        public void EnemyKilledByBoltsDiesOnceScoresDropsSoulsAndLoot()
        {
            GameHost h = Level();
            EnemyBase light = Enemy("SkeletonLight_1");
            int died = 0;
            Vector3 at = default;
            // Counts death events and records where the skeleton stood, for the loot check.
            light.OnDeath += () => { died++; at = light.transform.position; };
            Go(h, -16f, -30f);
            h.Execute("aim -16 1 -16");
            // Fires at most six bolts 0.6 s apart and stops as soon as the skeleton has died.
            for (int i = 0; i < 6 && died == 0; i++) { h.Execute("key Mouse0"); h.Wait(0.6f); }
            Assert.Equal("scoreText: Score: 100", h.Line("scoreText"));
            Assert.True(Live("Soul(Clone)") > 0);
            // The coin must lie within 3 m of the death spot.
            Assert.Contains(Engine.LiveObjects, g => g.name == "CoinPickup(Clone)" && Vector3.Distance(g.transform.position, at) < 3f);
            // Every soul must be gone within 3 s.
            Assert.True(h.Until(() => Live("Soul(Clone)") == 0, 3f));
            h.Wait(1f);
            // A second later the event has still fired only once, and the score is still 100 for
            // the single kill.
            Assert.Equal(1, died);
            Assert.Equal(100, Hero.score);
        }

        [Fact]
        public void PickupsApplyPlaySoundsAndCoinsComeToThePlayer()
        {
            GameHost h = Level();
            Enemy("SkeletonHeavy_1").TakeDamage(999f); // drops a coin worth its 15
            h.Wait(1f);
            Go(h, 0f, -14f);
            // The 15 coins must reach the HUD within 3 s of walking toward them.
            Assert.True(h.Until(() => h.Line("coinsText") == "coinsText: 15", 3f));

            Go(h, 0f, -44f); // past the dropped loot
            PlayerController.Instance.TakeDamage(40f); // armor 25 → 0, health 100 → 85
            // Counts pickup sounds so far; the three pickups below must add exactly three.
            int sounds = h.Log.Count(l => l.StartsWith("[PlayPickupSound]"));
            Go(h, 4f, -48f);
            // The health pickup must bring health from 85 back to 100.
            Assert.True(h.Until(() => Hero.currentHealth == 100f, 2f));
            Go(h, 12f, -48f);
            // The armor pickup must give 10 armor from 0.
            Assert.True(h.Until(() => Hero.currentArmor == 10f, 2f));
            // Expected reserve is the current reserve plus 15, capped at 30: 10 gives 25 and 20
            // gives 30.
            int reserve = Math.Min(PlayerController.Instance.GetComponentInChildren<Crossbow>().ReserveAmmo + 15, 30);
            Go(h, 20f, -48f);
            Assert.True(h.Until(() => h.Line("ammoText") == $"ammoText: 5 / {reserve}", 2f));
            Assert.Contains("[PlayPickupSound]: ArmorPickupSound", h.Log);
            Assert.Equal(sounds + 3, h.Log.Count(l => l.StartsWith("[PlayPickupSound]")));
        }

        [Fact]
        public void ScoreUnlocksAnHeirWhoTakesOverThenFullDeathEndsTheRun()
        {
            GameHost h = Level();
            Enemy("SkeletonHeavy_1").TakeDamage(999f);
            Enemy("SkeletonLight_1").TakeDamage(999f);
            h.Wait(0.2f);
            // The light skeleton gives 100, as the bolt test shows, so the heavy gives 200.
            // Together they make the 300 carried on at the heir's takeover, enough for the heir.
            Assert.Equal("heirProgressText: Готов!", h.Line("heirProgressText"));

            // A killing hit while an heir is ready must bring the heir in rather than end the run.
            PlayerController.Instance.TakeDamage(999f);
            Assert.Contains(h.Log, l => l.Contains("В бой вступает Наследник"));
            h.Wait(0.5f);
            // The heir screen pauses time until it is dismissed.
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal("heirScreenName: Наследник", h.Line("heirScreenName"));
            h.Execute("key Space"); h.Wait(0.6f); // the first key is too early
            h.Execute("key Space");
            // The second Space closes the screen and time runs again at 1.
            Assert.Equal(1f, Time.timeScale);
            Assert.Null(h.Line("heirScreenName"));
            Assert.Equal("characterNameText: Наследник", h.Line("characterNameText"));
            Assert.Equal("heirProgressText: 300 / 400", h.Line("heirProgressText")); // the carried score

            // The heir's next threshold is 400 and only 300 are held, so no heir is ready and this
            // death is a full death. The end scene loads, Current is reset, and R returns to the
            // main menu.
            PlayerController.Instance.TakeDamage(999f);
            h.Wait(0.1f);
            Assert.Contains("[PlayerManager] Полная смерть → рехаб", h.Log);
            Assert.StartsWith("scenes: LV_EndGame", h.Execute("screen"));
            Assert.Equal("Рыцарь", Hero.characterName);
            h.Execute("key R"); h.Wait(0.5f);
            Assert.StartsWith("scenes: LV_MainMenu", h.Execute("screen"));
        }

        [Fact]
        public void AnHeirTakingOverWhileTheHudIsHiddenLeavesTimeRunning()
        {
            GameHost h = Level();
            // Exactly 300 unlocks the heir, so the death below is taken over by the heir.
            PlayerManager.Instance.AddScore(300);
            HUDManager.Instance.gameObject.SetActive(false);
            PlayerController.Instance.TakeDamage(999f);
            h.Wait(0.5f);
            Assert.Equal("Наследник", Hero.characterName);
            // With the HUD off no heir screen is shown, so time must not be left paused.
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void HeirUnlocksAtTheThresholdAndNeverPastTheLastHeir()
        {
            Play.Boot();
            new GameObject("HUD").AddComponent<HUDManager>();
            PlayerManager pm = PlayerManager.Instance;
            // 299 is one short and the 300th point unlocks the heir.
            pm.AddScore(299); Assert.False(pm.HeirUnlocked);
            pm.AddScore(1); Assert.True(pm.HeirUnlocked);
            // The heir carries the 300 and needs 400, so 100 more unlocks the next heir.
            pm.HandleDeath(); // Наследник, score 300 of 400
            pm.AddScore(100); Assert.True(pm.HeirUnlocked);
            pm.HandleDeath(); // the last heir
            // After the last heir no amount of score unlocks another.
            pm.AddScore(10000); Assert.False(pm.HeirUnlocked);
            Assert.Equal("Последний наследник", pm.Current.characterName);
        }

        [Fact]
        public void CoinsStayInSyncWithAPendingHeir()
        {
            Play.Boot();
            PlayerManager pm = PlayerManager.Instance;
            pm.AddScore(300); pm.AddCoins(7);
            // 300 score creates a pending heir. Spending 2 of 7 coins must leave 5 in both the
            // current character and the pending heir.
            Assert.True(pm.SpendCoins(2));
            Assert.Equal(5, pm.PendingHeir.coins);
            Assert.Equal(5, pm.Current.coins);
        }

        [Fact]
        public void SlotsFillTheInnerRingThenTheOuter()
        {
            Engine.Reset();
            var ring = new GameObject("Ring").AddComponent<PlayerSurroundManager>();
            // The private field gets a player at the origin, so each slot position is an offset
            // from (0, 0, 0) and its magnitude is the ring radius.
            Kit.Set(ring, "_player", new GameObject("Player").transform);
            var enemies = Enumerable.Range(0, 9).Select(i =>
            {
                var go = new GameObject("E" + i); // inactive: only its position counts
                go.SetActive(false);
                return (EnemyBase)go.AddComponent<SkeletonLight>();
            }).ToArray();
            // Asks for a slot for each of the 9 enemies in order.
            float[] radii = enemies.Select(e => ring.GetTargetPosition(e).magnitude).ToArray();
            // The first eight fill the inner ring at 2.5 and the ninth goes to the outer ring at
            // 5.
            Assert.All(radii.Take(8), r => Assert.Equal(2.5f, r, 0.01f));
            Assert.Equal(5f, radii[8], 0.01f);
            ring.ReleaseSlot(enemies[0]);
            // Releasing one inner slot lets the ninth enemy move in on its next request.
            Assert.Equal(2.5f, ring.GetTargetPosition(enemies[8]).magnitude, 0.01f);
        }

        [Fact]
        public void LootWithChanceZeroNeverDrops()
        {
            Engine.Reset();
            GameObject coin;
            using (Engine.Assets()) coin = new GameObject("Coin");
            var go = new GameObject("Enemy");
            var loot = go.AddComponent<LootDropper>();
            foreach (string f in new[] { "_healthLoot", "_ammoLoot", "_coinLoot", "_armorLoot" })
                Kit.Set(loot, f, new LootEntry { prefab = coin, dropChance = 0f });
            int before = Engine.LiveObjects.Count();
            for (int i = 0; i < 1000; i++) loot.TryDropLoot();
            // 1000 tries with no new live object show that a chance of 0 never drops.
            Assert.Equal(before, Engine.LiveObjects.Count());
        }
    }
}
