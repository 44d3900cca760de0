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
            Assert.StartsWith("scenes: LV_Skeletons_Dungeon, LV_01_Gameplay (active LV_Skeletons_Dungeon)", host.Execute("screen"));
            Vector3 start = Play.Find<PlayerController>().transform.position;
            host.Execute("key W 1");
            Assert.True(Play.Find<PlayerController>().transform.position.z > start.z + 1f);
        }

        [Fact]
        public void RehabResetsToTheFirstHeroMovesThePlayerToItsSpawnAndGoesOnToEndGame()
        {
            GameHost host = Play.Menu();
            PlayerManager.Instance.Current.currentHealth = 10f;
            host.Execute("click Rehab_Button");
            PlayerController player = null;
            for (int i = 0; i < 20 && player == null; i++) { host.Frames(1); player = Play.Find<PlayerController>(); }
            Assert.NotNull(player);
            host.Wait(0.5f);
            Assert.Equal(new Vector3(0f, 0f, -30f), player.transform.position);
            Assert.Equal(100f, PlayerManager.Instance.Current.currentHealth);
            Assert.Contains("[Bootstrap] Rehab загружен → ждём телепорт игрока", host.Log);
            Assert.StartsWith("scenes: LV_EndGame (", host.Execute("screen"));
        }

        [Fact]
        public void LevelStartFadesTheBlackScreenOutAndPlaysTheDoorSoundAfterItsDelay()
        {
            GameHost host = Play.Level();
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
