/*
 * Read-only holder for one shop offer: two fixed card upgrades plus an array of random-slot cards,
 * stored exactly as passed to the constructor.
 */
namespace TheRebirthKnight
{
    public class ShopOffer
    {
        public readonly CardUpgradeSO   StaticCard1;
        public readonly CardUpgradeSO   StaticCard2;
        public readonly CardUpgradeSO[] RandomSlots;

        public ShopOffer(CardUpgradeSO static1, CardUpgradeSO static2, CardUpgradeSO[] randomSlots)
        {
            StaticCard1 = static1;
            StaticCard2 = static2;
            RandomSlots = randomSlots;
        }
    }
}
