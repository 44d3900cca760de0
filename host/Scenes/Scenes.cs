using UnityEngine;

namespace TheRebirthKnight.Host
{
    /// <summary>The scene names the scripts load, each with the builder that makes its objects.</summary>
    public static partial class Scenes
    {
        public const string Boot = "LV_Boot";
        public const string Menu = "LV_MainMenu";
        public const string Tutorial = "LV_Tutorial";
        public static readonly string[] Levels = { "LV_01", "LV_02", "LV_03", "LV_04", "LV_05", "LV_06", "LV_07", "LV_08", "LV_09", "LV_10" };

        /// <summary>The dungeon's art scene, loaded beside the first level by the story screen: art is not rebuilt, so it is empty.</summary>
        public const string Dungeon = "LV_Skeletons_Dungeon";
        public const string EndGame = "LV_EndGame";
        public const string History = "LV_History_01";
        public const string Rehab = "LV_Rehab";

        /// <summary>Layers the scripts name, and the ground layer of the player's ground check.</summary>
        public const int GroundLayer = 8, EnemyLayer = 9, PlayerLayer = 10;

        public static void Register()
        {
            Data.Reset();
            LayerMask.SetLayerName(GroundLayer, "Ground");
            LayerMask.SetLayerName(EnemyLayer, "Enemy");
            LayerMask.SetLayerName(PlayerLayer, "Player");
            Engine.RegisterScene(Boot, BuildBoot);
            Engine.RegisterScene(Menu, BuildMenu);
            Engine.RegisterScene(Tutorial, BuildTutorial);
            foreach (string level in Levels) Engine.RegisterScene(level, () => { BuildEnvironment(); BuildGameplay(level); });
            Engine.RegisterScene(Dungeon, () => { });
            Engine.RegisterScene(EndGame, BuildEndGame);
            Engine.RegisterScene(History, BuildHistory);
            Engine.RegisterScene(Rehab, BuildRehab);
        }

        public static LayerMask Mask(int layer) => (LayerMask)(1 << layer);
    }
}
