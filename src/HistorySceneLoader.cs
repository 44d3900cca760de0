/*
 * Runs a loading screen over the history scene: it starts additive loads of the main level and
 * gameplay scenes with activation held, shows combined progress, and once the main load is ready
 * lets the player hold a key to continue. Holding long enough, or the video reaching its end,
 * activates both scenes, makes the main level active and unloads the history scene.
 * _transitionStarted makes that switch run at most once.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

namespace TheRebirthKnight
{
    public class HistorySceneLoader : MonoBehaviour
    {
        [Header("UI")]
        [SerializeField] private TMP_Text _statusText;
        [SerializeField] private TMP_Text _hintText;
        [SerializeField] private Image _holdFillImage;

        [Header("Scenes")]
        [SerializeField] private string _historySceneName = "LV_History";
        [SerializeField] private string _mainLevelScene = "LV_Skeletons_Dungeon";
        [SerializeField] private string _gameplayScene = "LV_01_Gameplay";

        [Header("Input")]
        [SerializeField] private KeyCode _holdKey = KeyCode.Space;
        [SerializeField] private float _holdDuration = 3f;

        [Header("Video")]
        [SerializeField] private VideoPlayer _videoPlayer;
        /// <summary>
        /// When false, the hold is accepted as soon as the main scene is ready, even while the
        /// video is still playing.
        /// </summary>
        [SerializeField] private bool _mustWaitVideoToEnd;

        private AsyncOperation _mainSceneLoadOp;
        private AsyncOperation _gameplaySceneLoadOp;

        private bool _mainLoaded;
        private bool _gameplayLoaded;
        private bool _allScenesReady;
        private bool _videoFinished;
        private bool _transitionStarted;

        private float _holdTimer;

        private void Start()
        {
            if (_holdFillImage != null)
                _holdFillImage.fillAmount = 0f;

            if (_hintText != null)
                _hintText.text = "";

            if (_statusText != null)
                _statusText.text = "Идёт загрузка...";

            // With no video player the video counts as finished, so only scene readiness gates the
            // hold.
            if (_videoPlayer != null)
                _videoPlayer.loopPointReached += OnVideoFinished;
            else
                _videoFinished = true;

            StartCoroutine(PreloadScenesRoutine());
        }

        private void Update()
        {
            if (_transitionStarted) return;

            // Any frame where continuing is not yet allowed clears the hold, so time held earlier
            // never carries over.
            if (!_allScenesReady || (!_videoFinished && _mustWaitVideoToEnd))
            {
                ResetHold();
                return;
            }

            if (_hintText != null)
                _hintText.text = "Для продолжения зажмите Пробел";

            if (Input.GetKey(_holdKey))
            {
                // Example: with a 3-second hold, 1.5 seconds fills the bar to 0.5; letting go for
                // one frame starts again from zero.
                _holdTimer += Time.deltaTime;

                if (_holdFillImage != null)
                    _holdFillImage.fillAmount = _holdTimer / _holdDuration;

                if (_holdTimer >= _holdDuration)
                {
                    // The routine sets _transitionStarted before its first yield, so the next
                    // Update returns early and the switch is not started twice.
                    StartCoroutine(ActivateLoadedScenesRoutine());
                }
            }
            else
            {
                ResetHold();
            }
        }

        private IEnumerator PreloadScenesRoutine()
        {
            _mainSceneLoadOp = SceneManager.LoadSceneAsync(_mainLevelScene, LoadSceneMode.Additive);
            // With activation held, Unity stops a load's progress at 0.9, which is why 0.9 counts
            // as ready and progress is divided by it.
            _mainSceneLoadOp.allowSceneActivation = false;

            _gameplaySceneLoadOp = SceneManager.LoadSceneAsync(_gameplayScene, LoadSceneMode.Additive);
            _gameplaySceneLoadOp.allowSceneActivation = false;

            // The held main load stalls the load queued behind it until its activation, so only
            // the main scene can be ready before the hold; the gameplay scene finishes after it.
            while (!_mainLoaded)
            {
                float mainProgress = _mainSceneLoadOp != null
                    ? Mathf.Clamp01(_mainSceneLoadOp.progress / 0.9f)
                    : 0f;

                float gameplayProgress = _gameplaySceneLoadOp != null
                    ? Mathf.Clamp01(_gameplaySceneLoadOp.progress / 0.9f)
                    : 0f;

                // Example: main at 0.45 and gameplay at 0 give (0.5 + 0) / 2, shown as 25%.
                float totalProgress = (mainProgress + gameplayProgress) * 0.5f;

                if (_statusText != null)
                    _statusText.text = $"Идёт загрузка... {(int)(totalProgress * 100f)}%";

                if (_mainSceneLoadOp != null && _mainSceneLoadOp.progress >= 0.9f)
                    _mainLoaded = true;

                if (_gameplaySceneLoadOp != null && _gameplaySceneLoadOp.progress >= 0.9f)
                    _gameplayLoaded = true;

                yield return null;
            }

            _allScenesReady = true;

            if (_statusText != null)
                _statusText.text = "Загрузка завершена";
        }

        private IEnumerator ActivateLoadedScenesRoutine()
        {
            _transitionStarted = true;

            if (_statusText != null)
                _statusText.text = "Переход...";

            // Releasing both held loads lets them finish; the loop waits until both report done.
            _mainSceneLoadOp.allowSceneActivation = true;
            _gameplaySceneLoadOp.allowSceneActivation = true;

            while (!_mainSceneLoadOp.isDone || !_gameplaySceneLoadOp.isDone)
                yield return null;

            Scene mainScene = SceneManager.GetSceneByName(_mainLevelScene);
            if (mainScene.IsValid() && mainScene.isLoaded)
            {
                // As the active scene, the main level receives new GameObjects instead of the
                // history scene that is unloaded next.
                SceneManager.SetActiveScene(mainScene);
            }

            AsyncOperation unloadHistory = SceneManager.UnloadSceneAsync(_historySceneName);
            while (unloadHistory != null && !unloadHistory.isDone)
                yield return null;
        }

        private void ResetHold()
        {
            _holdTimer = 0f;

            if (_holdFillImage != null)
                _holdFillImage.fillAmount = 0f;
        }

        /// <summary>
        /// The end of the video starts the switch directly, without waiting for the hold, unless
        /// the hold has started it already.
        /// </summary>
        private void OnVideoFinished(VideoPlayer source)
        {
            _videoFinished = true;

            if (!_transitionStarted)
                StartCoroutine(ActivateLoadedScenesRoutine());
        }

        private void OnDestroy()
        {
            // Removing the handler keeps the video player from calling into a destroyed loader.
            if (_videoPlayer != null)
                _videoPlayer.loopPointReached -= OnVideoFinished;
        }
    }
}
