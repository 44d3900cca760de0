// Stand-in for the Unity engine: AudioClip, a named sound of a given length (no samples).
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; }
        public bool LoadAudioData() => true;
    }
}
