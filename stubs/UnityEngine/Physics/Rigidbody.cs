// Stand-in for the Unity engine: Rigidbody (gravity, forces, velocity; stopped at solid surfaces each physics step), ForceMode, Collision.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity also has Force and VelocityChange modes, which this stub lacks.
    /// </summary>
    public enum ForceMode { Acceleration, Impulse }

    public class Collision
    {
        internal Collision(Collider other)
        {
            Rigidbody b = other.Body;
            gameObject = b != null ? b.gameObject : other.gameObject;
        }
        public GameObject gameObject { get; }
    }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        public bool isKinematic;
        public Vector3 linearVelocity;
        public Vector3 angularVelocity;
        Vector3 _accel;

        void Awake() => Physics.Bodies.Add(this);

        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic) return;
            if (mode == ForceMode.Acceleration) _accel += force;
            else linearVelocity += force / mass;
        }

        /// <summary>One fixed step: velocity from gravity and forces, then a move axis by axis that stops at solid colliders.</summary>
        internal void Step(float dt, List<Collider> live)
        {
            // Gravity is always added here, while Unity's Rigidbody can turn it off with
            // useGravity. No damping is applied either, though Unity damps angular velocity by
            // default.
            linearVelocity += Physics.gravity * dt;
            linearVelocity += _accel * dt;
            _accel = Vector3.zero;
            if (angularVelocity.sqrMagnitude > 0f)
                transform.rotation = Quaternion.AngleAxis(angularVelocity.magnitude * Mathf.Rad2Deg * dt, angularVelocity) * transform.rotation;

            Vector3 lo = default, hi = default;
            bool solid = false;
            var walls = new List<Bounds>();
            foreach (Collider c in live)
            {
                if (c.isTrigger) continue;
                Bounds b = c.bounds;
                if (!c.transform.IsChildOf(transform)) walls.Add(b);
                else if (!solid) { lo = b.min; hi = b.max; solid = true; }
                else { lo = Physics.Min(lo, b.min); hi = Physics.Max(hi, b.max); }
            }
            Vector3 move = linearVelocity * dt;
            for (int i = 0; i < 3; i++)
            {
                float d = Physics.At(move, i);
                if (d == 0f) continue;
                bool blocked = false;
                if (solid)
                    foreach (Bounds w in walls)
                    {
                        if (!Across(lo, hi, w, (i + 1) % 3) || !Across(lo, hi, w, (i + 2) % 3)) continue;
                        float gap = d > 0f ? Physics.At(w.min, i) - Physics.At(hi, i) : Physics.At(w.max, i) - Physics.At(lo, i);
                        if (d > 0f ? gap < -Physics.Eps || gap >= d : gap > Physics.Eps || gap <= d) continue; // already inside, or out of reach
                        d = d > 0f ? Math.Max(gap, 0f) : Math.Min(gap, 0f);
                        blocked = true;
                    }
                Vector3 step = Physics.Axis(i, d);
                lo += step; hi += step;
                transform.position += step;
                if (blocked) linearVelocity -= Physics.Axis(i, Physics.At(linearVelocity, i));
            }
        }

        // Overlap along axis k, not counting surfaces that only touch.
        static bool Across(Vector3 lo, Vector3 hi, Bounds w, int k) =>
            Physics.At(lo, k) < Physics.At(w.max, k) - Physics.Eps && Physics.At(hi, k) > Physics.At(w.min, k) + Physics.Eps;
    }
}
