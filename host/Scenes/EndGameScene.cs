using UnityEngine;

namespace TheRebirthKnight.Host
{
    public static partial class Scenes
    {
        /// <summary>The end of a run (full death): R resets the stats and goes to the menu.</summary>
        static void BuildEndGame()
        {
            Kit.Set(Kit.Add<LevelReloader>("LevelReloader"), "_menuSceneName", Menu);
        }
    }
}
