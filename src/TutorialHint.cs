/*
 * Fades a hint's CanvasGroup between hidden and visible; every hint starts hidden in Awake.
 */
using System.Collections;
using UnityEngine;

namespace TheRebirthKnight
{
    public class TutorialHint : MonoBehaviour
    {
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private float _fadeDuration = 0.4f;

        private Coroutine _fadeCoroutine;

        private void Awake()
        {
            if (_canvasGroup == null)
                _canvasGroup = GetComponent<CanvasGroup>();

            _canvasGroup.alpha = 0f;
        }

        public void Show()
        {
            // Stopping the running fade keeps two coroutines from writing alpha at once; the new
            // fade starts from the current alpha.
            if (_fadeCoroutine != null) StopCoroutine(_fadeCoroutine);
            _fadeCoroutine = StartCoroutine(FadeTo(1f));
        }

        public void Hide()
        {
            if (_fadeCoroutine != null) StopCoroutine(_fadeCoroutine);
            _fadeCoroutine = StartCoroutine(FadeTo(0f));
        }

        private IEnumerator FadeTo(float target)
        {
            float start = _canvasGroup.alpha;
            float t = 0f;

            // A fade always lasts the full duration whatever its starting alpha: going from 0.5 to
            // 1 still takes 0.4 s by default.
            while (t < _fadeDuration)
            {
                t += Time.deltaTime;
                _canvasGroup.alpha = Mathf.Lerp(start, target, t / _fadeDuration);
                yield return null;
            }

            // Sets the exact target, which also covers a zero or negative duration where the loop
            // never runs.
            _canvasGroup.alpha = target;
        }
    }
}
