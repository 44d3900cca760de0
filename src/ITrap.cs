/*
 * A marker interface with no members, used to tag trap types.
 */
namespace TheRebirthKnight
{
    public interface ITrap
    {
    }
}
