/*
 * Loads the schedule of the meet whose Id the meet information view model holds and shows it in
 * MeetSchedule. From construction on, each ModelUpdated of that model clears the schedule on the
 * main thread and reloads it, and each appearance while not visible reloads it too, provided an Id
 * is set. A refresh reloads with the cache cleared. ViewModelLoadData and ViewModelDataLoaded
 * bracket a load, and NetworkException reports errors that no case of the switch names.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using LivetimingHub.Helpers;
using LivetimingHub.Models;
using LivetimingHub.Services;
using Microsoft.Extensions.Logging;
using MvvmHelpers;
using Refit;
using Xamarin.Essentials;

namespace LivetimingHub.ViewModels
{
    [Android.Runtime.Preserve(AllMembers = true)]
    public class MeetScheduleViewModel : BaseViewModel, IMeetScheduleViewModel
    {
        readonly IMeetScheduleRestService _meetScheduleRestService;

        ILogger<MeetScheduleViewModel> Logger { get; }

        public event Action<Exception> NetworkException;
        public event Action ViewModelLoadData;
        public event Action ViewModelDataLoaded;

        /// <summary>
        /// Looked up in the service provider on every access rather than stored.
        /// </summary>
        static IMeetInformationViewModel MeetInformationViewModel => (IMeetInformationViewModel)ServicesConfiguration.ServiceProvider.GetService(typeof(IMeetInformationViewModel));

        public UiObservableRangeCollection<MeetScheduleItem> MeetSchedule { get; } = new();

        public MeetScheduleViewModel(IMeetScheduleRestService meetScheduleRestService, ILogger<MeetScheduleViewModel> logger)
        {
            Logger = logger;
            Logger.ClassInitialized(nameof(MeetScheduleViewModel));
            _meetScheduleRestService = meetScheduleRestService ?? throw new ArgumentNullException(nameof(meetScheduleRestService));
            // Subscribed in the constructor, so this view model follows every meet change from
            // then on.
            MeetInformationViewModel.ModelUpdated += MeetInformationViewModel_ModelUpdated;
        }

        public override void ViewModelDidAppear()
        {
            Logger.ModuleCalled();
            // Unlike the meet list, no loaded key is kept: every appearance with an Id loads
            // again.
            if (!ViewModelIsVisible && !string.IsNullOrEmpty(MeetInformationViewModel.Id))
            {
                _ = Task.Run(() => LoadData());
            }
            base.ViewModelDidAppear();
        }

        void MeetInformationViewModel_ModelUpdated()
        {
            Logger.ModuleCalled();
            // A new meet clears the old schedule before the new one loads.
            MainThread.BeginInvokeOnMainThread(MeetSchedule.Clear);
            // Runs on the thread pool while the clear waits for the main thread.
            _ = Task.Run(() => LoadData());
        }

        internal override async Task ExecuteRefreshAsyncCommand()
        {
            Logger.ModuleCalled();
            await Task.Run(() => LoadData(true)).ConfigureAwait(false);
        }

        internal void LoadData(bool clearCache = false)
        {
            Logger.ModuleCalled();
            // Without a meet Id, no request is made and neither event is raised.
            if (string.IsNullOrEmpty(MeetInformationViewModel.Id))
            {
                return;
            }

            ViewModelLoadData?.Invoke();
            UiViewModelIsBussy = true;
            // The Id is read again here; passing true for clearCache makes the service skip its
            // cache.
            _meetScheduleRestService.GetMeetScheduleObservable(MeetInformationViewModel.Id, CancellationToken.None, clearCache)
                .Subscribe(schedule =>
                {
                    UpdateMeetSchedule(schedule);
                    UiViewModelIsBussy = false;
                    ViewModelDataLoaded?.Invoke();
                }, ex =>
                {
                    // Matching is by exact type name, so a derived type with another name goes to
                    // the default case.
                    switch (ex.GetType().Name)
                    {
                        case nameof(ApiException):
                            if (((ApiException)ex).StatusCode == HttpStatusCode.NotFound)
                            {
                                Logger.LogInformation(ex.Message, ex);
                            }
                            else
                            {
                                Logger.InformationException(ex, nameof(LoadData));
                            }
                            // A meet without a schedule shows an empty list.
                            UpdateMeetSchedule(new List<MeetScheduleItem>());
                            ViewModelDataLoaded?.Invoke();
                            break;
                        case nameof(Polly.Timeout.TimeoutRejectedException):
                        case nameof(HttpRequestException):
                        case "IOException":
                        case "SocketException":
                        case "WebException":
                        case "JsonException":
                            // Network errors keep the schedule shown and raise no
                            // ViewModelDataLoaded.
                            Logger.LogWarning(ex.Message, ex);
                            break;
                        case "TaskCanceledException":
                        case "OperationCanceledException":
                            Logger.LogInformation(ex.Message, ex);
                            break;
                        default:
                            Logger.CriticalException(ex, nameof(IMeetScheduleRestService.GetMeetScheduleObservable));
                            NetworkException?.Invoke(ex);
                            break;
                    }
                    // The busy flag is cleared whatever the error.
                    UiViewModelIsBussy = false;
                });
        }

        void UpdateMeetSchedule(IEnumerable<MeetScheduleItem> schedule)
        {
            // A null schedule leaves the list unchanged, while an empty one clears it.
            if (schedule != null)
                MeetSchedule.ReplaceRange(schedule);
        }
    }
}
