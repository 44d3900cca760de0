/*
 * Defines a pickup that heals the current player data and then announces the new health on the
 * player event bus.
 */
using UnityEngine;

namespace TheRebirthKnight
{
    public class HealthPickup : PickupBase
    {
        [SerializeField] private int _healAmount = 25;

        protected override void Collect(PlayerController player)
        {
            // The touching player is not used; healing goes to PlayerManager's current data, and
            // the int amount widens to float.
            ApplyEffect(_healAmount);
        }

        public static bool ApplyEffect(float amount)
        {
            var data = PlayerManager.Instance?.Current;
            if (data == null) return false;

            // The return value is true only when health actually rose, so healing at full health
            // reports false. The change event fires either way.
            float before = data.currentHealth;
            data.Heal(amount);
            PlayerEventBus.RaiseHealthChanged(data.currentHealth, data.maxHealth, true);
            return data.currentHealth > before;
        }
    }
}
