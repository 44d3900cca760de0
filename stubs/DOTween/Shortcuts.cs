// Stand-in for DOTween: the shortcut extensions that tween transforms, canvas groups and images.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
            => Tweener.To(target, () => target.alpha, v => target.alpha = v, endValue, duration, Mathf.LerpUnclamped);

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
            => Tweener.To(target, () => target.position, v => target.position = v, endValue, duration, Vector3.LerpUnclamped);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => Tweener.To(target, () => target.localScale, v => target.localScale = v, endValue, duration, Vector3.LerpUnclamped);

        // Shakes the scale toward punch and back, vibrato half-swings that shrink to nothing; the
        // swings past the start are scaled by elasticity. Ends at the starting scale.
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            Vector3 start = default;
            float swings = vibrato;
            return new Tweener(target, duration, () => start = target.localScale, t =>
            {
                float s = Mathf.Sin(t * swings * Mathf.PI) * (1f - t);
                // elasticity is used as given, without the 0 to 1 clamp that DOTween applies to
                // punch tweens, so elasticity 2 makes each backward swing twice the size of the
                // forward one: at s = -0.5 the scale moves by -1 × punch.
                target.localScale = start + punch * (s < 0f ? s * elasticity : s);
            });
        }

        // Moves through the waypoints (starting from the current position) at an even speed along
        // the curve, a Catmull-Rom spline through every point sampled `resolution` times a segment.
        public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType,
            PathMode pathMode, int resolution, Color? gizmoColor = null)
        {
            var samples = new List<Vector3>();
            var lengths = new List<float>();
            return new Tweener(target, duration, () =>
            {
                var p = new List<Vector3> { target.position };
                p.AddRange(path);
                int steps = resolution;
                samples.Add(p[0]); lengths.Add(0f);
                for (int i = 0; i < p.Count - 1; i++)
                    for (int k = 1; k <= steps; k++)
                    {
                        float u = k / (float)steps;
                        Vector3 q = CatmullRom(p[Mathf.Max(i - 1, 0)], p[i], p[i + 1], p[Mathf.Min(i + 2, p.Count - 1)], u);
                        lengths.Add(lengths[lengths.Count - 1] + Vector3.Distance(samples[samples.Count - 1], q));
                        samples.Add(q);
                    }
            }, t =>
            {
                float d = t * lengths[lengths.Count - 1];
                int i = 1;
                while (i < lengths.Count - 1 && lengths[i] < d) i++;
                float seg = lengths[i] - lengths[i - 1];
                target.position = seg <= 0f ? samples[i] : Vector3.LerpUnclamped(samples[i - 1], samples[i], (d - lengths[i - 1]) / seg);
            });
        }

        static Vector3 CatmullRom(Vector3 a, Vector3 b, Vector3 c, Vector3 d, float u)
            => 0.5f * (2f * b + (c - a) * u + (2f * a - 5f * b + 4f * c - d) * (u * u) + (3f * b - a - 3f * c + d) * (u * u * u));

    }

    public static class DOTweenModuleUI
    {
        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
            => Tweener.To(target, () => target.fillAmount, v => target.fillAmount = v, Mathf.Clamp01(endValue), duration, Mathf.LerpUnclamped);
    }
}
