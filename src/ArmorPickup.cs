/*
 * Defines a pickup that adds armor to the current player data and then announces the new armor
 * values on the player event bus.
 */
using UnityEngine;

namespace TheRebirthKnight
{
    public class ArmorPickup : PickupBase
    {
        [SerializeField] private int _armorAmount = 10;

        protected override void Collect(PlayerController player)
        {
            // The touching player is not used; the armor goes to PlayerManager's current data, and
            // the int amount widens to float.
            ApplyEffect(_armorAmount);
        }

        public static bool ApplyEffect(float amount)
        {
            var data = PlayerManager.Instance?.Current;
            if (data == null) return false;

            // The return value is true only when armor actually rose, so a pickup at full armor
            // reports false. The change event is raised either way.
            float before = data.currentArmor;
            data.AddArmor(amount);
            PlayerEventBus.RaiseArmorChanged(data.currentArmor, data.armor);
            return data.currentArmor > before;
        }
    }
}
