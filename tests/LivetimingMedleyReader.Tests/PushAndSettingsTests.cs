/*
 * Drives the push, drawer and settings features on the phone and checks their effects outside the
 * screen. Those effects are the tags registered with NotificationHub, the meet view model,
 * LTMSettings, the results service's favourites list and the recreated activity. Work that ends
 * after the command returns is awaited with PumpUntil and a time limit.
 */
using System;
using System.Linq;
using System.Net.Http;
using LivetimingHub.Helpers;
using LivetimingHub.ViewModels;
using LivetimingMedleyReader.Droid;
using Microsoft.Extensions.DependencyInjection;
using WindowsAzure.Messaging;
using Xunit;

namespace LivetimingMedleyReader.Tests
{
    /// <summary>
    /// Push notifications, the drawer's settings and favourite sync, through the stand-in phone.
    /// </summary>
    [Collection("service")]
    public sealed class PushAndSettingsTests : PhoneTest
    {
        readonly ResultsServiceFixture service;

        public PushAndSettingsTests(ResultsServiceFixture service)
        {
            this.service = service;
            Start(Meet);
        }

        /// <summary>
        /// Registrations are keyed by "device-token"; before registration this returns an empty
        /// array, so Length checks don't fail on a missing key.
        /// </summary>
        string[] Tags() => NotificationHub.Registrations.TryGetValue("device-token", out var tags) ? tags : Array.Empty<string>();

        [Fact]
        public void RegistrationTagsFollowTheTwoSettingsAndTheFavourites()
        {
            // A favourite "Ann Dahl 2008" becomes the tag "ANN#DAHL#2008": upper case, with '#' in
            // place of spaces.
            LTMSettings.FavoriteSwimmers = new System.Collections.Generic.List<string> { "Ann Dahl 2008" };
            Run("open NotificationDialogFragment", "tap notification_events", "tap notification_ok");
            // The joined tags are the failure message, so a timeout shows what was registered.
            Assert.True(shell.Phone.PumpUntil(() => Tags().Length == 3, TimeSpan.FromSeconds(5)), string.Join(",", Tags()));
            // Order matters here: the meet id, then the meet's events, then the favourite.
            Assert.Equal(new[] { "MEETID:M2026BERGEN", "MEETEVENTS:M2026BERGEN", "ANN#DAHL#2008" }, Tags());

            // The drawer shows the dialog's choice, so its first tap turns the meet's events off.
            Run("menu action_bar_notification_my_events");
            // Turning the meet's events off drops both meet tags and leaves only the favourite.
            Assert.True(shell.Phone.PumpUntil(() => Tags().Length == 1, TimeSpan.FromSeconds(5)), string.Join(",", Tags()));
            Assert.Equal(new[] { "ANN#DAHL#2008" }, Tags());
        }

        [Fact]
        public void APushedMeetSetsTheMeet()
        {
            // The push carries a body and a meet-item JSON with medleyLivetimingPath and
            // isLicensed true.
            Run("push body=Julestevnet starter nå. meet-item={\"medleyLivetimingPath\":\"M2025OSLO\",\"name\": \"Julestevnet 2025\",\"isLicensed\":true}");

            var meet = StartUp.ServiceProvider.GetRequiredService<IMeetInformationViewModel>();
            Assert.Equal("M2025OSLO", meet.Id);
            // The meet id is taken from the payload, but IsLicensed is expected to stay false.
            Assert.False(meet.IsLicensed);
        }

        [Fact]
        public void FavouriteSyncPushesTheLocalFavouritesAndTakesTheServicesList()
        {
            using var client = new HttpClient();
            // The service gets a favourite only it knows, given URL-encoded in the path, before
            // the local list is set.
            client.PostAsync(service.Uri + "securedapi/FavoriteSwimmers/AddFavoriteSwimmer/name=JON%20VIK%202008", null).Wait();
            LTMSettings.FavoriteSwimmers = new System.Collections.Generic.List<string> { "Lise Hansen 2006" };

            Run("menu action_bar_favorite_swimmer_sync");

            // Sync must bring the service's entry into the local list and store the local entry in
            // upper case.
            Assert.True(shell.Phone.PumpUntil(() => LTMSettings.FavoriteSwimmers.Contains("JON VIK 2008"), TimeSpan.FromSeconds(10)));
            Assert.Contains("LISE HANSEN 2006", LTMSettings.FavoriteSwimmers);
            // The service's JSON must then hold the local favourite as a quoted string.
            Assert.Contains("\"LISE HANSEN 2006\"", client.GetStringAsync(service.Uri + "securedapi/FavoriteSwimmers").Result);
            Run("menu action_bar_favorite_swimmer_sync");
        }

        [Fact]
        public void TheNetworkBannerComesAndGoesAndBackReturnsToTheMainScreen()
        {
            ScreenWith("rootviewName \"Bergen SK\"");
            // Going offline adds the status card on top of the main screen, and the club rows
            // stay.
            Run("network off");
            var offline = Screen();
            Assert.Contains("statusMessageCard", offline);
            Assert.Contains("rootviewName \"Bergen SK\"", offline);
            Run("network on");
            Assert.DoesNotContain("statusMessageCard", Screen());

            // Back from the schedule must return to the main screen with its refresher.
            Run("open MeetScheduleFragment", "back");
            Assert.Contains("rootviewName \"Bergen SK\"", ScreenWith("refresher"));
        }

        [Fact]
        public void TheThemeChoiceIsKeptAndTheActivityRecreated()
        {
            var before = shell.Phone.TopActivity;
            // Item 1 of the theme dialog is night mode, and choosing it recreates the activity.
            Run("menu action_bar_theme", "item dialog 1");

            Assert.Equal(AndroidX.AppCompat.App.AppCompatDelegate.ModeNightYes, LivetimingHub.Helpers.AndroidSettings.ThemeSelection);
            Assert.NotSame(before, shell.Phone.TopActivity);
            Assert.Contains("refresher", Screen());
        }
    }
}
