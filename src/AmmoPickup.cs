/*
 * Defines a pickup that adds crossbow ammo. A touch pickup passes in the player that touched it,
 * while the one-argument overload looks up the player singleton. Both paths find the Crossbow
 * among the player's children.
 */
using UnityEngine;

namespace TheRebirthKnight
{
    public class AmmoPickup : PickupBase
    {
        [SerializeField] private int _amount = 15;

        protected override void Collect(PlayerController player)
        {
            ApplyEffect(_amount, player);
        }

        /// <summary>
        /// Returns false when no player instance exists, so it can be called from anywhere without
        /// a player in the scene.
        /// </summary>
        public static bool ApplyEffect(int amount)
        {
            PlayerController player = PlayerController.Instance;
            if (player == null)
            {
                return false;
            }

            return ApplyEffect(amount, player);
        }

        public static bool ApplyEffect(int amount, PlayerController player)
        {
            // Returns false without adding ammo when the player has no Crossbow anywhere in its
            // children.
            Crossbow crossbow = player.GetComponentInChildren<Crossbow>();
            if (crossbow == null)
            {
                return false;
            }
            crossbow.AddAmmo(amount);
            return true;
        }
    }
}
