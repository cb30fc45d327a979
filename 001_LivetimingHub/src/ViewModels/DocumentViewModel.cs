/*
 * Keeps the documents of the current meet in Documents, taking the meet id from the shared meet
 * information view model. A load starts when the view first appears with a meet id, whenever that
 * meet model reports an update (after Documents is cleared on the main thread), and on refresh
 * with clearCache set. LoadData raises ViewModelLoadData, sets the busy flag and subscribes to the
 * document service. Each result replaces the list's contents, while errors are sorted by exception
 * type name into logging, emptying the list or raising NetworkException.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

using System.Collections.Generic;

using System.Diagnostics.CodeAnalysis;
using LivetimingHub.Helpers;
using LivetimingHub.Models;
using LivetimingHub.Services;
using Microsoft.AppCenter.Analytics;
using Microsoft.Extensions.Logging;
using MvvmHelpers;
using Refit;
using Xamarin.Essentials;

namespace LivetimingHub.ViewModels
{
    [Android.Runtime.Preserve(AllMembers = true)]
    public class DocumentViewModel : BaseViewModel, IDocumentViewModel
    {
        readonly IDocumentsRestService _documentRestService;
        ILogger<DocumentViewModel> Logger { get; }
        public event Action<Exception> NetworkException;
        public event Action ViewModelLoadData;
        public event Action ViewModelDataLoaded;

        /// <summary>
        /// Resolved through the static service provider on every access; being a registered
        /// singleton, it is the same instance each time.
        /// </summary>
        static IMeetInformationViewModel MeetInformationViewModel => (IMeetInformationViewModel)ServicesConfiguration.ServiceProvider.GetService(typeof(IMeetInformationViewModel));
        
        public UiObservableRangeCollection<DocumentCollection> Documents { get; } = new();

        public DocumentViewModel(IDocumentsRestService documentRestService, ILogger<DocumentViewModel> logger)
        {
            Logger = logger;
            Logger.ClassInitialized(nameof(DocumentViewModel));
            
            _documentRestService = documentRestService ?? throw new ArgumentNullException(nameof(documentRestService));
            
            // This singleton never removes the subscription, so every meet update for the life of
            // the app triggers a clear and reload here.
            MeetInformationViewModel.ModelUpdated += MeetInformationViewModel_ModelUpdated;
        }
        
        public override void ViewModelDidAppear()
        {
            Logger.ModuleCalled();
            
            // While already visible the method returns early, skipping analytics, the load and the
            // base call.
            if(ViewModelIsVisible)
                return;
            
            Analytics.TrackEvent(nameof(DocumentViewModel), new Dictionary<string, string>
            {
                { "Action", nameof(ViewModelDidAppear) },
                { "Id", MeetInformationViewModel.Id }
            });

            if(!string.IsNullOrEmpty(MeetInformationViewModel.Id))
            {
                // Fire-and-forget on the thread pool: an exception thrown by LoadData itself ends
                // in the discarded task and reaches no caller.
                _ = Task.Run(() =>
                {
                    LoadData();

                });
            }
            
            base.ViewModelDidAppear();
        }

        void MeetInformationViewModel_ModelUpdated()
        {
            Logger.ModuleCalled();
            
            // The clear is posted to the main thread, and the reload below starts at once without
            // waiting for it.
            MainThread.BeginInvokeOnMainThread(Documents.Clear);
            
            _ = Task.Run(() =>
            {
                LoadData();

            });
        }

        public override void ViewModelDidDisappear()
        {
            base.ViewModelDidDisappear();
            
            Analytics.TrackEvent(nameof(DocumentViewModel), new Dictionary<string, string>
            {
                { "Action", nameof(ViewModelDidDisappear) },
                { "Id", MeetInformationViewModel.Id }
            });
        }

        /// <summary>
        /// Pull-to-refresh path, which passes clearCache as true through to the document service.
        /// </summary>
        internal override async Task ExecuteRefreshAsyncCommand()
        {
            Logger.ModuleCalled();
            
            await Task.Run(() =>
            {
                LoadData(true);

            }).ConfigureAwait(false);
        }

        internal void LoadData(bool clearCache = false)
        {
            Logger.ModuleCalled();
            
            var cancellationToken = CancellationToken.None;
            
            ViewModelLoadData?.Invoke();
            
            // Cleared again in both the value and the error callback, or at once without a meet.
            UiViewModelIsBussy = true;
            
            if(!string.IsNullOrEmpty(MeetInformationViewModel.Id))
            {
                // Each value the observable yields goes through the first callback, which updates
                // the list and ends the busy state; an error goes to the second callback instead.
                _documentRestService.GetDocumentObservable(MeetInformationViewModel.Id, cancellationToken, clearCache)
                    .Subscribe(
                        returnedDocuments =>
                        {
                            if(!cancellationToken.IsCancellationRequested)
                            {
                                Logger.LogDebug($"[{Thread.CurrentThread.ManagedThreadId}] {"GetDocumentObservable"} returned");
                    
                                UpdateDocuments(returnedDocuments);
                            }
                            else
                            {
                                Logger.LogError($"[{Thread.CurrentThread.ManagedThreadId}] {nameof(DocumentViewModel)} canceled");
                            }
                    
                            UiViewModelIsBussy = false;
                            ViewModelDataLoaded?.Invoke();
                            
                        }, ex =>
                        {
                            // Matches on the simple type name, so a class with another name, even
                            // one derived from ApiException, falls to the default branch.
                            switch(ex.GetType().Name)
                            {
                                case nameof(ApiException):
                                // Both a 404 and any other API status end with an empty result, so
                                // Documents is emptied and ViewModelDataLoaded is raised, unlike
                                // in the other error branches.
                                if(((ApiException)ex).StatusCode == HttpStatusCode.NotFound)
                                {
                                    Logger.LogInformation(ex.Message, ex);
                                }
                                else
                                {
                                    Logger.InformationException(ex, nameof(LoadData));
                                }
                        
                                UpdateDocuments(new HashSet<DocumentCollection>());
                                ViewModelDataLoaded?.Invoke();
                                break;
                                
                                // Network, timeout and parse failures only log a warning, so
                                // Documents keeps its previous contents and ViewModelDataLoaded is
                                // not raised.
                                case "TimeoutRejectedException":
                                case "HttpRequestException":
                                case "IOException":
                                case "SocketException":
                                case "WebException":
                                case "JsonException":
                                Logger.LogWarning(ex.Message, ex);
                                break;
                                
                                case "TaskCanceledException":
                                case "OperationCanceledException":
                                Logger.LogInformation(ex.Message, ex);
                                break;

                                // Unrecognised failures are logged as critical and handed to
                                // NetworkException subscribers.
                                default:
                                Logger.CriticalException(ex, "GetDocumentObservable");
                                NetworkException?.Invoke(ex);
                                break;
                            }

                            // Runs after every branch, so the busy flag is cleared whatever the
                            // error was.
                            UiViewModelIsBussy = false;

                        });
            }
            else
            {
                // Without a meet id no request is made, and the load counts as finished at once.
                UiViewModelIsBussy = false;
                ViewModelDataLoaded?.Invoke();
            }
        }

        void UpdateDocuments(
            IEnumerable<DocumentCollection> documents)
        {
            Logger.ModuleCalled();
            
            // A null set changes nothing, but an empty set is passed on, which is how the
            // ApiException branch empties the list.
            if(documents != null)
                Documents.ReplaceRange(documents);
        }
    }
}
