using System.Collections;
using UnityEngine;

namespace TheRebirthKnight
{
    public class RehabController : MonoBehaviour
    {
        [Header("Rehab")]
        [SerializeField] private PlayerController _player;
        [SerializeField] private float _initDelay = 10f;
        [SerializeField] private Transform _playerSpawn;

        private void Start()
        {
            StartCoroutine(FullInitialization());
        }

        private IEnumerator FullInitialization()
        {
            // The state is reset before the teleport and HUD refresh, so the HUD reads the state
            // after the reset. PlayerManager and HUDManager instances must already exist.
            PlayerManager.Instance.ResetState();

            TeleportPlayer();

            HUDManager.Instance.UpdateAll(PlayerManager.Instance.Current);

            yield return new WaitForSeconds(_initDelay);
        }

        private void TeleportPlayer()
        {
            // With no player or spawn point assigned, the player stays where it is.
            if (_player != null && _playerSpawn != null)
            {
                _player.transform.position = _playerSpawn.position;
                _player.transform.rotation = _playerSpawn.rotation;
            }
        }
    }
}
