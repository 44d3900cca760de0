// Stand-in for the Unity engine: Collider and the box, sphere and capsule shapes, with world bounds from the transform.
using System;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public Bounds bounds => WorldBounds();
        internal abstract Bounds WorldBounds();
        internal Rigidbody Body => GetComponentInParent<Rigidbody>();
        internal bool Active => enabled && IsLive;
        /// <summary>True when the shape is a sphere (centre, radius) rather than its bounds box.</summary>
        internal virtual bool Sphere(out Vector3 center, out float radius) { center = default; radius = 0f; return false; }

        void Awake() => Physics.Colliders.Add(this);

        /// <summary>Half extents of the world-axis box around a box of half extents h turned by r.</summary>
        internal static Vector3 Extents(Quaternion r, Vector3 h) =>
            Abs(r * new Vector3(h.x, 0f, 0f)) + Abs(r * new Vector3(0f, h.y, 0f)) + Abs(r * new Vector3(0f, 0f, h.z));
        static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
        internal static float MaxAbs(Vector3 v) => Math.Max(Math.Abs(v.x), Math.Max(Math.Abs(v.y), Math.Abs(v.z)));
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override Bounds WorldBounds() => new Bounds(transform.TransformPoint(center),
            2f * Extents(transform.rotation, Vector3.Scale(transform.lossyScale, size) * 0.5f));
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override bool Sphere(out Vector3 c, out float r)
        {
            c = transform.TransformPoint(center);
            r = radius * MaxAbs(transform.lossyScale);
            return true;
        }
        internal override Bounds WorldBounds() { Sphere(out Vector3 c, out float r); return new Bounds(c, Vector3.one * (2f * r)); }
    }

    /// <summary>Always upright (direction Y); handled as its bounds box.</summary>
    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;

        internal override Bounds WorldBounds()
        {
            Vector3 s = transform.lossyScale;
            float r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.z));
            float h = Math.Max(height * Math.Abs(s.y), 2f * r);
            return new Bounds(transform.TransformPoint(center), new Vector3(2f * r, h, 2f * r));
        }
    }
}
