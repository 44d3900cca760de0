/*
 * Static events the shop publishes when it generates an offer, swaps the card in one slot, or
 * closes. The Raise methods are internal, so outside code can only subscribe.
 */
namespace TheRebirthKnight
{
    public static class EventShop
    {
        /// <summary>Вызывается при каждой генерации нового предложения.</summary>
        public static event System.Action<ShopOffer> OnOfferGenerated;

        /// <summary>Обновлён отдельный слот (UI-карточка поменялась).</summary>
        public static event System.Action<int, CardUpgradeSO> OnSlotRefreshed;

        /// <summary>Магазин закрыт.</summary>
        public static event System.Action OnShopClosed;

        internal static void RaiseOfferGenerated(ShopOffer offer)
            => OnOfferGenerated?.Invoke(offer);

        internal static void RaiseSlotRefreshed(int index, CardUpgradeSO card)
            => OnSlotRefreshed?.Invoke(index, card);

        internal static void RaiseShopClosed()
            => OnShopClosed?.Invoke();
    }
}
