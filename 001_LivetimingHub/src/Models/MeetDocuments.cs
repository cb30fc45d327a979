namespace LivetimingHub.Models
{
    /// <summary>
    /// A line of a meet's timetable.
    /// </summary>
    public class MeetScheduleItem
    {
        /// <summary>
        /// Above 0 for a heading.
        /// </summary>
        public int Headding { get; set; }
        public int Italics { get; set; }
        public string Time { get; set; }
        public string ScheduleText { get; set; }
    }

    /// <summary>
    /// A document of a meet.
    /// </summary>
    public class DocumentCollection
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// An award of a swimmer.
    /// </summary>
    public class SwimmerTrophyModel
    {
        public string AwardCategory { get; set; }
        public string Award { get; set; }
        public string SwimClubName { get; set; }
        public int AwardYear { get; set; }
        public string RaceStroke { get; set; }
    }
}
