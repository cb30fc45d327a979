/*
 * Shows the sessions of a meet as expandable groups, each headed by its session name and the local
 * date of its first event, with its events as children in the form "number. description". Each
 * call inflates a new row and does not reuse convertView.
 */
using System.Globalization;
using Android.Content;
using Android.Views;
using Android.Widget;
using LivetimingHub.Models;
using MvvmHelpers;

namespace LivetimingMedleyReader.Droid.Adapters
{
    /// <summary>
    /// The meet's sessions as groups, each with its events as children.
    /// </summary>
    public class EventExpandableListAdapter : BaseExpandableListAdapter
    {
        readonly Context context;
        readonly UiObservableRangeCollection<MeetEventSessionItem> sessions;

        public EventExpandableListAdapter(Context context, UiObservableRangeCollection<MeetEventSessionItem> sessions)
        {
            this.context = context;
            this.sessions = sessions;
        }

        public override int GroupCount => sessions.Count;

        /// <summary>
        /// Counts the events of the session at that position.
        /// </summary>
        public override int GetChildrenCount(int groupPosition) => sessions[groupPosition].MeetEvents.Count;

        public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
        {
            var view = LayoutInflater.From(context).Inflate(Resource.Layout.item_event_session, parent, false);
            var events = sessions[groupPosition].MeetEvents;
            // An empty session gets an empty heading; otherwise the first event's date is
            // converted to local time and written as weekday, day and month name in the current
            // culture.
            view.FindViewById<TextView>(Resource.Id.session_text).Text = events.Count == 0 ? string.Empty
                : $"{events[0].Session}: {events[0].EventDate.ToLocalTime().ToString("dddd d. MMMM", CultureInfo.CurrentCulture)}";
            return view;
        }

        public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
        {
            var view = LayoutInflater.From(context).Inflate(Resource.Layout.item_event, parent, false);
            var meetEvent = sessions[groupPosition].MeetEvents[childPosition];
            // For example, event 12 described as "100m Freestyle" reads "12. 100m Freestyle".
            view.FindViewById<TextView>(Resource.Id.event_text).Text = $"{meetEvent.EventNumber}. {meetEvent.EventDescription}";
            return view;
        }
    }
}
