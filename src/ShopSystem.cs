/*
 * Builds shop offers from two fixed cards supplied by the caller plus three random slots held in
 * static state. The slots persist between offers until ClearHistory resets them. The first
 * GenerateOffer fills the slots once in pool order, putting the auto-fire card first while the
 * character lacks auto-fire. Every later offer re-checks slot 0 against the character's auto-fire
 * state. RefreshSlot rerolls one slot by uniform random choice among applicable cards not shown in
 * the other slots, then raises a slot event.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TheRebirthKnight
  {
    public static class ShopSystem
      {
        private const int RandomSlotsCount = 3;

        private static readonly Dictionary<CardRarity, float> PenaltyDivisor = new()
          {
            { CardRarity.Common,    1.5f },
            { CardRarity.Rare,      2.5f },
            { CardRarity.Epic,      4f   },
            { CardRarity.Legendary, 6f   },
          };

        /// <summary>
        /// Per-name count of cards placed in slots. RefreshSlot adds one for each card it places,
        /// and ClearHistory empties it.
        /// </summary>
        private static readonly Dictionary<string, int> _dropHistory = new();
        private static readonly CardUpgradeSO[] _randomSlots = new CardUpgradeSO[RandomSlotsCount];
        /// <summary>
        /// False until the first offer after start or after ClearHistory, which is when
        /// InitializeFixedSlots runs.
        /// </summary>
        private static bool _slotsInitialized = false;

        // Генерация оффера
        public static ShopOffer GenerateOffer(
          CardPoolSO pool,
          CardUpgradeSO static1,
          CardUpgradeSO static2,
          CharacterRuntimeData data)
        {
          if (!_slotsInitialized)
          {
            InitializeFixedSlots(pool, data);
            _slotsInitialized = true;
          }

          // Runs on every offer, so while the character lacks auto-fire a rerolled slot 0 is
          // overwritten by the auto-fire card again.
          RefreshAutoFireSlot(pool, data);

          // The offer gets a copy, so later RefreshSlot writes to _randomSlots don't change the
          // array already passed to it.
          CardUpgradeSO[] randomCopy = new CardUpgradeSO[RandomSlotsCount];
          for (int i = 0; i < RandomSlotsCount; i++)
            randomCopy[i] = _randomSlots[i];

          ShopOffer offer = new ShopOffer(static1, static2, randomCopy);
          EventShop.RaiseOfferGenerated(offer);
          return offer;
        }

        // Перегенерация одного рандомного слота
        public static CardUpgradeSO RefreshSlot(int slotIndex, CardPoolSO pool, CharacterRuntimeData data)
          {
            // Valid indexes are 0 to 2. Anything else logs and returns null without touching the
            // slots.
            if (slotIndex < 0 || slotIndex >= RandomSlotsCount)
              {
                Debug.LogWarning($"[ShopSystem] RefreshSlot: invalid index {slotIndex}");
                return null;
              }

            // Допустимые карточки — не занятые другими слотами
            HashSet<string> exclude = new HashSet<string>();
            // Only the other slots are excluded, so the reroll may return the card already in this
            // slot.
            for (int i = 0; i < RandomSlotsCount; i++)
              if (i != slotIndex && _randomSlots[i] != null)
                exclude.Add(_randomSlots[i].name);

            // Drop counts play no part here; each eligible card has the same chance.
            CardUpgradeSO result = PickCard(pool.cards, exclude, data);

            if (result == null)
              {
                Debug.LogWarning("[ShopSystem] RefreshSlot: no card available");
                // Emptied and raised with null so listeners learn that the slot has no card.
                _randomSlots[slotIndex] = null;
                EventShop.RaiseSlotRefreshed(slotIndex, null);
                return null;
              }

            _randomSlots[slotIndex] = result;

            _dropHistory.TryGetValue(result.name, out int drops);
            _dropHistory[result.name] = drops + 1;

            EventShop.RaiseSlotRefreshed(slotIndex, result);
            return result;
          }

        private static void Shuffle(List<CardUpgradeSO> list)
          {
            for (int i = list.Count - 1; i > 0; i--)
              {
                int j = Random.Range(0, i + 1);
                (list[i], list[j]) = (list[j], list[i]);
              }
          }

        /// <summary>
        /// Resets the drop counts and slots and re-arms the first-offer fill. The slots stay empty
        /// until the next GenerateOffer.
        /// </summary>
        public static void ClearHistory()
          {
            _dropHistory.Clear();
            System.Array.Clear(_randomSlots, 0, _randomSlots.Length);
            _slotsInitialized = false;
            Debug.Log($"[ShopSystem] History cleared.");
          }

        private static void InitializeFixedSlots(CardPoolSO pool, CharacterRuntimeData data)
          {
            System.Array.Clear(_randomSlots, 0, _randomSlots.Length);

            // Fills the slots without CanApply or randomness. Slot 0 takes the auto-fire card when
            // the character lacks it, then the remaining slots take the first non-null pool cards
            // in order, skipping the auto-fire card. Example: pool [A, Fire, B, C] with no
            // auto-fire gives [Fire, A, B]; with auto-fire it gives [A, B, C].
            CardUpgradeSO autoFireCard = FindAutoFireCard(pool.cards);

            if (autoFireCard != null && !HasAutoFire(data))
              _randomSlots[0] = autoFireCard;

            int nextSlot = _randomSlots[0] != null ? 1 : 0;

            foreach (CardUpgradeSO card in pool.cards)
              {
                if (nextSlot >= RandomSlotsCount) break;
                if (card == null || card == autoFireCard) continue;

                _randomSlots[nextSlot] = card;
                nextSlot++;
              }
          }

        private static void RefreshAutoFireSlot(CardPoolSO pool, CharacterRuntimeData data)
          {
            CardUpgradeSO autoFireCard = FindAutoFireCard(pool.cards);
            if (autoFireCard == null) return;

            if (!HasAutoFire(data))
              {
                _randomSlots[0] = autoFireCard;
              }
            else
              {
                // Once auto-fire is owned, slot 0 is replaced only if it still holds the auto-fire
                // card. The replacement may be null when every other card already sits in slots 1
                // and 2.
                if (_randomSlots[0] == autoFireCard)
                  _randomSlots[0] = FindFirstNonAutoFire(pool.cards, autoFireCard);
              }
          }

        private static CardUpgradeSO FindFirstNonAutoFire(List<CardUpgradeSO> cards, CardUpgradeSO autoFireCard)
          {
            foreach (CardUpgradeSO card in cards)
              {
                if (card == null || card == autoFireCard) continue;

                bool alreadyInSlot = false;
                // Only slots 1 and 2 are checked, since slot 0 is the one being replaced.
                for (int i = 1; i < RandomSlotsCount; i++)
                  if (_randomSlots[i] == card) { alreadyInSlot = true; break; }

                if (!alreadyInSlot) return card;
              }
            return null;
          }

        private static void GenerateRandomSlots(CardPoolSO pool, CharacterRuntimeData data)
          {
            HashSet<string> exclude = new HashSet<string>();
            bool autoFireUsed = HasAutoFire(data);

            if (!autoFireUsed)
              {
                CardUpgradeSO autoFireCard = FindAutoFireCard(pool.cards);
                if (autoFireCard != null)
                  {
                    _randomSlots[0] = autoFireCard;
                    exclude.Add(autoFireCard.name);
                    TrackDrop(autoFireCard);
                    autoFireUsed = true;
                  }
              }

            int startIndex = (autoFireUsed && !HasAutoFire(data)) ? 1 : 0;

            for (int i = startIndex; i < RandomSlotsCount; i++)
              {
                if (_randomSlots[i] != null) continue;

                CardUpgradeSO picked = PickCard(pool.cards, exclude, data);
                _randomSlots[i] = picked;
                if (picked != null)
                  {
                    exclude.Add(picked.name);
                    TrackDrop(picked);
                  }
              }
          }

        private static bool HasAutoFire(CharacterRuntimeData data) => data.isAutoFire;

        private static CardUpgradeSO FindAutoFireCard(List<CardUpgradeSO> cards)
          {
            // Returns the first card carrying any EnableAutoFire upgrade. With none it logs a
            // warning, and this happens on every offer.
            foreach (CardUpgradeSO card in cards)
              if (card != null)
                foreach (UpgradeData up in card.upgrades)
                  if (up.type == UpgradeType.EnableAutoFire)
                    return card;

            Debug.LogWarning($"[ShopSystem] AutoFire card not found in pool");
            return null;
          }

        private static CardUpgradeSO PickCard(
          IReadOnlyList<CardUpgradeSO> cards,
          HashSet<string> exclude,
          CharacterRuntimeData data)
          {
            // A card is eligible when it is non-null, its name is not excluded and
            // UpgradeSystem.CanApply accepts it for this character.
            List<CardUpgradeSO> available = new List<CardUpgradeSO>();

            for (int i = 0; i < cards.Count; i++)
              {
                CardUpgradeSO c = cards[i];
                if (c == null) continue;
                if (exclude.Contains(c.name)) continue;
                if (!UpgradeSystem.CanApply(c, data)) continue;

                available.Add(c);
              }

            // Null when nothing is eligible, for example a pool whose only applicable cards sit in
            // the other two slots.
            if (available.Count == 0) return null;

            return available[Random.Range(0, available.Count)];
          }

        private static List<CardUpgradeSO> GetAvailable(CardPoolSO pool, CharacterRuntimeData data)
          {
            List<CardUpgradeSO> available = new();
            for (int i = 0; i < pool.cards.Count; i++)
              {
                CardUpgradeSO card = pool.cards[i];
                if (card == null) continue;
                if (!UpgradeSystem.CanApply(card, data)) continue;
                available.Add(card);
              }
            return available;
          }

        private static float GetEffectiveWeight(CardUpgradeSO card)
          {
            _dropHistory.TryGetValue(card.name, out int drops);
            if (drops == 0) return card.weight;

            float divisor = PenaltyDivisor[card.cardRarity];
            float weight = card.weight;

            for (int i = 0; i < drops; i++)
              weight /= divisor;

            return Mathf.Max(weight, 0.01f);
          }

        private static void TrackDrop(CardUpgradeSO card)
          {
            _dropHistory.TryGetValue(card.name, out int drops);
            _dropHistory[card.name] = drops + 1;
          }
      }
  }
