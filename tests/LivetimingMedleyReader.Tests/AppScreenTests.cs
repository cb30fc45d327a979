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
    /// The app on a fresh stand-in phone, driven through the start program's commands.
    /// </summary>
    public abstract class PhoneTest : IDisposable
    {
        /// <summary>
        /// The JSON's only closing brace is its last character, which lets a test append fields by
        /// replacing "}".
        /// </summary>
        protected const string Meet = "meet-item={\"medleyLivetimingPath\":\"M2026BERGEN\",\"name\":\"Kortbane-NM 2026\",\"location\":\"Bergen\",\"organizer\":\"Bergen SK\",\"poolSize\":3,\"lanes\":8,\"endDate\":\"2099-01-01T00:00:00Z\"}";
        readonly StringWriter output = new StringWriter();
        protected PhoneShell shell;

        protected PhoneTest()
        {
            // Each test gets its own app data folder, with the cache inside it, so settings and
            // cached data do not carry over from another test.
            Xamarin.Essentials.FileSystem.AppDataDirectory = Directory.CreateTempSubdirectory("ltm-phone").FullName;
            Xamarin.Essentials.FileSystem.CacheDirectory = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "cache");
        }

        /// <summary>
        /// Starts the app and answers the first start's notification question.
        /// </summary>
        protected void Start(params string[] extras)
        {
            Launch(extras);
            shell.Run("tap notification_ok");
        }

        protected void Launch(params string[] extras)
        {
            // Any running shell is stopped first, so a test that launches twice drives only the
            // newest app.
            shell?.Stop();
            shell = PhoneShell.Start(extras, output);
        }

        protected void Run(params string[] commands)
        {
            foreach (var command in commands)
                shell.Run(command);
        }

        protected string Screen()
        {
            // Earlier command output is cleared, so the result holds this screen only.
            output.GetStringBuilder().Clear();
            shell.Run("screen");
            return output.ToString();
        }

        /// <summary>
        /// Waits up to ten seconds for the screen to show the text, and gives the screen.
        /// </summary>
        protected string ScreenWith(string text)
        {
            var screen = string.Empty;
            // The lambda keeps the last screen it read, so a failure shows what was on it.
            Assert.True(shell.Phone.PumpUntil(() => (screen = Screen()).Contains(text), TimeSpan.FromSeconds(10)), $"no \"{text}\" on\n{screen}");
            return screen;
        }

        public void Dispose() => shell?.Stop();
    }

    [Collection("service")]
    public sealed class AppScreenTests : PhoneTest
    {
        public AppScreenTests(ResultsServiceFixture service)
        {
        }

        [Fact]
        public void TheFirstStartShowsTheMeetChooserWithTheServicesMeets()
        {
            Start();
            var screen = ScreenWith("Kortbane-NM 2026");

            Assert.Contains("includedcardmeetmonth_textview_headline \"March 2026\"", screen);
            Assert.Contains("includedcardmeetitem_textview_meetname \"Vårstevnet 2026\"", screen);
            Assert.Contains("swimmeetview_spinner_year_collection [2026]", screen);

            // The index moves with the current year: in 2026 it is 2.
            shell.Run($"item swimmeetview_spinner_year_collection {DateTime.Now.Year + 1 - 2025}");
            ScreenWith("Julestevnet 2025");
        }

        [Fact]
        public void UnlicensedAPurchaseAnswersUnpaidAndTheNavigationStaysLocked()
        {
            Start();
            ScreenWith("Kortbane-NM 2026");

            shell.Run("item meetlistview_recyclerview 3");
            ScreenWith("purchaseTitleSting \"unlimited_access\"");
            shell.Run("item purchase_recyclerview 2");
            shell.Run("menu navigation_live");

            var screen = Screen();
            Assert.Contains("purchase_button_purchase", screen);
            Assert.Contains("meetlistview_recyclerview", screen);
            Assert.False(LTMSettings.SettingsIsLicensed);
            Assert.False(StartUp.ServiceProvider.GetRequiredService<IMeetInformationViewModel>().IsLicensed);
            Assert.DoesNotContain("lanesRecyclerView", screen);

            // Restore looks for an earlier purchase of the dialog's products; this test's own call makes one.
            var purchase = new InAppBillingPurchase { ProductId = "unlimited_access", ItemType = ItemType.InAppPurchase, PurchaseToken = "token" };
            StandInBilling.Purchases.Add(purchase);
            try
            {
                shell.Run("tap purchase_button_restore");
                Assert.True(shell.Phone.PumpUntil(() => StartUp.ServiceProvider.GetRequiredService<IInAppPurchaseViewModel>().IsLicensed, TimeSpan.FromSeconds(5)));
            }
            finally
            {
                // Purchases is shared across tests, so the purchase is always removed, even when
                // an assertion fails.
                StandInBilling.Purchases.Remove(purchase);
            }
        }

        [Fact]
        public void WithAPurchaseChoosingAMeetSetsItAndClosesTheChooser()
        {
            var purchase = new InAppBillingPurchase { ProductId = "unlimited_access", ItemType = ItemType.InAppPurchase, PurchaseToken = "token" };
            StandInBilling.Purchases.Add(purchase);
            try
            {
                Start();
                ScreenWith("Kortbane-NM 2026");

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
        public void StartedWithAMeetTheMainScreenShowsItWithoutALicence()
        {
            // isLicensed in the start extra does not license the view model, as the last assertion
            // checks.
            Start(Meet.Replace("}", ",\"isLicensed\":true}"));

            Assert.StartsWith("== MainActivity \"Kortbane-NM 2026\"", Screen());
            Assert.DoesNotContain("meetlistview_recyclerview", Screen());
            Assert.False(StartUp.ServiceProvider.GetRequiredService<IMeetInformationViewModel>().IsLicensed);
            Run("drawer");
            Assert.Matches("version \"[^\"]*2026", Screen());
        }

        [Fact]
        public void WithoutTheLicenceServerThePhoneDoesNotStartTheApp()
        {
            // The variable is process-wide; its old value is kept here and put back in finally,
            // even when it was unset.
            var serviceUri = Environment.GetEnvironmentVariable("LTM_SERVICE_URI");
            Environment.SetEnvironmentVariable("LTM_SERVICE_URI", "http://127.0.0.1:9/");
            try
            {
                var output = new StringWriter();
                // Start gives null when the licence server does not answer.
                Assert.Null(PhoneShell.Start(Array.Empty<string>(), output));
                Assert.Contains("does not answer", output.ToString());
            }
            finally
            {
                Environment.SetEnvironmentVariable("LTM_SERVICE_URI", serviceUri);
            }
        }
    }
}
