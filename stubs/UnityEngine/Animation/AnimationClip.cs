// Stand-in for the Unity engine: AnimationClip and RuntimeAnimatorController, named clips with a length (no curves).
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; set; }
    }

    /// <summary>The controller's states are its clips: one state per clip, named after it; the first is the default state.</summary>
    public class RuntimeAnimatorController : Object
    {
        public RuntimeAnimatorController(params AnimationClip[] clips) { animationClips = clips; }
        public AnimationClip[] animationClips { get; set; }
    }
}
