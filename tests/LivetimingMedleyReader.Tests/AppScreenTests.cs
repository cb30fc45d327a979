using System;
using System.IO;
using System.Linq;
using LivetimingHub.Helpers;
using LivetimingHub.ViewModels;
using LivetimingMedleyReader.Droid;
using LivetimingMedleyReader.Start;
using Microsoft.Extensions.DependencyInjection;
using Plugin.InAppBilling;
using Xunit;

namespace LivetimingMedleyReader.Tests
{
    /// <summary>
    /// The app's screens through the start program's phone, on a fresh phone each.
    /// </summary>
    [Collection("service")]
    public sealed class AppScreenTests : IDisposable
    {
        readonly StringWriter output = new StringWriter();
        PhoneShell shell;

        public AppScreenTests(ResultsServiceFixture service)
        {
            Xamarin.Essentials.FileSystem.AppDataDirectory = Directory.CreateTempSubdirectory("ltm-phone").FullName;
            Xamarin.Essentials.FileSystem.CacheDirectory = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "cache");
        }

        /// <summary>
        /// Starts the app and answers the first start's notification question.
        /// </summary>
        void Start(params string[] extras)
        {
            shell = PhoneShell.Start(extras, output);
            shell.Run("tap notification_ok");
        }

        string Screen()
        {
            output.GetStringBuilder().Clear();
            shell.Run("screen");
            return output.ToString();
        }

        public void Dispose() => shell?.Stop();

        [Fact]
        public void TheFirstStartShowsTheMeetChooserWithTheServicesMeets()
        {
            Start();
            Assert.True(shell.Phone.PumpUntil(() => Screen().Contains("Kortbane-NM 2026"), TimeSpan.FromSeconds(10)));

            var screen = Screen();
            Assert.Contains("includedcardmeetmonth_textview_headline \"March 2026\"", screen);
            Assert.Contains("includedcardmeetitem_textview_meetname \"Vårstevnet 2026\"", screen);
            Assert.Contains("swimmeetview_spinner_year_collection [2026]", screen);

            shell.Run($"item swimmeetview_spinner_year_collection {DateTime.Now.Year + 1 - 2025}");
            Assert.True(shell.Phone.PumpUntil(() => Screen().Contains("Julestevnet 2025"), TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void UnlicensedAPurchaseAnswersUnpaidAndTheNavigationStaysLocked()
        {
            Start();
            shell.Phone.PumpUntil(() => Screen().Contains("Kortbane-NM 2026"), TimeSpan.FromSeconds(10));

            shell.Run("item meetlistview_recyclerview 3");
            Assert.True(shell.Phone.PumpUntil(() => Screen().Contains("purchaseTitleSting \"unlimited_access\""), TimeSpan.FromSeconds(10)));
            shell.Run("item purchase_recyclerview 2");
            shell.Run("menu navigation_live");

            var screen = Screen();
            Assert.Contains("purchase_button_purchase", screen);
            Assert.Contains("meetlistview_recyclerview", screen);
            Assert.False(LTMSettings.SettingsIsLicensed);
            Assert.False(StartUp.ServiceProvider.GetRequiredService<IMeetInformationViewModel>().IsLicensed);
            Assert.DoesNotContain("lanesRecyclerView", screen);
        }

        [Fact]
        public void WithAPurchaseChoosingAMeetSetsItAndClosesTheChooser()
        {
            var purchase = new InAppBillingPurchase { ProductId = "unlimited_access", ItemType = ItemType.InAppPurchase, PurchaseToken = "token" };
            StandInBilling.Purchases.Add(purchase);
            try
            {
                Start();
                shell.Phone.PumpUntil(() => Screen().Contains("Kortbane-NM 2026"), TimeSpan.FromSeconds(10));

                shell.Run("item meetlistview_recyclerview 3");

                Assert.True(shell.Phone.PumpUntil(() => !Screen().Contains("meetlistview_recyclerview"), TimeSpan.FromSeconds(10)));
                Assert.Equal("M2026BERGEN", StartUp.ServiceProvider.GetRequiredService<IMeetInformationViewModel>().Id);
                Assert.StartsWith("== MainActivity \"Kortbane-NM 2026\"", Screen());
            }
            finally
            {
                StandInBilling.Purchases.Remove(purchase);
            }
        }

        [Fact]
        public void StartedWithAMeetTheMainScreenShowsIt()
        {
            Start("meet-item={\"medleyLivetimingPath\":\"M2026BERGEN\",\"name\":\"Kortbane-NM 2026\",\"endDate\":\"2099-01-01T00:00:00Z\"}");

            Assert.StartsWith("== MainActivity \"Kortbane-NM 2026\"", Screen());
            Assert.DoesNotContain("meetlistview_recyclerview", Screen());
        }
    }
}
