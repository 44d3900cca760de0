// Stand-in for DOTween: tweens, their callbacks and eases, and the per-frame runner.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);
    /// <summary>
    /// Only six eases exist here, and their integer values differ from DOTween's, whose enum starts
    /// with Unset, so a cast or stored number does not map across.
    /// </summary>
    public enum Ease { InCubic, InOutSine, OutBack, OutCubic, OutExpo, OutQuad }
    /// <summary>
    /// DOTween also has Linear and CubicBezier path types and more path modes (such as TopDown2D);
    /// only these two values exist here.
    /// </summary>
    public enum PathType { CatmullRom }
    public enum PathMode { Full3D }

    public abstract class Tween
    {
        static readonly List<Tween> _running = new List<Tween>();
        internal object target;
        internal float duration, delay, elapsed, waited;
        internal Ease ease = Ease.OutQuad; // DOTween's default ease
        internal bool started, dead;
        internal TweenCallback onComplete;

        internal Tween(object target, float duration) { this.target = target; this.duration = duration; _running.Add(this); }

        /// <summary>Engine.Reset: the tweens of the old run are dropped.</summary>
        internal static void Reset() => _running.Clear();

        internal abstract void Begin();          // captures start values (after the delay)
        internal abstract void Apply(float t);   // t = eased progress

        /// <summary>Run by the engine every frame after coroutines.</summary>
        internal static void UpdateAll()
        {
            foreach (Tween t in _running.ToArray())
                if (!t.dead) t.Step(Time.deltaTime);
            _running.RemoveAll(t => t.dead);
        }

        void Step(float dt)
        {
            if (target is UnityEngine.Object o && o == null) { dead = true; return; }
            if (!started)
            {
                waited += dt;
                if (waited < delay) return;
                dt = waited - delay;
                started = true;
                Begin();
            }
            elapsed += dt;
            float p = duration <= 0f ? 1f : Mathf.Clamp01(elapsed / duration);
            Apply(Evaluate(ease, p));
            if (p >= 1f) Finish();
        }

        void Finish() { dead = true; onComplete?.Invoke(); }

        internal void Kill(bool complete)
        {
            if (dead) return;
            if (!complete) { dead = true; return; }
            if (!started) { started = true; Begin(); }
            Apply(1f);
            Finish();
        }

        internal static int KillTarget(object targetOrId, bool complete)
        {
            int n = 0;
            foreach (Tween t in _running.ToArray())
                if (!t.dead && t.target != null && ReferenceEquals(t.target, targetOrId)) { t.Kill(complete); n++; }
            return n;
        }

        internal static float Evaluate(Ease e, float t)
        {
            switch (e)
            {
                case Ease.InCubic: return t * t * t;
                case Ease.InOutSine: return -(MathF.Cos(MathF.PI * t) - 1f) / 2f;
                case Ease.OutBack: { const float s = 1.70158f; float u = t - 1f; return 1f + (s + 1f) * u * u * u + s * u * u; }
                case Ease.OutCubic: { float u = 1f - t; return 1f - u * u * u; }
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - MathF.Pow(2f, -10f * t);
                default: return 1f - (1f - t) * (1f - t); // OutQuad
            }
        }
    }

    public class Tweener : Tween
    {
        readonly Action _begin;
        readonly Action<float> _apply;
        internal Tweener(object target, float duration, Action begin, Action<float> apply) : base(target, duration) { _begin = begin; _apply = apply; }
        internal override void Begin() => _begin?.Invoke();
        internal override void Apply(float t) => _apply(t);

        // A tween from the getter's value (read when it starts) to end, written through the setter.
        internal static Tweener To<T>(object target, Func<T> get, Action<T> set, T end, float duration, Func<T, T, float, T> lerp)
        {
            T start = default;
            return new Tweener(target, duration, () => start = get(), t => set(lerp(start, end, t)));
        }
    }

    public static class DOTween
    {
        public static int Kill(object targetOrId, bool complete = false) => Tween.KillTarget(targetOrId, complete);
    }

    public static class DOVirtual
    {
        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
            => new Tweener(null, duration, null, t => onVirtualUpdate(Mathf.LerpUnclamped(from, to, t)));
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false) => t?.Kill(complete);
    }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
    }
}
