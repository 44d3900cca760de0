/*
 * Kills the player on first entry once the tutorial has reached the Trap step, then after a delay
 * moves them to a spawn point.
 */
using System.Collections;
using UnityEngine;

namespace TheRebirthKnight
{
    public class TutorialTrapZone : MonoBehaviour
    {
        [Header("Точка возрождения после смерти в ловушке")]
        [SerializeField] private Transform _spawnPoint;
        [Header("Задержка перед телепортом наследника (сек)")]
        [SerializeField] private float _respawnDelay = 1.5f;

        /// <summary>
        /// Never reset, so each zone kills the player only once.
        /// </summary>
        private bool _triggered;

        private void OnTriggerEnter(Collider other)
        {
            if (!other.TryGetComponent(out PlayerController player)) return;
            if (_triggered) return;

            if (TutorialManager.Instance == null) return;
            // Inactive before Trap; at Trap and every later step the zone still fires.
            if (TutorialManager.Instance.CurrentStep < TutorialManager.TutorialStep.Trap) return;

            _triggered = true;
            StartCoroutine(KillAndRespawn(player));
        }

        private IEnumerator KillAndRespawn(PlayerController player)
        {
            player.TakeDamage(99999f);
            yield return new WaitForSeconds(_respawnDelay);

            // Without a spawn point the player is damaged but not moved.
            if (_spawnPoint != null)
                player.transform.position = _spawnPoint.position;
        }
    }
}
