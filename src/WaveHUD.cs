/*
 * Shows the level's wave progress: a name banner at each wave start, a horizontal bar with one dot
 * per wave, and a notice when a chest appears. Once LevelManager.Instance exists, a coroutine
 * subscribes to its events and builds the dots a couple of frames later, after layout has sized
 * the container. The bar is split into equal segments, one per wave. OnWaveStarted picks the
 * current segment, OnWaveAllEnemiesSpawned supplies the enemy count, and each death moves the fill
 * through the segment by the share of enemies killed. Banners fade and slide in, hold, then fade
 * and slide out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace TheRebirthKnight
{
    public class WaveHUD : MonoBehaviour
    {
        // ─── Инспектор ───────────────────────────────────────────

        [Header("── Название волны ──")]
        [SerializeField] private CanvasGroup _waveNameGroup;
        [SerializeField] private TMP_Text    _waveTitleText;
        [SerializeField] private TMP_Text    _waveNameText;
        [Header("Анимация плашки")]
        [SerializeField] private float   _waveNameHoldDuration = 1.6f;
        [SerializeField] private float   _nameShowFadeDuration = 0.35f;
        [SerializeField] private float   _nameHideFadeDuration = 0.35f;
        /// <summary>
        /// The banner starts this far from its placed position and leaves by the same amount past
        /// it. With (0, -30) it rises from 30 units below, then exits 30 units above.
        /// </summary>
        [SerializeField] private Vector2 _nameSlideOffset      = new Vector2(0f, -30f);

        [Header("── Прогресс-бар ──")]
        [Tooltip("Image с Type=Filled, FillMethod=Horizontal, Origin=Left")]
        [SerializeField] private Image _barFill;
        [Tooltip("RectTransform той же ширины, что фоновая полоса — сюда кладутся точки")]
        [SerializeField] private RectTransform _dotsContainer;
        [Header("Точки")]
        [SerializeField] private Sprite _dotSprite;
        [SerializeField] private Sprite _bossSprite;
        [SerializeField] private float _dotSize      = 28f;
        [SerializeField] private float _dotBossSize  = 40f;
        [SerializeField] private TMP_FontAsset _labelFont;

        [Header("Цвета")]
        [SerializeField] private Color _dotInactiveColor  = new Color(0.35f, 0.35f, 0.35f, 1f);
        [SerializeField] private Color _dotActiveColor    = new Color(1f,    0.82f, 0.20f, 1f);
        [SerializeField] private Color _dotCompletedColor = new Color(0.25f, 0.80f, 0.30f, 1f);
        [SerializeField] private Color _fillNormalColor   = new Color(1f,    0.82f, 0.20f, 1f);
        [SerializeField] private Color _fillCompletedColor= new Color(0.25f, 0.80f, 0.30f, 1f);
        [Header("Анимация заполнения")]
        [SerializeField] private float _fillSpeed = 1.5f;

        [Header("── Уведомление о сундуке ──")]
        [SerializeField] private CanvasGroup _chestNotifGroup;
        [SerializeField] private TMP_Text    _chestNotifText;
        [Tooltip("Сколько секунд держать уведомление")]
        [SerializeField] private float   _chestNotifDuration = 4f;
        /// <summary>
        /// The chest notice follows the same scheme: it arrives from 60 units to the right and
        /// leaves 60 units to the left of its placed position.
        /// </summary>
        [SerializeField] private Vector2 _chestNotifSlide    = new Vector2(60f, 0f);

        // ─── Внутреннее состояние ────────────────────────────────

        private int   _totalWaves;
        private int   _completedWaves;
        private int   _currentWaveIndex;
        /// <summary>
        /// Stays 0 from a wave's start until the spawn total arrives, which makes OnEnemyDied
        /// ignore any deaths in between.
        /// </summary>
        private int   _waveTotalEnemies;
        /// <summary>
        /// Fill amounts that bound the current wave's segment of the bar, set in OnWaveStarted.
        /// </summary>
        private float _waveStartFill;
        private float _waveEndFill;

        private readonly List<Image>   _dots   = new List<Image>();
        /// <summary>
        /// Runs parallel to _dots by index; the boss entry is null because the boss has no label.
        /// </summary>
        private readonly List<TMP_Text> _labels = new List<TMP_Text>();
        private Coroutine _fillCoroutine;
        private Coroutine _nameCoroutine;
        private Coroutine _chestCoroutine;
        /// <summary>
        /// Anchored positions recorded in Awake, so every slide animation returns the groups to
        /// where they were placed.
        /// </summary>
        private Vector2   _nameOrigin;

        private Vector2 _chestNotifOrigin;
        // ─── Unity lifecycle ─────────────────────────────────────

        private void Awake()
        {
            // Both groups start hidden and non-blocking, and their placed positions become the
            // slide origins.
            InitGroup(_waveNameGroup,  ref _nameOrigin);
            InitGroup(_chestNotifGroup, ref _chestNotifOrigin);

            if (_barFill != null)
            {
                _barFill.type       = Image.Type.Filled;
                _barFill.fillMethod = Image.FillMethod.Horizontal;
                // Forces a left-to-right fill so that fillAmount 0 to 1 maps onto the bar's width,
                // whatever the Image's Inspector settings are.
                _barFill.fillOrigin = (int)Image.OriginHorizontal.Left;
                _barFill.fillAmount = 0f;
                _barFill.color      = _fillNormalColor;
            }
        }

        private void Start()
        {
            // Если LevelManager ещё не готов — ждём его появления
            StartCoroutine(SubscribeWhenReady());
        }

        private void OnDestroy()
        {
            // If LevelManager is already gone, there is nothing left to unsubscribe from.
            var lm = LevelManager.Instance;
            if (lm == null) return;
            lm.OnLevelStarted     -= OnLevelStarted;
            lm.OnWaveNameShow     -= OnWaveNameShow;
            lm.OnWaveStarted      -= OnWaveStarted;
            lm.OnWaveAllEnemiesSpawned -= OnWaveAllEnemiesSpawned;
            lm.OnEnemyDied        -= OnEnemyDied;
            lm.OnWaveCompleted    -= OnWaveCompleted;
            lm.OnChestSpawned     -= OnChestSpawned;
        }

        // ─── Подписка ────────────────────────────────────────────

        private IEnumerator SubscribeWhenReady()
        {
            // Ждём пока LevelManager.Instance не инициализируется
            yield return new WaitUntil(() => LevelManager.Instance != null);

            // Reached only after WaitUntil has seen an instance. It re-checks once per frame, so
            // LevelManager may appear after this Start.
            var lm = LevelManager.Instance;
            lm.OnLevelStarted     += OnLevelStarted;
            lm.OnWaveNameShow     += OnWaveNameShow;
            lm.OnWaveStarted      += OnWaveStarted;
            lm.OnWaveAllEnemiesSpawned += OnWaveAllEnemiesSpawned;
            lm.OnEnemyDied        += OnEnemyDied;
            lm.OnWaveCompleted    += OnWaveCompleted;
            lm.OnChestSpawned     += OnChestSpawned;

            // The dot count is read once here, and BuildDotsNextFrame builds from this value.
            _totalWaves = lm.TotalWaves;

            if (_barFill != null) _barFill.fillAmount = 0f;

            // Очищаем старые точки
            foreach (Transform child in _dotsContainer)
                Destroy(child.gameObject);
            // Destroy is deferred to the end of the frame, so the old dots are still children at
            // this point. The lists are emptied at once, and the build waits frames before adding
            // new ones.
            _dots.Clear();
            _labels.Clear();

            if (_totalWaves > 0)
            {
                StartCoroutine(BuildDotsNextFrame());
            }
            else
            {
                Debug.LogError("[WaveHUD] TotalWaves = 0 — нет волн в LevelSO!");
            }
        }

        private void OnLevelStarted()
        {
            // A new level resets the bar and recolours every dot and label as inactive, but keeps
            // the dots already built.
            _completedWaves = 0;
            _waveStartFill  = 0f;
            _waveEndFill    = 0f;
            if (_barFill != null)
            {
                _barFill.fillAmount = 0f;
                _barFill.color      = _fillNormalColor;
            }
            for (int i = 0; i < _dots.Count; i++)
            {
                _dots[i].color    = _dotInactiveColor;
                // The boss label slot is null, hence the check.
                if (i < _labels.Count && _labels[i] != null)
                    _labels[i].color  = _dotInactiveColor;
            }
        }

        // ─── Точки ───────────────────────────────────────────────

        private void BuildDots()
        {
            if (_dotsContainer == null) return;

            foreach (Transform child in _dotsContainer)
                Destroy(child.gameObject);
            _dots.Clear();
            _labels.Clear();

            _totalWaves = LevelManager.Instance.TotalWaves;
            if (_totalWaves == 0) return;

            // RectTransform ещё не пересчитал размер в том же кадре — ждём конца кадра
            StartCoroutine(BuildDotsNextFrame());
        }

        private IEnumerator BuildDotsNextFrame()
        {
            // Ждём конца текущего кадра — Unity успевает пересчитать rect после Instantiate
            yield return null;

            if (_dotsContainer == null)
            {
                Debug.LogError("[WaveHUD] _dotsContainer == null в BuildDotsNextFrame");
                yield break;
            }

            // Принудительно пересчитываем layout и ждём ещё один кадр
            Canvas.ForceUpdateCanvases();
            // Forcing the canvas and this container's layout to rebuild, then waiting one more
            // frame, gives rect.width its final value before any positions are computed from it.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_dotsContainer);
            yield return null;

            float barWidth = _dotsContainer.rect.width;

            // A width of 1 or less means the container has no usable size, so no dots are built.
            if (barWidth <= 1f)
            {
                Debug.LogError($"[WaveHUD] DotsContainer width = {barWidth} — контейнер без размера");
                yield break;
            }

            if (_totalWaves <= 0)
            {
                Debug.LogError("[WaveHUD] _totalWaves <= 0 — нет волн для прогресс бара");
                yield break;
            }

            for (int i = 0; i < _totalWaves; i++)
            {
                bool  isBoss = i == _totalWaves - 1;
                // Dots span the full width: t runs from 0 to 1 across the waves, and a single wave
                // sits in the middle at 0.5.
                float t      = _totalWaves > 1
                    ? (float)i / (_totalWaves - 1)
                    : 0.5f;

                // anchoredPosition is measured from the container centre, so x runs from -width/2
                // to +width/2. With width 400 and 5 waves, the dots land at -200, -100, 0, 100 and
                // 200.
                float xPos   = -barWidth * 0.5f + barWidth * t;
                float size   = isBoss ? _dotBossSize : _dotSize;
                // The last dot is the boss. It is larger and uses the boss sprite if one is
                // assigned, otherwise the normal dot sprite.
                Sprite sp    = isBoss && _bossSprite != null ? _bossSprite : _dotSprite;

                var dot = MakeImage($"Dot_{i}", _dotsContainer, sp);
                dot.rectTransform.sizeDelta        = new Vector2(size, size);
                dot.rectTransform.anchoredPosition = new Vector2(xPos, 0f);
                dot.color = _dotInactiveColor;
                _dots.Add(dot);

                // Label только для обычных волн (не босс — у него иконка черепа)
                if (!isBoss)
                {
                    var labelGo = new GameObject(
                        $"Label_{i}",
                        typeof(RectTransform),
                        typeof(TextMeshProUGUI)
                    );
                    // Passing false to SetParent keeps the new RectTransform's local values
                    // instead of preserving its world position.
                    labelGo.transform.SetParent(_dotsContainer, false);

                    var label = labelGo.GetComponent<TMP_Text>();

                    if (label == null)
                    {
                        Debug.LogError("[WaveHUD] TMP_Text не найден на Label GameObject");
                        continue;
                    }

                    label.text      = $"В{i + 1}";
                    label.fontSize  = 13f;
                    label.alignment = TextAlignmentOptions.Center;
                    label.color     = _dotInactiveColor;

                    if (_labelFont != null)
                        label.font = _labelFont;

                    label.rectTransform.sizeDelta        = new Vector2(60f, 20f);
                    // The label sits 14 units below the dot's lower edge, so for a 28-unit dot its
                    // y is -14 - 14 = -28.
                    label.rectTransform.anchoredPosition =
                        new Vector2(xPos, -size * 0.5f - 14f);

                    _labels.Add(label);
                }
                else
                {
                    // A null placeholder keeps _labels aligned with _dots.
                    _labels.Add(null);
                }
            }
        }

        // ─── Событие: название волны ──────────────────────────────

        private void OnWaveNameShow(string waveName, string waveDescription, int index)
        {
            if (_waveNameGroup == null) return;

            if (_waveTitleText != null) _waveTitleText.text = waveDescription;
            if (_waveNameText  != null) _waveNameText.text  = waveName;

            // A banner that is already animating is stopped, so the new one restarts from hidden.
            if (_nameCoroutine != null) StopCoroutine(_nameCoroutine);
            _nameCoroutine = StartCoroutine(AnimateGroup(
                _waveNameGroup,
                _nameOrigin,
                _nameSlideOffset,
                _nameShowFadeDuration,
                _waveNameHoldDuration,
                _nameHideFadeDuration
            ));
        }

        // ─── Событие: волна началась ──────────────────────────────

        private void OnWaveStarted(int index)
        {
            _currentWaveIndex = index;
            _waveTotalEnemies = 0;

            // Расширяем диапазон прогресс-бара на эту волну
            float perWave   = _totalWaves > 0 ? 1f / _totalWaves : 1f;
            // Each wave owns an equal slice of the bar. With 4 waves, index 2 covers fill 0.5 to
            // 0.75.
            _waveStartFill  = index * perWave;
            _waveEndFill    = (index + 1) * perWave;

            // Сброс цвета бара на нормальный (убираем зелёный от прошлой волны)
            if (_barFill != null) _barFill.color = _fillNormalColor;

            // Подсвечиваем текущую точку
            if (index < _dots.Count && _dots[index] != null)
            {
                // Dot highlighting and the pulse happen only when a dot exists for this index.
                _dots[index].color = _dotActiveColor;
                StartCoroutine(PulseDot(index));
            }
        }

        // ─── Событие: спавн завершён, знаем точное количество врагов ──

        private void OnWaveAllEnemiesSpawned(int total)
        {
            _waveTotalEnemies = total;
        }

        // ─── Событие: враг умер ──────────────────────────────────

        private void OnEnemyDied(int remaining)
        {
            if (_waveTotalEnemies <= 0) return;

            // Progress within the segment is the share of enemies killed. With 10 enemies and 4
            // remaining, t is 0.6, and in the 0.5 to 0.75 segment the target is 0.65.
            int killed  = _waveTotalEnemies - remaining;
            float t     = Mathf.Clamp01((float)killed / _waveTotalEnemies);
            float target = Mathf.Lerp(_waveStartFill, _waveEndFill, t);
            SetFillTarget(target);
        }

        // ─── Событие: волна завершена ─────────────────────────────

        private void OnWaveCompleted(int index)
        {
            _completedWaves++;
            // Only the last wave counts as the boss, and finishing it turns the whole bar to the
            // completed colour.
            bool isBoss = index == _totalWaves - 1;

            // The index is bounds-checked, so completing a wave that has no dot still increments
            // _completedWaves but colours nothing.
            if (_dots != null && index >= 0 && index < _dots.Count && _dots[index] != null)
                _dots[index].color = _dotCompletedColor;

            if (isBoss && _barFill != null)
                _barFill.color = _fillCompletedColor;
        }

        // ─── Событие: сундук ─────────────────────────────────────

        private void OnChestSpawned(GameObject chest)
        {
            if (_chestNotifGroup == null) return;

            if (_chestNotifText != null)
                _chestNotifText.text = "📦  Сундук появился!\nСобери его чтобы продолжить";

            if (_chestCoroutine != null) StopCoroutine(_chestCoroutine);
            // Uses fixed fades of 0.3 s in and 0.4 s out with a configurable hold; a new chest
            // restarts the notice.
            _chestCoroutine = StartCoroutine(AnimateGroup(
                _chestNotifGroup,
                _chestNotifOrigin,
                _chestNotifSlide,
                fadeIn:  0.3f,
                hold:    _chestNotifDuration,
                fadeOut: 0.4f
            ));
        }

        // ─── Прогресс-бар ────────────────────────────────────────

        private void SetFillTarget(float target, bool snap = false)
        {
            // Only one fill animation runs at a time. A new target stops the previous one mid-way,
            // and the new one continues from the current fillAmount.
            if (_fillCoroutine != null) StopCoroutine(_fillCoroutine);
            // With snap, the fill jumps straight to the target and no animation is started.
            if (snap && _barFill != null) { _barFill.fillAmount = target; return; }
            _fillCoroutine = StartCoroutine(AnimateFill(target));
        }

        private IEnumerator AnimateFill(float target)
        {
            if (_barFill == null) yield break;
            // MoveTowards advances at _fillSpeed per second of scaled time. At 1.5, a full bar
            // takes about 0.67 s and a 0.25 segment about 0.17 s. With timeScale 0, the fill does
            // not move.
            while (Mathf.Abs(_barFill.fillAmount - target) > 0.001f)
            {
                _barFill.fillAmount = Mathf.MoveTowards(
                    _barFill.fillAmount, target, Time.deltaTime * _fillSpeed);
                yield return null;
            }
            // The loop stops within 0.001 of the target, so the exact target is set last.
            _barFill.fillAmount = target;
        }

        // ─── Кружок-вспышка ──────────────────────────────────────

        private IEnumerator PulseDot(int i)
        {
            if (i >= _dots.Count) yield break;
            var rt   = _dots[i].rectTransform;
            var orig = rt.sizeDelta;
            // The dot grows to 1.4 times its size over 0.2 s and shrinks back over 0.2 s, so a
            // 28-unit dot peaks at 39.2.
            var big  = orig * 1.4f;

            float t = 0f;
            while (t < 0.2f) { t += Time.deltaTime; rt.sizeDelta = Vector2.Lerp(orig, big, t / 0.2f); yield return null; }
            t = 0f;
            while (t < 0.2f) { t += Time.deltaTime; rt.sizeDelta = Vector2.Lerp(big, orig, t / 0.2f); yield return null; }
            rt.sizeDelta = orig;
        }

        // ─── Анимация CanvasGroup (появление + скольжение) ───────

        private IEnumerator AnimateGroup(
            CanvasGroup group,
            Vector2 origin,
            Vector2 slide,
            float fadeIn, float hold, float fadeOut)
        {
            // The group must sit on a UI object, since its transform is cast to RectTransform.
            var rect = (RectTransform)group.transform;

            // Начальное состояние
            group.alpha          = 0f;
            group.blocksRaycasts = false;
            rect.anchoredPosition = origin + slide;

            // Появление
            yield return StartCoroutine(TweenGroup(group, rect,
                0f, 1f,
                origin + slide, origin,
                fadeIn));

            // Держим
            yield return new WaitForSeconds(hold);

            // Исчезновение
            yield return StartCoroutine(TweenGroup(group, rect,
                1f, 0f,
                origin, origin - slide,
                fadeOut));
        }

        private IEnumerator TweenGroup(
            CanvasGroup group, RectTransform rect,
            float a0, float a1, Vector2 p0, Vector2 p1,
            float dur)
        {
            float t = 0f;
            while (t < dur)
            {
                t += Time.deltaTime;
                // SmoothStep eases both ends of the tween, and the clamp keeps the last frame from
                // overshooting when t passes dur.
                float m = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t / dur));
                group.alpha          = Mathf.Lerp(a0, a1, m);
                rect.anchoredPosition = Vector2.Lerp(p0, p1, m);
                // The group blocks raycasts only while it is visibly above 1% alpha, so a hidden
                // notice does not catch clicks.
                group.blocksRaycasts  = group.alpha > 0.01f;
                yield return null;
            }
            // End values are set exactly after the loop, and a duration of 0 skips the loop and
            // jumps straight to them.
            group.alpha          = a1;
            rect.anchoredPosition = p1;
            group.blocksRaycasts  = a1 > 0.01f;
        }

        // ─── Утилиты ─────────────────────────────────────────────

        private void InitGroup(CanvasGroup group, ref Vector2 origin)
        {
            if (group == null) return;
            origin                = ((RectTransform)group.transform).anchoredPosition;
            group.alpha           = 0f;
            group.blocksRaycasts  = false;
        }

        private Image MakeImage(string goName, RectTransform parent, Sprite sprite)
        {
            var go  = new GameObject(goName, typeof(RectTransform), typeof(Image));
            go.transform.SetParent(parent, false);
            var img = go.GetComponent<Image>();
            img.sprite = sprite;
            // Centre anchors and a centre pivot make anchoredPosition an offset from the container
            // centre, which the dot x positions assume.
            img.rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
            img.rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            img.rectTransform.pivot     = new Vector2(0.5f, 0.5f);
            return img;
        }
    }
}
