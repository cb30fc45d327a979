/*
 * Keeps a nested view-model list of lap times in step with calculated race data: an outer
 * collection of rows, each holding an inner collection of lap-time items. Each Update walks its
 * source by index. It updates the existing entry at that position, appends a new one once the
 * source runs past the current count, and then trims any surplus from the end, so existing objects
 * are reused rather than rebuilt. PresentingLapTimeItem turns one calculated lap into display
 * text, a numeric color code, a visibility flag and an order taken from the lap's Step.
 */
using LivetimingHub.Helpers;
using LivetimingHub.Models;

using Microsoft.Extensions.Logging;

using MvvmHelpers;

using System;

namespace LivetimingHub.ViewModels
{
    /// <summary>
    /// Outer list, holding one inner item collection per entry of RaceCalculatedLapTimeCollection,
    /// matched by position.
    /// </summary>
    public class PresentingLapTimeCollection : UiObservableRangeCollection<PresentingLapTimeItemCollection>
    {
        public PresentingLapTimeCollection() : base() { }

        public PresentingLapTimeCollection(RaceCalculatedLapTimeCollection items) : base()
        {
            Update(items);
        }

        /// <summary>
        /// Throws ArgumentNullException on null; an empty source removes every row.
        /// </summary>
        public void Update(RaceCalculatedLapTimeCollection items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            for (int i = 0; i < items.Count; i++)
            {
                if (Count > i)
                {
                    this[i].Update(items[i]);
                }
                else
                {
                    Add(new PresentingLapTimeItemCollection(items[i]));
                }
            }

            // Trims from the back: with 5 rows and 3 source entries, i runs 5 then 4, removing
            // indexes 4 and 3 and leaving 3 rows, while lower indexes stay in place during the
            // loop.
            if (Count > items.Count)
            {
                for (int i = Count; i > items.Count; i--)
                {
                    if (Count > i - 1)
                    {
                        RemoveAt(i - 1);
                    }
                }
            }
        }
    }

    public class PresentingLapTimeItemCollection : UiObservableRangeCollection<PresentingLapTimeItem>
    {
        public PresentingLapTimeItemCollection() : base() { }

        public PresentingLapTimeItemCollection(RaceCalculatedLapTimeItemCollection items) : base()
        {
            Update(items);
        }

        /// <summary>
        /// Copies from another presenting collection; positions beyond the current count get the
        /// source's own item objects appended, so those instances then sit in both collections.
        /// </summary>
        public void Update(PresentingLapTimeItemCollection items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            for (int i = 0; i < items.Count; i++)
            {
                if (Count > i)
                {
                    this[i].Update(items[i]);
                }
                else
                {
                    Add(items[i]);
                }
            }

            if (Count > items.Count)
            {
                for (int i = Count; i > items.Count; i--)
                {
                    RemoveAt(i - 1);
                }
            }
        }

        /// <summary>
        /// Same reuse-then-trim pattern as the other overload, but new positions get a fresh
        /// PresentingLapTimeItem built from the calculated item.
        /// </summary>
        public void Update(RaceCalculatedLapTimeItemCollection items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            for (int i = 0; i < items.Count; i++)
            {
                if (Count > i)
                {
                    this[i].Update(items[i]);
                }
                else
                {
                    Add(new PresentingLapTimeItem(items[i]));
                }
            }

            if (Count > items.Count)
            {
                for (int i = Count; i > items.Count; i--)
                {
                    RemoveAt(i - 1);
                }
            }
        }
    }

    public class PresentingLapTimeItem : ObservableObject
    {
        private bool _timeTextIsVisible;
        private int _timeTextColor;
        private int _order = 0;
        private string _timeText = string.Empty;

        public PresentingLapTimeItem() : base() { }

        public PresentingLapTimeItem(RaceCalculatedLapTimeItem item) : base()
        {
            Update(item);
        }

        public void Update(PresentingLapTimeItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            TimeText = item.TimeText;
            TimeTextColor = item.TimeTextColor;
            TimeTextIsVisible = item.TimeTextIsVisible;
            Order = item.Order;
        }

        /// <summary>
        /// Rebuilds every display property from the calculated item; the color tests run in order,
        /// so an item flagged both slower and faster takes the slower code.
        /// </summary>
        public void Update(RaceCalculatedLapTimeItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            TimeText = item.Time.TimeStampToString();

            // Codes are 1 for measured slower, 2 for measured faster, 11 for computed slower and
            // 12 for computed faster; for example, IsSlower and IsComputed both true fails the
            // first two tests and yields 11.
            if (item.IsSlower && !item.IsComputed)
            {
                TimeTextColor = 1;
            }
            else if (item.IsFaster && !item.IsComputed)
            {
                TimeTextColor = 2;
            }
            else if (item.IsSlower && item.IsComputed)
            {
                TimeTextColor = 11;
            }
            else if (item.IsFaster && item.IsComputed)
            {
                TimeTextColor = 12;
            }
            else
            {
                // Neither slower nor faster. A measured item is coded 19 when Step is -1, 99 when
                // it is 0, and 0 for any other Step.
                if (!item.IsComputed)
                {
                    if (item.Step == -1)
                    {
                        TimeTextColor = 19;
                    }
                    else if (item.Step == 0)
                    {
                        TimeTextColor = 99;
                    }
                    else
                    {
                        TimeTextColor = 0;
                    }
                }
                else 
                {
                    // A computed item that is neither slower nor faster gets 19 whatever its Step.
                    TimeTextColor = 19;
                }
            }

            // Set true on every update from calculated data; only the copy overload can carry a
            // false value over.
            TimeTextIsVisible = true;

            // Order mirrors Step, the same value that picks the measured color code above.
            Order = item.Step;
        }

        public string TimeText
        {
            get => _timeText;
            set => UiSetProperty(ref _timeText, value);
        }
        public bool TimeTextIsVisible
        {
            get => _timeTextIsVisible;
            set => UiSetProperty(ref _timeTextIsVisible, value);
        }
        public int TimeTextColor
        {
            get => _timeTextColor;
            set => UiSetProperty(ref _timeTextColor, value);
        }
        public int Order
        {
            get => _order;
            set => UiSetProperty(ref _order, value);
        }
    }
}
