/*
 * Persistent singleton that owns GameSettings. At Awake it loads them from a JSON file and pushes
 * the audio, quality, vsync and fullscreen values to the engine. Each setter changes one field,
 * applies that value, then saves all settings and raises OnSettingsChanged. Look sensitivity goes
 * to whichever CinemachineCamera was set last, whether from the inspector, SetVirtualCamera or
 * PlayerEventBus.OnPlayerStarted.
 */
namespace TheRebirthKnight
{
    using System;
    using System.IO;
    using Unity.Cinemachine;
    using UnityEngine;
    using UnityEngine.Audio;

    public class SettingsManager : MonoBehaviour
    {
        public static SettingsManager Instance { get; private set; }

        /// <summary>
        /// Starts as a default instance, so Settings is never null before Load runs.
        /// </summary>
        public GameSettings Settings { get; private set; } = new GameSettings();
        public event Action<GameSettings> OnSettingsChanged;

        [Header("Audio")]
        [SerializeField] private AudioMixer _audioMixer;

        [Header("Cinemachine")]
        [SerializeField] private CinemachineCamera _virtualCamera;

        /// <summary>
        /// Kept in the per-user writable data folder rather than in the build's assets.
        /// </summary>
        private static string SavePath =>
            Path.Combine(Application.persistentDataPath, "settings.json");

        private void Awake()
        {
            if (Instance != null) { Destroy(gameObject); return; }
            Instance = this;
            DontDestroyOnLoad(gameObject);

            // Load must come before Apply so the loaded values, not the defaults, reach the
            // engine.
            Load();
            Apply();
        }

        private void Start()
        {
            // Apply does not touch the camera, so sensitivity is pushed here to the
            // inspector-assigned camera, if there is one.
            ApplyCinemachineSensitivity();
        }

        private void OnEnable()
        {
            PlayerEventBus.OnPlayerStarted += HandlePlayerStarted;
        }

        private void OnDisable()
        {
            PlayerEventBus.OnPlayerStarted -= HandlePlayerStarted;
        }

        /// <summary>
        /// Volume setters go through AudioManager; without an AudioManager the value is only saved.
        /// </summary>
        public void SetMaster(float value) { Settings.Master = value; AudioManager.Instance?.SetMasterVolume(value); Save(); }
        public void SetMusicVolume(float value) { Settings.MusicVolume = value; AudioManager.Instance?.SetMusicVolume(value); Save(); }
        public void SetSFXVolume(float value) { Settings.SFXVolume = value; AudioManager.Instance?.SetSFXVolume(value); Save(); }

        public void SetSensitivityX(float value) { Settings.SensitivityX = value; ApplyCinemachineSensitivity(); Save(); }
        public void SetSensitivityY(float value) { Settings.SensitivityY = value; ApplyCinemachineSensitivity(); Save(); }

        /// <summary>
        /// The index is stored and saved even when no such resolution exists, and it is applied
        /// only when it is below the resolution count. The current Fullscreen flag is reused.
        /// </summary>
        public void SetResolution(int index)
        {
            Settings.ResolutionIndex = index;
            Resolution[] resolutions = Screen.resolutions;
            if (index < resolutions.Length)
            {
                Resolution res = resolutions[index];
                Screen.SetResolution(res.width, res.height, Settings.Fullscreen);
            }
            Save();
        }

        public void SetQuality(int index) { Settings.QualityIndex = index; QualitySettings.SetQualityLevel(index); Save(); }
        public void SetFullscreen(bool value) { Settings.Fullscreen = value; Screen.fullScreen = value; Save(); }
        /// <summary>
        /// A vSyncCount of 1 syncs to every vertical blank, and 0 turns vsync off.
        /// </summary>
        public void SetVSync(bool value) { Settings.VSync = value; QualitySettings.vSyncCount = value ? 1 : 0; Save(); }

        public void SetVirtualCamera(CinemachineCamera vcam)
        {
            _virtualCamera = vcam;
            ApplyCinemachineSensitivity();
        }

        private void HandlePlayerStarted(CinemachineCamera cam) => SetVirtualCamera(cam);

        /// <summary>
        /// Pushes volumes to the exposed mixer parameters named Master, MusicVolume and SFXVolume
        /// as decibels. Resolution and camera sensitivity are not applied here.
        /// </summary>
        public void Apply()
        {
            _audioMixer?.SetFloat("Master", LinearToDecibel(Settings.Master));
            _audioMixer?.SetFloat("MusicVolume", LinearToDecibel(Settings.MusicVolume));
            _audioMixer?.SetFloat("SFXVolume", LinearToDecibel(Settings.SFXVolume));

            QualitySettings.SetQualityLevel(Settings.QualityIndex);
            QualitySettings.vSyncCount = Settings.VSync ? 1 : 0;
            Screen.fullScreen = Settings.Fullscreen;

            OnSettingsChanged?.Invoke(Settings);
        }

        private void ApplyCinemachineSensitivity()
        {
            if (_virtualCamera == null) return;
            // The axis controller must sit on the camera's own GameObject, or nothing changes.
            if (!_virtualCamera.TryGetComponent(out CinemachineInputAxisController inputController)) return;

            for (int i = 0; i < inputController.Controllers.Count; i++)
            {
                var c = inputController.Controllers[i];
                if (c.Input is CinemachineInputAxisController.Reader reader)
                {
                    // Axes are matched by substrings of their names, and an axis matching neither
                    // keeps its gain.
                    bool isHorizontal = c.Name.Contains("Look X") || c.Name.Contains("Pan");
                    bool isVertical = c.Name.Contains("Look Y") || c.Name.Contains("Tilt");

                    if (isHorizontal) reader.LegacyGain = Settings.SensitivityX;
                    // Vertical gain is negated: a SensitivityY of 2 becomes a gain of -2.
                    if (isVertical) reader.LegacyGain = Settings.SensitivityY * -1f;

                    c.Input = reader;
                    inputController.Controllers[i] = c;
                }
            }
        }

        private void Save()
        {
            // Pretty-printed and written on every setter call, then listeners are told.
            string json = JsonUtility.ToJson(Settings, true);
            File.WriteAllText(SavePath, json);
            OnSettingsChanged?.Invoke(Settings);
        }

        private void Load()
        {
            // With no saved file, the defaults from StreamingAssets are copied into
            // persistentDataPath and then read like a saved file.
            if (!File.Exists(SavePath))
            {
                string defaultSavePath = Path.Combine(Application.streamingAssetsPath, "default_settings.json");
                if (File.Exists(defaultSavePath))
                {
                    // The default file is copied once, and the code below then reads it like a
                    // saved file.
                    File.Copy(defaultSavePath, SavePath);
                }
                else
                {
                    // With no file at all, defaults are kept and nothing is written until a setter
                    // calls Save.
                    Settings = new GameSettings();
                    return;
                }
            }

            string json = File.ReadAllText(SavePath);
            // Reading over a fresh instance means any field missing from the file keeps its
            // GameSettings default.
            Settings = new GameSettings();
            JsonUtility.FromJsonOverwrite(json, Settings);
        }

        // Громкость 0–1 → децибелы для миксера
        private float LinearToDecibel(float value) =>
            value <= 0.0001f ? -80f : Mathf.Log10(value) * 20f;
    }
}
