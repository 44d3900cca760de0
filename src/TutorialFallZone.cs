/*
 * When a player collider enters the trigger, asks the tutorial manager to move the player to the
 * configured checkpoint; without a manager nothing happens.
 */
using UnityEngine;

namespace TheRebirthKnight
{
    public class TutorialFallZone : MonoBehaviour
    {
        [Tooltip("Индекс чекпоинта куда телепортировать")]
        [SerializeField] private int _checkpointIndex;

        private void OnTriggerEnter(Collider other)
        {
            if (!other.TryGetComponent(out PlayerController player)) return;
            TutorialManager.Instance?.TeleportToCheckpoint(_checkpointIndex);
        }
    }
}
