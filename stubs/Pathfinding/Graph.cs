// Stand-in for A* Pathfinding: AstarPath, the graphs of nodes the host lays out, nearest-node queries and splines.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    /// <summary>Integer position; 1000 units = 1 world unit.</summary>
    public struct Int3
    {
        public int x, y, z;
        public Int3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
        public static explicit operator Vector3(Int3 p) => new Vector3(p.x * 0.001f, p.y * 0.001f, p.z * 0.001f);
        public static explicit operator Int3(Vector3 v) =>
            new Int3((int)MathF.Round(v.x * 1000f), (int)MathF.Round(v.y * 1000f), (int)MathF.Round(v.z * 1000f));
    }

    public class GraphNode
    {
        public Int3 position;
        public bool Walkable = true;
    }

    public abstract class NavGraph
    {
        public abstract void GetNodes(Action<GraphNode> action);
    }

    /// <summary>A graph of free-standing nodes; the host adds one per walkable spot.</summary>
    public class PointGraph : NavGraph
    {
        readonly List<GraphNode> _nodes = new List<GraphNode>();
        public void AddNode(Vector3 position) => _nodes.Add(new GraphNode { position = (Int3)position, Walkable = true });
        public override void GetNodes(Action<GraphNode> action) { foreach (GraphNode n in _nodes) action(n); }
    }

    /// <summary>Which nodes a query accepts; the scripts ask only for walkable ones.</summary>
    public sealed class NearestNodeConstraint
    {
        public static NearestNodeConstraint Walkable { get; } = new NearestNodeConstraint();
    }

    public struct NNInfo
    {
        public GraphNode node;
        public Vector3 position;
    }

    public class AstarPath : MonoBehaviour
    {
        public static AstarPath active;
        public NavGraph[] graphs = new NavGraph[0];

        void Awake() => active = this;
        void OnDestroy() { if (active == this) active = null; }

        /// <summary>
        /// This scans every walkable node of every graph and returns the nearest at any distance,
        /// unlike AstarPath, which returns no node beyond its maximum nearest-node distance.
        /// </summary>
        public NNInfo GetNearest(Vector3 position, NearestNodeConstraint constraint)
        {
            var best = new NNInfo();
            float bestSq = float.PositiveInfinity;
            foreach (NavGraph g in graphs)
                g.GetNodes(n =>
                {
                    if (!n.Walkable) return;
                    Vector3 p = (Vector3)n.position;
                    float sq = (p - position).sqrMagnitude;
                    if (sq < bestSq) { bestSq = sq; best = new NNInfo { node = n, position = p }; }
                });
            return best;
        }
    }

    public static class AstarSplines
    {
        public static Vector3 CubicBezier(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float u = 1f - t;
            return u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3;
        }
    }

    /// <summary>
    /// This component does nothing here, while the real one updates the graph when its collider
    /// moves.
    /// </summary>
    public class DynamicGridObstacle : MonoBehaviour { }
}
