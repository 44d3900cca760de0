using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace TheRebirthKnight.Tests
{
    public class CardTests
    {
        static CardUpgradeSO Card(string name, UpgradeType type, float value, int maxStacks = 0, CardRarity rarity = CardRarity.Common)
        {
            var card = ScriptableObject.CreateInstance<CardUpgradeSO>();
            card.name = name;
            card.cardName = name;
            card.cardRarity = rarity;
            card.maxStacks = maxStacks;
            card.upgrades.Add(new UpgradeData { type = type, value = value });
            return card;
        }

        static CardPoolSO Pool(CardField field, params CardUpgradeSO[] cards)
        {
            var pool = ScriptableObject.CreateInstance<CardPoolSO>();
            pool.poolField = field;
            pool.cards = cards.ToList();
            return pool;
        }

        static CharacterRuntimeData Hero()
        {
            var so = ScriptableObject.CreateInstance<CharacterStatsSO>();
            so.maxHealth = 100f; so.damage = 25f;
            return new CharacterRuntimeData(so);
        }

        [Fact]
        public void ChestOfferHasThreeDistinctCards()
        {
            ChestSystem.ClearHistory();
            CardPoolSO pool = Pool(CardField.Chest, Card("A", UpgradeType.Damage, 0.1f), Card("B", UpgradeType.MaxHealth, 10f),
                Card("C", UpgradeType.FireRate, 0.1f), Card("D", UpgradeType.MoveSpeed, 0.1f));
            List<CardUpgradeSO> offer = ChestSystem.GenerateOffer(pool);
            Assert.Equal(3, offer.Count);
            Assert.Equal(3, offer.Select(c => c.name).Distinct().Count());
        }

        [Fact]
        public void ChestOfferIsEmptyForEmptyOrNonChestPool()
        {
            Assert.Empty(ChestSystem.GenerateOffer(Pool(CardField.Chest)));
            Assert.Empty(ChestSystem.GenerateOffer(Pool(CardField.Shop, Card("A", UpgradeType.Damage, 0.1f))));
        }

        [Fact]
        public void UpgradeCardChangesStatsAndStopsAtMaxStacks()
        {
            CharacterRuntimeData data = Hero();
            CardUpgradeSO card = Card("Vitality", UpgradeType.MaxHealth, 10f, maxStacks: 2);
            Assert.True(UpgradeSystem.ApplyCard(card, data, CardField.Chest));
            Assert.Equal(110f, data.maxHealth);
            Assert.Equal(110f, data.currentHealth);
            Assert.True(UpgradeSystem.ApplyCard(card, data, CardField.Chest));
            Assert.False(UpgradeSystem.ApplyCard(card, data, CardField.Chest));
            Assert.Equal(120f, data.maxHealth);
        }
    }
}
