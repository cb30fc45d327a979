/*
 * Shows the meet's documents from the document view model as cards holding each document's name.
 * Pulling down the swipe refresh runs the view model's refresh command, and a binding keeps the
 * spinner in step with the view model's busy flag. OnResume and OnPause pass on to the view
 * model's appear and disappear, and OnDestroyView detaches the bindings made in OnViewCreated.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Android.Views;
using Android.Widget;
using GalaSoft.MvvmLight.Helpers;
using LivetimingHub.Models;
using LivetimingHub.ViewModels;
using LivetimingMedleyReader.Droid.Helpers;
using Microsoft.Extensions.Logging;
using static LivetimingHub.Helpers.LoggerExtensions;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace LivetimingMedleyReader.Droid.Fragments
{
    /// <summary>
    /// The meet's documents, as MeetScheduleFragment shows its timetable.
    /// </summary>
    public class DocumentsFragment : Fragment, ISupportFragment
    {
        /// <summary>
        /// Resolved from the StartUp service provider when the fragment is constructed, as is the
        /// view model below.
        /// </summary>
        private readonly ILogger<DocumentsFragment> Logger =
            (ILogger<DocumentsFragment>)StartUp.ServiceProvider.GetService(typeof(ILogger<DocumentsFragment>));

        /// <summary>
        /// Kept so that OnDestroyView can detach each binding made in OnViewCreated.
        /// </summary>
        private readonly List<Binding> _bindings = new List<Binding>();

        private readonly IDocumentViewModel VmDocuments =
            (IDocumentViewModel)StartUp.ServiceProvider.GetService(typeof(IDocumentViewModel));

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            Logger.ModuleCalled(nameof(OnCreateView));
            // Throws when no inflater is given.
            return inflater?.Inflate(Resource.Layout.fragment_documents, container, false) ?? throw new NullReferenceException("view");
        }

        public override void OnViewCreated(View view, Android.OS.Bundle savedInstanceState)
        {
            Logger.ModuleCalled(nameof(OnViewCreated));
            var refresher = view.FindViewById<AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout>(Resource.Id.documents_swipe_refresh_layout);
            if (refresher != null)
            {
                // Each pull runs the refresh command, unless the command reports that it cannot
                // run now.
                Observable.FromEventPattern(x => refresher.Refresh += x, x => refresher.Refresh -= x)
                    .Subscribe(async c =>
                    {
                        if (VmDocuments.RefreshAsyncCommand.CanExecute(null))
                            await VmDocuments.RefreshAsyncCommand.ExecuteAsync().ConfigureAwait(true);
                    });
                // Because the spinner follows the busy flag, it stops once the view model clears
                // that flag.
                _bindings.Add(this.SetBinding(() => VmDocuments.UiViewModelIsBussy).WhenSourceChanges(() =>
                    refresher.Refreshing = VmDocuments.UiViewModelIsBussy));
            }
            var recyclerView = view.FindViewById<AndroidX.RecyclerView.Widget.RecyclerView>(Resource.Id.documents_recycler_view);
            if (recyclerView != null)
            {
                recyclerView.SetLayoutManager(new AndroidX.RecyclerView.Widget.LinearLayoutManager(Activity));
                // Each card is filled by BindViewHolder from the Documents collection.
                recyclerView.SetAdapter(VmDocuments.Documents.GetRecyclerAdapter(BindViewHolder, Resource.Layout.document_card));
            }
        }

        private void BindViewHolder(CachingViewHolder holder, DocumentCollection item, int position)
        {
            holder.FindCachedViewById<TextView>(Resource.Id.tv_document_name).Text = item.Name;
        }

        public override void OnPause()
        {
            base.OnPause();
            // Paired with OnResume, so the view model sees the page disappear and appear again.
            VmDocuments.ViewModelDidDisappear();
        }

        public override void OnResume()
        {
            base.OnResume();
            VmDocuments.ViewModelDidAppear();
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // Detaching lets the view model's property changes stop reaching a destroyed view;
            // clearing makes room for the next OnViewCreated.
            _bindings.ForEach(x => x.Detach());
            _bindings.Clear();
        }

        public void Refresh()
        {
            // Runs the command on the thread pool without waiting, so the caller returns at once.
            if (VmDocuments.RefreshAsyncCommand.CanExecute(null))
                Task.Run(async () => await VmDocuments.RefreshAsyncCommand.ExecuteAsync().ConfigureAwait(true));
        }

        public void SetSearchText(string searchTextString)
        {
        }
    }
}
