using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Akavache;
using Android.BillingClient.Api;
using DorriVia.Client.V3.ViewModels;
using LivetimingHub.ViewModels;
using LivetimingMedleyReader.Droid;
using LivetimingMedleyReader.Droid.Helpers;
using Microsoft.Extensions.DependencyInjection;
using Plugin.InAppBilling;
using SwimLaneLive.Client.Services;
using Xunit;
using static LivetimingMedleyReader.Tests.ResultsServiceFixture;

namespace LivetimingMedleyReader.Tests
{
    [Collection("service")]
    public class AppStartUpTests
    {
        public AppStartUpTests(ResultsServiceFixture service)
        {
            StartUp.Init();
        }

        static T Resolve<T>() => StartUp.ServiceProvider.GetRequiredService<T>();

        [Fact]
        public async Task StartUpJoinsThePartsAndPointsThemAtTheService()
        {
            var meetList = Resolve<IMeetListViewModel>();
            meetList.Year = "2026";
            await meetList.RefreshAsyncCommand.ExecuteAsync();
            var logo = await Resolve<SwimClubLogoService>().DownloadSwimClubLogoAsync("Bergen SK", CancellationToken.None);
            var awards = (IAwardsMeetSwimmersViewModel)DorriVia.Client.V3.ServicesConfigurationExtensions.ServiceProvider.GetService(typeof(IAwardsMeetSwimmersViewModel));
            awards.LoadDataAsync("M2026BERGEN");

            WaitFor(() => meetList.MeetObjectList.Count == 4 && awards.TopSwimmers.Count() == 5);
            Assert.NotEmpty(logo);
        }

        [Fact]
        public void TheApplicationEmptiesTheCacheOfAnotherVersion()
        {
            var application = new MainApplication(IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
            application.OnCreate();
            application.OnTerminate();
            BlobCache.LocalMachine.InsertObject("version", "6.0.0");
            BlobCache.LocalMachine.InsertObject("/api/MeetList/1999", "stale");

            new MainApplication(IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer).OnCreate();

            Assert.Equal("6.1.0", BlobCache.LocalMachine.GetObject<string>("version").Wait());
            Assert.Null(BlobCache.LocalMachine.GetCreatedAt("/api/MeetList/1999").Wait());
            Assert.Equal("LivetimingMedleyReader", BlobCache.ApplicationName);
        }

        [Fact]
        public async Task BillingAnswersUnpaidUntilAPurchaseIsThere()
        {
            var billing = Resolve<BillingSupport>();

            var products = await billing.GetSkuDetailsAsync();
            var cancelled = await Assert.ThrowsAsync<BillingClientException>(() => billing.PurchaseAsync(products[0]));

            Assert.Equal(new[] { "subscription_monthly_01", "subscription_yearly_01", "unlimited_access" }, products.Select(x => x.Sku));
            Assert.Equal(BillingResponseCode.UserCancelled, cancelled.BillingClientError);
            Assert.False(await billing.IsLicensedAsync());

            var purchase = new InAppBillingPurchase { ProductId = "unlimited_access", ItemType = ItemType.InAppPurchase, PurchaseToken = "token" };
            StandInBilling.Purchases.Add(purchase);
            try
            {
                Assert.True(await billing.IsLicensedAsync());
                Assert.Equal("token", (await billing.PurchasesResult()).Single().PurchaseToken);
            }
            finally
            {
                StandInBilling.Purchases.Remove(purchase);
            }
        }
    }
}
