/*
 * Drives the player through the running host as a player would: Play.Level boots to LV_01,
 * host.Execute sends keys, holds, aim points and clicks, and Wait or Frames advance time. The
 * tests then check the player's position, the current character's runtime data and the named lines
 * of the host's screen report. The three static properties re-read the live singletons and live
 * objects on every access, so each value reflects the frame in which it is read. Some tests write
 * character fields directly (stamina, auto fire, piercing) to reach a case quickly.
 */
using System.Linq;
using TheRebirthKnight.Host;
using UnityEngine;
using Xunit;

namespace TheRebirthKnight.Tests
{
    public class PlayerTests
    {
        static Vector3 Pos => PlayerController.Instance.transform.position;
        static CharacterRuntimeData Data => PlayerManager.Instance.Current;
        static int Bolts => Engine.LiveObjects.Count(g => g.GetComponent<CrossbowBolt>() != null);

        [Fact]
        public void WalksSprintsStopsAndMeetsWalls()
        {
            GameHost host = Play.Level();
            host.Execute("key W 1");
            // With an int third argument Assert.Equal rounds both floats to that many decimals.
            // Holding W for one second ends at z -35, and a second of waiting leaves it there, so
            // movement stops with the key.
            Assert.Equal(-35f, Pos.z, 1);
            host.Wait(1);
            Assert.Equal(-35f, Pos.z, 1);
            host.Execute("hold LeftShift");
            host.Execute("key S 1");
            // One second of sprinting back moves 13 units, from -35 to -48. Two more seconds at
            // that pace would go far past -49.6, so the stop there is a wall.
            Assert.Equal(-48f, Pos.z, 1);
            host.Execute("key S 2");
            Assert.Equal(-49.6f, Pos.z, 1);
            Assert.Equal(0f, Pos.y, 2);
        }

        [Fact]
        public void DoubleJumpCostsStaminaThatRefillsOnTheGround()
        {
            GameHost host = Play.Level();
            host.Execute("key Space");
            host.Wait(0.3f);
            Assert.True(Pos.y > 2f);
            host.Execute("key Space");
            // The first Space leaves from the ground. The second comes in the air and is the jump
            // that leaves 66 stamina.
            Assert.Equal(66f, Data.currentStamina, 0);
            host.Wait(0.3f);
            Assert.Equal("staminaFill: fill 0.66", host.Line("staminaFill"));
            host.Wait(3);
            Assert.Equal(0f, Pos.y, 2);
            Assert.Equal(100f, Data.currentStamina);
            Assert.Equal("staminaFill: fill 1.00", host.Line("staminaFill"));
        }

        [Fact]
        public void AirJumpWithoutStaminaIsRefused()
        {
            GameHost host = Play.Level();
            host.Execute("key Space");
            host.Wait(0.5f);
            // Stamina is forced to 10 in mid-air. That is below the 34 the air jump took from 100
            // in the test above.
            Data.currentStamina = 10f;
            float vy = PlayerController.Instance.GetComponent<Rigidbody>().linearVelocity.y;
            host.Execute("key Space");
            // The velocity only drops after the press, so no upward push was added, and the 10
            // stamina stays untouched.
            Assert.True(PlayerController.Instance.GetComponent<Rigidbody>().linearVelocity.y < vy);
            Assert.Equal(10f, Data.currentStamina);
        }

        [Fact]
        public void CrossbowFiresReloadsByItselfAndOnR()
        {
            GameHost host = Play.Level();
            host.Execute("aim 0 60 -40");
            host.Execute("key Mouse0 1");
            // The magazine starts at 5 with 10 in reserve. Holding fire for a second without auto
            // fire gives a single shot, 5 to 4.
            Assert.Equal("ammoText: 4 / 10", host.Line("ammoText"));
            Assert.Equal(1, Bolts);
            Data.isAutoFire = true;
            host.Execute("key Mouse0 1.1");
            Assert.Equal("ammoText: 1 / 10", host.Line("ammoText"));
            host.Wait(0.5f);
            // With auto fire, 1.1 s took the magazine from 4 to 1, and this click fires the last
            // bolt. Reloading then starts by itself and moves 5 from the reserve of 10, giving 5 /
            // 5.
            host.Execute("key Mouse0");
            host.Wait(0.6f);
            Assert.NotNull(host.Line("reloadingIcon"));
            host.Wait(2f);
            Assert.Equal("ammoText: 5 / 5", host.Line("ammoText"));
            Assert.Null(host.Line("reloadingIcon"));
            host.Execute("key Mouse0");
            host.Wait(0.6f);
            // One shot leaves 4 / 5. R reloads by hand and moves only the one missing bolt from
            // the reserve, giving 5 / 4.
            host.Execute("key R");
            Assert.NotNull(host.Line("reloadingIcon"));
            host.Wait(2.1f);
            Assert.Equal("ammoText: 5 / 4", host.Line("ammoText"));
        }

        [Fact]
        public void EmptyMagazineWithoutReserveDryFires()
        {
            GameHost host = Play.Level();
            Kit.Set(Play.Find<Crossbow>(), "_reserveAmmo", 0);
            host.Execute("aim 0 60 -40");
            Data.isAutoFire = true;
            host.Execute("key Mouse0 3");
            Assert.Equal(0, Play.Find<Crossbow>().MagazineAmmo);
            host.Wait(2f); // the bolts are despawned at max range
            Assert.Equal(0, Bolts);
            host.Execute("key Mouse0");
            // With both magazine and reserve at 0 the click spawns no bolt and starts no reload.
            Assert.Equal(0, Bolts);
            Assert.False(Play.Find<Crossbow>().IsReloading);
        }

        [Fact]
        public void BoltHitsFirstEnemyThenPiercesWithACharge()
        {
            GameHost host = Play.Level();
            var enemies = Engine.LiveObjects.Select(g => g.GetComponent<EnemyBase>()).Where(e => e != null).Take(3).ToArray();
            // Places the enemies 3 units apart on x 0, at z -33, -30 and -27. That is the line the
            // aim at (0, 1.6, 0) shoots along.
            void LineUp() { for (int i = 0; i < 3; i++) enemies[i].transform.position = new Vector3(0f, 0f, -33f + 3f * i); }
            LineUp();
            host.Execute("aim 0 1.6 0");
            host.Execute("key Mouse0");
            string hit = $"[EnemyBase] {enemies[0].name}: dmg=25";
            for (int i = 0; i < 50 && !host.Log.Any(l => l.StartsWith(hit)); i++) host.Frames(1);
            Assert.Contains(host.Log, l => l.StartsWith(hit));
            Assert.NotNull(host.Line("hitMarker"));
            host.Wait(0.5f);
            Assert.Null(host.Line("hitMarker"));
            // Without piercing the bolt ends in the first enemy, and the second gets no log line
            // at all.
            Assert.DoesNotContain(host.Log, l => l.StartsWith($"[EnemyBase] {enemies[1].name}:"));
            Data.piercingCount = 1;
            LineUp();
            host.Execute("key Mouse0");
            host.Wait(0.5f);
            // One pierce carries the bolt through the first enemy into the second and ends there,
            // so the third is never logged.
            Assert.Contains(host.Log, l => l.StartsWith($"[EnemyBase] {enemies[1].name}: dmg=25"));
            Assert.DoesNotContain(host.Log, l => l.StartsWith($"[EnemyBase] {enemies[2].name}:"));
        }

        [Fact]
        public void HudShowsTheCurrentCharacter()
        {
            GameHost host = Play.Level();
            Assert.Equal("characterNameText: Рыцарь", host.Line("characterNameText"));
            Assert.Equal("ammoText: 5 / 10", host.Line("ammoText"));
            PlayerManager.Instance.AddCoins(7);
            PlayerManager.Instance.AddScore(40);
            PlayerController.Instance.TakeDamage(10f);
            Assert.Equal("armorText: 15 / 25", host.Line("armorText"));
            Assert.Equal("hpText: 100 / 100", host.Line("hpText"));
            PlayerController.Instance.TakeDamage(30f); // armor goes first
            host.Wait(0.5f);
            // Of the 30 damage, 15 empties the remaining armor and the other 15 comes off HP: 100
            // to 85, a fill of 0.85.
            Assert.Equal("hpText: 85 / 100", host.Line("hpText"));
            Assert.Equal("hpFill: fill 0.85", host.Line("hpFill"));
            Assert.Equal("armorText: 0 / 25", host.Line("armorText"));
            Assert.Equal("coinsText: 7", host.Line("coinsText"));
            Assert.Equal("scoreText: Score: 40", host.Line("scoreText"));
            Assert.Equal("heirProgressText: 40 / 300", host.Line("heirProgressText"));
        }

        [Fact]
        public void PauseResumeMainMenuAndQuit()
        {
            GameHost host = Play.Level();
            host.Execute("key Escape");
            // Escape pauses the game: time stops, the cursor is freed and the pause title shows. A
            // second Escape undoes all three.
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Assert.NotNull(host.Line("Pause_Title"));
            host.Execute("key Escape");
            Assert.Equal(1f, Time.timeScale);
            Assert.Null(host.Line("Pause_Title"));
            host.Execute("key Escape");
            host.Execute("click Resume_Button");
            Assert.Equal(1f, Time.timeScale);
            host.Execute("key Escape");
            host.Execute("click MainMenu_Button");
            host.Wait(0.5f);
            Assert.StartsWith("scenes: LV_MainMenu ", host.Execute("screen"));
            UIFocusService.Request(new UIFocusService.FocusRequest("chest"));
            UIFocusService.Release("chest");
            Assert.Equal(1f, Time.timeScale); // the "pause" focus was released with the menu
            host.Execute("click Play_Button");
            host.Execute("click No_Button");
            host.Wait(1f);
            host.Execute("key Escape");
            host.Execute("click Quit_Button");
            host.Wait(0.5f);
            Assert.StartsWith("scenes: LV_MainMenu ", host.Execute("screen"));
            Assert.Equal(1f, Time.timeScale);
        }
    }
}
