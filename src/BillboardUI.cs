/*
 * Each frame after movement, turns this object along the camera-to-object direction, using the
 * main camera cached in Awake; with no main camera it does nothing.
 */
using UnityEngine;

namespace TheRebirthKnight
{
    public class BillboardUI : MonoBehaviour
    {
        private Camera _cam;

        private void Awake() => _cam = Camera.main;

        private void LateUpdate()
        {
            if (_cam == null) return;

            // UI смотрит от камеры — читается спереди
            transform.rotation = Quaternion.LookRotation(
                transform.position - _cam.transform.position);
        }
    }
}
