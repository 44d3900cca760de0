/*
 * ApplyCard checks its inputs and the stack limit, runs each UpgradeData through ApplyUpgrade,
 * which edits CharacterRuntimeData fields directly, then increments the data's stack count,
 * records the card and CardField in a static history and raises the event. Stack counts live on
 * the data object, keyed by asset name, and GetCurrentPrice reads them. The history is shared
 * static state that lasts until ClearHistory.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TheRebirthKnight
{
    // ─────────────────────────────────────────────────────────────
    //  Центральный трекер примененных апгрейдов.
    //  Принимает карточку → вызывает ApplyEffect → меняет статы CharacterRuntimeData.
    //  Фронтенд подписывается на EventUpgrade.OnCardApplied.
    // ─────────────────────────────────────────────────────────────
    public static class UpgradeSystem
    {
        // Основной метод применения карточки.
        // Возвращает true если карточка была применена успешно.
        public static bool ApplyCard(CardUpgradeSO card, CharacterRuntimeData data, CardField field)
        {
            // Null input returns false before any stat, count or history changes, and raises no
            // event.
            if (card == null || data == null)
            {
                Debug.LogWarning("[UpgradeSystem] ApplyCard: card or data is null");
                return false;
            }

            // Проверяем maxStacks
            if (!CanApply(card, data))
            {
                // At the limit nothing is applied and no event is raised; this warning is the only
                // trace.
                Debug.LogWarning($"[UpgradeSystem] Max stacks ({card.maxStacks}) reached — {card.cardName}");
                return false;
            }

            // Применяем апгрейды карточки
            foreach (var upgrade in card.upgrades)
                ApplyUpgrade(upgrade, data);

            // Регистрируем в трекере
            int count;
            // TryGetValue leaves count at 0 for a missing key, so the first application stores 1.
            // The key is card.name, the asset's object name, not cardName, so two assets with the
            // same display name are counted separately.
            data.appliedUpgrades.TryGetValue(card.name, out count);
            data.appliedUpgrades[card.name] = count + 1;

            // Сохраняем maxStacks из SO для проверки в TryMergeCard
            if (card.maxStacks > 0)
                data.upgradeMaxStacks[card.name] = card.maxStacks;

            // Запоминаем историю применённых карт
            _history.Add((card, field));

            // Уведомляем фронтенд
            EventUpgrade.RaiseCardApplied(card, field, data);

            // The field argument has no effect on stats; it only reaches the history, the event
            // and this log. A maxStacks of 0 or less prints ∞.
            Debug.Log($"[UpgradeSystem] '{card.cardName}' ({field}) " +
                        $"[{data.appliedUpgrades[card.name]}/" +
                        $"{(card.maxStacks > 0 ? card.maxStacks.ToString() : "∞")}] → " +
                        $"HP {data.currentHealth:F0}/{data.maxHealth:F0}, " +
                        $"DMG {data.damage:F1}, FR {data.firerate:F2}, SPD {data.moveSpeed:F1}");
            return true;
        }

        // Проверяет можно ли ещё применить карточку
        public static bool CanApply(CardUpgradeSO card, CharacterRuntimeData data)
        {
            // Any maxStacks of zero or below means unlimited. With maxStacks 3, counts 0, 1 and 2
            // pass and 3 is refused. Card and data must be non-null; ApplyCard checks them before
            // calling this.
            if (card.maxStacks <= 0) return true; // 0 = без ограничений
            int current;
            data.appliedUpgrades.TryGetValue(card.name, out current);
            return current < card.maxStacks;
        }

        // Сколько раз уже применена эта карточка
        public static int GetStackCount(CardUpgradeSO card, CharacterRuntimeData data)
        {
            int count;
            data.appliedUpgrades.TryGetValue(card.name, out count);
            return count;
        }

        // Сбрасывает историю (вызывать при новом забеге)
        public static void ClearHistory()
        {
            // Only the static history is cleared. Stack counts in each CharacterRuntimeData and
            // the stat changes remain.
            _history.Clear();
            Debug.Log("[UpgradeSystem] History cleared.");
        }

        public static int GetCurrentPrice(CardUpgradeSO card, CharacterRuntimeData data)
        {
            int count;
            data.appliedUpgrades.TryGetValue(card.name, out count);
            // Price grows geometrically with the stacks owned. Price 100 with raisePrice 1.25 and
            // 2 stacks gives 100 × 1.5625 = 156.25, rounded up to 157. With no stacks the base
            // price is returned, and a raisePrice of 1 keeps it flat.
            return Mathf.CeilToInt(card.price * Mathf.Pow(card.raisePrice, count));
        }

        // Возвращает иммутабельный список применённых карт с полями
        public static IReadOnlyList<(CardUpgradeSO card, CardField field)> GetHistory()
            => _history;

        // ── Внутренний диспатчер эффектов ─────────────────────────
        static void ApplyUpgrade(UpgradeData upgrade, CharacterRuntimeData data)
        {
            switch (upgrade.type)
            {
                // ── Часто-повторяемые: процентные бонусы ──────────
                case UpgradeType.MaxHealth:
                    // Current health rises by the same amount, so the new capacity arrives filled:
                    // 80/100 plus 20 becomes 100/120.
                    data.maxHealth += upgrade.value;
                    data.currentHealth += upgrade.value;
                    break;

                case UpgradeType.Damage:
                    // value is a fraction of the current damage, so stacks compound. Damage 25
                    // with value 0.2 gives 30, and a second stack gives 36, not 35.
                    data.damage += data.damage * upgrade.value;
                    break;

                case UpgradeType.FireRate:
                    data.firerate += data.firerate * upgrade.value;
                    break;

                case UpgradeType.MoveSpeed:
                    data.moveSpeed += data.moveSpeed * upgrade.value;
                    break;

                case UpgradeType.ShiftSpeed:
                    data.shiftSpeed += upgrade.value;
                    break;

                case UpgradeType.JumpForce:
                    data.jumpForce += upgrade.value;
                    break;

                case UpgradeType.MaxJumps:
                    // Rounded to the nearest integer before adding, so a value of 0.4 adds no
                    // jump.
                    data.maxJumps += Mathf.RoundToInt(upgrade.value);
                    break;

                case UpgradeType.Armor:
                    data.armor += upgrade.value;
                    break;

                case UpgradeType.MagazineMultiplier:
                    data.magazineMultiplier += data.magazineMultiplier * upgrade.value;
                    break;

                case UpgradeType.ReserveMultiplier:
                    data.reserveMultiplier += data.reserveMultiplier * upgrade.value;
                    break;

                // ── Режим автострельбы (value игнорируется) ────────
                case UpgradeType.EnableAutoFire:
                    // Only sets the flag, so further stacks add nothing.
                    data.isAutoFire = true;
                    break;

                // ── Пробитие врагов ───────────────────────────────
                case UpgradeType.PiercingCount:
                    data.piercingCount += Mathf.RoundToInt(upgrade.value);
                    break;

                // ── Выносливость ──────────────────────────────────
                case UpgradeType.MaxStamina:
                    data.maxStamina += upgrade.value;
                    data.currentStamina += upgrade.value;
                    break;

                case UpgradeType.StaminaRegen:
                    data.staminaRegenRate += upgrade.value;
                    break;

                case UpgradeType.StaminaCostPerJump:
                    data.staminaCostPerJump += upgrade.value;
                    break;

                // ── Валюта и одноразовые бонусы ───────────────────
                case UpgradeType.Coins:
                    data.AddCoins(Mathf.RoundToInt(upgrade.value));
                    break;

                case UpgradeType.AddReserveAmmo:
                    // Leaves data untouched and forwards the amount as a float to OnAddAmmo
                    // handlers. With none subscribed, the upgrade has no effect.
                    WeaponEventBus.RaiseAddAmmo(upgrade.value);
                    break;

                case UpgradeType.HealCurrent:
                    data.Heal(upgrade.value);
                    break;

                default:
                    // An unknown type is skipped with a warning, but ApplyCard still counts the
                    // card as applied.
                    Debug.LogWarning($"[UpgradeSystem] Unhandled UpgradeType: {upgrade.type}");
                    break;
            }
        }

        // Список истории применённых апгрейдов для текущего забега
        static readonly List<(CardUpgradeSO card, CardField field)> _history = new();
    }
}
