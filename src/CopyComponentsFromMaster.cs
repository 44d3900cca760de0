/*
 * In the editor, assigning a master object gives this object one component of each type the master
 * has and this object lacks. It then overwrites the serialized fields of the added script
 * components with the master's values. OnValidate detects a newly assigned master and runs the
 * copy once for each assignment.
 */
using UnityEngine;

namespace TheRebirthKnight
{
    /// <summary>
    /// Скрипт для копирования всех компонентов с мастер-префаба при добавлении в редакторе Unity.
    /// </summary>
    [ExecuteInEditMode]
    public class CopyComponentsFromMaster : MonoBehaviour
    {
        [Header("Мастер-объект")]
        [Tooltip("Как только назначите префаб сюда — компоненты сразу скопируются")]
        public GameObject masterPrefab;

        /// <summary>
        /// Holds the master that was last copied from. Comparing against it keeps OnValidate, which
        /// runs on every inspector edit, from copying again for the same assignment.
        /// </summary>
        private GameObject _lastMasterPrefab;

        // === Вызывается в редакторе при изменении значений в инспекторе ===
        private void OnValidate()
        {
            if (masterPrefab == null)
                return;

            // Если выбран новый мастер — копируем сразу
            if (masterPrefab != _lastMasterPrefab)
            {
                _lastMasterPrefab = masterPrefab;
                CopyComponents();
                RemoveSelfDelayed();
                return;
            }
        }

        // === Копирование компонентов ===
        private void CopyComponents()
        {
            // No components are added while the game is playing.
            if (masterPrefab == null || Application.isPlaying)
                return;

            var components = masterPrefab.GetComponents<Component>();
            int count = 0;

            foreach (var comp in components)
            {
                var type = comp.GetType();
                if (type == typeof(Transform) || type == typeof(CopyComponentsFromMaster))
                    continue;

                // Types already present are skipped, so existing components are neither duplicated
                // nor overwritten. If the master has two colliders of the same type, only the
                // first is added.
                if (GetComponent(type) != null)
                    continue;

                var newComp = gameObject.AddComponent(type);
                CopyComponentValues(comp, newComp);
                count++;
            }

            Debug.Log($"✅ Скопировано {count} компонентов с мастера '{masterPrefab.name}' на '{gameObject.name}'", this);
        }

        // === Копирование значений ===
        private void CopyComponentValues(Component source, Component target)
        {
            if (source == null || target == null)
                return;

            // Only script components get values, through JsonUtility. Built-in components such as
            // a Rigidbody keep their default settings. Any exception is swallowed, which leaves
            // that component at its defaults.
            if (source.GetType().IsSubclassOf(typeof(MonoBehaviour)))
            {
                try
                {
                    var json = JsonUtility.ToJson(source);
                    JsonUtility.FromJsonOverwrite(json, target);
                }
                catch { }
            }
        }

        // === Удаление объекта ===
        private void RemoveSelfDelayed()
        {
        }
    }
}
