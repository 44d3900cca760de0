/*
 * Two spawn modes: at a single point or within a zone.
 */
namespace TheRebirthKnight
{
    public enum SpawnMode
    {
        Point,
        Zone
    }
}
