// Stand-in for A* Pathfinding (ECS part): the off-mesh link handler interfaces and the traversal context.
using System.Collections;
using Unity.Mathematics;
using Unity.Transforms;

namespace Pathfinding.ECS
{
    public interface IOffMeshLinkHandler
    {
        IOffMeshLinkStateMachine GetOffMeshLinkStateMachine(AgentOffMeshLinkTraversalContext context);
    }

    public interface IOffMeshLinkStateMachine
    {
        IEnumerable OnTraverseOffMeshLink(AgentOffMeshLinkTraversalContext ctx);
        void OnFinishTraversingOffMeshLink(AgentOffMeshLinkTraversalContext context);
        void OnAbortTraversingOffMeshLink();
    }

    public class AgentOffMeshLinkTraversalContext
    {
        LocalTransform _transform;
        internal AgentOffMeshLinkTraversalContext(OffMeshLinks.OffMeshLinkTracer link) { this.link = link; }
        public float deltaTime { get; internal set; }
        public OffMeshLinks.OffMeshLinkTracer link { get; }
        /// <summary>The agent's transform; writing Position moves the agent.</summary>
        public ref LocalTransform transform => ref _transform;
    }

    public static class OffMeshLinks
    {
        public struct OffMeshLinkTracer
        {
            public float3 relativeStart, relativeEnd; // world positions of the link's start and end
        }
    }
}
