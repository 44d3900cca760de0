/*
 * Asset that groups a list of card upgrades under one CardField, so a whole set of cards carries a
 * single field tag.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TheRebirthKnight
{
    [CreateAssetMenu(fileName = "CardPool", menuName = "TheRebirthKnight/Card Pool")]
    public class CardPoolSO : ScriptableObject
    {
        [Header("Pool Type")]
        public CardField poolField;

        [Header("Cards")]
        public List<CardUpgradeSO> cards = new List<CardUpgradeSO>();
    }
}
