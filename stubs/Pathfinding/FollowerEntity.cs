// Stand-in for A* Pathfinding: the IAstarAI agent interface and FollowerEntity, an agent that walks straight to its destination.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Pathfinding.ECS;
using UnityEngine;

namespace Pathfinding
{
    /// <summary>
    /// The real IAstarAI has many more members, for example remainingDistance, radius and canMove;
    /// this interface keeps only these.
    /// </summary>
    public interface IAstarAI
    {
        Vector3 destination { get; set; }
        bool isStopped { get; set; }
        float maxSpeed { get; set; }
        bool reachedDestination { get; }
        Vector3 velocity { get; }
        void SearchPath();
        void Teleport(Vector3 newPosition, bool clearPath = true);
    }

    /// <summary>
    /// Moves its transform on a straight line toward destination at maxSpeed each frame (after coroutines),
    /// at the height of the nearest walkable node when a graph exists. A set velocity is a push that fades
    /// out. Passing a NodeLink2 start whose end is nearer the destination hands the move to the link's handler.
    /// </summary>
    public class FollowerEntity : MonoBehaviour, IAstarAI
    {
        const float PushFade = 10f, LinkReach = 0.5f, LinkHeight = 1f, EndReachedDistance = 0.2f, RotationSpeed = 600f;

        public float maxSpeed { get; set; } = 5f;
        public bool isStopped { get; set; }
        public Vector3 destination { get; set; } = Infinity;
        Vector3 _velocity, _push;
        AgentOffMeshLinkTraversalContext _ctx;
        IOffMeshLinkStateMachine _machine;
        IEnumerator _traversal;

        static readonly Vector3 Infinity = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
        void OnDisable() => AbortLink();

        public Vector3 velocity
        {
            get => _velocity;
            set { _push += Flat(value - _velocity); _velocity = value; }
        }
        bool HasDestination => !float.IsInfinity(destination.x);
        public float remainingDistance => HasDestination ? Flat(destination - transform.position).magnitude : float.PositiveInfinity;
        public bool reachedDestination => HasDestination && remainingDistance <= EndReachedDistance;

        public void SearchPath() { } // the straight path is always current
        public void Teleport(Vector3 newPosition, bool clearPath = true)
        {
            if (clearPath) AbortLink();
            transform.position = newPosition;
            _velocity = _push = Vector3.zero;
        }

        internal static void UpdateAll()
        {
            float dt = Time.deltaTime;
            if (dt <= 0f) return;
            foreach (FollowerEntity a in Engine.FindAll(typeof(FollowerEntity)).ToArray())
                if (a.isActiveAndEnabled) a.Move(dt);
        }

        void Move(float dt)
        {
            Vector3 pos = transform.position;
            if (_traversal != null) { StepLink(dt, pos); return; }
            Vector3 step = Vector3.zero;
            if (!isStopped && HasDestination && !reachedDestination)
            {
                Vector3 to = Flat(destination - pos);
                // The agent goes at full maxSpeed from its first frame and stops dead at the end,
                // unlike the real FollowerEntity, which has acceleration and slowdown settings.
                step = to.normalized * Mathf.Min(maxSpeed * dt, to.magnitude);
            }
            Vector3 next = pos + step + _push * dt;
            _push = Vector3.MoveTowards(_push, Vector3.zero, PushFade * dt);
            if (AstarPath.active != null)
            {
                NNInfo nn = AstarPath.active.GetNearest(next, NearestNodeConstraint.Walkable);
                if (nn.node != null) next.y = nn.position.y;
            }
            transform.position = next;
            _velocity = (next - pos) / dt;
            if (step.sqrMagnitude > 1e-8f)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(step), RotationSpeed * dt);
            if (step.sqrMagnitude > 0f) TryEnterLink(pos, next, dt);
        }

        void TryEnterLink(Vector3 from, Vector3 to, float dt)
        {
            foreach (NodeLink2 link in NodeLink2.Live())
            {
                Vector3 s = link.transform.position, e = link.end.position;
                if (Mathf.Abs(s.y - from.y) > LinkHeight || FlatDistanceToSegment(s, from, to) > LinkReach) continue;
                if (Flat(destination - e).magnitude >= Flat(destination - s).magnitude) continue;
                _ctx = new AgentOffMeshLinkTraversalContext(new OffMeshLinks.OffMeshLinkTracer { relativeStart = s, relativeEnd = e });
                _machine = link.onTraverseOffMeshLink.GetOffMeshLinkStateMachine(_ctx);
                if (_machine == null) { _ctx = null; continue; }
                _traversal = _machine.OnTraverseOffMeshLink(_ctx)?.GetEnumerator();
                if (_traversal == null) { _ctx = null; _machine = null; continue; }
                StepLink(dt, to);
                return;
            }
        }

        void StepLink(float dt, Vector3 pos)
        {
            _ctx.deltaTime = dt;
            _ctx.transform.Position = pos;
            bool more = _traversal.MoveNext();
            Vector3 next = _ctx.transform.Position;
            transform.position = next;
            _velocity = (next - pos) / dt;
            if (more) return;
            var (ctx, machine) = (_ctx, _machine);
            _traversal = null; _ctx = null; _machine = null;
            machine.OnFinishTraversingOffMeshLink(ctx);
        }

        void AbortLink()
        {
            if (_traversal == null) return;
            IOffMeshLinkStateMachine m = _machine;
            _traversal = null; _ctx = null; _machine = null;
            m.OnAbortTraversingOffMeshLink();
        }

        static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z);
        static float FlatDistanceToSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = Flat(b - a), ap = Flat(p - a);
            float t = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(ap, ab) / ab.sqrMagnitude) : 0f;
            return (ap - ab * t).magnitude;
        }
    }

    /// <summary>An off-mesh link from this transform to end; agents that reach it are moved by its handler.</summary>
    public class NodeLink2 : MonoBehaviour
    {
        public Transform end;
        public IOffMeshLinkHandler onTraverseOffMeshLink;

        internal static IEnumerable<NodeLink2> Live() => Engine.FindAll(typeof(NodeLink2)).Cast<NodeLink2>()
            .Where(l => l.enabled && l.end != null && l.onTraverseOffMeshLink != null).ToArray();
    }
}
