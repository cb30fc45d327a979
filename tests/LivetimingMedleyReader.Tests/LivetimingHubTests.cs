/*
 * Tests LivetimingHub's services and view models, resolved from the fixture's composed provider.
 * They work against the results service's meet data, mostly for meet M2026BERGEN. The view models
 * load asynchronously, so most checks wait with WaitFor until the expected state appears.
 * Connectivity is static and is changed in one test, which puts it back afterwards.
 */
using System;
using System.Linq;
using System.Threading;
using System.Reactive.Linq;
using System.Threading.Tasks;
using LivetimingHub;
using LivetimingHub.Helpers;
using LivetimingHub.Models;
using LivetimingHub.Services;
using LivetimingHub.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using static LivetimingMedleyReader.Tests.ResultsServiceFixture;

namespace LivetimingMedleyReader.Tests
{
    [Collection("service")]
    public class LivetimingHubTests
    {
        readonly IServiceProvider provider;

        public LivetimingHubTests(ResultsServiceFixture service)
        {
            // Compose runs once per test, since xUnit makes a new instance for each test.
            provider = service.Compose();
        }

        T Resolve<T>() => provider.GetRequiredService<T>();

        /// <summary>
        /// Choosing the meet is what lets the event, race, live and swimmer view models below load
        /// M2026BERGEN.
        /// </summary>
        void ChooseMeet() => Resolve<IMeetInformationViewModel>().MeetItem = new MeetItem { MedleyLivetimingPath = "M2026BERGEN", PoolSize = 3, Lanes = 8 };

        [Fact]
        public async Task ASwimmersAwardsComeByBirthYearAndNames()
        {
            var awards = Resolve<ISwimmerAwardsRestService>();

            // LastAsync waits for the observable to complete and gives its final answer.
            var ann = await awards.GetAwardsObservable(2008, "Dahl", "Ann", CancellationToken.None).LastAsync();
            var per = await awards.GetAwardsObservable(2007, "Berg", "Per", CancellationToken.None).LastAsync();
            // The server gives one entry per award race, so Ann's three races give three tuples in
            // this order.
            Assert.Equal(new[] { ("nm", "gold", 2025, "freestyle"), ("nm", "silver", 2024, "butterfly"), ("nmjr", "gold award", 2023, "freestyle") },
                ann.Select(x => (x.AwardCategory, x.Award, x.AwardYear, x.RaceStroke)));
            Assert.Equal(("bronze", "Oslo IL"), per.Select(x => (x.Award, x.SwimClubName)).Single());
            // An unknown swimmer gives an empty list, not an error.
            Assert.Empty(await awards.GetAwardsObservable(2008, "Nobody", "Ann", CancellationToken.None).LastAsync());
        }

        [Fact]
        public void MeetEventsLoadForTheChosenMeetAndStepThroughHeats()
        {
            var events = Resolve<IMeetEventsViewModel>();
            ChooseMeet();
            WaitFor(() => events.MeetEvents.Sessions.Count == 2);

            // After event 1 heat 2 comes event 2 heat 1, and back from event 2 heat 1 lies event 1
            // heat 2. So event 1 has two heats. EventNumber is a long, hence 2L.
            var next = events.GetNextMeetEventHeat(1, 2);
            var previous = events.GetPreviousMeetEventHeat(2, 1);
            Assert.Equal((2L, 1), (next.MeetEventItem.EventNumber, next.Heat));
            Assert.Equal((1L, 2), (previous.MeetEventItem.EventNumber, previous.Heat));
        }

        [Fact]
        public async Task ClubRacesShowTheClubsSwimmersAndTeams()
        {
            ChooseMeet();
            var races = Resolve<ISwimmerRacesViewModel>();
            // With only club 1 chosen, every lane in the four groups must be a Bergen SK swimmer
            // or team.
            races.SwimClubs.Add(new SwimClubItem { Id = 1, Name = "Bergen SK" });
            await races.RefreshAsyncCommand.ExecuteAsync();
            WaitFor(() => races.Presenting.Count == 4);

            var lanes = races.Presenting.SelectMany(x => x.GroupCollection).SelectMany(x => x.PresentingLaneItemCollection).Select(x => x.RaceItemRaw.SwimClubName);
            Assert.All(lanes, x => Assert.Equal("Bergen SK", x));
        }

        [Fact]
        public async Task TheLiveEventListTakesTheResultsOfTheHeatJustSwum()
        {
            ChooseMeet();
            var live = Resolve<ILiveViewModel>();
            var eventRaces = Resolve<ILiveEventRacesViewModel>();
            await eventRaces.RefreshAsyncCommand.ExecuteAsync();
            live.ViewModelDidAppear();
            try
            {
                // First the test waits until the shown lanes all belong to the current event and
                // heat, and records that heat.
                WaitFor(() => live.PresentingLanes.Count > 0 && live.PresentingLanes.All(x => x.EventNumber == live.EventNumber && x.HeatNumber == live.HeatNumber));
                var first = (live.EventNumber, live.HeatNumber);

                // The heat change reaches the event list, which takes the finished heat's results.
                WaitFor(() => eventRaces.Presenting.Single(x => (x.EventNumber, x.HeatNumber) == first).PresentingLaneItemCollection
                    .All(x => x.RaceItemRaw.FinalTime == x.RaceItemRaw.EstimatedFinalTime && x.RaceItemRaw.Laps.Count == x.RaceItemRaw.NumberOfLaps));
            }
            finally
            {
                // The finally pairs ViewModelDidDisappear with ViewModelDidAppear even when a wait
                // times out.
                live.ViewModelDidDisappear();
            }
        }

        [Fact]
        public void FavouritesAndSelectionAreKept()
        {
            ChooseMeet();
            var swimmers = Resolve<ISwimmersViewModel>();
            swimmers.ViewModelDidAppear();
            WaitFor(() => swimmers.FilteredSwimmers.Count == 9);
            var per = swimmers.FilteredSwimmers.Single(x => x.FirstName == "Per");

            // A favourite is stored in LTMSettings as first name, last name and birth year. The
            // second toggle removes it again.
            swimmers.ToggleFavoriteSwimmerAsyncCommand.Execute(per);
            WaitFor(() => swimmers.FavoriteSwimmers.Contains(per));
            Assert.Contains("Per Berg 2007", LTMSettings.FavoriteSwimmers);
            swimmers.ToggleFavoriteSwimmerAsyncCommand.Execute(per);
            WaitFor(() => !LTMSettings.FavoriteSwimmers.Contains("Per Berg 2007"));

            swimmers.ToggleCheckedSwimmerAsyncCommand.Execute(per);
            WaitFor(() => swimmers.SelectedSwimmers.Count == 1);
            // After one swimmer is checked, the test expects the check-all status to be true.
            Assert.True(swimmers.CheckBoxAllItemsStatus);
            swimmers.ToggleCheckedSwimmerAsyncCommand.Execute(per);
            WaitFor(() => swimmers.SelectedSwimmers.Count == 0);
        }

        [Fact]
        public async Task InAppPurchaseListsProductsAndAPurchaseAnswersUnpaid()
        {
            var purchase = Resolve<IInAppPurchaseViewModel>();

            // The purchase is expected to leave the app unlicensed, both in the view model and in
            // LTMSettings.
            await purchase.GetBillableProducts(new[] { "licence" });
            await purchase.PurchaseItem("licence", string.Empty);

            Assert.False(purchase.IsLicensed);
            Assert.False(LTMSettings.SettingsIsLicensed);
        }

        [Fact]
        public async Task ADocumentsRefreshWithoutAMeetEndsAtOnce()
        {
            var documents = Resolve<IDocumentViewModel>();

            // No meet is chosen in this test, so the refresh must return with the busy flag
            // cleared.
            await documents.RefreshAsyncCommand.ExecuteAsync();

            Assert.False(documents.UiViewModelIsBussy);
        }

        [Fact]
        public void RemovedItemsAreReportedWhereTheyStoodAndAllPropertiesChangedIsLogged()
        {
            var items = new System.Collections.ObjectModel.ObservableRangeCollection<string>(new[] { "a", "b", "c", "d" });
            var mirror = items.ToList();
            items.CollectionChanged += (_, e) =>
            {
                for (var i = 0; i < e.OldItems.Count; i++)
                    mirror.RemoveAt(e.OldStartingIndex);
            };

            // The mirror replays each event by removing OldItems.Count entries at
            // OldStartingIndex. Removing "a" at 0 leaves b, c, d, and then "c" at 1 leaves b, d.
            // One event for both at index 0 would instead remove a and b.
            items.RemoveRange(new[] { "a", "c" });

            Assert.Equal(new[] { "b", "d" }, mirror);
            // A null property name means all properties changed. The test passes if logging it
            // does not throw.
            Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance.PropertyChangedNotification(new System.ComponentModel.PropertyChangedEventArgs(null));
        }

        [Fact]
        public void CachedDataIsRefetchedOnlyWhenOnlineAndForcedOrOld()
        {
            var meetList = Resolve<LivetimingHub.Services.IMeetListRestService>();
            // Answers counts the values the observable gives before it completes.
            int Answers(bool clearCache) => meetList.GetMeetListObservable("2025", System.Threading.CancellationToken.None, clearCache).ToEnumerable().Count();

            // The first call fetches and answers once. The second is served once from the cache. A
            // forced refresh online answers twice, and offline it answers once.
            Assert.Equal(1, Answers(false));
            Assert.Equal(1, Answers(false));
            Assert.Equal(2, Answers(true));
            Xamarin.Essentials.Connectivity.SetNetworkAccess(Xamarin.Essentials.NetworkAccess.None);
            try
            {
                Assert.Equal(1, Answers(true));
            }
            finally
            {
                // Connectivity is static, so it is put back online even if the assertion fails.
                Xamarin.Essentials.Connectivity.SetNetworkAccess(Xamarin.Essentials.NetworkAccess.Internet);
            }
        }

    }
}
