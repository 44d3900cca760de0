// Stand-in for the Unity engine: Physics queries (rays, sphere casts, overlaps with layer masks) and the physics step
// (moves the bodies, then sends trigger and collision messages).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity also has a Collide value. Here UseGlobal always lets triggers through, while in Unity
    /// it follows Physics.queriesHitTriggers.
    /// </summary>
    public enum QueryTriggerInteraction { UseGlobal, Ignore }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider { get; internal set; }
        /// <summary>The hit body's transform, or the collider's when it has no Rigidbody.</summary>
        public Transform transform
        {
            get
            {
                if (collider == null) return null;
                Rigidbody b = collider.Body;
                return b != null ? b.transform : collider.transform;
            }
        }
    }

    public static class Physics
    {
        internal const float Eps = 1e-3f;
        internal static readonly List<Collider> Colliders = new List<Collider>();
        internal static readonly List<Rigidbody> Bodies = new List<Rigidbody>();
        static Dictionary<(int, int), (Collider a, Collider b, bool trigger)> _pairs = new Dictionary<(int, int), (Collider, Collider, bool)>();


        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        // ── queries ────────────────────────────────────────────
        static List<Collider> Query(int mask, QueryTriggerInteraction q) => Colliders.FindAll(c =>
            c.Active && (mask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore));

        public static bool CheckSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => OverlapSphere(position, radius, layerMask, queryTriggerInteraction).Length > 0;

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Query(layerMask, queryTriggerInteraction).FindAll(c => InSphere(c, position, radius)).ToArray();

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Collider[] all = OverlapSphere(position, radius, layerMask, queryTriggerInteraction);
            int n = Math.Min(all.Length, results.Length);
            Array.Copy(all, results, n);
            return n;
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Query(layerMask, queryTriggerInteraction).FindAll(c => InBox(c, center, halfExtents, orientation)).ToArray();

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => SphereCast(origin, 0f, direction, out _, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => SphereCast(origin, 0f, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>Nearest hit of a sphere swept along the ray (radius 0 = a ray). Shapes the sweep starts inside are skipped.</summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            Vector3 d = direction.normalized;
            if (d.sqrMagnitude == 0f) return false;
            bool found = false;
            foreach (Collider c in Query(layerMask, queryTriggerInteraction))
                if (Cast(c, origin, d, radius, out float t, out Vector3 n) && t <= maxDistance && (!found || t < hitInfo.distance))
                {
                    hitInfo = new RaycastHit { collider = c, distance = t, normal = n, point = origin + d * t - n * radius };
                    found = true;
                }
            return found;
        }

        static bool InSphere(Collider c, Vector3 p, float r)
        {
            if (c.Sphere(out Vector3 sc, out float sr)) return (sc - p).sqrMagnitude <= (r + sr) * (r + sr);
            Bounds b = c.bounds;
            return (Clamp(p, b.min, b.max) - p).sqrMagnitude <= r * r;
        }

        static bool InBox(Collider c, Vector3 center, Vector3 half, Quaternion rot)
        {
            Quaternion inv = Quaternion.Inverse(rot);
            if (c.Sphere(out Vector3 sc, out float sr))
            {
                Vector3 l = inv * (sc - center);
                return (Clamp(l, -half, half) - l).sqrMagnitude <= sr * sr;
            }
            // Separated along neither the world axes nor the query box's own axes.
            Bounds b = c.bounds;
            return new Bounds(center, 2f * Collider.Extents(rot, half)).Intersects(b)
                && new Bounds(Vector3.zero, 2f * half).Intersects(new Bounds(inv * (b.center - center), 2f * Collider.Extents(inv, b.extents)));
        }

        // Ray against the shape grown by r (a box by r on each side); a ray that starts inside does not hit it.
        static bool Cast(Collider c, Vector3 o, Vector3 d, float r, out float t, out Vector3 n)
        {
            t = 0f; n = default;
            if (c.Sphere(out Vector3 sc, out float sr))
            {
                float R = sr + r;
                Vector3 m = o - sc;
                float b = Vector3.Dot(m, d), k = m.sqrMagnitude - R * R, disc = b * b - k;
                if (k <= 0f || b > 0f || disc < 0f) return false;
                t = -b - MathF.Sqrt(disc);
                n = (m + d * t) / R;
                return true;
            }
            // Every collider except a sphere is cast against its world-axis bounds, so rotated
            // boxes and capsules are hit on that larger box. A swept sphere meets that box grown
            // by r with square corners, unlike Unity, which casts against the exact shapes.
            Bounds box = c.bounds;
            Vector3 lo = box.min - Vector3.one * r, hi = box.max + Vector3.one * r;
            float tin = float.NegativeInfinity, tout = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                float oi = At(o, i), di = At(d, i);
                if (Math.Abs(di) < 1e-8f) { if (oi < At(lo, i) || oi > At(hi, i)) return false; continue; }
                float t1 = (At(lo, i) - oi) / di, t2 = (At(hi, i) - oi) / di;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tin) { tin = t1; axis = i; }
                tout = Math.Min(tout, t2);
            }
            if (axis < 0 || tin < 0f || tin > tout) return false;
            t = tin;
            n = Axis(axis, -Math.Sign(At(d, axis)));
            return true;
        }

        // ── step ───────────────────────────────────────────────
        internal static void Step()
        {
            Colliders.RemoveAll(c => c._destroyed);
            Bodies.RemoveAll(b => b._destroyed);
            List<Collider> live = Colliders.FindAll(c => c.Active);
            foreach (Rigidbody b in Bodies.ToArray())
                if (b.IsLive && !b.isKinematic) b.Step(Time.deltaTime, live);
            Contacts(live);
        }

        // Touching pairs where one side has a body: a trigger on either side, or a solid pair with a moving body.
        static void Contacts(List<Collider> live)
        {
            // Pairs count as touching when their world bounds overlap with Eps to spare, rather
            // than by Unity's contacts between the exact shapes.
            List<Bounds> boxes = live.ConvertAll(c => c.bounds);
            List<Rigidbody> bodies = live.ConvertAll(c => c.Body);
            var now = new Dictionary<(int, int), (Collider a, Collider b, bool trigger)>();
            for (int i = 0; i < live.Count; i++)
            {
                if (bodies[i] == null) continue;
                for (int j = 0; j < live.Count; j++)
                {
                    if (j == i || bodies[j] == bodies[i] || (bodies[j] != null && j < i)) continue;
                    Collider a = live[i], b = live[j];
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (!trigger && bodies[i].isKinematic && (bodies[j] == null || bodies[j].isKinematic)) continue;
                    Bounds bj = boxes[j];
                    bj.extents += Vector3.one * Eps;
                    if (boxes[i].Intersects(bj)) now[(Math.Min(a._id, b._id), Math.Max(a._id, b._id))] = (a, b, trigger);
                }
            }
            var old = _pairs;
            _pairs = now;
            foreach (var p in now) Send(p.Value, old.ContainsKey(p.Key) ? "Stay" : "Enter");
            foreach (var p in old) if (!now.ContainsKey(p.Key)) Send(p.Value, "Exit");
        }

        static void Send((Collider a, Collider b, bool trigger) p, string phase)
        {
            // Solid pairs get only OnCollisionEnter here; Unity also sends OnCollisionStay and
            // OnCollisionExit.
            if (!p.trigger && phase != "Enter") return;
            string message = (p.trigger ? "OnTrigger" : "OnCollision") + phase;
            Deliver(p.a, p.b, message, p.trigger);
            Deliver(p.b, p.a, message, p.trigger);
        }

        // To the collider's object and to its body's object, every component that has the message.
        static void Deliver(Collider self, Collider other, string message, bool trigger)
        {
            if (!self.IsLive) return;
            object arg = trigger ? other : (object)new Collision(other);
            Rigidbody body = self.Body;
            Tell(self.gameObject, message, arg);
            if (body != null && body.gameObject != self.gameObject) Tell(body.gameObject, message, arg);
        }

        static void Tell(GameObject go, string message, object arg)
        {
            foreach (Component c in go._components.ToArray())
                if (!c._destroyed && go.IsLive) Engine.Call(c, message, arg);
        }

        // ── vector helpers ─────────────────────────────────────
        internal static float At(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;
        internal static Vector3 Axis(int i, float f) => i == 0 ? new Vector3(f, 0f, 0f) : i == 1 ? new Vector3(0f, f, 0f) : new Vector3(0f, 0f, f);
        internal static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
        internal static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
        static Vector3 Clamp(Vector3 v, Vector3 lo, Vector3 hi) => Max(lo, Min(hi, v));
    }
}
