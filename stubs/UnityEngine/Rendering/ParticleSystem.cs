// Stand-in for the Unity engine: ParticleSystem, which keeps its play state, bursts and shape radius and draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity's Burst also carries cycle count, repeat interval and probability; this stub keeps
    /// only time and count, and nothing is ever emitted or simulated.
    /// </summary>
    public class ParticleSystem : Component
    {
        public bool playOnAwake = true;
        List<Burst> _bursts = new List<Burst>();
        float _radius = 1f;
        bool _playing;

        void Awake() { if (playOnAwake) _playing = true; }

        public bool isPlaying => _playing;
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        // Like Unity's Play()/Stop() (withChildren defaults to true), these reach the child systems too.
        public void Play() { foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>()) p._playing = true; }
        public void Stop() { foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>()) p._playing = false; }

        public struct EmissionModule
        {
            readonly ParticleSystem _ps;
            internal EmissionModule(ParticleSystem ps) { _ps = ps; }
            public int burstCount => _ps._bursts.Count;
            public Burst GetBurst(int index) => _ps._bursts[index];
            public void SetBurst(int index, Burst burst) => _ps._bursts[index] = burst;
            public void SetBursts(Burst[] bursts) => _ps._bursts = new List<Burst>(bursts);
        }

        public struct ShapeModule
        {
            readonly ParticleSystem _ps;
            internal ShapeModule(ParticleSystem ps) { _ps = ps; }
            public float radius { get => _ps._radius; set => _ps._radius = value; }
        }

        public struct Burst
        {
            public Burst(float time, MinMaxCurve count) { this.time = time; this.count = count; }
            public float time { get; set; }
            public MinMaxCurve count { get; set; }
        }

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) { this.constant = constant; }
            public float constant { get; set; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
    }
}
