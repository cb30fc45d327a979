/*
 * Loads the meets of one year from the rest service and shows them grouped by calendar month, both
 * as month groups in MonthCollection and as one flat list of headings and meets in MeetObjectList.
 * ViewModelDidAppear starts a load only when the year shown differs from _loadedYear, and a
 * refresh always reloads with the cache cleared. _loadedYear is set before each request and reset
 * to null after network, cancellation and unexpected failures, so the next appearance tries again.
 * ViewModelLoadData and ViewModelDataLoaded bracket a load, and the two index helpers find where
 * the first meet that has not ended sits in each list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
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
    /// <summary>
    /// The meets of a year by month. MeetObjectList holds each month's heading followed by its meets.
    /// </summary>
    [Android.Runtime.Preserve(AllMembers = true)]
    public class MeetListViewModel : BaseViewModel, IMeetListViewModel
    {
        /// <summary>
        /// The first year of the meet list.
        /// </summary>
        const int FirstYear = 2015;

        readonly IMeetListRestService _meetListRestService;
        /// <summary>
        /// Starts as the current year in invariant digits, the same form as the entries of Years.
        /// </summary>
        string _year = DateTime.Now.Year.ToString(CultureInfo.InvariantCulture);
        /// <summary>
        /// The year of the last load started; null after a failed load, so the list reloads on the
        /// next appearance.
        /// </summary>
        string _loadedYear;
        bool _isLicensed;

        ILogger<MeetListViewModel> Logger { get; }

        /// <summary>
        /// Raised only for errors that no case of the switch in LoadData names.
        /// </summary>
        public event Action<Exception> NetworkException;
        public event Action ViewModelLoadData;
        /// <summary>
        /// Raised after a successful load and after any ApiException, but not after network or
        /// cancellation errors.
        /// </summary>
        public event Action ViewModelDataLoaded;

        public UiObservableRangeCollection<MeetMonthCollectionModel> MonthCollection { get; } = new();

        public UiObservableRangeCollection<object> MeetObjectList { get; } = new();

        /// <summary>
        /// From next year back to the first year.
        /// </summary>
        public UiObservableRangeCollection<string> Years { get; } = new(Enumerable.Range(FirstYear, DateTime.Now.Year + 2 - FirstYear).Reverse().Select(x => x.ToString(CultureInfo.InvariantCulture)));

        /// <summary>
        /// Same order and length as MeetObjectList, but with each meet wrapped in a MeetItemModel.
        /// </summary>
        public List<MeetItemMonthBaseModel> MeetItemsList { get; set; } = new();

        public string Year
        {
            get => _year;
            set => UiSetProperty(ref _year, value);
        }

        public bool IsLicensed
        {
            get => _isLicensed;
            set => UiSetProperty(ref _isLicensed, value);
        }

        public MeetListViewModel(IMeetListRestService meetListRestService, ILogger<MeetListViewModel> logger)
        {
            Logger = logger;
            Logger.ClassInitialized(nameof(MeetListViewModel));
            _meetListRestService = meetListRestService ?? throw new ArgumentNullException(nameof(meetListRestService));
        }

        public override void ViewModelDidAppear()
        {
            Logger.ModuleCalled();
            // The list loads once per year shown; a refresh reloads it.
            if (!ViewModelIsVisible && _loadedYear != Year)
            {
                // Fire and forget: the page appears at once while the request runs on the thread
                // pool.
                _ = Task.Run(() => LoadData());
            }
            base.ViewModelDidAppear();
        }

        internal override async Task ExecuteRefreshAsyncCommand()
        {
            Logger.ModuleCalled();
            // Passing true makes the rest service skip its cache for this request.
            await Task.Run(() => LoadData(true)).ConfigureAwait(false);
        }

        internal void LoadData(bool clearCache = false)
        {
            Logger.ModuleCalled();
            // Year is read once so the request and _loadedYear name the same year even if Year
            // changes meanwhile; setting _loadedYear before the request keeps a later appearance
            // for the same year from starting a second load.
            var year = Year;
            _loadedYear = year;
            ViewModelLoadData?.Invoke();
            UiViewModelIsBussy = true;
            _meetListRestService.GetMeetListObservable(year, CancellationToken.None, clearCache)
                .Subscribe(meets =>
                {
                    UpdateMeetList(meets);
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
                                // A year without meets shows an empty list.
                                Logger.LogInformation(ex.Message, ex);
                                UpdateMeetList(new List<MeetItem>());
                            }
                            else
                            {
                                // Other API errors keep the list shown and keep _loadedYear, so
                                // they are not retried on the next appearance.
                                Logger.InformationException(ex, nameof(LoadData));
                            }
                            ViewModelDataLoaded?.Invoke();
                            break;
                        case nameof(Polly.Timeout.TimeoutRejectedException):
                        case nameof(HttpRequestException):
                        case "IOException":
                        case "SocketException":
                        case "WebException":
                        case "JsonException":
                            Logger.LogWarning(ex.Message, ex);
                            // Cleared so the next appearance retries this year.
                            _loadedYear = null;
                            break;
                        case "TaskCanceledException":
                        case "OperationCanceledException":
                            Logger.LogInformation(ex.Message, ex);
                            _loadedYear = null;
                            break;
                        default:
                            Logger.CriticalException(ex, nameof(IMeetListRestService.GetMeetListObservable));
                            NetworkException?.Invoke(ex);
                            _loadedYear = null;
                            break;
                    }
                    // The busy flag is cleared whatever the error.
                    UiViewModelIsBussy = false;
                });
        }

        void UpdateMeetList(IEnumerable<MeetItem> meets)
        {
            // A null list leaves everything as it was, while an empty list clears all three lists.
            if (meets == null)
                return;
            // Sorting before grouping keeps the months in date order, because GroupBy keeps the
            // order in which keys first appear: meets starting on the 3rd and 20th of one month
            // and the 5th of the next give two groups, of two meets and one.
            var months = meets.OrderBy(x => x.StartDate)
                .GroupBy(x => new DateTime(x.StartDate.Year, x.StartDate.Month, 1))
                .Select(month =>
                {
                    var collection = new MeetMonthCollectionModel { MonthName = month.Key.ToString("MMMM yyyy", CultureInfo.CurrentCulture) };
                    collection.AddRange(month.Select(meet => new MeetItemModel { MonthName = collection.MonthName, Meet = meet }));
                    return collection;
                })
                .ToList();
            // Each month becomes its heading followed by its meets, so months of two and one meets
            // give five entries.
            MeetItemsList = months.SelectMany(month => new MeetItemMonthBaseModel[] { new() { MonthName = month.MonthName } }.Concat(month)).ToList();
            MonthCollection.ReplaceRange(months);
            // Meets are unwrapped to MeetItem while headings stay, so an index here is the same
            // index in MeetItemsList.
            MeetObjectList.ReplaceRange(MeetItemsList.Select(x => x is MeetItemModel meet ? (object)meet.Meet : x).ToList());
        }

        /// <summary>
        /// The position of the given meet, or by default of the first meet that has not ended.
        /// </summary>
        public LtIndexPath GetMonthCollectionIndexPath(MeetItemModel meetItem = null)
        {
            var months = MonthCollection.ToList();
            for (var section = 0; section < months.Count; section++)
            {
                // The row counts only the meets of that month, not its heading; by default a meet
                // ending today still counts as not ended.
                var row = months[section].FindIndex(x => meetItem == null ? x.Meet.EndDate.Date >= DateTime.Today : x.Meet == meetItem.Meet);
                if (row > -1)
                    return new LtIndexPath { Section = section, Row = row };
            }
            // No match, for example when every meet has ended or the list is empty.
            return null;
        }

        /// <summary>
        /// The index in MeetObjectList of the first meet that has not ended, or -1.
        /// </summary>
        public int GetObjectCollectionIndex() =>
            MeetObjectList.ToList().FindIndex(x => x is MeetItem meet && meet.EndDate.Date >= DateTime.Today);
    }
}
