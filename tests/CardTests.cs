/*
 * Checks the card systems on data built in code, without playing a level. A chest offer must hold
 * three cards with distinct names from a chest pool. An empty pool or a shop pool must give an
 * empty list. Applying an upgrade card raises a hero's stats stack by stack until its stack limit
 * refuses more.
 */
using System.Collections.Generic;
using System.Linq;
using TheRebirthKnight.Host;
using Xunit;

namespace TheRebirthKnight.Tests
{
    public class CardTests
    {
        /// <summary>
        /// Passes the name as both of the first two arguments and one (type, value, empty text)
        /// effect, and passes maxStacks 0 when none is given.
        /// </summary>
        static CardUpgradeSO Card(string name, UpgradeType type, float value, int maxStacks = 0)
            => Data.Card(name, name, CardRarity.Common, 100, maxStacks, (type, value, ""));

        [Fact]
        public void ChestOfferHasThreeDistinctCards()
        {
            // The history is static and shared by every test, so it is cleared first and no
            // earlier offer carries into this one.
            ChestSystem.ClearHistory();
            CardPoolSO pool = Data.Pool("P", CardField.Chest, Card("A", UpgradeType.Damage, 0.1f), Card("B", UpgradeType.MaxHealth, 10f),
                Card("C", UpgradeType.FireRate, 0.1f), Card("D", UpgradeType.MoveSpeed, 0.1f));
            List<CardUpgradeSO> offer = ChestSystem.GenerateOffer(pool);
            Assert.Equal(3, offer.Count);
            // The four cards have four different names, so three distinct names in a three-card
            // offer shows no card was offered twice.
            Assert.Equal(3, offer.Select(c => c.name).Distinct().Count());
        }

        [Fact]
        public void ChestOfferIsEmptyForEmptyOrNonChestPool()
        {
            // Both cases must return an empty list, not null, and must not throw.
            Assert.Empty(ChestSystem.GenerateOffer(Data.Pool("E", CardField.Chest)));
            Assert.Empty(ChestSystem.GenerateOffer(Data.Pool("S", CardField.Shop, Card("A", UpgradeType.Damage, 0.1f))));
        }

        [Fact]
        public void UpgradeCardChangesStatsAndStopsAtMaxStacks()
        {
            var data = new CharacterRuntimeData(Data.Hero("H", 100f, 25f, 300));
            CardUpgradeSO card = Card("Vitality", UpgradeType.MaxHealth, 10f, maxStacks: 2);
            // The first stack adds 10 to max health, 100 → 110, and current health rises with it
            // to 110.
            Assert.True(UpgradeSystem.ApplyCard(card, data, CardField.Chest));
            Assert.Equal(110f, data.maxHealth);
            Assert.Equal(110f, data.currentHealth);
            Assert.True(UpgradeSystem.ApplyCard(card, data, CardField.Chest));
            // With maxStacks 2 the third application returns false and changes nothing, so max
            // health stays at 100 + 2 × 10 = 120.
            Assert.False(UpgradeSystem.ApplyCard(card, data, CardField.Chest));
            Assert.Equal(120f, data.maxHealth);
        }
    }
}
