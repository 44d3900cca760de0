/*
 * Follows the story route through level loads: the history video with its hold-to-skip, the
 * tutorial's way on to LV_02 and LV_03, the rehab scene's reset and teleport, and the fade at
 * level start. Assertions read the host's screen line, log and UI readouts.
 */
using System.Linq;
using TheRebirthKnight.Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TheRebirthKnight.Tests
{
    public class StoryTests
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void HistoryLoadsTheLevelBehindTheVideoAndSwitchesOnHoldOrVideoEnd(bool hold)
        {
            GameHost host = Play.Menu();
            GameBootstrap.Instance.StartNextLevel();
            host.Wait(0.5f);
            Assert.Equal("StatusText: Загрузка завершена", host.Line("StatusText"));
            Assert.StartsWith("scenes: LV_History_01 (", host.Execute("screen"));
            // HoldFill reads 0.50 after 1.5 s, so a full fill takes 3 s and the 3.1 s hold
            // completes it; the other case waits 30 s for the video to end by itself.
            if (hold)
            {
                host.Execute("hold Space");
                host.Wait(1.5f);
                Assert.Equal("HoldFill: fill 0.50", host.Line("HoldFill"));
                host.Wait(1.6f);
                host.Execute("release Space");
            }
            else host.Wait(30f);
            host.Wait(0.2f);
            // Both cases must open LV_01 active with LV_Skeletons_Dungeon loaded beside it, and
            // the player must walk over 1 m in 1 s.
            Assert.StartsWith("scenes: LV_01, LV_Skeletons_Dungeon (active LV_01)", host.Execute("screen"));
            Vector3 start = Play.Find<PlayerController>().transform.position;
            host.Execute("key W 1");
            Assert.True(Play.Find<PlayerController>().transform.position.z > start.z + 1f);
        }

        [Fact]
        public void TheStoryRouteLeadsFromTheTutorialThroughTheHistoryIntoLevelOneAndItsExitsOnOnce()
        {
            GameHost host = Play.Menu();
            host.Execute("click Play_Button");
            host.Execute("click Yes_Button");
            host.Wait(1f);
            PlayerController.Instance.transform.position = new Vector3(0f, 0f, 35.5f);
            host.Execute("key W 0.3");
            host.Wait(3f);
            host.Execute("key Space 3.1");
            host.Wait(0.5f);
            for (int n = 2; n <= 3; n++)
            {
                // Each jump to the exit must make LV_02, then LV_03, the active scene while
                // LV_Skeletons_Dungeon stays loaded, log that load once and keep a single
                // PlayerController.
                PlayerController.Instance.transform.position = Scenes.ExitPosition;
                host.Wait(0.5f);
                Assert.StartsWith($"scenes: LV_Skeletons_Dungeon, LV_{n:00} (active LV_{n:00})", host.Execute("screen"));
                Assert.Single(host.Log, l => l.StartsWith($"[Bootstrap] Уровень {n} загружен: LV_{n:00}"));
                Assert.Single(Object.FindObjectsByType<PlayerController>(FindObjectsSortMode.None));
            }
            Assert.DoesNotContain(host.Log, l => l.Contains("LV_Rehab") || l.StartsWith("[Bootstrap] Уровень 1"));
        }

        [Fact]
        public void RehabAfterAnEarlierRunResetsToTheFirstHeroAtItsSpawnAndItsTeleportLeadsIntoLevelOne()
        {
            GameHost host = Play.Level();
            host.Execute("key Escape");
            host.Execute("click MainMenu_Button");
            host.Wait(0.5f);
            // Health is lowered first so that 100 / 100 after Rehab, with the fixed spawn at (0,
            // 0, -30), shows the hero was reset.
            PlayerManager.Instance.Current.currentHealth = 10f;
            host.Execute("click Rehab_Button");
            host.Wait(0.5f);
            Assert.Equal("Player: (0.00, 0.00, -30.00)", host.Execute("where Player"));
            Assert.Equal("hpText: 100 / 100", host.Line("hpText"));
            Assert.StartsWith("scenes: LV_Rehab (active LV_Rehab)", host.Execute("screen"));
            host.Execute("key W 1");
            host.Wait(0.5f);
            Assert.Contains("[Bootstrap] Выгружена сцена: LV_Rehab", host.Log);
            Assert.Contains("[Bootstrap] Уровень 1 загружен: LV_01", host.Log);
            Assert.StartsWith("scenes: LV_01 (active LV_01)", host.Execute("screen"));
        }

        [Fact]
        public void LevelStartFadesTheBlackScreenOutAndPlaysTheDoorSoundAfterItsDelay()
        {
            GameHost host = Play.Level();
            // Just after the level starts the fade image is partly opaque and blocks clicks; after
            // 2 s it is fully clear and passes clicks through.
            Image fade = Play.Find<Image>("FadeScreen");
            Assert.Contains("DoorClose", host.Execute("sounds"));
            Assert.InRange(fade.color.a, 0.6f, 0.9f);
            Assert.True(fade.raycastTarget);
            host.Wait(2f);
            Assert.Equal(0f, fade.color.a);
            Assert.False(fade.raycastTarget);
        }
    }
}
