/*
 * Lets callers start an interaction without knowing the object's concrete type.
 */
namespace TheRebirthKnight
{
    public interface IInteractable
    {
        void TryInteract();
    }
}
