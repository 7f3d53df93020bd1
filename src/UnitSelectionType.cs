/// <summary>
/// How many cell clicks a spell waits for; Grid sends clicks to the magic handler while the count
/// is above zero. NORMAL is no spell, a kill or freeze spell takes its target cell, and teleport
/// takes the unit and then the free cell.
/// </summary>
public static class UnitSelectionType
{
    public const int NORMAL = 0;
    public const int MAGIC_KILL = 1;
    public const int MAGIC_MOVEMENT = 2;
}
