/*
 * Drives the live heat view and the swimmers list on the phone, checking the live heat over time
 * as well as search, favourites and sorting. Tests use Run to act, ScreenWith and Screen to read,
 * and PumpUntil to wait for the timed heats and async saves. Heat reduces a live screen to its
 * event text and heat number, so two screens can be compared as the heat moves on.
 */
using System.Text.RegularExpressions;
using LivetimingHub.Helpers;
using Xunit;

namespace LivetimingMedleyReader.Tests
{
    /// <summary>
    /// The live heat, the swimmers and their races, opened behind the licence.
    /// </summary>
    [Collection("service")]
    public sealed class SwimmerAndLiveScreenTests : PhoneTest
    {
        public SwimmerAndLiveScreenTests(ResultsServiceFixture service)
        {
            Start(Meet);
        }

        /// <summary>
        /// Group 1 is the text after dayAndEventTime " or spinnerEventsDropdown [, up to a newline
        /// or ']'. [^\0]*? then crosses lines lazily to the first heat_number value, group 2. For
        /// example, spinnerEventsDropdown [100m fri kvinner] followed later by heat_number "2"
        /// gives "100m fri kvinner 2". With no match, both groups are empty and the result is a
        /// single space.
        /// </summary>
        static string Heat(string screen) => Regex.Match(screen, "(?:dayAndEventTime \"|spinnerEventsDropdown \\[)([^\\n\\]]*)[^\\0]*?heat_number \"([^\"]*)\"").Groups is var g ? g[1].Value + " " + g[2].Value : "";

        [Fact]
        public void LiveShowsTheHeatAndFollowsItsChange()
        {
            Run("menu action_bar_live_advanced_navigation", "open LiveFragment");
            var screen = ScreenWith("lapIndicatorTitle");
            // A live lane's middle title has the form "name - (year)".
            Assert.Matches("middleTitle \"[^\"]+ - \\(\\d+\\)\"", screen);
            var first = Heat(screen);

            // The heat counts as changed only when it differs from the first and has more than one
            // character, which rules out the single space from a failed match.
            Assert.True(shell.Phone.PumpUntil(() => Heat(Screen()) is var now && now != first && now.Length > 1, System.TimeSpan.FromSeconds(15)));
            // The lanes show their laps while the heat is swum.
            Assert.True(shell.Phone.PumpUntil(() => Regex.IsMatch(Screen(), "rightTitle \"Lap \\d\"\\s+rightNumber \"\\d"), System.TimeSpan.FromSeconds(15)));

            // A heat chosen from the spinner shows its rows, an entries-only relay heat too.
            Run("item spinnerEventsDropdown 3");
            // A relay heat shows the team as club and team number, with (0) as its year.
            ScreenWith("middleTitle \"Bergen SK Lag 1 - (0)\"");
        }

        [Fact]
        public void SearchNarrowsTheSwimmersAndTheStarMakesAFavourite()
        {
            Run("open SwimmersFragment");
            ScreenWith("textview_swimmer_name \"Jon Vik (2008)\"");

            // The search is lower case yet finds "Øren", and it hides swimmers who don't match.
            Run("text menu_search øren");
            var screen = Screen();
            Assert.Contains("textview_swimmer_name \"Kari Øren (2010)\"", screen);
            Assert.DoesNotContain("Jon Vik", screen);

            Run("tap imageview_swimmer_favorite");
            // The star stores the favourite as name and birth year, without the brackets.
            Assert.True(shell.Phone.PumpUntil(() => LTMSettings.FavoriteSwimmers.Contains("Kari Øren 2010"), System.TimeSpan.FromSeconds(5)));
            Run("tap menu_checkbox_all");
            ScreenWith("checkbox_swimmer_selected [x]");
        }

        [Fact]
        public void ASwimmersRacesAreListedWithStatsAndSortedByClass()
        {
            Run("open SwimmersFragment", "text menu_search dahl");
            ScreenWith("Ann Dahl (2008)");

            // Index 0 is the only row the "dahl" search leaves, so this opens Ann Dahl's races.
            Run("item itemsListSwimmers 0");
            ScreenWith("presenting_race_view_title \"Ann Dahl\"");
            var screen = ScreenWith("smAwardGold \"1\"");
            Assert.Contains("eventText \"100m fri kvinner\"", screen);
            Assert.Contains("eventText \"200m medley kvinner\"", screen);

            // Races first appear under heat headings.
            Assert.Contains("hi_collectionText \"Heat: 1\"", screen);
            Run("menu sort_by_class");
            // Sorting by class replaces the heat headings with class headings such as Senior.
            Assert.True(shell.Phone.PumpUntil(() => !Screen().Contains("hi_collectionText \"Heat: 1\""), System.TimeSpan.FromSeconds(5)));
            Assert.Contains("hi_collectionText \"Senior\"", Screen());
        }
    }
}
