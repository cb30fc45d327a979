/*
 * Checks how a lane row picks the title and value of its left (place) and right (time) columns.
 * The choice depends on the race's RowSource, the sort order passed to the constructor, the laps,
 * the final time and the medal. Each RaceItem is built by Race with fixed ranks and times, and the
 * test changes one field at a time.
 */
using System.Collections.Generic;
using System.Globalization;
using LivetimingHub.Models;
using LivetimingHub.Resources;
using LivetimingHub.ViewModels;
using Xunit;

namespace LivetimingMedleyReader.Tests
{
    /// <summary>
    /// The rules by which a lane shows its place and its times.
    /// </summary>
    [Collection("service")]
    public class PresentingLaneItemTests
    {
        /// <summary>
        /// Composing sets the static service providers, and the invariant culture makes the
        /// localized titles match the English strings asserted below.
        /// </summary>
        public PresentingLaneItemTests(ResultsServiceFixture service)
        {
            service.Compose();
            LocalizedString.Culture = CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// RowSource selects the race state the lane shows; the tests use 2 for a start list, 3 for
        /// a race being swum and 4 for a result. Times are in milliseconds, so QualificationTime
        /// 61000 is 1:01.00.
        /// </summary>
        static RaceItem Race(byte rowSource) => new RaceItem
        {
            RowSource = rowSource, FirstName = "Ann", LastName = "Dahl", Lane = 4, Place = 2, RankByClass = 1, RankByFinalTime = 5,
            RankByQualifyingTime = 3, QualificationTime = 61000, EstimatedFinalTime = 60500, NumberOfLaps = 4,
        };

        /// <summary>
        /// Each lap's Time is 15000 ms more than the one before it (15000, 30000, …), so count is
        /// the number of laps swum so far.
        /// </summary>
        static List<RaceLapItem> Laps(int count)
        {
            var laps = new List<RaceLapItem>();
            for (var i = 1; i <= count; i++)
                laps.Add(new RaceLapItem { Time = i * 15000 });
            return laps;
        }

        [Fact]
        public void ThePlaceColumnFollowsTheRaceStateAndTheSortOrder()
        {
            var result = Race(4);
            // Sort order 3 shows RankByFinalTime (5), while orders 1 and 2 both show Place (2).
            Assert.Equal("5", new PresentingLaneItem(result, 3).LeftDetailText);
            Assert.Equal("2", new PresentingLaneItem(result, 2).LeftDetailText);
            Assert.Equal("2", new PresentingLaneItem(result, 1).LeftDetailText);
            Assert.Equal("Place", new PresentingLaneItem(result, 1).LeftTitleText);

            var start = Race(2);
            // Before the race, order 1 shows the lane (4) and order 3 shows RankByQualifyingTime
            // (3).
            Assert.Equal(("Lane", "4"), (new PresentingLaneItem(start, 1).LeftTitleText, new PresentingLaneItem(start, 1).LeftDetailText));
            Assert.Equal(("Rank", "3"), (new PresentingLaneItem(start, 3).LeftTitleText, new PresentingLaneItem(start, 3).LeftDetailText));

            // With a medal awarded, the place column shows the medal image, and its number is
            // asserted as 3 for sort order 2.
            result.MedalAwarded = 1;
            result.Place = 7;
            var medal = new PresentingLaneItem(result, 2);
            Assert.True(medal.LeftMedalImageIsVisible);
            Assert.Equal(3, medal.LeftMedalImageNumber);
        }

        [Fact]
        public void TheTimeColumnGoesFromEntryTimeThroughLapsToFinalTime()
        {
            var swimming = Race(3);
            var lane = new PresentingLaneItem(swimming, 1);
            // With no laps, the time column shows the entry time: 61000 ms formats as "1.01,00".
            Assert.Equal(("Entry time", "1.01,00"), (lane.RightTitleText, lane.RightDetailText));

            swimming.Laps = Laps(2);
            lane = new PresentingLaneItem(swimming, 1);
            // Two of four laps are swum, so the title names lap 2 and the value is empty. Setting
            // ShowEstimatedFinalTime changes the same item's getters, showing 60500 ms as
            // "1.00,50".
            Assert.Equal(("Lap 2", ""), (lane.RightTitleText, lane.RightDetailText));
            lane.ShowEstimatedFinalTime = true;
            Assert.Equal(("Estimated time", "1.00,50"), (lane.RightTitleText, lane.RightDetailText));

            swimming.Laps = Laps(4);
            swimming.FinalTime = 3723000;
            lane = new PresentingLaneItem(swimming, 1);
            // 3723000 ms is 1 h 2 min 3 s, which is formatted with hours as "1:02:03".
            Assert.Equal(("Final time", "1:02:03"), (lane.RightTitleText, lane.RightDetailText));

            var unfinished = Race(4);
            // A final time of -1 gives a FinalTime of 0 and hides the right column's title.
            unfinished.FinalTime = -1;
            lane = new PresentingLaneItem(unfinished, 1);
            Assert.Equal(0, lane.FinalTime);
            Assert.False(lane.RightTitleTextIsVisible);
        }
    }
}
