namespace TheRebirthKnight
{
    /// <summary>
    /// Kind of spawn place; a wave group spawns only at points and zones of the same kind.
    /// </summary>
    public enum EnumSpawnType
    {
        Ground,
        Elevated
    }
}
