/*
 * Opens a scene from a solid color: after an optional delay it plays a door sound through
 * AudioManager, then fades the full-screen image to transparent and lets clicks through it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace TheRebirthKnight
{
    public class GameStartFadeOut : MonoBehaviour
    {
        [Header("Fade")]
        [SerializeField] private Image _fadeImage;
        [SerializeField] private float _fadeDuration = 2f;
        [SerializeField] private Color _startColor = Color.black;

        [Header("Sound")]
        [SerializeField] private AudioClip _doorCloseClip;
        [SerializeField] private float _soundDelay;
        [SerializeField] private float _soundVolume = 1f;

        private AudioManager _audioManager;

        private void Awake()
        {
            if (_fadeImage != null)
            {
                // The image blocks pointer input from Awake until the fade has finished.
                _fadeImage.raycastTarget = true;
                _fadeImage.color = _startColor;
            }
        }

        private void Start()
        {
            _audioManager = AudioManager.Instance;
            StartCoroutine(PlayStartSequence());
        }

        private IEnumerator PlayStartSequence()
        {
            // Without an AudioManager or a clip the delay is skipped as well and the fade starts
            // at once.
            if (_audioManager != null && _doorCloseClip != null)
            {
                if (_soundDelay > 0f)
                    yield return new WaitForSeconds(_soundDelay);

                _audioManager.PlaySFX(_doorCloseClip, _soundVolume);
            }

            yield return StartCoroutine(FadeOut());
        }

        private IEnumerator FadeOut()
        {
            if (_fadeImage == null)
                yield break;

            float time = 0f;
            Color color = _fadeImage.color;

            // A duration of zero or less skips the loop and clears the image in one step.
            while (time < _fadeDuration)
            {
                time += Time.deltaTime;

                float t = Mathf.Clamp01(time / _fadeDuration);
                // Alpha always runs from 1 to 0 whatever the start color's alpha; with a 2-second
                // duration it is 0.75 after 0.5 seconds. Scaled delta time halts the fade while
                // Time.timeScale is zero.
                color.a = Mathf.Lerp(1f, 0f, t);
                _fadeImage.color = color;

                yield return null;
            }

            color.a = 0f;
            _fadeImage.color = color;

            _fadeImage.raycastTarget = false;
        }
    }
}
