/*
 * Kinds of tutorial zone; BuildTutorial sets one through _zoneType, Fences twice.
 */
namespace TheRebirthKnight
{
    public enum TutorialZoneType
    {
        Movement,
        Jump,
        KillEnemy,
        Trap,
        Chest,
        Teleport,
        Fences
    }
}
