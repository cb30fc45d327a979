namespace LivetimingHub
{
    /// <summary>
    /// Values are explicit so any stored or transmitted number keeps its meaning if members are
    /// reordered.
    /// </summary>
    public enum SortType
    {
        Auto = 0,
        ByHeat = 1,
        ByClass = 2,
        ByRace = 3
    }
}
