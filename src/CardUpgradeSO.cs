/*
 * Describes one upgrade card: its display data, stacking limit, shop price and how that price
 * grows, and a list of UpgradeData effects that UpgradeSystem applies in list order when the card
 * is taken.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TheRebirthKnight
{
    [Serializable]
    public class UpgradeData
    {
        public UpgradeType type;
        [Tooltip("Для EnableAutoFire значение игнорируется")]
        public float value;
        [TextArea(1, 2)]
        public string description;
    }

    [CreateAssetMenu(fileName = "CardUpgrade", menuName = "TheRebirthKnight/Card Upgrade")]
    public class CardUpgradeSO : ScriptableObject
    {
        [Header("Identity")]
        public string cardName;
        [TextArea(2, 4)]
        public string cardDescription;

        public CardRarity cardRarity;

        [Header("Visual")]
        public Sprite icon;
        public Sprite cover;

        [Header("Stacking")]
        [Tooltip("0 = без ограничений")]
        public int maxStacks = 0;

        [Header("Balance")]
        [Tooltip("Вес при взвешенном рандоме. Чем выше — тем чаще выпадает")]
        public float weight = 1f;
        public int price = 100;

        [Header("Повышение цены")]
        public float raisePrice = 1.25f;

        [Header("Upgrades")]
        public List<UpgradeData> upgrades = new List<UpgradeData>();
    }
}
