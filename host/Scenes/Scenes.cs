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

        public static void Register()
        {
            Data.Reset();
            Engine.RegisterScene(Boot, BuildBoot);
            Engine.RegisterScene(Menu, BuildMenu);
            Engine.RegisterScene(Tutorial, () => { });
            foreach (string level in Levels) Engine.RegisterScene(level, () => { });
        }
    }
}
