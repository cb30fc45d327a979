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
        ByRace = 3,
        // The names the app's screens use: Rank is the class order of the event races screen.
        Heat = ByHeat,
        Class = ByClass,
        Race = ByRace,
        Rank = ByClass
    }
}
