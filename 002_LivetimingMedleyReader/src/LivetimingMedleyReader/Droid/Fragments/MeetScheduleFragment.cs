/*
 * Shows a meet schedule as a list in an Android fragment. The view model's MeetSchedule collection
 * becomes a RecyclerView adapter whose rows are filled by BindViewHolderRoot. A swipe-to-refresh
 * gesture or an outside call to Refresh runs the view model's refresh command, and a binding keeps
 * the spinner in step with the view model's busy flag. OnViewCreated builds this wiring and
 * OnDestroyView detaches the bindings and disposes the collection subscription. OnResume and
 * OnPause report appearance and disappearance to the view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Android.Views;
using GalaSoft.MvvmLight.Helpers;
using LivetimingHub.Models;
using LivetimingHub.ViewModels;
using LivetimingMedleyReader.Droid.Helpers;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.Logging;
using Xamarin.Essentials;
using static LivetimingHub.Helpers.LoggerExtensions;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace LivetimingMedleyReader.Droid.Fragments
{
    public class MeetScheduleFragment : Fragment, ISupportFragment
    {
        /// <summary>
        /// Resolved from the app-wide service provider when the fragment is constructed, before any
        /// lifecycle method runs.
        /// </summary>
        private readonly ILogger<MeetScheduleFragment> Logger =
            (ILogger<MeetScheduleFragment>) StartUp.ServiceProvider.GetService(
                typeof(ILogger<MeetScheduleFragment>));

        /// <summary>
        /// Held so that OnDestroyView can detach each binding created for the current view.
        /// </summary>
        private readonly List<Binding> _bindings = new List<Binding>();
        /// <summary>
        /// Holds the collection-changed subscription made in OnViewCreated; clearing it in
        /// OnDestroyView disposes that subscription.
        /// </summary>
        private readonly System.Reactive.Disposables.CompositeDisposable _subscriptions = new();

        /// <summary>
        /// Assigned in OnViewCreated; the collection handler reads it with a null check.
        /// </summary>
        private ObservableRecyclerAdapter<MeetScheduleItem, CachingViewHolder> _meetScheduleItemAdapter;

        private IMeetScheduleViewModel VmMeetSchedule =
            (IMeetScheduleViewModel) StartUp.ServiceProvider.GetService(typeof(IMeetScheduleViewModel));

        public override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            Logger.ModuleCalled(nameof(OnCreate));
            base.OnCreate(savedInstanceState);
            Logger.LogDebug($"[{System.Threading.Thread.CurrentThread.ManagedThreadId}]  OnCreateView");
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Android.OS.Bundle savedInstanceState)
        {
            Logger.ModuleCalled(nameof(OnCreateView));
            // The view is not attached to the container here (false), because the fragment
            // machinery attaches the returned view; a null inflater throws instead of returning
            // null.
            return inflater?.Inflate(Resource.Layout.meet_schedule_card_container, container, false) ??
                   throw new NullReferenceException("view");
        }

        public override void OnViewCreated(View view, Android.OS.Bundle savedInstanceState)
        {
            Logger.ModuleCalled(nameof(OnViewCreated));
            if (view == null)
                return;

            // Each row is inflated from meet_schedule_card and filled by BindViewHolderRoot from
            // the matching collection item.
            _meetScheduleItemAdapter = VmMeetSchedule.MeetSchedule.GetRecyclerAdapter(BindViewHolderRoot,
                Resource.Layout.meet_schedule_card);

            var refresher = view.FindViewById<AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout>(Resource.Id
                .schedule_swipe_refresh_layout);
            if (refresher != null)
            {
                refresher.SetColorSchemeResources(Resource.Color.car_tea, Resource.Color.car_purple,
                    Resource.Color.car_green, Resource.Color.car_navy);
                // Each pull gesture runs the refresh command, and is ignored when CanExecute(null)
                // is false.
                Observable.FromEventPattern(x => refresher.Refresh += x, x => refresher.Refresh -= x)
                    .Subscribe(async c =>
                    {
                        if (!VmMeetSchedule.RefreshAsyncCommand.CanExecute(null))
                            return;

                        await VmMeetSchedule.RefreshAsyncCommand.ExecuteAsync().ConfigureAwait(true);
                    });
#pragma warning disable CS8603 // Possible null reference return.
                // Sets the spinner from UiViewModelIsBussy whenever that flag changes, so it also
                // stops after a refresh started through Refresh().
                _bindings.Add(this.SetBinding(() => VmMeetSchedule.UiViewModelIsBussy).WhenSourceChanges(() =>
                    refresher.Refreshing = VmMeetSchedule.UiViewModelIsBussy));
#pragma warning restore CS8603 // Possible null reference return.
            }
            var recyclerView = view.FindViewById<AndroidX.RecyclerView.Widget.RecyclerView>(Resource.Id.schedule_recycler_view);
            if (recyclerView != null)
            {
                var layoutManager = new AndroidX.RecyclerView.Widget.LinearLayoutManager(Activity);
                recyclerView.SetLayoutManager(layoutManager);
                recyclerView.SetAdapter(_meetScheduleItemAdapter);
                // The adapter is told about collection changes on the main thread, because a
                // refresh started through Refresh() runs on a thread-pool thread.
                _subscriptions.Add(Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                        x => VmMeetSchedule.MeetSchedule.CollectionChanged += x,
                        x => VmMeetSchedule.MeetSchedule.CollectionChanged -= x)
                    .Subscribe(e =>
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            // Only Reset, Replace and Move trigger a full NotifyDataSetChanged
                            // here; Add and Remove events pass through without a call.
                            if (e.EventArgs.Action is System.Collections.Specialized.NotifyCollectionChangedAction
                                .Reset or System.Collections.Specialized.NotifyCollectionChangedAction.Replace or System.Collections.Specialized.NotifyCollectionChangedAction
                                .Move)
                                _meetScheduleItemAdapter?.NotifyDataSetChanged();
                        });
                    }));
            }
        }

        public override void OnPause()
        {
            Logger.ModuleCalled(nameof(OnPause));
            base.OnPause();
            // The view model is told the screen is hidden whenever the fragment pauses, including
            // before the view is destroyed.
            VmMeetSchedule.ViewModelDidDisappear();
        }

        public override void OnResume()
        {
            Logger.ModuleCalled(nameof(OnResume));
            base.OnResume();
            // Runs on every resume, so the view model sees an appear call matching each earlier
            // disappear call.
            VmMeetSchedule.ViewModelDidAppear();
        }

        public override void OnDestroyView()
        {
            Logger.ModuleCalled(nameof(OnDestroyView));
            base.OnDestroyView();
            // The bindings and the list's subscription end with the view.
            _bindings.ForEach(x => x.Detach());
            _bindings.Clear();
            // Disposing the subscription removes the CollectionChanged handler, so later changes
            // no longer reach this view's adapter.
            _subscriptions.Clear();
        }

        #region ISupportFragment

        public void Refresh()
        {
            Logger.ModuleCalled(nameof(Refresh));
            // Uses the same CanExecute guard as the swipe gesture; the command then runs on the
            // thread pool and this method returns without awaiting it.
            if (!VmMeetSchedule.RefreshAsyncCommand.CanExecute(null))
                return;

            //Task Run as not to block the Gui
            Task.Run(async () =>
            {
                await VmMeetSchedule.RefreshAsyncCommand.ExecuteAsync().ConfigureAwait(true);
            });
        }

        public void SetSearchText(string? searchTextString)
        {
            // The search text is only logged; the schedule list is not filtered by it.
            Logger.ModuleCalled(nameof(SetSearchText));
        }

        #endregion

        private void BindViewHolderRoot(CachingViewHolder holder, MeetScheduleItem item, int position)
        {
            var tvScheduleText = holder.FindCachedViewById<Android.Widget.TextView>(Resource.Id.tv_schedule_text);
            var tvTimeText = holder.FindCachedViewById<Android.Widget.TextView>(Resource.Id.tv_time_text);
            // Heading wins over italics, so an item with Headding 1 and Italics 1 is shown bold;
            // every branch sets both typefaces because a reused holder keeps the previous row's
            // style.
            if (item.Headding > 0)
            {
                tvTimeText.SetTypeface(Android.Graphics.Typeface.SansSerif, Android.Graphics.TypefaceStyle.Bold);
                tvScheduleText.SetTypeface(Android.Graphics.Typeface.SansSerif, Android.Graphics.TypefaceStyle.Bold);
            }
            else if (item.Italics > 0)
            {
                tvTimeText.SetTypeface(Android.Graphics.Typeface.SansSerif, Android.Graphics.TypefaceStyle.Italic);
                tvScheduleText.SetTypeface(Android.Graphics.Typeface.SansSerif, Android.Graphics.TypefaceStyle.Italic);
            }
            else
            {
                tvScheduleText.SetTypeface(Android.Graphics.Typeface.SansSerif, Android.Graphics.TypefaceStyle.Normal);
                tvTimeText.SetTypeface(Android.Graphics.Typeface.SansSerif, Android.Graphics.TypefaceStyle.Normal);
            }

            // A null or empty Time hides the time view, so the row shows only the schedule text;
            // visibility is set on every bind for the same reuse reason.
            tvTimeText.Visibility = string.IsNullOrEmpty(item.Time) ? ViewStates.Gone : ViewStates.Visible;

            tvScheduleText.Text = item.ScheduleText;
            tvTimeText.Text = item.Time;
        }
    }
}
