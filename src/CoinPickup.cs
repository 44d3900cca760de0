/*
 * Defines a coin pickup whose value is set at spawn through Init. On collection it adds that many
 * coins to PlayerManager and raises a coin-collected event.
 */
using UnityEngine;

namespace TheRebirthKnight
{
    public class CoinPickup : PickupBase
    {
        private int _value;

        /// <summary>
        /// Called after spawning, so a pooled coin takes the value for its current drop; until then
        /// _value is 0.
        /// </summary>
        public void Init(int value)
        {
            _value = value;
            Magnet.Reset();
        }

        protected override void Collect(PlayerController player)
        {
            PlayerManager.Instance?.AddCoins(_value);
            PickupEventBus.RaiseCoinCollected();
        }
    }
}
