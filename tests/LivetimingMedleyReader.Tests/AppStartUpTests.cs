/*
 * Checks that starting the app empties Akavache's LocalMachine cache when the stored "version"
 * entry differs from 6.1.0 or is missing. In both cases the app then writes 6.1.0 and drops the
 * other entries. The test seeds the cache and runs OnCreate on a new MainApplication. It then
 * reads the cache back and blocks on each observable with Wait.
 */
using System;
using System.Reactive.Linq;
using Akavache;
using LivetimingMedleyReader.Droid;
using Xunit;

namespace LivetimingMedleyReader.Tests
{
    [Collection("service")]
    public class AppStartUpTests
    {
        /// <summary>
        /// xUnit builds the class anew for each test, so StartUp.Init runs before every test.
        /// </summary>
        public AppStartUpTests(ResultsServiceFixture service)
        {
            StartUp.Init();
        }

        [Fact]
        public void TheApplicationEmptiesTheCacheOfAnotherVersion()
        {
            // The seeding below comes after one full create and terminate, so the next OnCreate
            // finds the entries as an earlier run of another version would have left them.
            var application = new MainApplication(IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
            application.OnCreate();
            application.OnTerminate();
            BlobCache.LocalMachine.InsertObject("version", "6.0.0");
            BlobCache.LocalMachine.InsertObject("/api/MeetList/1999", "stale");

            new MainApplication(IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer).OnCreate();

            Assert.Equal("6.1.0", BlobCache.LocalMachine.GetObject<string>("version").Wait());
            // A missing key gives a null creation time, so this proves the stale meet list was
            // removed.
            Assert.Null(BlobCache.LocalMachine.GetCreatedAt("/api/MeetList/1999").Wait());

            // A cache with no version at all is emptied too.
            BlobCache.LocalMachine.InvalidateAll();
            BlobCache.LocalMachine.InsertObject("/api/MeetList/1999", "stale");
            new MainApplication(IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer).OnCreate();
            Assert.Equal("6.1.0", BlobCache.LocalMachine.GetObject<string>("version").Wait());
            Assert.Null(BlobCache.LocalMachine.GetCreatedAt("/api/MeetList/1999").Wait());
        }
    }
}
