/*
 * Plays its clip once when the object starts by raising the AudioEventBus event for the chosen
 * mode; without a clip nothing is raised.
 */
using UnityEngine;

namespace TheRebirthKnight
  {
    public class SFXSpawner : MonoBehaviour
    {
      [Header("Звук")]
      [SerializeField] private AudioClip _clip;
      [Range(0f, 1f), SerializeField] private float _volume = 1f;

      [Header("Режим")]
      [SerializeField] private SFXMode _mode;

      private void Start()
      {
        if (_clip == null)
          return;

        switch (_mode)
        {
          case SFXMode.AtPoint:
            AudioEventBus.RaisePlaySFXAtPoint(_clip, transform.position, _volume);
            break;
          case SFXMode.Attached:
            AudioEventBus.RaisePlaySFXAttached(_clip, transform, _volume);
            break;
          case SFXMode.Global:
            AudioEventBus.RaisePlaySFX(_clip, _volume);
            break;
        }
      }

      /// <summary>
      /// AtPoint sends the position at Start, Attached sends the transform itself, and Global sends
      /// no position.
      /// </summary>
      private enum SFXMode
      {
        AtPoint,
        Attached,
        Global
      }
    }
  }
