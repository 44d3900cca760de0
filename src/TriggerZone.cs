/*
 * Plays a sound the first time anything on the player layers is inside the object's box, testing
 * every frame until then.
 */
using UnityEngine;

namespace TheRebirthKnight
{
    public class TriggerZone : MonoBehaviour
    {
        [SerializeField] AudioClip _clip;
        [SerializeField] LayerMask _playerMask;

        bool _played;

        void Update()
        {
            if (_played) return;
            // Half extents come from localScale, so the box matches the gizmo's unit cube when
            // there is no parent scaling. _played is never reset, so the clip plays once per
            // component lifetime.
            if (Physics.OverlapBox(transform.position, transform.localScale * 0.5f,
                                   transform.rotation, _playerMask).Length > 0)
            {
                AudioEventBus.RaisePlaySFX(_clip, 1f);
                _played = true;
            }
        }

        void OnDrawGizmos()
        {
            Gizmos.color = new Color(0f, 1f, 0f, 0.3f);
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.DrawCube(Vector3.zero, Vector3.one);
        }
    }
}
