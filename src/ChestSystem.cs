/*
 * Builds a chest offer of up to three distinct cards from a chest pool by weighted random choice.
 * It also remembers, across offers, how many times each card name has dropped. GenerateOffer
 * checks the pool, then calls WeightedRandom once per slot with the names already offered
 * excluded. WeightedRandom sums GetEffectiveWeight over the remaining cards, and that weight
 * shrinks with each drop recorded in the static history. The history lasts until ClearHistory is
 * called.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TheRebirthKnight
  {
    public static class ChestSystem
      {
        private const int SlotsCount = 3;

        /// <summary>
        /// Divisor applied once for every past drop of a card. A rarity not in this table makes the
        /// lookup in GetEffectiveWeight throw.
        /// </summary>
        private static readonly Dictionary<CardRarity, float> PenaltyDivisor = new(){
            { CardRarity.Common,    1.5f },
            { CardRarity.Rare,      2.5f },
            { CardRarity.Epic,      4f   },
            { CardRarity.Legendary, 6f   },
        };

        // Какие карточки уже выпадали этот забег
        private static readonly Dictionary<string, int> _dropHistory = new();

        // Генерирует оффер из 3 карточек (с учётом штрафов и исключением дублей)
        public static List<CardUpgradeSO> GenerateOffer(CardPoolSO pool)
          {
            if (pool == null)
              {
                Debug.LogWarning($"[{nameof(ChestSystem)}] GenerateOffer: pool is null");
                return new List<CardUpgradeSO>();
              }

            // Each failed check returns a new empty list and raises no offer event.
            if (pool.poolField != CardField.Chest)
              {
                Debug.LogWarning($"[{nameof(ChestSystem)}] Pool '{pool.name}' is not a Chest pool");
                return new List<CardUpgradeSO>();
              }

            if (pool.cards == null || pool.cards.Count == 0)
              {
                Debug.LogWarning($"[{nameof(ChestSystem)}] Pool is empty");
                return new List<CardUpgradeSO>();
              }

            List<CardUpgradeSO> result = new List<CardUpgradeSO>(SlotsCount);
            HashSet<string> usedInOffer = new HashSet<string>();

            // Генерируем 3 уникальные карточки
            int attempts = 0;
            int maxAttempts = pool.cards.Count * 10; // защита от бесконечного цикла

            while (result.Count < SlotsCount && attempts < maxAttempts)
              {
                attempts++;
                // Names picked earlier in this offer are excluded, so cards sharing a name never
                // appear twice in one offer.
                CardUpgradeSO picked = WeightedRandom(pool.cards, usedInOffer);

                // Null means no card with positive total weight is left. For example, a pool with
                // two distinct names yields an offer of two.
                if (picked == null) break; // пул исчерпан

                result.Add(picked);
                usedInOffer.Add(picked.name);

                // Запоминаем что карточка выпала — на будущие сундуки будет штраф
                _dropHistory.TryGetValue(picked.name, out int drops);
                _dropHistory[picked.name] = drops + 1;
              }

            // Raised even when the loop ended early with fewer than three cards.
            EventChest.RaiseOfferGenerated(result);

            return result;
          }

        // Сброс истории (вызывать при начале нового забега)
        public static void ClearHistory()
          {
            _dropHistory.Clear();
            Debug.Log($"[{nameof(ChestSystem)}] Drop history cleared.");
          }

        //  Приватные методы 

        private static CardUpgradeSO WeightedRandom(List<CardUpgradeSO> cards, HashSet<string> excludeNames)
          {
            // Считаем суммарный вес доступных карточек
            float totalWeight = 0f;
            foreach (CardUpgradeSO card in cards)
              {
                if (excludeNames.Contains(card.name)) continue;
                totalWeight += GetEffectiveWeight(card);
              }

            if (totalWeight <= 0f) return null;

            // Roulette selection: with remaining weights 3, 1 and 2 the total is 6, and a roll of
            // 3.5 passes the first card at 3 and stops on the second at 4.
            float roll = Random.Range(0f, totalWeight);
            float accumulated = 0f;

            foreach (CardUpgradeSO card in cards)
              {
                if (excludeNames.Contains(card.name)) continue;

                accumulated += GetEffectiveWeight(card);
                if (roll <= accumulated) return card;
              }

            return null;
          }

        private static float GetEffectiveWeight(CardUpgradeSO card)
          {
            _dropHistory.TryGetValue(card.name, out int drops);
            if (drops == 0) return card.weight;

            // Example: weight 10, Rare, dropped twice gives 10 / 2.5 / 2.5 = 1.6. The 0.01 floor
            // keeps a card that has dropped many times choosable.
            float divisor = PenaltyDivisor[card.cardRarity];
            float weight = card.weight;

            for (int i = 0; i < drops; i++)
              weight /= divisor;

            return Mathf.Max(weight, 0.01f); // минимальный вес чтобы не стать нулём
          }
      }
  }
