/*
 * Slides the gate between two world positions fixed in Awake from its start position plus
 * serialized offsets; Open and Close each restart a single per-frame coroutine that steps toward
 * its target.
 */
using System.Collections;
using UnityEngine;

namespace TheRebirthKnight
{
    public class ArenaGate : MonoBehaviour
    {
        [SerializeField] private Vector3 _closedOffset = Vector3.zero;
        [SerializeField] private Vector3 _openOffset = new(0f, 4f, 0f);
        [SerializeField] private float _moveSpeed = 3f;

        private Vector3 _closedPos;
        private Vector3 _openPos;

        private void Awake()
        {
            // Both targets are captured once, so moving the gate afterwards does not shift either
            // of them.
            _closedPos = transform.position + _closedOffset;
            _openPos = transform.position + _openOffset;
        }

        // A new move stops the one under way, so the two never pull the gate against each other.
        public void Close() { StopAllCoroutines(); StartCoroutine(MoveTo(_closedPos)); }
        public void Open() { StopAllCoroutines(); StartCoroutine(MoveTo(_openPos)); }

        private IEnumerator MoveTo(Vector3 target)
        {
            // At 3 units per second a 4-unit rise takes about 1.33 seconds; the final assignment
            // snaps away any gap under 0.01.
            while (Vector3.Distance(transform.position, target) > 0.01f)
            {
                transform.position = Vector3.MoveTowards(
                    transform.position, target, _moveSpeed * Time.deltaTime);
                yield return null;
            }
            transform.position = target;
        }
    }
}
