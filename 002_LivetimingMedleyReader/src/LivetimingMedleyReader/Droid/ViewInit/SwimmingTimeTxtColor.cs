namespace LivetimingMedleyReader.Droid.ViewInit
{
    /// <summary>
    /// The colour codes of a time: PresentingLaneItem.MiddleDetailRightTextColor and PresentingLapTime's
    /// TimeTextColor.
    /// </summary>
    public static class SwimmingTimeTxtColor
    {
        /// <summary>
        /// Slower than before.
        /// </summary>
        public const int PositiveLongTime = 1;
        /// <summary>
        /// As fast or faster.
        /// </summary>
        public const int Positive = 2;
        /// <summary>
        /// Computed, slower.
        /// </summary>
        public const int Unknown = 11;
        /// <summary>
        /// Computed, faster.
        /// </summary>
        public const int NotSwimming = 12;
        public const int Dsq = 19;
        public const int ShowDsqWithCode = 99;
    }
}
