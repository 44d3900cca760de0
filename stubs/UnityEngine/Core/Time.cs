// Stand-in for the Unity engine: Time, the simulated clock the frame loop advances (0.02 s of unscaled time a frame).
namespace UnityEngine
{
    public static class Time
    {
        public const float FrameLength = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }
}
