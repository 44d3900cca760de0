/*
 * Makes pathfinding agents cross the off-mesh link on this object with a jump. While enabled, the
 * component registers itself as the link's handler. Its traversal coroutine moves the agent along
 * a cubic Bezier arc from the link's start to its end over a fixed time.
 */
using System.Collections;
using UnityEngine;
using Pathfinding;
using Pathfinding.ECS;
using Unity.Mathematics;

namespace TheRebirthKnight
  {
    [RequireComponent(typeof(NodeLink2))]
    public class EnemyJumpLink : MonoBehaviour, IOffMeshLinkHandler, IOffMeshLinkStateMachine
    {
      [Header("Прыжок")]
      [SerializeField] private float _jumpDuration = 0.6f;
      [SerializeField] private float _arcHeight = 1.5f;

      private void OnEnable()
        => GetComponent<NodeLink2>().onTraverseOffMeshLink = this;

      private void OnDisable()
        => GetComponent<NodeLink2>().onTraverseOffMeshLink = null;

      IOffMeshLinkStateMachine IOffMeshLinkHandler.GetOffMeshLinkStateMachine(AgentOffMeshLinkTraversalContext context)
        => this;

      IEnumerable IOffMeshLinkStateMachine.OnTraverseOffMeshLink(AgentOffMeshLinkTraversalContext ctx)
      {
        Vector3 start = ctx.link.relativeStart;
        Vector3 end = ctx.link.relativeEnd;

        Vector3 p0 = start;
        Vector3 p1 = start + Vector3.up * _arcHeight;
        Vector3 p2 = end + Vector3.up * _arcHeight;
        Vector3 p3 = end;

        float t = 0f;

        while (t < _jumpDuration)
        {
          // SmoothStep eases the motion. Halfway through the time the agent is at the curve's
          // midpoint, 0.75 of _arcHeight above the straight line (1.125 with the defaults).
          float normalized = Mathf.SmoothStep(0f, 1f, t / _jumpDuration);
          ctx.transform.Position = AstarSplines.CubicBezier(p0, p1, p2, p3, normalized);
          yield return null;
          t += ctx.deltaTime;
        }

        ctx.transform.Position = end;
      }

      void IOffMeshLinkStateMachine.OnFinishTraversingOffMeshLink(AgentOffMeshLinkTraversalContext context) { }
      void IOffMeshLinkStateMachine.OnAbortTraversingOffMeshLink() { }
    }
  }
