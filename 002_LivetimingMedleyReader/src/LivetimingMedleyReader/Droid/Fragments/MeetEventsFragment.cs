/*
 * Shows the meet's sessions as groups, each with its events as children, in an expandable list.
 * The list reads a local copy (MeetEventSession) of the view model's Sessions. That copy is filled
 * in OnCreate and by Refresh. It is also rebuilt through a subscription to the view model
 * collection, made in OnViewCreated and disposed in OnDestroyView. Tapping an event either updates
 * an existing EventRacesFragment or adds a new one, in the details container in two-pane layouts
 * or in the main container otherwise.
 */
using System;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.Fragment.App;
using Xamarin.Essentials;
using LivetimingHub.ViewModels;
using MvvmHelpers;
using System.Reactive.Linq;
using LivetimingHub.Models;
using System.Collections.Specialized;
using Android.Widget;
using System.Text.Json;
using LivetimingMedleyReader.Droid.Adapters;
using Microsoft.Extensions.Logging;
using static LivetimingHub.Helpers.LoggerExtensions;
using System.Linq;
using LivetimingMedleyReader.Droid.Helpers;

namespace LivetimingMedleyReader.Droid.Fragments
{
    public class MeetEventsFragment : Fragment, Helpers.ISupportFragment
    {
        private static readonly string TAG = typeof(MeetEventsFragment).Name;
        private readonly ILogger<MeetEventsFragment> Logger;
        
        /// <summary>
        /// The adapter binds to this copy, not to the view model collection. Every refill uses
        /// ReplaceRange, falling back to an empty collection when the view model or its MeetEvents
        /// is null. The list is then emptied rather than left stale.
        /// </summary>
        private MvvmHelpers.UiObservableRangeCollection<MeetEventSessionItem> MeetEventSession { get; } = new MvvmHelpers.UiObservableRangeCollection<MeetEventSessionItem>();

        private ExpandableListView _expandableListView;
        private EventExpandableListAdapter _eventAdapter;

        /// <summary>
        /// True when the activity layout has a details container. It decides where new detail
        /// fragments go and which fragments stay visible.
        /// </summary>
        private bool _twoPanes;
        /// <summary>
        /// Clear in OnDestroyView disposes the current subscriptions but leaves the container
        /// usable. A recreated view can then add a fresh one.
        /// </summary>
        private readonly System.Reactive.Disposables.CompositeDisposable _subscriptions = new();
        /// <summary>
        /// OnResume and OnPause call this without a null check, so the view model must be
        /// registered in the service provider.
        /// </summary>
        private IMeetEventsViewModel VmMeetEvents = (IMeetEventsViewModel)StartUp.ServiceProvider.GetService(typeof(IMeetEventsViewModel));

        public MeetEventsFragment()
        {
            Logger = (ILogger<MeetEventsFragment>)StartUp.ServiceProvider.GetService(typeof(ILogger<MeetEventsFragment>));
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            Logger.ModuleCalled("OnCreate");
            base.OnCreate(savedInstanceState);

            MeetEventSession.ReplaceRange(VmMeetEvents?.MeetEvents?.Sessions ?? new UiObservableRangeCollection<MeetEventSessionItem>());
        }

        public override void OnPause()
        {
            Logger.ModuleCalled("OnPause");
            base.OnPause();

            if (_expandableListView != null) _expandableListView.ChildClick -= ExpandableListView_ChildItemSelected;

            VmMeetEvents.ViewModelDidDisappear();
        }

        public override void OnResume()
        {
            Logger.ModuleCalled("OnResume");
            base.OnResume();

            if (_expandableListView != null) _expandableListView.ChildClick += ExpandableListView_ChildItemSelected;

            VmMeetEvents.ViewModelDidAppear();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Logger.ModuleCalled("OnCreateView");
            Logger.LogDebug($"{TAG} OnCreateView");

            return inflater?.Inflate(Resource.Layout.fragment_meet_events, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            Logger.ModuleCalled("OnViewCreated");

            if (view == null) return;

            _expandableListView = (ExpandableListView)view.FindViewById(Resource.Id.exapndableList);
            if (_expandableListView != null)
            {
                _eventAdapter = new EventExpandableListAdapter(Context, MeetEventSession);
                
                // The subscription ends with the view (OnDestroyView).
                _subscriptions.Add(Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                        x => VmMeetEvents.MeetEvents.Sessions.CollectionChanged += x,
                        x => VmMeetEvents.MeetEvents.Sessions.CollectionChanged -= x)
                    .Subscribe(e =>
                    {
                        // Collection changes may be raised off the UI thread. The adapter and list
                        // view are touched only inside this main-thread callback.
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            // Only Reset, Remove and Add rebuild the list. A Replace or Move on
                            // Sessions leaves the local copy unchanged.
                            if (e.EventArgs.Action == NotifyCollectionChangedAction.Reset ||
                                e.EventArgs.Action == NotifyCollectionChangedAction.Remove ||
                                e.EventArgs.Action == NotifyCollectionChangedAction.Add)
                            {
                                MeetEventSession.ReplaceRange(VmMeetEvents?.MeetEvents?.Sessions ?? new UiObservableRangeCollection<MeetEventSessionItem>());
                                _eventAdapter.NotifyDataSetChanged();

                                //Expand all Grops
                                for (int i = 0; i < (_eventAdapter.GroupCount); i++)
                                {
                                    _expandableListView.ExpandGroup(i);
                                }
                            }
                        });
                    }));
                
                _expandableListView.SetAdapter(_eventAdapter);
            }
            // The check looks in the activity layout, not this fragment's view, because the
            // details container belongs to the host activity.
            _twoPanes = Activity.FindViewById<FrameLayout>(Resource.Id.fragment_meet_events_details_container) != null;
        }

        public override void OnDestroyView()
        {
            Logger.ModuleCalled("OnDestroyView");
            base.OnDestroyView();
            _subscriptions.Clear();
        }

        public void SetSearchText(string searchTextString)
        {
            Logger.ModuleCalled("SetSearchText");
        }

        public void Refresh()
        {
            Logger.ModuleCalled("Refresh");
            // _eventAdapter is still null if the view was never created. The null-conditional call
            // then skips the notification.
            MeetEventSession.Clear();
            MeetEventSession.ReplaceRange(VmMeetEvents?.MeetEvents?.Sessions ?? new UiObservableRangeCollection<MeetEventSessionItem>());
            MainThread.BeginInvokeOnMainThread(() => {
                _eventAdapter?.NotifyDataSetChanged();
            });
        }

        private void ExpandableListView_ChildItemSelected(object sender, ExpandableListView.ChildClickEventArgs e)
        {
            Logger.ModuleCalled("ExpandableListView_ChildItemSelected");

            // GroupPosition indexes a session and ChildPosition indexes an event within it. This
            // matches the group and child layout the adapter builds from MeetEventSession.
            var session = MeetEventSession[e.GroupPosition];
            var meetEvent = session.MeetEvents[e.ChildPosition];

            // The list fragment's tag is passed only in two-pane mode. When this call returns
            // true, an EventRacesFragment is expected under that tag, and the else branch reuses
            // it.
            if (!Helpers.SupportFragmentManagerEx.ResurfaceFragment(this.Activity.SupportFragmentManager, "EventRacesFragment", _twoPanes ? "MeetEventsFragment" : string.Empty))
            {
                var arguments = new Bundle();
                // The event goes to the new fragment as camelCase JSON under "_meetEvent". The
                // reader must use that key and a matching naming policy.
                arguments.PutString("_meetEvent", JsonSerializer.Serialize(meetEvent, new JsonSerializerOptions
                {
                    PropertyNamingPolicy = JsonNamingPolicy.CamelCase
                }));

                //Assign an instance of the detail fragment, passing the selected meet event.
                var fragment = new EventRacesFragment() { Arguments = arguments };

                var transaction = Activity.SupportFragmentManager.BeginTransaction();
                //Hide all the fragments in the backStack if any, 
                //except the list fragment in case of two-pane mode.
                foreach (var item in Activity.SupportFragmentManager.Fragments.ToList())
                {
                    // Single-pane: every fragment is hidden, including this list. Two-pane: all
                    // are hidden except the one tagged "MeetEventsFragment", so the list stays
                    // beside the details.
                    if (!_twoPanes || item.Tag != "MeetEventsFragment")
                        transaction.Hide(item);
                }
                transaction.Add(_twoPanes ? Resource.Id.fragment_meet_events_details_container : Resource.Id.fragment_meet_events_container, fragment, "EventRacesFragment");
                // Pressing back reverses the whole transaction. It removes the detail fragment and
                // shows the hidden fragments again.
                transaction.AddToBackStack("EventRacesFragment");
                transaction.Commit();
            }
            else
            {
                EventRacesFragment fragment = (EventRacesFragment)this.Activity.SupportFragmentManager.FindFragmentByTag("EventRacesFragment");
                // The existing detail fragment is updated in place, with no new transaction or
                // back-stack entry.
                fragment.SetMeetAndMeetEvent(meetEvent);
            }
        }
    }
}
