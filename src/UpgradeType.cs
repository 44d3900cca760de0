/*
 * Kinds of upgrade; the implicit values run from MaxHealth 0 to HealCurrent 17, and Unity stores
 * enum fields as these numbers.
 */
namespace TheRebirthKnight
{
    public enum UpgradeType
    {
        MaxHealth,
        Damage,
        FireRate,
        MoveSpeed,
        ShiftSpeed,
        JumpForce,
        MaxJumps,
        Armor,
        MagazineMultiplier,
        ReserveMultiplier,
        EnableAutoFire,
        PiercingCount,
        MaxStamina,
        StaminaRegen,
        StaminaCostPerJump,
        Coins,
        AddReserveAmmo,
        HealCurrent
    }
}
