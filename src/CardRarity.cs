/*
 * Four card rarities; their implicit values run from Common 0 to Legendary 3.
 */
namespace TheRebirthKnight
{
    public enum CardRarity
    {
        Common,
        Rare,
        Epic,
        Legendary
    }
}
