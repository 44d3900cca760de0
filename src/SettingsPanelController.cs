/*
 * Drives the settings panel. Sliders and the VSync toggle write through SettingsManager as they
 * change, while LoadSettings copies stored values back into the controls without firing their
 * listeners. Resolution and frame rate are index pickers over fixed lists that apply straight to
 * Screen and Application. Start wires tabs and controls, loads values and opens the first tab;
 * OnEnable reloads the values whenever the panel is shown.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TheRebirthKnight
{
    public class SettingsPanelController : MonoBehaviour
    {
        // ─── Serialized ───────────────────────────────────────

        [Header("Вкладки")]
        [SerializeField] private TabEntry[] _tabs;

        [Header("Audio")]
        [SerializeField] private SliderEntry _master;
        [SerializeField] private SliderEntry _music;
        [SerializeField] private SliderEntry _sfx;

        [Header("Mouse")]
        [SerializeField] private SliderEntry _sensX;
        [SerializeField] private SliderEntry _sensY;

        [Header("Graphics — Resolution")]
        [SerializeField] private Button _leftButton;
        [SerializeField] private Button _rightButton;
        [SerializeField] private TMP_Text _resolutionLabel;

        [Header("Graphics — Frame Rate")]
        [SerializeField] private Button _fpsLeftButton;
        [SerializeField] private Button _fpsRightButton;
        [SerializeField] private TMP_Text _fpsLabel;

        [Header("Graphics — VSync")]
        [SerializeField] private Toggle _vsyncToggle;

        // ─── State ────────────────────────────────────────────

        private Resolution[] _resolutions;
        /// <summary>
        /// Index into _resolutions, kept in range by the clamp in ShiftResolution.
        /// </summary>
        private int _resolutionIndex;

        private static readonly int[] FrameRates = { 30, 60, 144 };
        /// <summary>
        /// Index into FrameRates, clamped the same way.
        /// </summary>
        private int _fpsIndex;

        // ─── Lifecycle ────────────────────────────────────────

        private void Start()
        {
            InitTabs();
            InitResolutions();
            InitFrameRate();
            BindControls();
            // Loading after binding is harmless because SetSlider uses SetValueWithoutNotify, so
            // the stored values are not sent back to SettingsManager.
            LoadSettings();
            ShowTab(0);
        }

        /// <summary>
        /// On the first enable this runs before Start, which is harmless for the same reason;
        /// later, every Open refreshes the controls.
        /// </summary>
        private void OnEnable() => LoadSettings();

        // ─── Tabs ─────────────────────────────────────────────

        private void InitTabs()
        {
            for (int i = 0; i < _tabs.Length; i++)
            {
                // Copying the loop variable gives each listener its own tab index.
                int captured = i;
                _tabs[i].button.onClick.AddListener(() => ShowTab(captured));
            }
        }

        private void ShowTab(int index)
        {
            // Only the panel at index is shown; an index outside the array hides them all.
            for (int i = 0; i < _tabs.Length; i++)
                _tabs[i].panel.SetActive(i == index);
        }

        // ─── Controls ─────────────────────────────────────────

        private void BindControls()
        {
            BindSlider(_master, v => SettingsManager.Instance?.SetMaster(v), percent: true);
            BindSlider(_music, v => SettingsManager.Instance?.SetMusicVolume(v), percent: true);
            BindSlider(_sfx, v => SettingsManager.Instance?.SetSFXVolume(v), percent: true);
            BindSlider(_sensX, v => SettingsManager.Instance?.SetSensitivityX(v), percent: false);
            BindSlider(_sensY, v => SettingsManager.Instance?.SetSensitivityY(v), percent: false);

            _leftButton.onClick.AddListener(() => ShiftResolution(-1));
            _rightButton.onClick.AddListener(() => ShiftResolution(+1));
            _fpsLeftButton.onClick.AddListener(() => ShiftFrameRate(-1));
            _fpsRightButton.onClick.AddListener(() => ShiftFrameRate(+1));
            _vsyncToggle.onValueChanged.AddListener(ApplyVSync);
        }

        private void BindSlider(SliderEntry e, System.Action<float> onChanged, bool percent)
        {
            e.slider.onValueChanged.AddListener(v =>
            {
                onChanged(v);
                // The label follows the slider even when SettingsManager.Instance is missing and
                // the setter is skipped.
                e.label.text = FormatValue(v, percent);
            });
        }

        private void LoadSettings()
        {
            if (SettingsManager.Instance == null) return;
            GameSettings s = SettingsManager.Instance.Settings;

            SetSlider(_master, s.Master, percent: true);
            SetSlider(_music, s.MusicVolume, percent: true);
            SetSlider(_sfx, s.SFXVolume, percent: true);
            SetSlider(_sensX, s.SensitivityX, percent: false);
            SetSlider(_sensY, s.SensitivityY, percent: false);
            // The toggle reflects the live QualitySettings value, not the GameSettings field.
            _vsyncToggle.SetIsOnWithoutNotify(QualitySettings.vSyncCount > 0);
        }

        private void SetSlider(SliderEntry e, float value, bool percent)
        {
            e.slider.SetValueWithoutNotify(value);
            e.label.text = FormatValue(value, percent);
        }

        /// <summary>
        /// Example: 0.754 as a percent shows 75%, and a sensitivity of 50.4 shows 50.
        /// </summary>
        private static string FormatValue(float v, bool percent) =>
            percent ? $"{Mathf.RoundToInt(v * 100f)}%" : $"{Mathf.RoundToInt(v)}";

        // ─── Resolution ───────────────────────────────────────

        private void InitResolutions()
        {
            _resolutions = new Resolution[]
            {
                new() { width = 1280, height = 720 },
                new() { width = 1600, height = 900 },
                new() { width = 1920, height = 1080 },
                new() { width = 2560, height = 1440 },
                new() { width = 3840, height = 2160 },
            };

            // The last entry matching the current screen size is picked; with no match
            // FindLastIndex gives -1 and Max turns it into 0, the 1280×720 entry.
            _resolutionIndex = Mathf.Max(0, System.Array.FindLastIndex(_resolutions,
                r => r.width == Screen.currentResolution.width &&
                     r.height == Screen.currentResolution.height));

            for (int i = 0; i < _resolutionIndex; i++)
                Debug.Log(_resolutions[i]);
            
            RefreshResolutionUI();
        }

        private void ShiftResolution(int dir)
        {
            // Example: at index 4, the right arrow keeps 4, and RefreshResolutionUI has already
            // disabled that button.
            _resolutionIndex = Mathf.Clamp(_resolutionIndex + dir, 0, _resolutions.Length - 1);
            RefreshResolutionUI();
            ApplyResolution();
        }

        private void RefreshResolutionUI()
        {
            Resolution r = _resolutions[_resolutionIndex];

            _resolutionLabel.text = $"{r.width} × {r.height}";
            _leftButton.interactable = _resolutionIndex > 0;
            _rightButton.interactable = _resolutionIndex < _resolutions.Length - 1;
        }

        private void ApplyResolution()
        {
            Resolution r = _resolutions[_resolutionIndex];
            // The current full-screen mode is kept; only the size changes.
            Screen.SetResolution(r.width, r.height, Screen.fullScreenMode);
        }

        // ─── Frame Rate ───────────────────────────────────────

        private void InitFrameRate()
        {
            // A negative target, such as Unity's default of -1, is treated as 60.
            int current = Application.targetFrameRate < 0 ? 60 : Application.targetFrameRate;

            // Ищем ближайший вариант из массива
            int bestIdx = System.Array.IndexOf(FrameRates,
                System.Linq.Enumerable.First(
                    System.Linq.Enumerable.OrderBy(FrameRates, f => Mathf.Abs(f - current))));

            // The nearest rate wins and, as OrderBy is stable, a tie goes to the earlier, lower
            // entry. Example: 100 gives distances 70, 40 and 44, so 60; 102 ties 60 and 144 at 42
            // and picks 60.
            _fpsIndex = Mathf.Max(0, bestIdx);
            RefreshFpsUI();
        }

        private void ShiftFrameRate(int dir)
        {
            _fpsIndex = Mathf.Clamp(_fpsIndex + dir, 0, FrameRates.Length - 1);
            RefreshFpsUI();
            ApplyFrameRate();
        }

        private void RefreshFpsUI()
        {
            _fpsLabel.text = $"{FrameRates[_fpsIndex]} FPS";
            _fpsLeftButton.interactable = _fpsIndex > 0;
            _fpsRightButton.interactable = _fpsIndex < FrameRates.Length - 1;
        }

        private void ApplyFrameRate()
        {
            Application.targetFrameRate = FrameRates[_fpsIndex];
        }

        // ─── VSync ────────────────────────────────────────────

        private void ApplyVSync(bool enabled)
        {
            SettingsManager.Instance?.SetVSync(enabled);
            // On standalone platforms Unity ignores targetFrameRate while VSync is on, so both
            // arrows are disabled; with it off, each arrow is enabled only if it can still move.
            _fpsLeftButton.interactable = !enabled;
            _fpsRightButton.interactable = !enabled && _fpsIndex < FrameRates.Length - 1;
            _fpsLeftButton.interactable = !enabled && _fpsIndex > 0;
        }

        // ─── Public API ───────────────────────────────────────

        public void Open() => gameObject.SetActive(true);

        public void Close() => gameObject.SetActive(false);

        // ─── Structs ──────────────────────────────────────────

        [System.Serializable]
        private struct SliderEntry
        {
            /// <summary>
            /// Slider paired with the label that shows its formatted value.
            /// </summary>
            public Slider slider;
            public TMP_Text label;
        }

        [System.Serializable]
        private struct TabEntry
        {
            /// <summary>
            /// Button that opens the tab, and the panel it shows.
            /// </summary>
            public Button button;
            public GameObject panel;
        }
    }
}
