/*
 * Each time a collider tagged Player enters this trigger, it sets its flag and asks GameBootstrap
 * to load the next level.
 */
using UnityEngine;

namespace TheRebirthKnight
{
    public class Teleport : MonoBehaviour
    {
        private bool _teleportActivated;

        private void OnTriggerEnter(Collider other)
        {
            if (!other.CompareTag("Player")) return;

            _teleportActivated = true;
            GameBootstrap.Instance.LoadNextLevel();
        }
    }
}
