/*
 * A one-method contract for objects that can be made to explode.
 */
namespace TheRebirthKnight
{
    public interface IExplosive
    {
        void Explode();
    }
}
