/*
 * Tests drive the tutorial scene through a GameHost that clicks, holds keys and advances simulated
 * time, then check the host's log, hint text lines, object positions and the TutorialManager
 * singleton's current step. Every test starts from the same helper that opens the menu and clicks
 * Play and Yes. One theory runs the whole tutorial in two variants, and the facts move the player
 * or call OnPlayerEnteredZone directly to check single rules. Log lines pile up over a test, so
 * the checks count matching lines rather than read the last one.
 */
using System.Linq;
using TheRebirthKnight.Host;
using UnityEngine;
using Xunit;

namespace TheRebirthKnight.Tests
{
    /// <summary>Issue 9, jobs 1–3: the tutorial scene (menu → Play → Yes).</summary>
    public class TutorialTests
    {
        /// <summary>
        /// Gives the scene one second of simulated time after the Yes click, so no test acts on the
        /// very frame the tutorial opens.
        /// </summary>
        static GameHost Tutorial()
        {
            GameHost host = Play.Menu();
            host.Execute("click Play_Button");
            host.Execute("click Yes_Button");
            host.Wait(1f);
            return host;
        }

        /// <summary>
        /// Space is pressed right after W goes down, so a jump happens at the start of the walk. W
        /// is released at the end so later waits start from standing.
        /// </summary>
        static void Walk(GameHost host, float seconds, bool jump = false)
        {
            host.Execute("hold W");
            if (jump) host.Execute("key Space");
            host.Wait(seconds);
            host.Execute("release W");
        }

        static Vector3 Where(string name) => Play.Find<Transform>(name).position;
        /// <summary>
        /// Read fresh on every use, so each assert sees the step as it is at that moment.
        /// </summary>
        static TutorialManager.TutorialStep Step => TutorialManager.Instance.CurrentStep;

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ZonesKillAndTrapTakeThePlayerThroughTheSteps(bool chestWithinTheHeirsSixSeconds)
        {
            GameHost host = Tutorial();
            Assert.NotNull(host.Line("Hint_Movement_Text"));
            Walk(host, 1.2f);
            Assert.Contains("[TutorialStep] Jump", host.Log);
            Walk(host, 1.8f, jump: true);
            Assert.Contains("[TutorialStep] KillEnemy", host.Log);
            Assert.Null(host.Line("Hint_Jump_Text"));
            Assert.True(Where("Fence_1").y < 0f);

            Walk(host, 2.5f);                      // into the pit: the fall zone puts the player on checkpoint 1
            // The extra 1.5 s covers the fall and the move to the checkpoint. The exact vector
            // equality means the position is set, not reached by movement.
            host.Wait(1.5f);
            Assert.Equal(new Vector3(0f, 0f, -22f), Where("Player"));

            Walk(host, 2.6f, jump: true);          // over the pit, through the KillEnemy zone
            Assert.NotNull(host.Line("Hint_Troll_Text"));
            Assert.True(Where("Fence_2").y > 1f);  // the last fence waits for the kill
            host.Execute("aim 0 1 -2");
            // Four attacks 0.6 s apart, 2.4 s in all, aimed down the track at the enemy whose
            // death moves the step to Trap.
            for (int i = 0; i < 4; i++) { host.Execute("key Mouse0"); host.Wait(0.6f); }
            Assert.Equal(TutorialManager.TutorialStep.Trap, Step);

            Walk(host, 5f);                        // fence 2 sinks, the Trap zone arms the trap, then the trap zone kills once
            Assert.True(Where("Fence_2").y < 0f);
            Assert.NotNull(Play.Find<SpikeTrap>("Trap_Armed"));
            // Counting with Single proves the trap killed the player exactly once during the
            // five-second walk.
            Assert.Single(host.Log, l => l.StartsWith("[PlayerManager] В бой вступает"));
            Assert.NotNull(host.Line("Hint_Heir_Text"));
            host.Wait(1.2f);
            host.Execute("key E");                 // closes the heir screen
            host.Wait(1.6f);
            Assert.Equal(new Vector3(0f, 0f, 20f), Where("Player"));
            if (!chestWithinTheHeirsSixSeconds)
            {
                // 1.2 + 1.6 = 2.8 s have passed since the heir hint, and polling for up to 5 s
                // more reaches 7.8 s, past the 6 s mark.
                Assert.True(host.Until(() => Step == TutorialManager.TutorialStep.Chest, 5f)); // 6 s after the heir
                Assert.NotNull(host.Line("Hint_Chest_Text"));
            }
            Walk(host, 1.4f);                      // to the chest, then open it
            host.Wait(0.3f);
            host.Execute("key E");
            host.Wait(1f);
            host.Execute("click Chest_Button");
            host.Wait(6f);                         // past the heir's 6 s: the step stays Complete
            Assert.NotNull(host.Line("Hint_Complete_Text"));
            // Substring(15) strips the 15-character "[TutorialStep] " prefix. Movement never shows
            // up because it is the step the tutorial starts in.
            Assert.Equal(chestWithinTheHeirsSixSeconds ? new[] { "Jump", "KillEnemy", "Trap", "Heir", "Complete" }
                : new[] { "Jump", "KillEnemy", "Trap", "Heir", "Chest", "Complete" },
                host.Log.Where(l => l.StartsWith("[TutorialStep] ")).Select(l => l.Substring(15)));

            host.Execute("hold W");                // the level's PlayerAudio: steps, a jump
            // Until polls the host's sound list for up to 1 s, since footsteps need some walking
            // before the first one plays.
            Assert.True(host.Until(() => host.Execute("sounds").Contains("Step_Walk"), 1f));
            host.Execute("release W");
            host.Execute("key Space");
            Assert.Contains("Jump_", host.Execute("sounds"));
        }

        [Fact]
        public void OpeningTheChestCompletesTheTutorial()
        {
            GameHost host = Tutorial();
            // Placing the player beside the chest skips every earlier step, so opening it must
            // complete the tutorial from the Movement step.
            PlayerController.Instance.transform.position = new Vector3(0f, 0f, 27.5f);
            host.Wait(0.2f);
            host.Execute("key E");
            host.Wait(2.5f);
            Assert.Equal(TutorialManager.TutorialStep.Complete, Step);
            Assert.NotNull(host.Line("Hint_Complete_Text"));
            Assert.NotNull(host.Line("Chest_Name"));
        }

        [Fact]
        public void TeleportZoneFadesThenLoadsTheHistoryScreenAndResetsThePlayer()
        {
            GameHost host = Tutorial();
            // A non-zero score lets the last assert show that the teleport resets it.
            PlayerManager.Instance.Current.score = 120;
            PlayerController.Instance.transform.position = new Vector3(0f, 0f, 35.5f);
            Walk(host, 0.3f);
            Assert.NotNull(host.Line("TutorialFade"));
            host.Wait(1.5f);
            // At 1.5 s the fade is still running in the tutorial scene. Only after 0.5 s more is
            // the history scene loaded.
            Assert.StartsWith("scenes: LV_Tutorial", host.Execute("screen"));
            host.Wait(0.5f);
            Assert.StartsWith("scenes: LV_History_01", host.Execute("screen"));
            Assert.Equal(0, PlayerManager.Instance.Current.score);
        }

        [Fact]
        public void MovementOrJumpZoneOutOfItsStepChangesNothing()
        {
            GameHost host = Tutorial();
            // Each zone only counts in its own step: Jump during Movement, and Movement during
            // Jump, leave the step alone. Jump is still logged only once.
            TutorialManager.Instance.OnPlayerEnteredZone(TutorialZoneType.Jump);
            Assert.Equal(TutorialManager.TutorialStep.Movement, Step);
            TutorialManager.Instance.OnPlayerEnteredZone(TutorialZoneType.Movement);
            TutorialManager.Instance.OnPlayerEnteredZone(TutorialZoneType.Movement);
            Assert.Equal(TutorialManager.TutorialStep.Jump, Step);
            TutorialManager.Instance.OnPlayerEnteredZone(TutorialZoneType.Jump);
            TutorialManager.Instance.OnPlayerEnteredZone(TutorialZoneType.Movement);
            TutorialManager.Instance.OnPlayerEnteredZone(TutorialZoneType.Jump);
            Assert.Equal(TutorialManager.TutorialStep.KillEnemy, Step);
            Assert.Single(host.Log, l => l == "[TutorialStep] Jump");
        }

        [Fact]
        public void TrapZoneFiresOnlyOnce()
        {
            GameHost host = Tutorial();
            var tm = TutorialManager.Instance;
            PlayerController player = PlayerController.Instance;
            // z 14 is inside the trap zone. Before the Trap step, entering it leaves health at its
            // full 100.
            player.transform.position = new Vector3(0f, 0f, 14f);       // before the Trap step: nothing
            host.Wait(0.5f);
            Assert.Equal(100f, player.GetCharacterData().currentHealth);

            tm.OnPlayerEnteredZone(TutorialZoneType.Movement);
            tm.OnPlayerEnteredZone(TutorialZoneType.Jump);
            // 1000 damage kills the skeleton outright and finishes the KillEnemy step without any
            // combat input.
            Play.Find<EnemyBase>("SkeletonLight_Tutorial").TakeDamage(1000f);
            Assert.Equal(TutorialManager.TutorialStep.Trap, Step);
            // Each pass leaves the zone at z 11 and re-enters at z 14, then closes the heir screen
            // with E. Only the first pass may kill.
            for (int i = 0; i < 2; i++)
            {
                player.transform.position = new Vector3(0f, 0f, 11f);
                host.Wait(0.2f);
                player.transform.position = new Vector3(0f, 0f, 14f);
                host.Wait(1.2f);
                host.Execute("key E");
                host.Wait(2f);
            }
            Assert.Single(host.Log, l => l.StartsWith("[PlayerManager] В бой вступает"));
            // Besides a single kill, the other death log line must never appear. The player ends
            // where the test last placed them, so the second entry moved nobody.
            Assert.DoesNotContain(host.Log, l => l.Contains("Полная смерть"));
            Assert.Equal(new Vector3(0f, 0f, 14f), Where("Player"));
        }

        [Fact]
        public void CheckpointIndexPastTheEndIsIgnored()
        {
            Tutorial();
            Transform player = PlayerController.Instance.transform;
            // Index 2 leaves the player at the scene's start position, so no checkpoint move
            // happens.
            TutorialManager.Instance.TeleportToCheckpoint(2);
            Assert.Equal(Scenes.PlayerStart, player.position);
        }
    }
}
