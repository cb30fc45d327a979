using System;
using System.Linq;
using System.Threading.Tasks;
using LivetimingHub;
using LivetimingHub.Helpers;
using LivetimingHub.Models;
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
            provider = service.Compose();
        }

        T Resolve<T>() => provider.GetRequiredService<T>();

        void ChooseMeet() => Resolve<IMeetInformationViewModel>().MeetItem = new MeetItem { MedleyLivetimingPath = "M2026BERGEN", PoolSize = 3, Lanes = 8 };

        [Fact]
        public async Task MeetListShowsTheYearsMeetsUnderTheirMonths()
        {
            var meetList = Resolve<IMeetListViewModel>();
            meetList.Year = "2026";
            await meetList.RefreshAsyncCommand.ExecuteAsync();
            WaitFor(() => meetList.MeetObjectList.Count == 4);

            Assert.Equal(new[] { typeof(MeetItemMonthBaseModel), typeof(MeetItem), typeof(MeetItemMonthBaseModel), typeof(MeetItem) }, meetList.MeetObjectList.Select(x => x.GetType()));
            Assert.Equal(new[] { "Vårstevnet 2026", "Kortbane-NM 2026" }, meetList.MeetObjectList.OfType<MeetItem>().Select(x => x.Name));
            Assert.Contains("2026", meetList.Years);
            Assert.Equal(2, meetList.MonthCollection.Count);
        }

        [Fact]
        public void MeetEventsLoadForTheChosenMeetAndStepThroughHeats()
        {
            var events = Resolve<IMeetEventsViewModel>();
            ChooseMeet();
            WaitFor(() => events.MeetEvents.Sessions.Count == 2);

            var next = events.GetNextMeetEventHeat(1, 2);
            var previous = events.GetPreviousMeetEventHeat(2, 1);
            Assert.Equal((2L, 1), (next.MeetEventItem.EventNumber, next.Heat));
            Assert.Equal((1L, 2), (previous.MeetEventItem.EventNumber, previous.Heat));
        }

        [Fact]
        public void ScheduleAndDocumentsLoadWhenShown()
        {
            ChooseMeet();
            var schedule = Resolve<IMeetScheduleViewModel>();
            var documents = Resolve<IDocumentViewModel>();
            schedule.ViewModelDidAppear();
            documents.ViewModelDidAppear();

            WaitFor(() => schedule.MeetSchedule.Count == 6 && documents.Documents.Count == 2);
            Assert.Equal(2, schedule.MeetSchedule.Count(x => x.Headding > 0));
        }

        [Fact]
        public async Task EventRacesAreGroupedByClassForResultsAndByHeatOnRequest()
        {
            ChooseMeet();
            var races = Resolve<IEventRacesViewModel>();
            races.RaceId = 1;
            await races.RefreshAsyncCommand.ExecuteAsync();
            WaitFor(() => races.Presenting.Count == 1);

            Assert.Equal(new[] { "Junior", "Senior" }, races.Presenting[0].GroupCollection.Select(x => x.CollectionText));
            await races.SortByHeatAsyncCommand.ExecuteAsync();
            Assert.Equal(SortType.ByHeat, races.SortOrder);
            Assert.Equal(new[] { "Heat: 1", "Heat: 2" }, races.Presenting[0].GroupCollection.Select(x => x.CollectionText));
            Assert.Equal(1 + 2 + 4, races.PresentingFlatCollection.Count);
        }

        [Fact]
        public void SwimmersLoadWithTheirClubsAndSearchNarrowsThem()
        {
            ChooseMeet();
            var swimmers = Resolve<ISwimmersViewModel>();
            swimmers.ViewModelDidAppear();
            WaitFor(() => swimmers.FilteredSwimmers.Count == 9);

            var bergen = swimmers.SwimClubs.Single(x => x.Name == "Bergen SK");
            Assert.Equal((1, 2), (bergen.Male, bergen.Female));
            swimmers.SearchText = "øren";
            WaitFor(() => swimmers.FilteredSwimmers.Count == 1);
            Assert.Equal("Kari Øren", swimmers.FilteredSwimmers[0].FullName);
        }

        [Fact]
        public async Task SwimmerRacesShowTheChosenSwimmersRaces()
        {
            ChooseMeet();
            var races = Resolve<ISwimmerRacesViewModel>();
            races.Swimmers.Add(new SwimmerItem { MeetSwimmerNumber = 1, FirstName = "Ann", LastName = "Dahl" });
            await races.RefreshAsyncCommand.ExecuteAsync();
            WaitFor(() => races.Presenting.Count == 2);

            Assert.Equal(new[] { "100m fri kvinner", "200m medley kvinner" }, races.Presenting.Select(x => x.EventText).OrderBy(x => x));
            Assert.IsType<RaceItemHeader>(races.PresentingFlatCollection[0]);
        }

        [Fact]
        public void LiveShowsTheHeatBeingSwum()
        {
            ChooseMeet();
            var live = Resolve<ILiveViewModel>();
            live.ViewModelDidAppear();
            try
            {
                WaitFor(() => live.PresentingLanes.Count == 2);
                Assert.Equal((1, 1), (live.EventNumber, live.HeatNumber));
                Assert.Equal(new[] { 3, 4 }, live.PresentingLanes.Select(x => x.RaceItemRaw.Lane));
                Assert.True(live.ViewModelIsVisible);
            }
            finally
            {
                live.ViewModelDidDisappear();
            }
        }

        [Fact]
        public void NetworkTimeComesFromTheSntpServer()
        {
            var time = InternetDateTime.GetNetworkTime();

            Assert.Equal(DateTimeKind.Utc, time.Kind);
            Assert.InRange((time - DateTime.UtcNow).Duration(), TimeSpan.Zero, TimeSpan.FromSeconds(2));
        }
    }
}
