/*
 * Static events for the chest flow: a generated card offer, the chosen card, the chest opening and
 * a sound request. The Raise methods are internal, so only this assembly can publish, while any
 * code can subscribe.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TheRebirthKnight
{
    public static class EventChest
    {
        public static event System.Action<List<CardUpgradeSO>> OnOfferGenerated;
        public static event System.Action<CardUpgradeSO>       OnCardChosen;
        public static event System.Action                      OnChestOpened;  // сундук открыт анимацией/кнопкой

        internal static void RaiseChestOpened() => OnChestOpened?.Invoke();
        public static event System.Action<AudioClip> OnPlaySFX;
        
        /// <summary>
        /// Subscribers receive the caller's list itself, not a copy.
        /// </summary>
        internal static void RaiseOfferGenerated(List<CardUpgradeSO> cards) => OnOfferGenerated?.Invoke(cards);
        internal static void RaiseCardChosen(CardUpgradeSO card)             => OnCardChosen?.Invoke(card);
        internal static void RaisePlaySFX(AudioClip clip)                    => OnPlaySFX?.Invoke(clip);
    }
}
