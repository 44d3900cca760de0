/*
 * Static events for weapon ammo. One reports magazine, reserve and reload state. The other asks
 * for reserve ammo to be added, and UpgradeSystem raises it for AddReserveAmmo cards.
 */
using System;

namespace TheRebirthKnight
{
    public static class WeaponEventBus
    {
        // ── Подписки (вызов) ─────────────────────────────────────
        public static event Action<int, int, bool> OnAmmoChanged; // патроны (magazine, reserve, isReloading)
        public static event Action<float> OnAddAmmo; // добавить запас патронов

        // ── Публикация (внутренний вызов) ────────────────────────
        public static void RaiseAmmoChanged(int magazine, int reserve, bool isReloading)
            => OnAmmoChanged?.Invoke(magazine, reserve, isReloading);
        public static void RaiseAddAmmo(float amount)
            => OnAddAmmo?.Invoke(amount);
    }
}
