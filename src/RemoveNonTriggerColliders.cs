/*
 * Strips solid colliders, keeping only triggers, from this object and optionally its children,
 * either automatically in Start or when a public method is called.
 */
using UnityEngine;

namespace TheRebirthKnight
{
    public class RemoveNonTriggerColliders : MonoBehaviour
    {
        [Header("Удалить коллайдеры при старте?")]
        public bool removeOnStart = true;
        
        void Start()
        {
            if(removeOnStart)
                RemoveAllNonTriggerColliders();

        }

        /// <summary>
        /// Удаляет все коллайдеры, у которых isTrigger = false, включая дочерние объекты.
        /// </summary>
        public void RemoveAllNonTriggerColliders()
        {
            // Passing true includes inactive children, and the result also contains colliders on
            // this object itself.
            Collider[] colliders = GetComponentsInChildren<Collider>(true);
            int removedCount = 0;

            foreach (Collider col in colliders)
            {
                if (!col.isTrigger)
                {
                    // Destroy takes effect at the end of the frame, so the logged count is the
                    // number scheduled for removal.
                    Destroy(col);
                    removedCount++;
                }
            }

            Debug.Log($"Удалено обычных коллайдеров (не триггеров): {removedCount}");
        }

        /// <summary>
        /// Удаляет обычные коллайдеры только на этом объекте (без дочерних объектов).
        /// </summary>
        public void RemoveNonTriggerCollidersOnThisObjectOnly()
        {
            // Looks only at this object's own colliders and logs nothing.
            Collider[] colliders = GetComponents<Collider>();

            foreach (Collider col in colliders)
            {
                if (!col.isTrigger)
                {
                    Destroy(col);
                }
            }
        }
    }
}
