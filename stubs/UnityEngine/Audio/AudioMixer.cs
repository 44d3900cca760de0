// Stand-in for the Unity engine: AudioMixer (stores exposed floats, has named groups) and AudioMixerGroup.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        readonly List<AudioMixerGroup> _groups = new List<AudioMixerGroup>();

        /// <summary>For the host: adds a group to this mixer.</summary>
        public AudioMixerGroup AddGroup(string name)
        {
            var g = new AudioMixerGroup { name = name };
            _groups.Add(g);
            return g;
        }

        public bool SetFloat(string name, float value) { _floats[name] = value; return true; }
        public bool GetFloat(string name, out float value) => _floats.TryGetValue(name, out value);
        /// <summary>Groups whose name contains subPath.</summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath) => _groups.Where(g => g.name.Contains(subPath)).ToArray();
    }

    public class AudioMixerGroup : Object { }
}
