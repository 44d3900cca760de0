/*
 * UI card for an upgrade, used in a shop, where clicking buys it for coins, or in a chest, where
 * clicking picks it and raises the chest's choice event. A locked variant only rejects clicks and
 * shows a notice. Init or InitLocked must run first: Init fills the visuals from the card and
 * wires the button, and PlayReveal can then run the scale-in and flip animation. OnClick runs the
 * purchase checks, applies the card through UpgradeSystem, and refreshes the HUD, price and
 * button. Animations run as coroutines on unscaled time, so they play even when the time scale is
 * zero, and their handles are kept so a new run can stop the old one.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TheRebirthKnight
{
    public class CardView : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [Header("References")]
        [SerializeField] private CardField _field;
        [SerializeField] private Image iconImage;
        [SerializeField] private Image coverImage;
        [SerializeField] private TextMeshProUGUI nameText;
        [SerializeField] private TextMeshProUGUI priceText;
        [SerializeField] private TextMeshProUGUI rarityText;
        [SerializeField] private TextMeshProUGUI descriptionText;
        [SerializeField] private Button button;

        [Header("Rarity Colors")]
        [SerializeField] private Color colorCommon = new Color(0.8f, 0.8f, 0.8f);
        [SerializeField] private Color colorRare = new Color(0.3f, 0.6f, 1f);
        [SerializeField] private Color colorEpic = new Color(0.7f, 0.3f, 1f);
        [SerializeField] private Color colorLegendary = new Color(1f, 0.7f, 0.1f);

        [Header("Animation")]
        [SerializeField] private float _appearDuration = 0.35f;
        [SerializeField] private float _flipDuration = 0.4f;
        [SerializeField] private Vector3 _targetScale = new Vector3(1.5f, 1.5f, 1.5f);
        [SerializeField] private float _shakeDuration = 0.4f;
        [SerializeField] private float _shakeMagnitude = 12f;
        [SerializeField] private Color _rejectColor = new Color(1f, 0.25f, 0.25f);

        [Header("Chest Cover")]
        [Tooltip("GameObject-рубашка поверх карточки (только Chest)")]
        [SerializeField] private GameObject _cover;

        [Header("Lock")]
        [SerializeField] private GameObject _lockOverlay;
        [SerializeField] private GameObject _notifyText;

        private CardUpgradeSO _card;
        private CharacterRuntimeData _data;
        private int _slotIndex = -1;
        private Coroutine _revealCoroutine;
        private Coroutine _shakeCoroutine;
        private Vector3 _originPosition;
        /// <summary>
        /// Rarity color of the current card, kept so the reject tint on rarityText can be undone.
        /// </summary>
        private Color _originRarityColor;
        private bool _isRevealing;
        private bool _isLocked;
        private Coroutine _notifyCoroutine;
        /// <summary>
        /// Anchored position the notice rises from, captured only while the notice is hidden.
        /// </summary>
        private Vector2 _notifyStartPos;

        public CardUpgradeSO CurrentCard => _card;

        /// <summary>
        /// Old click listeners are removed before OnClick is added, so initializing the same view
        /// again does not make one click fire twice.
        /// </summary>
        public void Init(CardUpgradeSO card, CharacterRuntimeData data)
        {
            Debug.Log($"[CardView] Init | card={card?.cardName} | field={_field} | data={data != null}");

            _card = card;
            _data = data;
            // Computed before ApplyVisuals, which paints rarityText with it.
            _originRarityColor = GetRarityColor(card.cardRarity);

            transform.localRotation = Quaternion.identity;

            ApplyVisuals();

            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(OnClick);

            RefreshInteractable();
        }

        /// <summary>
        /// A locked view holds no card, counts as a shop slot and stays clickable, so OnClick can
        /// answer with the reject shake and the notice.
        /// </summary>
        public void InitLocked(CharacterRuntimeData data)
        {
            _card = null;
            _data = data;
            _field = CardField.Shop;
            _isLocked = true;

            _lockOverlay?.SetActive(true);
            button.interactable = true;
            button.onClick.AddListener(OnClick);
        }

        public void SetSlotIndex(int index)
        {
            _slotIndex = index;
        }

        /// <summary>
        /// Stops any running reveal or shake first, then starts from zero scale with the cover
        /// shown, so the card pops in face-down before flipping.
        /// </summary>
        public void PlayReveal(float delay = 0f)
        {
            StopAllAnimations();

            transform.localScale = Vector3.zero;
            SetCover(true);
            _isRevealing = true;

            _revealCoroutine = StartCoroutine(RevealSequence(delay));
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
        }

        public void OnPointerExit(PointerEventData eventData)
        {
        }

        /// <summary>
        /// Checks run in order: locked, not enough coins (shop only), card not applicable; any
        /// failure shakes the card and changes nothing. The price is read before applying, so the
        /// coins spent match the price at click time.
        /// </summary>
        private void OnClick()
        {
            if (_isLocked)
            {
                PlayReject();
                ShowLockedNotify();
                return;
            }

            int price = GetCurrentPrice();

            // Chest cards skip the coin check and are never charged; e.g. 50 coins against a price
            // of 80 rejects a shop card but not a chest card.
            if (_field == CardField.Shop && _data.coins < price)
            {
                PlayReject();
                return;
            }

            if (!UpgradeSystem.CanApply(_card, _data))
            {
                PlayReject();
                return;
            }

            if (_field == CardField.Shop)
            {
                _data.SpendCoins(price);
            }

            UpgradeSystem.ApplyCard(_card, _data, _field);
            HUDManager.Instance.UpdateAll(_data);

            if (_field == CardField.Chest)
            {
                EventChest.RaiseCardChosen(_card);
            }

            // Refreshed after applying, because CanApply and the price both read _data, which the
            // purchase just changed.
            RefreshInteractable();
            RefreshPrice();

            Debug.Log($"[OnClick] Card={_card.cardName} | price={price}");
        }

        /// <summary>
        /// Locked cards stay clickable so the lock notice can still show. Otherwise the button is
        /// enabled only while the card can be applied.
        /// </summary>
        public void RefreshInteractable()
        {
            if (_isLocked)
            {
                button.interactable = true;
                return;
            }
            if (_card == null || _data == null)
            {
                button.interactable = false;
                return;
            }
            button.interactable = UpgradeSystem.CanApply(_card, _data);
        }

        /// <summary>
        /// At default settings: an optional delay, a 0.35 s scale-in with overshoot, a 0.2 s pause,
        /// then a 0.4 s flip in two 0.2 s halves. The cover is hidden at the midpoint, when the
        /// card is edge-on at zero width, so the swap is not seen.
        /// </summary>
        private IEnumerator RevealSequence(float delay)
        {
            if (delay > 0f)
                yield return new WaitForSecondsRealtime(delay);

            yield return ScaleCoroutine(Vector3.zero, _targetScale, _appearDuration);

            yield return new WaitForSecondsRealtime(0.2f);

            yield return ScaleXCoroutine(_targetScale.x, 0f, _flipDuration * 0.5f);

            SetCover(false);

            yield return ScaleXCoroutine(0f, _targetScale.x, _flipDuration * 0.5f);

            _isRevealing = false;
            _revealCoroutine = null;
        }

        private void PlayReject()
        {
            // A shake stopped midway leaves an offset, so the origin is taken only at rest.
            if (_shakeCoroutine != null) StopCoroutine(_shakeCoroutine);
            else _originPosition = transform.localPosition;
            _shakeCoroutine = StartCoroutine(RejectCoroutine());
        }

        private IEnumerator RejectCoroutine()
        {
            // Copied once so the whole shake oscillates around the same point.
            Vector3 currentOrigin = _originPosition;

            rarityText.color = _rejectColor;
            coverImage.color = _rejectColor;

            float elapsed = 0f;
            while (elapsed < _shakeDuration)
            {
                float t = elapsed / _shakeDuration;
                float damp = 1f - t;
                // Sideways jitter shrinking linearly to zero: with magnitude 12 the offset is up
                // to ±12 at the start and up to ±6 halfway through.
                float offsetX = Random.Range(-_shakeMagnitude, _shakeMagnitude) * damp;
                transform.localPosition = currentOrigin + new Vector3(offsetX, 0f, 0f);

                elapsed += Time.unscaledDeltaTime;
                yield return null;
            }

            // Restores the exact origin and colors, since the last random offset is rarely zero.
            transform.localPosition = currentOrigin;

            rarityText.color = _originRarityColor;
            coverImage.color = Color.white;
            _shakeCoroutine = null;
        }

        private void ShowLockedNotify()
        {
            if (_notifyCoroutine != null)
                StopCoroutine(_notifyCoroutine);

            _notifyCoroutine = StartCoroutine(NotifyRoutine());
        }

        private IEnumerator NotifyRoutine()
        {
            if (_notifyText == null)
                yield break;

            RectTransform rt = _notifyText.GetComponent<RectTransform>();
            CanvasGroup cg = _notifyText.GetComponent<CanvasGroup>();

            // A notice restarted mid-rise starts again from where the shown one began.
            if (!_notifyText.activeSelf) _notifyStartPos = rt.anchoredPosition;
            Vector2 startPos = _notifyStartPos;
            // The notice rises 40 units over 1.2 s.
            Vector2 endPos = startPos + new Vector2(0f, 40f);

            _notifyText.SetActive(true);
            cg.alpha = 1f;

            float duration = 1.2f;
            for (float t = 0f; t < duration; t += Time.unscaledDeltaTime)
            {
                float p = t / duration;

                rt.anchoredPosition = Vector2.Lerp(startPos, endPos, p);

                // Fades in over the first 20% (0.24 s), holds at full, then fades out over the
                // last 40%; e.g. at p = 0.8 alpha is 1 - 0.2 / 0.4 = 0.5.
                cg.alpha =
                    p < 0.2f ? p / 0.2f :
                    p > 0.6f ? 1f - (p - 0.6f) / 0.4f :
                    1f;

                yield return null;
            }

            // Put back at the start so the next notice rises from the same place.
            rt.anchoredPosition = startPos;
            _notifyText.SetActive(false);

            _notifyCoroutine = null;
        }


        /// <summary>
        /// EaseOutBack through LerpUnclamped lets the scale pass the target before settling. The
        /// final assignment lands exactly on the target, since the loop ends on the last frame
        /// before duration.
        /// </summary>
        private IEnumerator ScaleCoroutine(Vector3 from, Vector3 to, float duration)
        {
            float elapsed = 0f;
            while (elapsed < duration)
            {
                float t = elapsed / duration;
                float scale = EaseOutBack(t);
                transform.localScale = Vector3.LerpUnclamped(from, to, scale);
                elapsed += Time.unscaledDeltaTime;
                yield return null;
            }
            transform.localScale = to;
        }

        /// <summary>
        /// Changes only the x scale and keeps y and z, which gives a horizontal flip; SmoothStep
        /// eases both the start and the end.
        /// </summary>
        private IEnumerator ScaleXCoroutine(float from, float to, float duration)
        {
            float elapsed = 0f;
            while (elapsed < duration)
            {
                float t = elapsed / duration;
                float ease = Mathf.SmoothStep(0f, 1f, t);
                Vector3 s = transform.localScale;
                s.x = Mathf.Lerp(from, to, ease);
                transform.localScale = s;
                elapsed += Time.unscaledDeltaTime;
                yield return null;
            }
            Vector3 final = transform.localScale;
            final.x = to;
            transform.localScale = final;
        }

        /// <summary>
        /// Back easing: 0 at t = 0 and 1 at t = 1 with an overshoot between, e.g. t = 0.6 gives
        /// about 1.099; 2.70158 is s + 1.
        /// </summary>
        private static float EaseOutBack(float t)
        {
            const float s = 1.70158f;
            float t1 = t - 1f;
            return 1f + 2.70158f * Mathf.Pow(t1, 3f) + s * Mathf.Pow(t1, 2f);
        }

        private void SetCover(bool active)
        {
            if (_cover != null)
            {
                _cover.SetActive(active);
            }
            Debug.Log($"[CardView] SetCover: {active}");
        }

        /// <summary>
        /// Clears both coroutine handles so later checks see no running reveal or shake.
        /// </summary>
        private void StopAllAnimations()
        {
            if (_revealCoroutine != null)
            {
                StopCoroutine(_revealCoroutine);
                _revealCoroutine = null;
            }
            if (_shakeCoroutine != null)
            {
                StopCoroutine(_shakeCoroutine);
                _shakeCoroutine = null;
                // Undo what the shake left: its offset and reject tint.
                transform.localPosition = _originPosition;
                rarityText.color = _originRarityColor;
                coverImage.color = Color.white;
            }
            _isRevealing = false;
        }

        private void ApplyVisuals()
        {
            Debug.Log($"[CardView] ApplyVisuals | card={_card?.cardName} | icon={_card?.icon} | cover={_card?.cover}");
            Debug.Log($"[CardView] References | iconImage={iconImage != null} | coverImage={coverImage != null} | nameText={nameText != null} | priceText={priceText != null}");

            iconImage.sprite = _card.icon;
            coverImage.sprite = _card.cover;
            nameText.text = _card.cardName;
            descriptionText.text = BuildDescription(_card);
            rarityText.text = _card.cardRarity.ToString();
            rarityText.color = _originRarityColor;

            bool showPrice = _field == CardField.Shop;
            priceText.gameObject.SetActive(showPrice);
            if (showPrice)
                RefreshPrice();
        }

        /// <summary>
        /// Unknown rarity values fall back to white.
        /// </summary>
        private Color GetRarityColor(CardRarity rarity) => rarity switch
        {
            CardRarity.Common => colorCommon,
            CardRarity.Rare => colorRare,
            CardRarity.Epic => colorEpic,
            CardRarity.Legendary => colorLegendary,
            _ => Color.white
        };

        /// <summary>
        /// The card's own description is used when present. Otherwise non-empty upgrade
        /// descriptions are joined one per line with the trailing line break trimmed, so a card
        /// with none gets an empty string.
        /// </summary>
        private string BuildDescription(CardUpgradeSO card)
        {
            if (!string.IsNullOrEmpty(card.cardDescription))
                return card.cardDescription;

            var sb = new System.Text.StringBuilder();
            foreach (var upgrade in card.upgrades)
            {
                if (!string.IsNullOrEmpty(upgrade.description))
                    sb.AppendLine(upgrade.description);
            }
            return sb.ToString().TrimEnd();
        }

        /// <summary>
        /// Returns 0 without card or data instead of calling UpgradeSystem.
        /// </summary>
        private int GetCurrentPrice()
        {
            if (_card == null || _data == null)
                return 0;
            return UpgradeSystem.GetCurrentPrice(_card, _data);
        }

        private void RefreshPrice()
        {
            if (priceText == null)
                return;

            if (_field != CardField.Shop || _card == null || _data == null)
                return;

            // Shows the price with a G suffix, e.g. 120 G.
            priceText.text = $"{GetCurrentPrice()} G";
        }
    }
}
