using System.Collections.Generic;
using UnityEngine;

namespace TheRebirthKnight.Host
{
    /// <summary>Upgrade cards, their pools, the chest and the merchant's data.</summary>
    public static partial class Data
    {
        public static CardUpgradeSO Card(string name, string title, CardRarity rarity, int price, int maxStacks, params (UpgradeType type, float value, string text)[] ups)
        {
            var c = ScriptableObject.CreateInstance<CardUpgradeSO>();
            c.name = name;
            c.cardName = title;
            c.cardRarity = rarity;
            c.price = price;
            c.maxStacks = maxStacks;
            c.weight = rarity switch { CardRarity.Common => 10f, CardRarity.Rare => 6f, CardRarity.Epic => 3f, _ => 1f };
            c.icon = Kit.Sprite(name + "_Icon");
            c.cover = Kit.Sprite("Cover_" + rarity);
            foreach (var u in ups) c.upgrades.Add(new UpgradeData { type = u.type, value = u.value, description = u.text });
            return c;
        }

        public static CardPoolSO Pool(string name, CardField field, params CardUpgradeSO[] cards)
        {
            var p = ScriptableObject.CreateInstance<CardPoolSO>();
            p.name = name;
            p.poolField = field;
            p.cards = new List<CardUpgradeSO>(cards);
            return p;
        }

        // Shop's static cards.
        public static CardUpgradeSO SharpBolts() => Card("Card_Damage", "Острые болты", CardRarity.Common, 100, 0, (UpgradeType.Damage, 0.1f, "+10% к урону"));
        public static CardUpgradeSO HealPotion()
        {
            CardUpgradeSO c = Card("Card_Heal", "Зелье лечения", CardRarity.Common, 50, 0, (UpgradeType.HealCurrent, 40f, "Лечит 40 здоровья"));
            c.raisePrice = 1.5f;
            return c;
        }

        /// <summary>The merchant's random-slot pool: one-time cards, the auto-fire one first.</summary>
        public static CardPoolSO MerchantPool() => Pool("Pool_Merchant", CardField.RandomSlot,
            Card("Card_AutoFire", "Автоматический взвод", CardRarity.Legendary, 250, 1, (UpgradeType.EnableAutoFire, 0f, "Арбалет стреляет, пока зажата кнопка")),
            Card("Card_DoubleJump", "Двойной прыжок", CardRarity.Epic, 300, 1, (UpgradeType.MaxJumps, 1f, "+1 прыжок в воздухе")),
            Card("Card_Quiver", "Широкий колчан", CardRarity.Rare, 150, 1, (UpgradeType.MagazineMultiplier, 0.5f, "+50% к магазину")),
            Card("Card_Reserve", "Запасливость", CardRarity.Common, 80, 1, (UpgradeType.ReserveMultiplier, 0.5f, "+50% к запасу болтов")));

        /// <summary>The chest's pool: every other upgrade type, all rarities.</summary>
        public static CardPoolSO ChestPool()
        {
            CardUpgradeSO fury = Card("Card_Fury", "Ярость берсерка", CardRarity.Legendary, 400, 2,
                (UpgradeType.Damage, 0.2f, "+20% к урону"), (UpgradeType.FireRate, 0.1f, "+10% к скорострельности"));
            fury.cardDescription = "Урон и скорострельность растут вместе";
            return Pool("Pool_Chest", CardField.Chest, SharpBolts(), HealPotion(), fury,
                Card("Card_Vitality", "Живучесть", CardRarity.Common, 80, 5, (UpgradeType.MaxHealth, 20f, "+20 к здоровью")),
                Card("Card_FireRate", "Быстрая рука", CardRarity.Rare, 150, 4, (UpgradeType.FireRate, 0.15f, "+15% к скорострельности")),
                Card("Card_Boots", "Лёгкие сапоги", CardRarity.Common, 90, 3, (UpgradeType.MoveSpeed, 0.1f, "+10% к скорости")),
                Card("Card_Dash", "Рывок", CardRarity.Common, 90, 3, (UpgradeType.ShiftSpeed, 1f, "+1 к скорости бега")),
                Card("Card_Spring", "Пружинистый шаг", CardRarity.Common, 90, 3, (UpgradeType.JumpForce, 0.5f, "+0.5 к силе прыжка")),
                Card("Card_Mail", "Кольчуга", CardRarity.Rare, 140, 5, (UpgradeType.Armor, 10f, "+10 брони")),
                Card("Card_Pierce", "Пробивной болт", CardRarity.Epic, 280, 3, (UpgradeType.PiercingCount, 1f, "Болт пробивает ещё одного врага")),
                Card("Card_Stamina", "Выносливость", CardRarity.Common, 80, 0, (UpgradeType.MaxStamina, 20f, "+20 к выносливости")),
                Card("Card_Breath", "Второе дыхание", CardRarity.Rare, 120, 3, (UpgradeType.StaminaRegen, 5f, "+5 к восстановлению выносливости")),
                Card("Card_LightJump", "Лёгкий прыжок", CardRarity.Rare, 120, 3, (UpgradeType.StaminaCostPerJump, -2f, "Прыжок тратит на 2 выносливости меньше")),
                Card("Card_Purse", "Кошель", CardRarity.Common, 0, 0, (UpgradeType.Coins, 50f, "+50 монет")),
                Card("Card_Bolts", "Связка болтов", CardRarity.Common, 40, 0, (UpgradeType.AddReserveAmmo, 20f, "+20 болтов в запас")));
        }

        public static MerchantDataSO Merchant()
        {
            var m = ScriptableObject.CreateInstance<MerchantDataSO>();
            m.name = "MerchantData";
            m.IdleLines = new[] { "Товар свежий, только с дороги.", "Хм, где-то тут бродят скелеты..." };
            m.DangerLines = new[] { "Враги! Лавка закрыта!", "Спасайся кто может!" };
            m.GreetLines = new[] { "Заходи, путник, взгляни на товар.", "А, рыцарь! Есть кое-что для тебя." };
            m.ShopClosedLines = new[] { "Не сейчас, тут опасно!" };
            m.IdleSounds = new[] { Kit.Clip("Merchant_Idle", 1.2f) };
            m.DangerSounds = new[] { Kit.Clip("Merchant_Danger", 0.8f) };
            m.GreetSounds = new[] { Kit.Clip("Merchant_Greet", 1.5f) };
            m.ShopOpenIcon = Kit.Sprite("ShopOpen_Icon");
            m.ShopClosedIcon = Kit.Sprite("ShopClosed_Icon");
            return m;
        }
    }
}
