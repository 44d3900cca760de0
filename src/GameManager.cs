/*
 * Handles pause and the Escape key for the scene it lives in. EventShop events track whether the
 * shop is open, so Escape closes the shop first and otherwise toggles pause. Pausing shows the
 * pause canvas and requests "pause" focus from UIFocusService; unpausing hides it and releases
 * that focus. The buttons resume, load the main menu directly, or hand off to GameBootstrap.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TheRebirthKnight
{
    // Глобальный менеджер
    public class GameManager : MonoBehaviour
    {
        private PlayerController _playerController;
        private GameSettings _gameSettings;

        [Header("UI Elements")]
        [SerializeField] private Canvas _canvasPause;

        private bool _isPaused;
        private bool _isShopOpen;

        /// <summary>
        /// Unlike the bootstrap, this object is not kept across scene loads.
        /// </summary>
        public static GameManager Instance { get; private set; }

        private void Awake()
        {
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
        }

        private void OnEnable()
        {
            EventShop.OnOfferGenerated += HandleOfferGenerated;
            EventShop.OnShopClosed += HandleShopClosed;
        }

        private void OnDisable()
        {
            EventShop.OnOfferGenerated -= HandleOfferGenerated;
            EventShop.OnShopClosed -= HandleShopClosed;
        }

        /// <summary>
        /// Any generated offer counts as the shop being open until EventShop reports it closed.
        /// </summary>
        private void HandleOfferGenerated(ShopOffer offer) => _isShopOpen = true;

        private void HandleShopClosed() => _isShopOpen = false;

        private void Start()
        {
            // Меню паузы при старте скрыто
            if (_canvasPause != null)
                _canvasPause.gameObject.SetActive(false);

            _playerController = (PlayerController)
                FindFirstObjectByType(typeof(PlayerController));
        }

        private void Update()
        {
            // ESC закрывает магазин или ставит паузу
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (_isShopOpen)
                {
                    ShopUIController.Instance?.Close();
                    // Returning means the same key press doesn't also pause.
                    return;
                }
                TogglePause();
            }
        }

        // ── Пауза ──────────────────────────────────────────────

        public void TogglePause()
        {
            _isPaused = !_isPaused;
            if (_isPaused)
            {
                // The canvas is shown after focus is requested, and hidden after focus is
                // released.
                UIFocusService.Request(new UIFocusService.FocusRequest("pause", true));
                _canvasPause.gameObject.SetActive(true);
            }
            else
            {
                UIFocusService.Release("pause");
                _canvasPause.gameObject.SetActive(false);
            }
        }

        // ── Кнопки UI ──────────────────────────────────────────

        public void OnResumeButton()
        {
            // Only acts while paused, so Resume can never open the pause menu.
            if (_isPaused) TogglePause();
        }

        public void OnMainMenuButton()
        {
            // Time.timeScale is global and carries into the next scene, so it is reset before
            // loading, and the "pause" focus TogglePause requested is released with it.
            UIFocusService.Release("pause");
            Time.timeScale = 1;
            AudioManager.Instance?.StopMusic();
            AudioManager.Instance?.StopAmbience();
            // Loads a fixed scene name instead of going through GameBootstrap.
            SceneManager.LoadScene("LV_MainMenu");
        }

        public void OnQuitButton()
        {
            // Выходит в ГЛАВНОЕ МЕНЮ, а не закрывает игру
            GameBootstrap.Instance.LoadMenu();
        }
    }
}
