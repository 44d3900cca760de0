/*
 * Builds the story scene's objects: a canvas, a video player holding a 30-length clip named Story,
 * and a HistorySceneLoader. Kit.Set fills the loader's private fields by name with the status,
 * hint and hold-fill UI (the fill starting at 0), this scene's name, the first level, the dungeon
 * scene and the player.
 */
using UnityEngine;
using UnityEngine.Video;

namespace TheRebirthKnight.Host
{
    public static partial class Scenes
    {
        /// <summary>The story screen: a video plays while the first level and the dungeon's art scene load behind it.</summary>
        static void BuildHistory()
        {
            Transform canvas = Kit.Canvas("HistoryCanvas");
            var video = Kit.Add<VideoPlayer>("StoryVideo");
            video.clip = new VideoClip { name = "Story", length = 30.0 };
            var loader = Kit.Add<HistorySceneLoader>("HistorySceneLoader");
            Kit.Set(loader, "_statusText", Kit.Text("StatusText", canvas));
            Kit.Set(loader, "_hintText", Kit.Text("HintText", canvas));
            Kit.Set(loader, "_holdFillImage", Kit.Image("HoldFill", canvas, true, 0f));
            Kit.Set(loader, "_historySceneName", History);
            Kit.Set(loader, "_mainLevelScene", Levels[0]);
            Kit.Set(loader, "_gameplayScene", Dungeon);
            Kit.Set(loader, "_videoPlayer", video);
        }
    }
}
