using System;

namespace TheRebirthKnight
{
    /// <summary>
    /// Carries no amount, so listeners decide how much a coin is worth.
    /// </summary>
    public static class PickupEventBus
    {
        // ── Подписки (вызов) ─────────────────────────────────────
        public static event Action OnCoinCollected; // монета подобрана

        // ── Публикация (внутренний вызов) ────────────────────────
        public static void RaiseCoinCollected() => OnCoinCollected?.Invoke();
    }
}
