/*
 * Shows a panel of upgrade cards to pick from. ShowCards filters the offered cards, swapping any
 * that UpgradeSystem rejects for a random applicable card from the pool, then sizes the container
 * and spawns the views one by one in a coroutine. Any EventChest.OnCardChosen event hides the
 * panel and destroys the views. One instance is kept in Instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TheRebirthKnight
{
    public class ChestUIController : MonoBehaviour
    {
        [Header("UI")]
        [SerializeField] private GameObject _panel;
        [SerializeField] private Transform _cardsContainer;
        [SerializeField] private CardView _cardViewPrefab;

        [Header("Reveal")]
        [SerializeField] private float _delayBetweenCards = 0.15f;

        private RectTransform _cardsContainerRT;
        private readonly List<CardView> _spawnedCards = new();
        private CharacterRuntimeData _characterData;

        private static readonly Vector2 SizeTwoCards = new(580, 420);
        private static readonly Vector2 SizeThreeCards = new(900, 420);

        public static ChestUIController Instance { get; private set; }

        // ═══════════════════════════════════════════════════
        // LIFECYCLE
        // ═══════════════════════════════════════════════════

        private void Awake()
        {
            // A second controller destroys its whole GameObject and leaves Instance pointing at
            // the first.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            _cardsContainerRT = _cardsContainer.GetComponent<RectTransform>();
            // Only the panel is hidden; the controller stays enabled, so its event subscription
            // stays in place.
            _panel.SetActive(false);
        }

        private void OnEnable()
        {
            // The event is static, so subscribing here and removing in OnDisable keeps a disabled
            // or destroyed controller from being called.
            EventChest.OnCardChosen += HandleCardChosen;
        }

        private void OnDisable()
        {
            EventChest.OnCardChosen -= HandleCardChosen;
        }

        // ═══════════════════════════════════════════════════
        // PUBLIC API
        // ═══════════════════════════════════════════════════

        public void ShowCards(
            List<CardUpgradeSO> cards,
            CharacterRuntimeData data,
            CardPoolSO pool)
        {
            _characterData = data;

            List<CardUpgradeSO> validCards = new();
            // Asset names of every offered card and of the replacements; a replacement never repeats one of them.
            HashSet<string> usedIds = new();
            // Pre-filling with every offered name stops a replacement from duplicating a later
            // card. Example: offered A, B, C with B maxed; the pool pick skips A, B, C and
            // anything UpgradeSystem rejects.
            foreach (CardUpgradeSO offered in cards) if (offered != null) usedIds.Add(offered.name);

            for (int i = 0; i < cards.Count; i++)
            {
                CardUpgradeSO card = cards[i];
                // A null entry is dropped with no replacement, so fewer cards than offered can be
                // shown.
                if (card == null) continue;

                if (UpgradeSystem.CanApply(card, data))
                {
                    validCards.Add(card);
                    usedIds.Add(card.name);
                }
                else
                {
                    CardUpgradeSO repl = FindReplacement(pool, data, usedIds);
                    if (repl != null)
                    {
                        validCards.Add(repl);
                        usedIds.Add(repl.name);
                        Debug.Log($"[ChestUIController] Replaced maxed '{card.cardName}' → '{repl.cardName}'");
                    }
                    else
                    {
                        Debug.LogWarning($"[ChestUIController] No replacement for maxed '{card.cardName}'");
                    }
                }
            }

            // With nothing to show, this returns before ClearCards, leaving the panel and any
            // earlier views as they were.
            if (validCards.Count == 0)
            {
                Debug.LogWarning("[ChestUIController] Нет доступных карточек");
                return;
            }

            // ClearCards also stops a spawn sequence still running from an earlier call, so old
            // and new views never mix.
            ClearCards();
            ResizeContainer(validCards.Count);
            _panel.SetActive(true);
            StartCoroutine(SpawnSequence(validCards));
        }

        private CardUpgradeSO FindReplacement(
            CardPoolSO pool,
            CharacterRuntimeData data,
            HashSet<string> exclude)
        {
            // Without a pool, a rejected card is simply dropped.
            if (pool == null) return null;

            List<CardUpgradeSO> candidates = new();

            foreach (CardUpgradeSO c in pool.cards)
            {
                if (c == null) continue;
                if (exclude.Contains(c.name)) continue;
                if (!UpgradeSystem.CanApply(c, data)) continue;

                candidates.Add(c);
            }

            if (candidates.Count == 0) return null;
            // Int Random.Range excludes its upper bound, so each candidate is equally likely and
            // the index stays in range.
            return candidates[Random.Range(0, candidates.Count)];
        }

        private IEnumerator SpawnSequence(List<CardUpgradeSO> cards)
        {
            for (int i = 0; i < cards.Count; i++)
            {
                CardUpgradeSO card = cards[i];

                if (card == null)
                {
                    Debug.LogWarning($"[ChestUIController] Skipping null card");
                    continue;
                }

                Debug.Log($"[ChestUIController] Spawning card {card}");

                // Each view gets the character data stored by ShowCards; the stagger comes from
                // the wait below, since every reveal delay is zero.
                CardView cv = Instantiate(_cardViewPrefab, _cardsContainer);
                cv.Init(card, _characterData);
                cv.gameObject.SetActive(true);

                cv.PlayReveal(0f);

                _spawnedCards.Add(cv);
                // A real-time wait keeps the reveal moving even while Time.timeScale is zero.
                yield return new WaitForSecondsRealtime(_delayBetweenCards);
            }
        }

        // ═══════════════════════════════════════════════════
        // HELPERS
        // ═══════════════════════════════════════════════════

        private void HandleCardChosen(CardUpgradeSO card) => Hide();

        private void Hide()
        {
            // ClearCards stops the spawn coroutine before the data is cleared, so no later spawn
            // reads a null character.
            _panel.SetActive(false);
            ClearCards();
            _characterData = null;
        }

        private void ClearCards()
        {
            StopAllCoroutines();

            for (int i = _spawnedCards.Count - 1; i >= 0; i--)
            {
                if (_spawnedCards[i] != null)
                    Destroy(_spawnedCards[i].gameObject);
            }

            _spawnedCards.Clear();
        }

        private void ResizeContainer(int cardCount)
        {
            if (_cardsContainerRT == null) return;
            // Two or fewer cards use 580×420; three or more use 900×420.
            _cardsContainerRT.sizeDelta = cardCount <= 2 ? SizeTwoCards : SizeThreeCards;
        }
    }
}
