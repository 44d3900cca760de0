/*
 * Plays a list of video clips in order while the target scene loads in the background with
 * activation held back. After the last clip, or on any key press or touch when skipping is on, the
 * video stops. The scene is then allowed to activate once loading reports 0.9.
 */
namespace TheRebirthKnight
{
    using System.Collections;
    using UnityEngine;
    using UnityEngine.SceneManagement;
    using UnityEngine.UI;
    using UnityEngine.Video;

    public class SplashScreenManager : MonoBehaviour
    {
        [Header("Видео")]
        [SerializeField] private VideoPlayer _videoPlayer;
        [SerializeField] private VideoClip[] _clips;

        [Header("UI")]
        [SerializeField] private RawImage _videoDisplay;   

        [Header("Настройки")]
        [SerializeField] private string _targetScene = "Level_01";
        [SerializeField] private bool _skipOnInput = true;

        private AsyncOperation _loadOp;
        private bool _skipped;

        private void Start()
        {
            // The player renders into a texture that the RawImage shows, with audio sent straight
            // out and no looping.
            _videoPlayer.renderMode = VideoRenderMode.RenderTexture;
            _videoPlayer.audioOutputMode = VideoAudioOutputMode.Direct;
            _videoPlayer.isLooping = false;
            _videoPlayer.playOnAwake = false;

            if (_videoPlayer.targetTexture != null)
            {
                _videoDisplay.texture = _videoPlayer.targetTexture;
            }
            else
            {
                // The fallback texture matches the screen size at start and has no depth buffer.
                RenderTexture rt = new RenderTexture(Screen.width, Screen.height, 0);
                _videoPlayer.targetTexture = rt;
                _videoDisplay.texture = rt;
            }

            StartCoroutine(SplashRoutine());
        }

        private void Update()
        {
            // Fires only once, since the flag stops it. StopAllCoroutines ends SplashRoutine and
            // any nested PlayClip before FinishAndLoad runs.
            if (_skipOnInput && !_skipped)
                if (Input.anyKeyDown || Input.touchCount > 0)
                {
                    _skipped = true;
                    StopAllCoroutines();
                    StartCoroutine(FinishAndLoad());
                }
        }

        private IEnumerator SplashRoutine()
        {
            // Loading starts before the first clip so it goes on during playback; holding
            // activation keeps the splash on screen.
            _loadOp = SceneManager.LoadSceneAsync(_targetScene);
            _loadOp.allowSceneActivation = false;

            foreach (var clip in _clips)
            {
                // The skip flag is checked only between clips.
                if (_skipped) break;
                yield return StartCoroutine(PlayClip(clip));
            }

            yield return StartCoroutine(FinishAndLoad());
        }

        private IEnumerator PlayClip(VideoClip clip)
        {
            _videoPlayer.clip = clip;
            _videoPlayer.Prepare();

            // Play is called only after preparation so the clip's frame count is known.
            yield return new WaitUntil(() => _videoPlayer.isPrepared);

            _videoPlayer.Play();

            // A clip ends when playback stops or reaches its last frame. frameCount is unsigned,
            // hence the cast.
            yield return new WaitUntil(() =>
                !_videoPlayer.isPlaying || _videoPlayer.frame >= (long)(_videoPlayer.frameCount - 1));

            _videoPlayer.Stop();
        }

        private IEnumerator FinishAndLoad()
        {
            _skipped = true;
            _videoPlayer.Stop();

            // Unity holds progress at 0.9 while activation is off and loading is done, so this
            // waits for the load before allowing the switch.
            yield return new WaitUntil(() => _loadOp.progress >= 0.9f);

            _loadOp.allowSceneActivation = true;
        }
    }
}
