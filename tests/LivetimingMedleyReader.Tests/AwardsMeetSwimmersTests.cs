/*
 * Tests the awards view model of meet M2026BERGEN. The constructor wires the client through
 * dependency injection against the fixture's configuration and starts the load. It blocks until
 * the swimmer list has entries, so each test starts from loaded data. The tests check the first
 * list, how search and category, medal and stroke toggles narrow it, and that a late reply for a
 * meet chosen earlier is dropped.
 */
using System;
using System.Linq;
using System.Threading;
using DorriVia.Client.V3;
using DorriVia.Client.V3.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace LivetimingMedleyReader.Tests
{
    [Collection("service")]
    public class AwardsMeetSwimmersTests
    {
        readonly IAwardsMeetSwimmersViewModel viewModel;

        public AwardsMeetSwimmersTests(ResultsServiceFixture service)
        {
            var services = new ServiceCollection();
            services.AddLogging();
            services.AddDorriViaClientV3(service.Configuration);
            viewModel = services.BuildServiceProvider().GetRequiredService<IAwardsMeetSwimmersViewModel>();
            using var loaded = new ManualResetEventSlim();
            // Only a load event that brings swimmers sets the signal, so an event with an empty
            // list keeps the wait going.
            viewModel.ViewModelDataLoaded += () => { if (viewModel.TopSwimmers.Any()) loaded.Set(); };
            viewModel.LoadDataAsync("M2026BERGEN");
            // Wait gives false after 20 seconds without data, which fails the test in its
            // constructor.
            Assert.True(loaded.Wait(TimeSpan.FromSeconds(20)));
        }

        /// <summary>
        /// First names are sorted, so the assertions do not depend on the order the view model
        /// keeps.
        /// </summary>
        static string[] Names(System.Collections.Generic.IEnumerable<SwimmerAwardsModel> swimmers) =>
            swimmers.Select(x => x.SwimmerFirstName).OrderBy(x => x).ToArray();

        [Fact]
        public void LoadsTheMeetsAwardsWithEveryCategoryChosenUnderTwentySwimmers()
        {
            Assert.Equal(new[] { "Ann", "Kari", "Lise", "Ola", "Per" }, Names(viewModel.TopSwimmers));
            Assert.True(viewModel.CategoryNMSelected && viewModel.CategoryJRSelected && viewModel.CategoryUMSelected && viewModel.CategoryAMOSelected && viewModel.CategoryLAMOSelected);

            // ToDictionary throws on a repeated first name, and Single throws on more than one
            // category. So these lines also prove each best entry holds exactly one category.
            var best = viewModel.BestPerformanceTopSwimmers.ToDictionary(x => x.SwimmerFirstName, x => x.AwardCategory.Single());
            Assert.Equal(new[] { "Ann", "Kari", "Per" }, best.Keys.OrderBy(x => x));
            Assert.Equal(("nm", "gold", 2025), (best["Ann"].AwardCategory, best["Ann"].Award.Single().Award, best["Ann"].Years.Single()));
            Assert.Equal(("um", "silver"), (best["Kari"].AwardCategory, best["Kari"].Award.Single().Award));
        }

        [Fact]
        public void FiltersAndSearchNarrowTheSwimmers()
        {
            // The search is cleared after the two checks, so the toggles below start from the full
            // list.
            viewModel.SearchText = "jenter bergen";
            Assert.Equal(new[] { "Ann", "Lise" }, Names(viewModel.TopSwimmers));
            viewModel.SearchText = "2010 Tromsø";
            Assert.Equal(new[] { "Kari" }, Names(viewModel.TopSwimmers));
            viewModel.SearchText = string.Empty;

            // Both "NM" and "nm" are used, so the test relies on categories being matched whatever
            // their case. With nm and nmjr off, Ann and Per drop out, leaving Kari, Lise and Ola.
            viewModel.ToggleCategory(false, "NM");
            viewModel.ToggleCategory(false, "nmjr");
            Assert.False(viewModel.CategoryNMSelected);
            Assert.Equal(new[] { "Kari", "Lise", "Ola" }, Names(viewModel.TopSwimmers));
            viewModel.ToggleCategory(true, "nm");

            // With the "awards" medal on, Ann keeps only her nmjr "gold award", and her nm medals
            // are filtered away.
            viewModel.ToggleMedal(true, "awards");
            var awarded = viewModel.TopSwimmers.ToList();
            Assert.Equal(new[] { "Ann", "Kari", "Lise", "Ola" }, Names(awarded));
            var ann = awarded.Single(x => x.SwimmerFirstName == "Ann").AwardCategory.Single();
            Assert.Equal(("nmjr", "gold award"), (ann.AwardCategory, ann.Award.Single().Award));
            viewModel.ToggleMedal(false, "awards");

            // The stroke is set as "Butterfly" and cleared as "butterfly". Only Ann's 2024 silver
            // is left.
            viewModel.ToggleStroke(true, "Butterfly");
            var butterfly = viewModel.TopSwimmers.Single();
            Assert.Equal("Ann", butterfly.SwimmerFirstName);
            Assert.Equal(new[] { 2024 }, butterfly.AwardCategory.Single().Years);
            Assert.Equal("silver", butterfly.AwardCategory.Single().Award.Single().Award);
            viewModel.ToggleStroke(false, "butterfly");
        }

        [Fact]
        public void ALateReplyForTheMeetChosenBeforeIsDropped()
        {
            // The fake service lets the test answer each meet's request by hand, in any order it
            // likes.
            var replies = new Replies();
            var switching = new AwardsMeetSwimmersViewModel(replies, Microsoft.Extensions.Logging.Abstractions.NullLogger<DorriVia.Client.V3.Services.AwardsMeetSwimmersService>.Instance);
            switching.LoadDataAsync("A");
            switching.LoadDataAsync("B");

            // B is answered first with Ann alone, and A's reply comes after it. A list of only Ann
            // shows the reply for A, the meet chosen earlier, was ignored.
            replies["B"].OnNext(viewModel.TopSwimmers.Where(x => x.SwimmerFirstName == "Ann").ToList());
            replies["A"].OnNext(viewModel.TopSwimmers.ToList());

            Assert.Equal(new[] { "Ann" }, Names(switching.TopSwimmers));
        }

        /// <summary>
        /// The dictionary is keyed by meet id. Each request stores a fresh subject under its id and
        /// returns it, so a second request for the same id replaces the first.
        /// </summary>
        class Replies : System.Collections.Generic.Dictionary<string, System.Reactive.Subjects.Subject<System.Collections.Generic.IEnumerable<SwimmerAwardsModel>>>, DorriVia.Client.V3.Services.IAwardsMeetSwimmersService
        {
            public IObservable<System.Collections.Generic.IEnumerable<SwimmerAwardsModel>> GetAwardsMeetSwimmersObservable(string id, CancellationToken? cancellationToken, bool clearCache = false) =>
                this[id] = new System.Reactive.Subjects.Subject<System.Collections.Generic.IEnumerable<SwimmerAwardsModel>>();
        }
    }
}
