/*
 * Displays a shop offer as card views and keeps them current while the player buys. ShowOffer
 * stores the pool and character data, clears old views, opens the panel and starts a coroutine
 * that reveals up to two static cards and then each random slot in turn. When a random-slot card
 * is applied, the matching slot is passed to ShopSystem.RefreshSlot, and a slot-refresh event
 * replaces that slot's view. Coin changes update the label. Close hides everything, drops the
 * stored data and raises the shop-closed event.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace TheRebirthKnight
{
    /// <summary>
    /// Отвечает только за UI и запуск анимаций.
    /// Логика обновления слотов делегируется ShopSystem.
    /// </summary>
    public class ShopUIController : MonoBehaviour
    {
        // ─── Инспектор ───────────────────────────────────────────

        [Header("UI")]
        [SerializeField] private GameObject _panel;
        [SerializeField] private Button     _closeButton;

        [Header("Reveal")]
        [SerializeField] private float _delayBetweenCards = 0.15f;

        [Header("Слоты")]
        [SerializeField] private Transform _staticContainer;
        [SerializeField] private Transform _randomContainer;

        [Header("Префабы")]
        [SerializeField] private CardView _cardViewPrefab;
        [SerializeField] private CardView _cardStaticViewPrefab;

        // ─── Состояние ───────────────────────────────────────────

        private CardPoolSO          _pool;
        private CharacterRuntimeData _data;
        private readonly List<CardView> _staticViews = new();
        /// <summary>
        /// Holds one view per random slot, indexed by slot number, so SpawnRandom and SpawnLocked
        /// need indices 0 to 2.
        /// </summary>
        private readonly CardView[] _randomViews = new CardView[3];

        public static ShopUIController Instance { get; private set; }

        // ─── Init ────────────────────────────────────────────────

        private void Awake()
        {
            // A second instance destroys its own GameObject and returns before touching the panel,
            // which leaves the first one as Instance.
            if (Instance != null && Instance != this) { Destroy(gameObject); return; }
            Instance = this;
            _panel.SetActive(false);
            _closeButton.onClick.AddListener(Close);
        }

        private void OnEnable()
        {
            // These events are static, so the handlers are removed in OnDisable to stop them being
            // called on a disabled or destroyed controller.
            EventShop.OnSlotRefreshed += HandleSlotRefreshed;
            // Подписка на применение карты
            EventUpgrade.OnCardApplied += HandleCardApplied;
            PlayerEventBus.OnCoinsChanged += HandleCoinsChanged;
        }

        private void OnDisable()
        {
            EventShop.OnSlotRefreshed -= HandleSlotRefreshed;
            EventUpgrade.OnCardApplied -= HandleCardApplied;
            PlayerEventBus.OnCoinsChanged -= HandleCoinsChanged;
        }
        // ─── Открытие ────────────────────────────────────────────

        public void ShowOffer(ShopOffer offer, CardPoolSO pool, CharacterRuntimeData data)
        {
            _pool = pool;
            _data = data;
            // Views from a previous opening are removed before the new sequence starts, so
            // reopening does not stack new cards on old ones.
            ClearAll();
            _panel.SetActive(true);
            UpdateCoinsText(_data.coins);
            StartCoroutine(SpawnSequence(offer));
            UIFocusService.Request(new UIFocusService.FocusRequest("shop", true));
        }
        private void HandleCoinsChanged(int newAmount)
        {
            UpdateCoinsText(newAmount);
        }
        private void UpdateCoinsText(int amount)
        {
            // The label may be unassigned, and in that case coin updates are skipped.
            if (_coinsText != null)
                _coinsText.text = $"{amount}";
        }
        [Header("Coins Text")]
        [SerializeField] private TextMeshProUGUI _coinsText;
        private IEnumerator SpawnSequence(ShopOffer offer)
        {
            // Static 1
            if (offer.StaticCard1 != null)
            {
                SpawnStatic(offer.StaticCard1);
                // WaitForSecondsRealtime keeps the reveal going even when Time.timeScale is 0.
                yield return new WaitForSecondsRealtime(_delayBetweenCards);
            }

            // Static 2
            if (offer.StaticCard2 != null)
            {
                SpawnStatic(offer.StaticCard2);
                yield return new WaitForSecondsRealtime(_delayBetweenCards);
            }

            // Random-слоты
            for (int i = 0; i < offer.RandomSlots.Length; i++)
            {
                var card = offer.RandomSlots[i];
                if (card != null)
                    SpawnRandom(card, i);
                else
                    SpawnLocked(i);

                // Locked slots get the same delay, so every random slot takes one step. With the
                // default 0.15 s, two static cards and three slots, the reveal takes 0.75 s.
                yield return new WaitForSecondsRealtime(_delayBetweenCards);
            }
        }

        private void SpawnStatic(CardUpgradeSO card)
        {
            var view = Instantiate(_cardStaticViewPrefab, _staticContainer);
            view.Init(card, _data);
            view.PlayReveal(0f);
            _staticViews.Add(view);
        }

        private void SpawnRandom(CardUpgradeSO card, int slotIndex)
        {
            var view = Instantiate(_cardViewPrefab, _randomContainer);
            view.Init(card, _data);
            view.SetSlotIndex(slotIndex);
            view.PlayReveal(0f);
            _randomViews[slotIndex] = view;
        }

        private void SpawnLocked(int slotIndex)
        {
            var view = Instantiate(_cardViewPrefab, _randomContainer);
            view.InitLocked(_data);
            view.SetSlotIndex(slotIndex);
            view.PlayReveal(0f);
            _randomViews[slotIndex] = view;
        }

        // ─── Случайный слот ──────────────────────────────

        private void HandleCardApplied(CardUpgradeSO card, CardField field, CharacterRuntimeData data)
        {
            // A bought static card spends coins without a coins event, so the label follows here.
            if (field == CardField.Shop && _data != null) UpdateCoinsText(_data.coins);
            // Нас интересуют только случайные карты (слоты)
            if (field != CardField.RandomSlot) return;

            // Находим какой именно слот применили
            for (int i = 0; i < _randomViews.Length; i++)
            {
                if (_randomViews[i] == null) continue;
                // Cards are matched by reference and the loop stops at the first match, so if one
                // card sits in two slots, only the lower index is refreshed.
                if (_randomViews[i].CurrentCard != card) continue;

                // Обновляем только этот слот
                ShopSystem.RefreshSlot(i, _pool, _data);
                break;
            }

            // Обновляем состояние всех карточек
            UpdateCoinsText(_data.coins);
            // Each static and random view refreshes its interactable state after the purchase;
            // null slots are skipped.
            RefreshAllInteractable();
        }

        private void HandleSlotRefreshed(int slotIndex, CardUpgradeSO newCard)
        {
            // Indices outside the three slots are ignored rather than thrown on.
            if (slotIndex < 0 || slotIndex >= _randomViews.Length) return;

            // Уничтожаем старый вьюшка
            if (_randomViews[slotIndex] != null)
            {
                // The old view is destroyed before the new one is spawned into the same container
                // and array cell.
                Destroy(_randomViews[slotIndex].gameObject);
                _randomViews[slotIndex] = null;
            }

            // Спавним новый вьюшка
            if (newCard != null)
                SpawnRandom(newCard, slotIndex);
            else
                SpawnLocked(slotIndex);
        }

        // ─── Закрытие ────────────────────────────────────────────

        public void Close()
        {
            _panel.SetActive(false);
            ClearAll();
            // After clearing, the next ShowOffer is the only source of data and pool.
            _data = null;
            _pool = null;
            UIFocusService.Release("shop");
            EventShop.RaiseShopClosed();
        }

        private void ClearAll()
        {
            // Stopping coroutines first keeps a half-run reveal from spawning cards after the
            // lists have been emptied.
            StopAllCoroutines();
            foreach (var v in _staticViews)
                if (v != null) Destroy(v.gameObject);
            _staticViews.Clear();

            for (int i = 0; i < _randomViews.Length; i++)
            {
                if (_randomViews[i] != null)
                    Destroy(_randomViews[i].gameObject);
                _randomViews[i] = null;
            }
        }

        private void RefreshAllInteractable()
        {
            foreach (var v in _staticViews) v?.RefreshInteractable();
            foreach (var v in _randomViews) v?.RefreshInteractable();
        }
    }
}
