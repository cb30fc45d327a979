using System.Collections.Generic;
using System.Linq;
using MvvmHelpers;

namespace LivetimingHub.ViewModels
{
    /// <summary>
    /// Races grouped for display: events, then groups (class, heat or none), then lanes.
    /// </summary>
    public class PresentingCollection : UiObservableRangeCollection<PresentingItem>
    {
        public PresentingCollection()
        {
        }

        public PresentingCollection(UiObservableRangeCollection<PresentingItem> items) : base(items)
        {
        }

        /// <summary>
        /// The rows of a list in display order: each event, then each of its groups followed by its lanes.
        /// </summary>
        public IEnumerable<ObservableObject> Flatten() => this.SelectMany(x => x.Flatten());
    }

    /// <summary>
    /// An event with its groups of lanes.
    /// </summary>
    public class PresentingItem : ObservableObject
    {
        public string EventText { get; set; }

        public UiObservableRangeCollection<PresentingItemCollection> GroupCollection { get; set; } = new UiObservableRangeCollection<PresentingItemCollection>();

        public IEnumerable<ObservableObject> Flatten() => new ObservableObject[] { this }.Concat(GroupCollection.SelectMany(x => x.Flatten()));
    }

    /// <summary>
    /// A group of lanes within an event: a class, a heat, or all of them.
    /// </summary>
    public class PresentingItemCollection : ObservableObject
    {
        public string CollectionText { get; set; }

        public UiObservableRangeCollection<PresentingLaneItem> PresentingLaneItemCollection { get; set; } = new UiObservableRangeCollection<PresentingLaneItem>();

        public IEnumerable<ObservableObject> Flatten() => new ObservableObject[] { this }.Concat(PresentingLaneItemCollection.SelectMany(x => x.Flatten()));
    }

    /// <summary>
    /// The heading row of a swimmer's race list.
    /// </summary>
    public class RaceItemHeader : ObservableObject
    {
    }

    /// <summary>
    /// The heats of the live event list, newest first.
    /// </summary>
    public class PresentingLiveEventCollection : UiObservableRangeCollection<PresentingLiveEventItem>
    {
    }

    public class PresentingLiveEventItem
    {
        public string SectionText { get; set; }

        public int EventNumber { get; set; }

        public int HeatNumber { get; set; }

        public UiObservableRangeCollection<PresentingLaneItem> PresentingLaneItemCollection { get; } = new UiObservableRangeCollection<PresentingLaneItem>();
    }
}
