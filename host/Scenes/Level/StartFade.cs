using UnityEngine;

namespace TheRebirthKnight.Host
{
    public static partial class Scenes
    {
        /// <summary>The level start: a black screen over everything fades out, a door closes after a short delay.</summary>
        static void BuildStartFade(Level lv)
        {
            Transform canvas = Kit.Canvas("FadeCanvas");
            var fade = Kit.Add<GameStartFadeOut>("GameStartFadeOut", canvas);
            Kit.Set(fade, "_fadeImage", Kit.Image("FadeScreen", canvas));
            Kit.Set(fade, "_fadeDuration", 2f);
            Kit.Set(fade, "_doorCloseClip", Kit.Clip("DoorClose", 1.5f));
            Kit.Set(fade, "_soundDelay", 0.5f);
        }
    }
}
