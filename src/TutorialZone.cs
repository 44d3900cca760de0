/*
 * Forwards its zone type to the tutorial manager whenever a player collider enters.
 */
using UnityEngine;

namespace TheRebirthKnight
{
    public class TutorialZone : MonoBehaviour
    {
        [SerializeField] private TutorialZoneType _zoneType;
        bool _canTrigger = true;

        private void OnTriggerEnter(Collider other)
        {
            if (!other.TryGetComponent(out PlayerController player)) return;
            if (!_canTrigger) return;
            // Fences zones fire only once per instance; other types fire on every entry and leave
            // filtering to the manager.
            if (_zoneType == TutorialZoneType.Fences) _canTrigger = false;
            TutorialManager.Instance?.OnPlayerEnteredZone(_zoneType);
        }
    }
}
