namespace DorriVia.Client.V3
{
    /// <summary>
    /// A race that won an award: the swimmer's club, the year and the stroke.
    /// </summary>
    public class SwimmerAwardRaceModel
    {
        public string SwimClubName { get; set; }
        public int AwardYear { get; set; }
        public string RaceStroke { get; set; }
    }
}
