namespace TheRebirthKnight
{
    /// <summary>
    /// A plain companion: follows the player and fights with the behaviour of CompanionBase.
    /// </summary>
    public class Companion : CompanionBase
    {
    }
}
