/*
 * Marks an enemy spawn position with an occupied flag that other code sets and reads, and draws it
 * in the editor with a short ray along its forward direction.
 */
using UnityEngine;

namespace TheRebirthKnight
{
    /// <summary>
    /// Точка спавна врагов.
    /// </summary>
    public class SpawnPoint : MonoBehaviour
    {
        [SerializeField] bool _isOccupied;

        public bool IsOccupied => _isOccupied;

        public void SetOccupied(bool value)
        {
            _isOccupied = value;
        }

        void OnDrawGizmos()
        {
            // Индикатор: голубой = свободен, красный = занят
            Gizmos.color = _isOccupied ? Color.red : Color.cyan;
            Gizmos.DrawWireSphere(transform.position, 0.4f);
            Gizmos.DrawRay(transform.position, transform.forward * 0.8f);
        }
    }
}
