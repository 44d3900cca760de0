/*
 * Raises OnPlayerEntered the first time a collider with the configured tag enters, then disables
 * its own GameObject; the flag keeps it from firing again even if re-enabled.
 */
using System;
using UnityEngine;

namespace TheRebirthKnight
{
    public class ArenaTrigger : MonoBehaviour
    {
        [SerializeField] private string _playerTag = "Player";

        public event Action OnPlayerEntered;

        private bool _triggered;

        private void OnTriggerEnter(Collider other)
        {
            if (_triggered || !other.CompareTag(_playerTag)) return;

            _triggered = true;
            OnPlayerEntered?.Invoke();
            gameObject.SetActive(false);
        }
    }
}
