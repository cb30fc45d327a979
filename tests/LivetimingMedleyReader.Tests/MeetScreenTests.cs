/*
 * Drives the meet's screens with text commands and checks the screen text they leave behind. Each
 * test begins where the constructor's Start(Meet) leaves the phone. It passes commands such as
 * "open", "item", "tap", "menu" and "back" to Run, then asserts on the string that ScreenWith or
 * Screen returns. Labels, list rows, spinner choices, checkbox states and text styles appear in
 * that string as name, value and markers like [x] or (bold).
 */
using System.Linq;
using LivetimingHub.Helpers;
using Xunit;

namespace LivetimingMedleyReader.Tests
{
    /// <summary>
    /// The meet's screens, opened the way the main activity opens them, behind the licence.
    /// </summary>
    [Collection("service")]
    public sealed class MeetScreenTests : PhoneTest
    {
        /// <summary>
        /// The fixture parameter ties the class to the "service" collection, so xUnit has created
        /// the shared fixture before Start runs.
        /// </summary>
        public MeetScreenTests(ResultsServiceFixture service)
        {
            Start(Meet);
        }

        [Fact]
        public void TheOverviewShowsTheMeetAndItsClubs()
        {
            // The overview lists club rows, so this club appears among them next to the meet's own
            // details.
            var screen = ScreenWith("rootviewName \"Tromsø SK\"");

            Assert.Contains("labelmeetorganiser \"Bergen SK\"", screen);
            Assert.Contains("numberoflanes \"8\"", screen);
            Assert.Contains("labelswimmersandswims \"8 swimmers, 4 women, 4 men\"", screen);
            Assert.Contains("rootviewName \"Bergen SK\"", screen);
            // After the refresher's refresh, the screen must also show Oslo IL's row.
            Run("refresh refresher");
            ScreenWith("rootviewName \"Oslo IL\"");
        }

        [Fact]
        public void TheEventsListTheSessionsAndAnEventOpensItsRaces()
        {
            // An item index names a group of the expandable list, and "group.child" names a row
            // inside it; expanding group 1 shows its events under a session header.
            Run("open MeetEventsFragment", "item exapndableList 1");
            var screen = ScreenWith("event_text \"4. 4x50m fri lag\"");
            Assert.Contains("session_text \"1:", screen);

            // Opening an event row swaps the list for the races screen, so the expandable list
            // must be gone and the spinner names the event.
            Run("item exapndableList 1.1");
            screen = ScreenWith("event_spinner [4x50m fri lag]");
            Assert.Contains("items_midtext \"Bergen SK Lag 1 - (0)\"", screen);
            Assert.DoesNotContain("exapndableList", screen);
        }

        [Fact]
        public void TheRacesOfAnEventFollowTheSortOrderAndTheEventChosen()
        {
            // The races screen first opens grouped by class, so Junior and Senior cards both
            // appear.
            Run("open MeetEventsFragment", "item exapndableList 0", "item exapndableList 0.0");
            var byClass = ScreenWith("textview_cardview \"Junior\"");
            Assert.Contains("textview_cardview \"Senior\"", byClass);

            // Sorted by heat, both swimmers must come before the "Heat: 2" card, which places them
            // in an earlier heat.
            Run("menu meny_eventraces_heat");
            var byHeat = ScreenWith("textview_cardview \"Heat: 2\"");
            Assert.True(byHeat.IndexOf("Ann Dahl") < byHeat.IndexOf("Kari Øren") && byHeat.IndexOf("Kari Øren") < byHeat.IndexOf("Heat: 2"));

            // next_event moves to the following event, whose rows include Per Berg.
            Run("tap next_event");
            ScreenWith("items_midtext \"Per Berg - (2007)\"");
            Run("item event_spinner 2");
            ScreenWith("event_spinner [200m medley kvinner]");

            // An event without races keeps its header row, and with it the way on.
            Run("item event_spinner 4");
            ScreenWith("event_spinner [50m rygg menn]");
            // From the raceless event at spinner index 4, previus_event must still step back, here
            // to the relay.
            Run("tap previus_event");
            ScreenWith("event_spinner [4x50m fri lag]");

            // The screen's menu items go with it.
            Run("back");
            // After back, the races menu items must be gone from the screen that follows.
            Assert.DoesNotContain("meny_eventraces", ScreenWith("rootviewName"));
        }

        [Fact]
        public void TheScheduleShowsHeadingsInBoldAndNotesInItalics()
        {
            Run("open MeetScheduleFragment");
            // Headings carry the (bold) marker and notes carry (italic), each in the same text
            // view.
            var screen = ScreenWith("tv_schedule_text \"Søndag 14. desember\" (bold)");

            Assert.Contains("tv_schedule_text \"Premieutdeling etter hver øvelse\" (italic)", screen);
            Assert.Contains("tv_time_text \"08:00\"", screen);
        }

        [Fact]
        public void TheDocumentsAreListed()
        {
            Run("open DocumentsFragment");

            Assert.Contains("tv_document_name \"Startliste\"", ScreenWith("tv_document_name \"Innbydelse\""));
        }

        [Fact]
        public void HelpOpensAndCloses()
        {
            Run("open HelpDialogFragment");
            ScreenWith("help_button1");

            Run("tap help_button1");
            Assert.DoesNotContain("help_button1", Screen());
        }

        [Fact]
        public void TheNotificationQuestionIsAskedOnceAndItsChoicesKept()
        {
            // This test gets a new, empty app data folder, so the launch below finds no files
            // saved by earlier tests.
            Xamarin.Essentials.FileSystem.AppDataDirectory = System.IO.Directory.CreateTempSubdirectory("ltm-phone").FullName;
            Launch(Meet);
            // On the first launch the question starts with favourites checked and the meet's
            // events unchecked.
            Assert.Contains("notification_favorites [x]", ScreenWith("notification_events [ ]"));

            // Each tap flips one choice, and ok closes the dialog before the app launches again.
            Run("tap notification_events", "tap notification_favorites", "tap notification_ok");
            Launch(Meet);

            // The second launch must keep both flipped choices and not ask the question again.
            Assert.True(LTMSettings.PushNotificationCurrentMeetEvents);
            Assert.False(LTMSettings.PushNotificationFavoriteSwimmer);
            Assert.DoesNotContain("notification_ok", Screen());
        }
    }
}
