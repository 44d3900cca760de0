/*
 * Persistent entry point that spawns the global manager prefabs once and runs the scene flow. UI
 * buttons call its public methods. The tutorial, first level, history and menu are loaded in
 * single mode. StartGame instead adds the rehab scene and unloads the menu. LoadNextLevel then
 * unloads the current scene and additively loads the next entry in _levelScenes, tracked by
 * _currentLevelIndex. After each level load it hands the scene's Cinemachine camera to
 * SettingsManager, and each time the menu scene loads it rewires the menu's Exit button to quit.
 */
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace TheRebirthKnight
{
    /// <summary>
    /// Точка входа в игру. Создаёт глобальные менеджеры один раз
    /// и управляет переходами между сценами.
    /// </summary>
    public class GameBootstrap : MonoBehaviour
    {
        /// <summary>
        /// Held by the first instance; duplicates destroy themselves in Awake.
        /// </summary>
        public static GameBootstrap Instance { get; private set; }

        // ── Сцены ──────────────────────────────────────────────
        [Header("Сцены")]
        [SerializeField] private string _menuScene = "LV_Menu";
        /// <summary>
        /// Scene names are loaded by name, so they must match scenes in the build.
        /// </summary>
        [SerializeField] private string _rehabScene = "LV_Rehab";
        [SerializeField] private string _tutorialScene = "LV_Tutorial";
        [SerializeField] private string _historyScene = "LV_History_01";
        /// <summary>
        /// Array order is play order; LoadNextLevel moves through it one index at a time.
        /// </summary>
        [Header("Уровни")]
        [SerializeField] private string[] _levelScenes = {
            "LV_01", "LV_02", "LV_03", "LV_04", "LV_05",
            "LV_06", "LV_07", "LV_08", "LV_09", "LV_10"
        };

        // ── Глобальные менеджеры ───────────────────────────────
        [Header("Глобальные менеджеры (DontDestroyOnLoad)")]
        [SerializeField] private SettingsManager _settingsManagerPrefab;
        /// <summary>
        /// Only created together with a SettingsManager, in InitManagers.
        /// </summary>
        [SerializeField] private AudioManager _audioManagerPrefab;

        // ── Debug ──────────────────────────────────────────────
        [Header("── Debug ──")]
        [SerializeField] private bool _skipTutorial;

        /// <summary>
        /// NextLevelSequence treats any negative value as the rehab scene being loaded, and its
        /// increment moves −1 to 0, which is LV_01.
        /// </summary>
        private int _currentLevelIndex = -1; // -1 = Tutorial, 0 = LV_01
        private bool _tutorialShown;

        // ──────────────────────────────────────────────────────

        private void Awake()
        {
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
            DontDestroyOnLoad(gameObject);

            // Managers are created before any scene-load callback can run.
            InitManagers();

            // Подписываемся на сцены для перехвата кнопки Exit
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        /// <summary>
        /// Создаёт SettingsManager из prefab, а вместе с ним
        /// и AudioManager, если его ещё нет.
        /// </summary>
        private void InitManagers()
        {
            // When a SettingsManager already exists, this branch is skipped and no AudioManager is
            // created here even if none exists.
            if (SettingsManager.Instance == null && _settingsManagerPrefab != null)
            {
                Instantiate(_settingsManagerPrefab);

                if (AudioManager.Instance == null && _audioManagerPrefab != null)
                {
                    Instantiate(_audioManagerPrefab);
                }

                Debug.Log("[Bootstrap] SettingsManager создан");
            }
        }

        // ══════════════════════════════════════════════════════
        //  ПУБЛИЧНЫЙ API ДЛЯ UI
        // ══════════════════════════════════════════════════════

        public void StartTutorial()
        {
            PlayerManager.Instance?.ResetState();
            _tutorialShown = true;
            // Single-mode load replaces every loaded scene; the level index is left as it was.
            SceneManager.LoadScene(_tutorialScene);
        }

        public void SkipTutorial()
        {
            PlayerManager.Instance?.ResetState();
            _tutorialShown = true;
            // With the index at 0, the next LoadNextLevel unloads LV_01 and loads LV_02.
            _currentLevelIndex = 0;
            SceneManager.LoadScene(_levelScenes[0]);
        }

        public void LoadNextLevel()
        {
            // With ten levels, index 9 (LV_10) is the last, so finishing it returns to the menu.
            if (_currentLevelIndex >= _levelScenes.Length - 1)
            {
                Debug.Log("[Bootstrap] Все уровни пройдены!");
                LoadMenu();
                return;
            }

            StartCoroutine(NextLevelSequence());
        }

        public void StartGame()
        {
            // −1 makes the first LoadNextLevel unload rehab and load LV_01.
            _currentLevelIndex = -1;
            StartCoroutine(StartGameSequence());
        }

        public void StartNextLevel()
        {
            // The index is set as if LV_01 were current, then the history scene is loaded in
            // single mode.
            _currentLevelIndex = 0;
            SceneManager.LoadScene(_historyScene);
        }

        public void LoadMenu()
        {
            // The focus entries are released by key before the menu scene replaces the current
            // ones.
            UIFocusService.Release("shop");
            UIFocusService.Release("pause");
            UIFocusService.Release("chest");
            // The manager persists, so its fade coroutines keep running through the scene change.
            AudioManager.Instance?.StopMusic();
            AudioManager.Instance?.StopAmbience();
            SceneManager.LoadScene(_menuScene);
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        public void QuitGame() => Application.Quit();

        // ══════════════════════════════════════════════════════
        //  КОРУТИНЫ ЗАГРУЗКИ
        // ══════════════════════════════════════════════════════

        private System.Collections.IEnumerator StartGameSequence()
        {
            // 1. Загружаем Rehab (Additive)
            yield return SceneManager.LoadSceneAsync(_rehabScene, LoadSceneMode.Additive);

            // 2. Выгружаем Menu
            yield return SceneManager.UnloadSceneAsync(_menuScene);

            // The rehab scene is not made active here; moving on is left to a later LoadNextLevel
            // call.
            Debug.Log("[Bootstrap] Rehab загружен → ждём телепорт игрока");
        }

        /// <summary>
        /// Example: index −1 unloads rehab, becomes 0 and loads LV_01; index 3 unloads LV_04 and
        /// loads LV_05.
        /// </summary>
        private System.Collections.IEnumerator NextLevelSequence()
        {
            // 1. Выгружаем текущую сцену (Rehab или уровень)
            string toUnload = _currentLevelIndex >= 0
                ? _levelScenes[_currentLevelIndex]
                : _rehabScene;

            yield return SceneManager.UnloadSceneAsync(toUnload);
            Debug.Log("[Bootstrap] Выгружена сцена: " + toUnload);

            // 2. Загружаем следующий уровень (Additive)
            _currentLevelIndex++;
            string nextLevel = _levelScenes[_currentLevelIndex];

            yield return SceneManager.LoadSceneAsync(
                nextLevel, LoadSceneMode.Additive);
            // Looked up after the load has finished; making it active sends new runtime objects
            // into this level.
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(nextLevel));

            // 3. Уведомляем системы что сцена загружена
            NotifySceneLoaded();

            Debug.Log($"[Bootstrap] Уровень {_currentLevelIndex + 1} загружен: {nextLevel}");
        }

        // ── Уведомляет системы после загрузки сцены ───────────

        private void NotifySceneLoaded()
        {
            // Передаём CinemachineCamera в SettingsManager напрямую
            CinemachineCamera cam =
                Object.FindFirstObjectByType<CinemachineCamera>();

            // Levels without a Cinemachine camera leave SettingsManager's camera unchanged.
            if (cam != null)
            {
                SettingsManager.Instance?.SetVirtualCamera(cam);
            }
        }

        // ══════════════════════════════════════════════════════
        //  ПЕРЕХВАТ КНОПКИ EXIT В ГЛАВНОМ МЕНЮ
        // ══════════════════════════════════════════════════════

        private void OnDestroy()
        {
            // sceneLoaded is a static event, so the handler is removed when this object goes away.
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (scene.name != _menuScene) return;

            // Finds only active buttons, and matches them by object name.
            Button[] allButtons = Object.FindObjectsByType<Button>(FindObjectsSortMode.None);
            foreach (Button btn in allButtons)
            {
                if (btn.name == "Exit_Button")
                {
                    // RemoveAllListeners clears only listeners added from code, not those set in
                    // the Inspector.
                    btn.onClick.RemoveAllListeners();
                    btn.onClick.AddListener(QuitGame);
                }
            }
        }
    }
}
