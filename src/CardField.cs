/*
 * Places where a card view is shown; the tutorial's chest card uses Chest.
 */
namespace TheRebirthKnight
{
    public enum CardField
    {
        Shop,
        Chest,
        RandomSlot
    }
}
