// Stand-in for the Unity engine: AudioSource, which "plays" a clip for its length in real (unscaled) time, plus one-shots.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        readonly List<(AudioClip clip, float end)> _oneShots = new List<(AudioClip, float)>();
        float _volume = 1f, _end;
        bool _playing;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float pitch { get; set; } = 1f;
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float volume { get => _volume; set => _volume = Mathf.Clamp01(value); }

        /// <summary>True while the clip (until its length has passed, or for ever when looping) or a one-shot plays.</summary>
        public bool isPlaying
        {
            get
            {
                _oneShots.RemoveAll(o => o.end <= Time.unscaledTime);
                return MainPlaying || _oneShots.Count > 0;
            }
        }
        bool MainPlaying => _playing && clip != null && (loop || Time.unscaledTime < _end);

        /// <summary>What the source plays now, for the host's "sounds": the clip and each live one-shot, with volume.</summary>
        public IEnumerable<(AudioClip clip, float volume)> PlayingNow
        {
            get
            {
                if (!isPlaying) yield break;
                if (MainPlaying) yield return (clip, volume);
                foreach (var o in _oneShots) yield return (o.clip, volume);
            }
        }

        void OnEnable() { if (playOnAwake && clip != null) Play(); }
        void OnDisable() => Stop();

        public void Play()
        {
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            _playing = clip != null;
            if (_playing) _end = Time.unscaledTime + clip.length / Mathf.Abs(pitch);
        }

        public void PlayOneShot(AudioClip clip)
        {
            if (clip == null) { Debug.LogError("PlayOneShot was called with a null AudioClip."); return; }
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            _oneShots.Add((clip, Time.unscaledTime + clip.length / Mathf.Abs(pitch)));
        }

        public void Stop() { _playing = false; _oneShots.Clear(); }
    }
}
