// Stand-in for the Unity engine: Animator, which plays its controller's states on one layer (names, times, cross-fades, bools).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        /// <summary>Run by the engine every frame after coroutines: every live, enabled animator moves on.</summary>
        internal static void UpdateAll()
        {
            foreach (Animator a in Engine.FindAll(typeof(Animator)))
                if (a.enabled) a.Update(Time.deltaTime);
        }

        readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        AnimationClip _state, _next, _pending;
        float _time, _nextTime, _fadeLeft, _pendingTime, _pendingFade;
        bool _pendingSet;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;

        // Unity resets a disabled animator to its default state and parameters.
        void OnDisable() { _state = _next = null; _pendingSet = false; _bools.Clear(); }

        /// <summary>A stable hash of a state or parameter name (FNV-1a).</summary>
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name) h = (h ^ c) * 16777619;
            return (int)h;
        }

        public void Play(string stateName, int layer, float normalizedTime)
            => Queue(Find(n => n == stateName), normalizedTime, 0f);
        public void Play(int stateNameHash, int layer, float normalizedTime)
            => Queue(Find(n => StringToHash(n) == stateNameHash), normalizedTime, 0f);
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f)
        {
            AnimationClip c = Find(n => n == stateName);
            if (c != null) Queue(c, fixedTimeOffset / Length(c), Mathf.Max(fixedTransitionDuration, 0f));
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { Default(); return Info(_state, _time); }
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => Info(_next, _nextTime);
        public bool IsInTransition(int layerIndex) => _next != null;
        public void SetBool(string name, bool value) => _bools[name] = value;
        public bool GetBool(string name) => _bools.TryGetValue(name, out bool v) && v;

        AnimationClip Find(System.Predicate<string> match)
        {
            foreach (AnimationClip c in runtimeAnimatorController?.animationClips ?? new AnimationClip[0])
                if (c != null && match(c.name)) return c;
            Debug.LogWarning("Animator.GotoState: State could not be found", this);
            return null;
        }

        // Play and cross-fade requests take effect at the animator's next update, as in Unity.
        void Queue(AnimationClip c, float time, float fade)
        {
            if (c == null) return;
            _pending = c; _pendingTime = time; _pendingFade = fade; _pendingSet = true;
        }

        void Default()
        {
            AnimationClip[] clips = runtimeAnimatorController?.animationClips;
            if (_state == null && clips != null && clips.Length > 0) { _state = clips[0]; _time = 0f; }
        }

        static float Length(AnimationClip c) => Mathf.Max(c.length, 1e-4f);
        static AnimatorStateInfo Info(AnimationClip c, float t) => c == null ? default : new AnimatorStateInfo(c.name, t);

        /// <summary>Applies a pending Play/cross-fade, then moves time on by deltaTime × speed (Animator.Update).</summary>
        public void Update(float deltaTime)
        {
            Default();
            if (_pendingSet)
            {
                _pendingSet = false;
                float t = _pendingTime;
                if (_pendingFade > 0f && _state != null) { _next = _pending; _nextTime = t; _fadeLeft = _pendingFade; }
                else { _state = _pending; _time = t; _next = null; }
            }
            float step = deltaTime * speed;
            if (_state != null) _time += step / Length(_state);
            if (_next == null) return;
            _nextTime += step / Length(_next);
            if ((_fadeLeft -= step) <= 0f) { _state = _next; _time = _nextTime; _next = null; }
        }
    }

    public struct AnimatorStateInfo
    {
        readonly string _name;
        internal AnimatorStateInfo(string name, float normalizedTime)
        {
            _name = name; this.normalizedTime = normalizedTime; shortNameHash = Animator.StringToHash(name);
        }
        /// <summary>Time in the state in clip lengths; keeps growing past 1.</summary>
        public float normalizedTime { get; }
        public int shortNameHash { get; }
        public bool IsName(string name) => _name != null && (name == _name || name == "Base Layer." + _name);
    }
}
