/*
 * Static events announcing that a card was applied to a character, or rejected with a reason
 * string. UpgradeSystem.ApplyCard raises OnCardApplied only after the stats, stack count and
 * history are updated, so handlers see the new values.
 */
using System;

namespace TheRebirthKnight
{
    public static class EventUpgrade
    {
        // ── Подписки (вызов) ─────────────────────────────────────
        public static event Action<CardUpgradeSO, CardField, CharacterRuntimeData> OnCardApplied; // карточка применена
        public static event Action<CardUpgradeSO, string> OnCardRejected;  // не хватает монет / максимум стаков

        // ── Публикация (внутренний вызов) ────────────────────────
        internal static void RaiseCardApplied(CardUpgradeSO card, CardField field, CharacterRuntimeData data) => OnCardApplied?.Invoke(card, field, data);
        internal static void RaiseCardRejected(CardUpgradeSO card, string reason)  => OnCardRejected?.Invoke(card, reason);
    }
}
