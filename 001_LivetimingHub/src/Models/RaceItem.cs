/*
 * Holds one lane of one heat as plain data: who swims it, its place in the event, and its live
 * state and times. The view models group these rows by event, class or heat, and UpdateLive
 * refreshes an existing row from a newer live row of the same lane. Lap data comes in three forms:
 * the recorded laps, the estimated cumulative laps, and the calculated lap times, which are a list
 * of lists of timed steps with slower, faster and computed flags.
 */
using System.Collections.Generic;

namespace LivetimingHub.Models
{
    /// <summary>
    /// One lane of one heat: the swimmer or team, its state and its times in milliseconds.
    /// </summary>
    public class RaceItem
    {
        public int EventNumber { get; set; }
        public string EventDescription { get; set; }
        public int HeatNumber { get; set; }
        public int Lane { get; set; }
        public string ClassName { get; set; }
        /// <summary>
        /// EventRacesViewModel treats rows with the same value here as one entry: its heat and race
        /// groupings keep only the first such row.
        /// </summary>
        public int MedleyMeetEntryNumber { get; set; }
        public string PageTitleText { get; set; }
        public int UpdateId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string BirthYear { get; set; }
        public string SwimClubName { get; set; }
        /// <summary>
        /// "IKKEHC" means no class.
        /// </summary>
        public string DisabledClass { get; set; } = string.Empty;
        /// <summary>
        /// 1 active, 2 start, 3 ready or swimming, 4 result, 5 closed.
        /// </summary>
        public byte RowSource { get; set; }
        /// <summary>
        /// The rank fields here sort ascending in the race lists, so a row still at 0 comes before
        /// a row ranked 1.
        /// </summary>
        public int Place { get; set; }
        public int MedalAwarded { get; set; }
        public int Points { get; set; }
        public int RankByClass { get; set; }
        public int RankByFinalTime { get; set; }
        public int RankByQualifyingTime { get; set; }
        public int QualificationTime { get; set; }
        public int FinalTime { get; set; }
        public int EstimatedFinalTime { get; set; }
        /// <summary>
        /// When above 0, the heat header shows it through the int TimeStampToString, which widens
        /// it to long first.
        /// </summary>
        public int EstimatedHeatStartTime { get; set; }
        public string FinalTimeDescription { get; set; }
        public int Speed { get; set; }
        public int NumberOfLaps { get; set; }
        public List<RaceLapItem> Laps { get; set; } = new List<RaceLapItem>();
        /// <summary>
        /// Cumulative lap times.
        /// </summary>
        public List<RaceLapItem> EstimatedLaps { get; set; } = new List<RaceLapItem>();
        /// <summary>
        /// The outer list holds inner lists, and each item in an inner list is one step with its
        /// time and comparison flags.
        /// </summary>
        public RaceCalculatedLapTimeCollection CalculatedLapTimes { get; set; } = new RaceCalculatedLapTimeCollection();
        public RaceCalculatedTeamNameCollection CalculatedTeamNames { get; set; } = new RaceCalculatedTeamNameCollection();
        public int MeetDay { get; set; }
        public int MeetSession { get; set; }
        public int SortRating { get; set; }

        /// <summary>
        /// Takes the live state of the same lane: place, times, laps and ranks.
        /// </summary>
        public void UpdateLive(RaceItem live)
        {
            // Only the live fields are taken. Event, heat, lane, names, club, classes, entry
            // number, qualification time, lap count and meet day, session and sort fields keep
            // their old values.
            UpdateId = live.UpdateId;
            RowSource = live.RowSource;
            Place = live.Place;
            MedalAwarded = live.MedalAwarded;
            Points = live.Points;
            RankByClass = live.RankByClass;
            RankByFinalTime = live.RankByFinalTime;
            RankByQualifyingTime = live.RankByQualifyingTime;
            FinalTime = live.FinalTime;
            EstimatedFinalTime = live.EstimatedFinalTime;
            EstimatedHeatStartTime = live.EstimatedHeatStartTime;
            FinalTimeDescription = live.FinalTimeDescription;
            Speed = live.Speed;
            // These four assignments share the live row's list instances rather than copying them,
            // so a later change to either row's lists shows in both.
            Laps = live.Laps;
            EstimatedLaps = live.EstimatedLaps;
            CalculatedLapTimes = live.CalculatedLapTimes;
            CalculatedTeamNames = live.CalculatedTeamNames;
        }
    }

    /// <summary>
    /// One lap's time in milliseconds.
    /// </summary>
    public class RaceLapItem
    {
        public int Time { get; set; }
    }

    public class RaceCalculatedLapTimeCollection : List<RaceCalculatedLapTimeItemCollection>
    {
    }

    public class RaceCalculatedLapTimeItemCollection : List<RaceCalculatedLapTimeItem>
    {
    }

    public class RaceCalculatedLapTimeItem
    {
        public int Time { get; set; }
        public int Step { get; set; }
        public bool IsSlower { get; set; }
        public bool IsFaster { get; set; }
        public bool IsComputed { get; set; }
    }

    public class RaceCalculatedTeamNameCollection : List<RaceCalculatedTeamNameItem>
    {
    }

    /// <summary>
    /// A name paired with a time in milliseconds.
    /// </summary>
    public class RaceCalculatedTeamNameItem
    {
        public string Name { get; set; }
        public int Time { get; set; }
    }
}
