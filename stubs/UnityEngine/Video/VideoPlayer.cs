// Stand-in for the Unity engine: VideoClip and VideoPlayer, which "plays" a clip for its length in real time, then raises loopPointReached.
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public enum VideoAudioOutputMode { Direct }
    public enum VideoRenderMode { RenderTexture }

    public class VideoClip : Object
    {
        /// <summary>Seconds.</summary>
        public double length { get; set; }
    }

    public class VideoPlayer : Behaviour
    {
        /// <summary>
        /// Every clip runs at this fixed rate here, while Unity uses the clip's own frame rate and
        /// frame count.
        /// </summary>
        const double FrameRate = 30.0;
        static readonly List<VideoPlayer> _playing = new List<VideoPlayer>();
        /// <summary>Run by the engine every frame after coroutines: playing videos move on in real time.</summary>
        internal static void UpdateAll()
        {
            foreach (VideoPlayer p in _playing.ToArray())
                if (p == null || !p.IsLive) _playing.Remove(p);
                else p.Advance(Time.unscaledDeltaTime);
        }

        double _time;
        bool _prepared, _isPlaying;

        public delegate void EventHandler(VideoPlayer source);
        public event EventHandler loopPointReached;

        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;
        public VideoClip clip { get; set; }
        public bool isLooping { get; set; }
        public bool playOnAwake { get; set; } = true;
        public VideoRenderMode renderMode { get; set; }
        public RenderTexture targetTexture { get; set; }
        public bool isPlaying => _isPlaying;
        public bool isPrepared => _prepared;
        /// <summary>The frame shown (at 30 fps), -1 before one is prepared.</summary>
        public long frame => _prepared ? (long)(_time * FrameRate) : -1;
        public ulong frameCount => clip == null ? 0UL : (ulong)(clip.length * FrameRate);

        void OnEnable() { if (playOnAwake && clip != null) Play(); }
        void OnDisable() => Stop();

        /// <summary>
        /// Preparing finishes at once here whenever a clip is set, while Unity prepares
        /// asynchronously and raises prepareCompleted.
        /// </summary>
        public void Prepare() => _prepared = clip != null;

        public void Play()
        {
            Prepare();
            if (clip != null && _time >= clip.length) _time = 0;
            if (!_prepared || _isPlaying || !isActiveAndEnabled) return;
            _isPlaying = true;
            _playing.Add(this);
        }

        public void Stop()
        {
            _isPlaying = _prepared = false;
            _time = 0;
            _playing.Remove(this);
        }

        void Advance(float dt)
        {
            _time += dt;
            if (clip == null || _time < clip.length) return;
            if (isLooping) _time -= clip.length;
            else { _time = clip.length; _isPlaying = false; _playing.Remove(this); }
            loopPointReached?.Invoke(this);
        }
    }
}
