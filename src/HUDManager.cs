/*
 * Drives the on-screen HUD by turning gameplay events into UI updates: text labels, tweened fill
 * bars, alpha fades, a queue of item cards, an heir progress panel and a pausing heir intro
 * screen. Awake makes the first instance the singleton, and Start then caches
 * PlayerManager.Instance, subscribes to its events, resets the heir panel and indicators, and
 * draws the current character. Static event buses are subscribed in OnEnable and released in
 * OnDisable. PlayerManager events are held from Start until OnDestroy. Pausing goes through a
 * shared counter, so only the first push stops time and only the last pop restores it.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TheRebirthKnight
{
    /// <summary>
    /// Управляет отображением всего HUD — HP, броня, монеты, выносливость, персонаж, патроны, hit marker, виньетка урона, карточки улучшений.
    /// Подключён через публичный Instance (singleton).
    /// </summary>
    public class HUDManager : MonoBehaviour
    {
        /// <summary>
        /// Set by the first instance to wake; any later HUDManager destroys its whole GameObject in
        /// Awake.
        /// </summary>
        public static HUDManager Instance { get; private set; }

        /// <summary>
        /// Seconds of scaled time, so while time is paused the marker stays visible until time
        /// resumes.
        /// </summary>
        [SerializeField] private float _hitMarkerDuration = 0.1f;
        /// <summary>
        /// Fade length in seconds; with 0.5 and a max alpha of 0.5, the damage vignette is at about
        /// 0.25 alpha after 0.25 s.
        /// </summary>
        [SerializeField] private float _vignetteFadeDuration = 0.5f;
        [SerializeField] private float _vignetteMaxAlpha = 0.5f;
        [SerializeField] private float _healVignetteFadeDuration = 0.4f;
        [SerializeField] private float _healVignetteMaxAlpha = 0.4f;

        /// <summary>
        /// Cap on visible cards; with 6, adding a seventh destroys the oldest first.
        /// </summary>
        [SerializeField] private int _maxCards = 6;
        /// <summary>
        /// Ordered oldest first, so index 0 is the card removed when the cap is reached.
        /// </summary>
        private readonly List<GameObject> _cards = new();

        [Header("HP")]
        [SerializeField] private TextMeshProUGUI _hpText;
        [SerializeField] private Image _hpFill;

        [Header("Броня")]
        [SerializeField] private TextMeshProUGUI _armorText;
        [SerializeField] private Image _armorFill;
        [SerializeField] private GameObject _armorPanel;

        [Header("Выносливость")]
        [SerializeField] private Image _staminaFill;
        [SerializeField] private CanvasGroup _staminaGroup;

        [Header("Монеты / Счёт")]
        [SerializeField] private TextMeshProUGUI _coinsText;
        [SerializeField] private TextMeshProUGUI _scoreText;
        
        [Header("Персонаж")]
        [SerializeField] private Image _characterIcon;
        [SerializeField] private TextMeshProUGUI _characterNameText;

        [Header("Прогресс наследника")]
        [SerializeField] private Image _heirProgressFill;
        [SerializeField] private TextMeshProUGUI _heirProgressText;
        [SerializeField] private GameObject _heirStatusPanel;
        [SerializeField] private Image _heirStatusIcon;
        [SerializeField] private TextMeshProUGUI _heirStatusText;

        [Header("Экран наследника")]
        [SerializeField] private GameObject _heirScreen;
        [SerializeField] private Image _heirScreenPortrait;
        [SerializeField] private TextMeshProUGUI _heirScreenName;
        [SerializeField] private TextMeshProUGUI _heirScreenGeneration;
        [SerializeField] private TextMeshProUGUI _heirScreenDesc;
        [SerializeField] private TextMeshProUGUI _heirScreenStats;

        [Header("Патроны")]
        [SerializeField] private TextMeshProUGUI _ammoText;
        [SerializeField] private GameObject _reloadingIcon;

        [Header("Hit Marker")]
        [SerializeField] private Image _hitMarker;

        [Header("Виньетка урона")]
        [SerializeField] private Image _damageVignette;

        [Header("Виньетка лечения")]
        [SerializeField] private Image _healVignette;

        [Header("Карточки предметов")]
        [SerializeField] private Transform _cardContainer;
        [SerializeField] private GameObject _cardPrefab;

        /// <summary>
        /// Cached in Start so OnDestroy can unsubscribe from the same object, and left null if
        /// Start never ran.
        /// </summary>
        private PlayerManager _playerManager;
        /// <summary>
        /// Handles kept so that restarting an effect stops the run already in progress.
        /// </summary>
        private Coroutine _hitMarkerCoroutine;
        private Coroutine _vignetteCoroutine;
        private Coroutine _staminaHideCoroutine;
        private Coroutine _healVignetteCoroutine;

        /// <summary>
        /// Nesting depth of pause requests from the heir screen and the merchant handler.
        /// </summary>
        private int _pauseCount;

        private void Awake()
        {
            // A second HUD destroys itself before Instance is touched, so the first one stays
            // registered.
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
        }

        private void Start()
        {
            // Start runs after every Awake in the scene, and everything below needs
            // PlayerManager.Instance to be set by then.
            _playerManager = PlayerManager.Instance;

            // Subscribed here rather than in OnEnable, so these stay active while the HUD is
            // disabled and are removed only in OnDestroy.
            _playerManager.OnScoreChanged += UpdateScore;
            _playerManager.OnCoinsChanged += UpdateCoins;
            _playerManager.OnHeirUnlocked += OnHeirUnlocked;
            _playerManager.OnHeirActivated += OnHeirActivated;
            
            // Runs before UpdateAll so that UpdateScore overwrites the zeroed progress with the
            // real score.
            InitHeirPanel();
            _heirScreen?.SetActive(false);

            // Reload icon, hit marker and both vignettes start hidden until their events arrive.
            _reloadingIcon?.SetActive(false);
            SetImageAlpha(_hitMarker, 0f);
            SetImageAlpha(_damageVignette, 0f);
            SetImageAlpha(_healVignette, 0f);

            UpdateAll(_playerManager.Current);
        }

        private void OnEnable()
        {
            // Bus handlers run only while the HUD is enabled; OnDisable removes the same set.
            EnemyEventBus.OnEnemyDamaged += HandleEnemyDamaged;
            PlayerEventBus.OnHealthChanged += HandleHealthChanged;
            PlayerEventBus.OnArmorChanged += HandleArmorChanged;
            PlayerEventBus.OnStaminaChanged += HandleStaminaChanged;
            PlayerEventBus.OnCharacterChanged += HandleCharacterChanged;
            WeaponEventBus.OnAmmoChanged += HandleAmmoChanged;
            EventUpgrade.OnCardApplied += HandleCardApplied;
            EventShop.OnShopClosed += HandleShopClosed;
        }

        private void OnDisable()
        {
            EnemyEventBus.OnEnemyDamaged -= HandleEnemyDamaged;
            PlayerEventBus.OnHealthChanged -= HandleHealthChanged;
            PlayerEventBus.OnArmorChanged -= HandleArmorChanged;
            PlayerEventBus.OnStaminaChanged -= HandleStaminaChanged;
            PlayerEventBus.OnCharacterChanged -= HandleCharacterChanged;
            WeaponEventBus.OnAmmoChanged -= HandleAmmoChanged;
            EventUpgrade.OnCardApplied -= HandleCardApplied;
            EventShop.OnShopClosed -= HandleShopClosed;
        }

        private void OnDestroy()
        {
            // A duplicate destroyed in Awake never reached Start, so it has nothing to
            // unsubscribe.
            if (_playerManager == null) return;
            _playerManager.OnScoreChanged -= UpdateScore;
            _playerManager.OnCoinsChanged -= UpdateCoins;
            _playerManager.OnHeirUnlocked -= OnHeirUnlocked;
            _playerManager.OnHeirActivated -= OnHeirActivated;
        }
        
        // ==========================
        // Инициализация
        // ==========================

        public void UpdateAll(CharacterRuntimeData data)
        {
            // Null data is ignored, leaving every widget as it was.
            if (data == null) return;
            UpdateHealth(data.currentHealth, data.maxHealth);
            UpdateArmor(data.currentArmor, data.armor);
            UpdateCoins(data.coins);
            UpdateScore(data.score);
            UpdateCharacterVisuals(data.Source);

            // Snaps the stamina bar visible only when stamina is not full, with no tween, unlike
            // the fades in HandleStaminaChanged.
            if (_staminaGroup != null)
                _staminaGroup.alpha = data.currentStamina < data.maxStamina ? 1f : 0f;
        }

        public void UpdateHealth(float current, float max)
        {
            // Values are rounded up, so 12.3 of 50 shows "13 / 50"; the fill tweens to 0.246 over
            // 0.3 s.
            if (_hpText != null) _hpText.text = $"{Mathf.CeilToInt(current)} / {Mathf.CeilToInt(max)}";
            // The max check avoids dividing by zero, though the text is still written.
            if (max > 0 && _hpFill != null)
                _hpFill.DOFillAmount(current / max, 0.3f).SetEase(Ease.OutQuad);
        }

        public void UpdateArmor(float current, float max)
        {
            // A max of 0 means no armor: the panel is hidden and the division below is never
            // reached.
            bool hasArmor = max > 0;
            _armorPanel?.SetActive(hasArmor);
            if (!hasArmor) return;
            if (_armorText != null) _armorText.text = $"{Mathf.CeilToInt(current)} / {Mathf.CeilToInt(max)}";
            if (_armorFill != null) _armorFill.DOFillAmount(current / max, 0.3f).SetEase(Ease.OutQuad);
        }
        
        public void ShowDamageVignette()
        {
            // A new hit restarts the fade from full alpha rather than stacking a second fade.
            if (_vignetteCoroutine != null) StopCoroutine(_vignetteCoroutine);
            _vignetteCoroutine = StartCoroutine(FadeVignette());
        }

        public void ShowHealVignette()
        {
            // With no heal image there is nothing to fade, so no coroutine is started.
            if (_healVignette == null) return;
            if (_healVignetteCoroutine != null) StopCoroutine(_healVignetteCoroutine);
            _healVignetteCoroutine = StartCoroutine(FadeHealVignette());
        }

        private void HandleHealthChanged(float cur, float max, bool healed)
        {
            UpdateHealth(cur, max);
            // Every health change shows exactly one vignette: heal when flagged, damage otherwise.
            if (healed) ShowHealVignette();
            else ShowDamageVignette();
        }

        private void HandleArmorChanged(float current, float max) => UpdateArmor(current, max);

        private void UpdateCoins(int coins)
        {
            if (_coinsText != null) _coinsText.text = coins.ToString();
        }

        private void UpdateScore(int score)
        {
            if (_scoreText != null) _scoreText.text = $"Score: {score}";
            // Once the heir is unlocked, the progress panel keeps what OnHeirUnlocked wrote.
            if (PlayerManager.Instance.HeirUnlocked) return;

            int threshold = PlayerManager.Instance.ScoreThreshold;
            if (_heirProgressFill != null)
                _heirProgressFill.fillAmount = Mathf.Clamp01((float)score / threshold);
            if (_heirProgressText != null)
                _heirProgressText.text = $"{score} / {threshold}";
        }

        private void UpdateCharacterVisuals(CharacterStatsSO so)
        {
            if (so == null) return;
            if (_characterIcon != null)
            {
                _characterIcon.sprite = so.icon;
                // The Image is disabled when there is no sprite, because Unity draws a plain
                // rectangle for a null sprite.
                _characterIcon.enabled = so.icon != null;
            }

            if (_characterNameText != null) _characterNameText.text = so.characterName;
        }

        private void HandleCharacterChanged(CharacterRuntimeData d) => UpdateAll(d);
        
        private void InitHeirPanel()
        {
            // No next heir means there is nothing to track, so the whole status panel is hidden.
            CharacterStatsSO heir = _playerManager.NextHeirSource;
            if (heir == null)
            {
                _heirStatusPanel?.SetActive(false);
                return;
            }

            _heirStatusPanel?.SetActive(true);

            if (_heirStatusIcon != null)
            {
                _heirStatusIcon.sprite = heir.icon;
                _heirStatusIcon.enabled = heir.icon != null;
                // Dimmed to 0.4 while locked; OnHeirUnlocked raises it to 1.
                SetImageAlpha(_heirStatusIcon, 0.4f);
            }

            if (_heirStatusText != null) _heirStatusText.text = heir.characterName;
            if (_heirProgressFill != null) _heirProgressFill.fillAmount = 0f;
            if (_heirProgressText != null) _heirProgressText.text = $"0 / {PlayerManager.Instance.ScoreThreshold}";
        }

        private void OnHeirUnlocked(CharacterRuntimeData heir)
        {
            if (_heirStatusIcon != null)
            {
                // Reads the sprite from the runtime data's Source, so Source must be set when this
                // event fires.
                _heirStatusIcon.sprite = heir.Source.icon;
                _heirStatusIcon.enabled = heir.Source.icon != null;
                SetImageAlpha(_heirStatusIcon, 1f);
            }

            // Uses the runtime data's name with a prefix, while InitHeirPanel shows the source
            // asset's name.
            if (_heirStatusText != null) _heirStatusText.text = $"⚔ {heir.characterName}";
            if (_heirProgressFill != null) _heirProgressFill.fillAmount = 1f;
            if (_heirProgressText != null) _heirProgressText.text = "Готов!";
        }

        /// <summary>
        /// Order matters, as in Start: reset the panel to the following heir (it hides if there is
        /// none), then show the new character's stats, whose UpdateScore writes the carried score
        /// into the panel, then open the paused intro screen.
        /// </summary>
        private void OnHeirActivated(CharacterRuntimeData heir)
        {
            InitHeirPanel();
            UpdateAll(heir);
            OpenHeirScreen(heir);
        }

        private void OpenHeirScreen(CharacterRuntimeData heir)
        {
            // Returning before PushPause means a pause is only taken when the screen that later
            // calls PopPause is actually shown, which an inactive HUD can't do.
            if (_heirScreen == null || !gameObject.activeInHierarchy) return;

            // The pause is taken before the screen appears; CloseHeirScreen releases it.
            PushPause();
            _heirScreen.SetActive(true);

            CharacterStatsSO src = heir.Source;
            if (_heirScreenPortrait != null)
            {
                _heirScreenPortrait.sprite = src.portrait;
                _heirScreenPortrait.enabled = src.portrait != null;
            }

            if (_heirScreenName != null) _heirScreenName.text = src.characterName;
            if (_heirScreenGeneration != null) _heirScreenGeneration.text = $"Поколение {heir.generation}";
            if (_heirScreenDesc != null) _heirScreenDesc.text = src.description;
            if (_heirScreenStats != null)
                _heirScreenStats.text =
                    $"Health: {src.maxHealth}  Armor: {src.armor}  Damage: {src.damage}  Speed: {src.moveSpeed}";

            // The screen closes itself through input; while it is open, the HUD's pause count
            // stays raised.
            StartCoroutine(WaitForAnyKey());
        }

        private void CloseHeirScreen()
        {
            _heirScreen?.SetActive(false);
            PopPause();
        }

        private IEnumerator WaitForAnyKey()
        {
            // Realtime wait, because time is paused; the 1 s delay keeps a key pressed during play
            // from dismissing the screen at once.
            yield return new WaitForSecondsRealtime(1f);
            // anyKeyDown is true only on the frame a key goes down, so a held key does not count.
            yield return new WaitUntil(() => Input.anyKeyDown);
            // Closing pops the pause that OpenHeirScreen pushed.
            CloseHeirScreen();
        }

        public void AddItemCard(Sprite icon, string itemName)
        {
            // Without a container or prefab, no card is made and nothing is tracked.
            if (_cardContainer == null || _cardPrefab == null) return;

            // Eviction happens before instantiating, so the list never holds more than _maxCards.
            if (_cards.Count >= _maxCards) RemoveOldestCard();

            GameObject card = Instantiate(_cardPrefab, _cardContainer);
            _cards.Add(card);

            // Takes the first Image in the card's hierarchy, including the root.
            var image = card.GetComponentInChildren<Image>();
            if (image != null)
            {
                image.sprite = icon;
                image.enabled = icon != null;
            }

            var label = card.GetComponentInChildren<TextMeshProUGUI>();
            if (label != null) label.text = itemName;

            // Starts at zero scale and grows to full size with an OutBack overshoot over 0.25 s.
            card.transform.localScale = Vector3.zero;
            card.transform.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutBack);
        }

        private void RemoveOldestCard()
        {
            // Guards the RemoveAt below when there are no cards.
            if (_cards.Count == 0) return;
            var card = _cards[0];
            _cards.RemoveAt(0);
            Destroy(card);
        }

        public void ClearCards()
        {
            // Destroy takes effect at the end of the frame, but the list is cleared now, so the
            // cards are no longer tracked.
            foreach (var card in _cards) Destroy(card);
            _cards.Clear();
        }
        
        private void HandleCardApplied(CardUpgradeSO card, CardField field, CharacterRuntimeData data)
        {
            // Logs the card first, then redraws all stats from the data passed with the event.
            AddItemCard(card.icon, card.cardName);
            UpdateAll(data);
        }
        
        private void HandleShopClosed()
        {
            // Redraws from the current data so changes made while shopping show up.
            var data = PlayerManager.Instance?.Current;
            if (data != null) UpdateAll(data);
        }

        private void HandleMerchantPause(bool paused)
        {
            // Shares the counter with the heir screen, so ending one pause does not resume time
            // while the other still holds it.
            if (paused) PushPause();
            else PopPause();
        }

        private void HandleAmmoChanged(int magazine, int reserve, bool isReloading)
        {
            if (_ammoText != null) _ammoText.text = $"{magazine} / {reserve}";
            // The icon is shown exactly while the reloading flag is true.
            _reloadingIcon?.SetActive(isReloading);
        }
        
        public void ShowHitMarker()
        {
            // Restarting means rapid hits keep the marker up until _hitMarkerDuration after the
            // last hit.
            if (_hitMarkerCoroutine != null) StopCoroutine(_hitMarkerCoroutine);
            _hitMarkerCoroutine = StartCoroutine(FadeHitMarker());
        }

        private void HandleEnemyDamaged(EnemyBase enemy, float damage) => ShowHitMarker();
        
        private void PushPause()
        {
            _pauseCount++;
            // Only the transition from 0 to 1 stops time; after two pushes and one pop, the game
            // is still paused.
            if (_pauseCount == 1) Time.timeScale = 0f;
        }

        private void PopPause()
        {
            // Clamped at zero, so an extra pop never goes negative, though it still sets timeScale
            // back to 1.
            _pauseCount = Mathf.Max(0, _pauseCount - 1);
            if (_pauseCount == 0) Time.timeScale = 1f;
        }
        
        private IEnumerator FadeHitMarker()
        {
            SetImageAlpha(_hitMarker, 1f);
            yield return new WaitForSeconds(_hitMarkerDuration);
            SetImageAlpha(_hitMarker, 0f);
        }

        private IEnumerator FadeVignette()
        {
            SetImageAlpha(_damageVignette, _vignetteMaxAlpha);
            float elapsed = 0f;
            // If the duration is 0 or less, the loop never runs and the alpha drops to 0 in the
            // same frame, so nothing is visible.
            while (elapsed < _vignetteFadeDuration)
            {
                // Uses scaled deltaTime, so the fade freezes while time is paused.
                elapsed += Time.deltaTime;
                SetImageAlpha(_damageVignette, Mathf.Lerp(_vignetteMaxAlpha, 0f, elapsed / _vignetteFadeDuration));
                yield return null;
            }
            // Forces exactly 0 after the loop, since the last lerped step can end slightly above
            // it.
            SetImageAlpha(_damageVignette, 0f);
        }

        private IEnumerator FadeHealVignette()
        {
            // Same fade as the damage vignette, but with its own duration, maximum alpha and
            // coroutine handle.
            SetImageAlpha(_healVignette, _healVignetteMaxAlpha);
            float elapsed = 0f;
            while (elapsed < _healVignetteFadeDuration)
            {
                elapsed += Time.deltaTime;
                SetImageAlpha(_healVignette, Mathf.Lerp(_healVignetteMaxAlpha, 0f, elapsed / _healVignetteFadeDuration));
                yield return null;
            }
            SetImageAlpha(_healVignette, 0f);
        }
        
        private void HandleStaminaChanged(float current, float max)
        {
            // A max of 0 or less is ignored entirely, avoiding the division below.
            if (max <= 0f) return;

            if (_staminaFill != null)
                _staminaFill.DOFillAmount(current / max, 0.15f).SetEase(Ease.OutQuad);

            // At full stamina, the bar is hidden after a delay, and the timer restarts on each
            // full-stamina event.
            if (current >= max)
            {
                if (_staminaHideCoroutine != null) StopCoroutine(_staminaHideCoroutine);
                _staminaHideCoroutine = StartCoroutine(HideStaminaDelayed());
            }
            else
            {
                // Spending stamina cancels any pending hide and fades the bar back in.
                if (_staminaHideCoroutine != null) { StopCoroutine(_staminaHideCoroutine); _staminaHideCoroutine = null; }
                ShowStamina();
            }
        }

        private void ShowStamina()
        {
            if (_staminaGroup == null) return;
            // Kills any fade still running on the group so the two tweens don't fight over alpha.
            _staminaGroup.DOKill();
            _staminaGroup.DOFade(1f, 0.2f).SetEase(Ease.OutQuad);
        }

        private IEnumerator HideStaminaDelayed()
        {
            // Scaled time, so the hide delay does not advance while time is paused.
            yield return new WaitForSeconds(1f);
            if (_staminaGroup != null)
            {
                _staminaGroup.DOKill();
                _staminaGroup.DOFade(0f, 0.3f).SetEase(Ease.OutQuad);
            }
            // Cleared so HandleStaminaChanged does not try to stop a coroutine that has already
            // finished.
            _staminaHideCoroutine = null;
        }

        private static void SetImageAlpha(Image image, float a)
        {
            if (image == null) return;
            // Color is a struct, so the edited copy must be assigned back for the alpha to apply.
            var c = image.color;
            c.a = a;
            image.color = c;
        }
    }
}
