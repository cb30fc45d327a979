namespace LivetimingHub.Helpers
{
    /// <summary>
    /// The int forms of LongExtensions, for the times the models hold as int.
    /// </summary>
    public static class IntExtensions
    {
        public static string TimeStampToString(this int timeStampInput) => ((long)timeStampInput).TimeStampToString();

        public static string ClockTimeToString(this int timeStampInput) => ((long)timeStampInput).ClockTimeToString();
    }
}
