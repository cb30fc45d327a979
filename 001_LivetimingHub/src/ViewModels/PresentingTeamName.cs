/*
 * Mirrors calculated team-name entries into a list of view-model items, each exposing a name and a
 * formatted time. Update reuses existing items by position, appends new ones when the source is
 * longer, and removes the surplus from the end. If removing an item throws, the exception is
 * reported to App Center Crashes and logged at critical level instead of being rethrown, and
 * trimming carries on with the next index.
 */
using LivetimingHub.Helpers;
using LivetimingHub.Models;
using LivetimingHub.Services;

using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.Logging;

using MvvmHelpers;

using System;
using System.Linq;
using System.Threading;

namespace LivetimingHub.ViewModels
{
    public class PresentingTeamNameCollection : UiObservableRangeCollection<PresentingTeamNameItem>
    {
        /// <summary>
        /// Resolved from the shared ServicesConfiguration.ServiceProvider each time a collection is
        /// created; used only by the removal error path below.
        /// </summary>
        private ILogger<PresentingTeamNameCollection> Logger = (ILogger<PresentingTeamNameCollection>)ServicesConfiguration.ServiceProvider.GetService(typeof(ILogger<PresentingTeamNameCollection>));

        public PresentingTeamNameCollection() : base() { }

        public PresentingTeamNameCollection(RaceCalculatedTeamNameCollection items) : base()
        {
            Update(items);
        }

        /// <summary>
        /// Throws ArgumentNullException on null; an empty source empties the list with one RemoveAt
        /// per surplus item, working from the back.
        /// </summary>
        public void Update(RaceCalculatedTeamNameCollection items)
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
                    Add(new PresentingTeamNameItem(items[i]));
                }
            }

            if (Count > items.Count)
            {
                for (int i = Count; i > items.Count; i--)
                {
                    try
                    {
                        RemoveAt(i - 1);
                    }
                    catch (Exception exception)
                    {
                        Crashes.TrackError(exception);
                        // The message is prefixed with the managed thread id in brackets, so
                        // entries from different threads can be told apart in the log.
                        Logger.LogCritical($"[{Thread.CurrentThread.ManagedThreadId}] {exception.Message}", exception);
                    }
                }
            }
        }
    }

    public class PresentingTeamNameItem : ObservableObject
    {
        private bool _teamNameIsVisible = false;
        private string _nameText = string.Empty;
        private string _timeText = string.Empty;

        public PresentingTeamNameItem() : base() { }

        public PresentingTeamNameItem(RaceCalculatedTeamNameItem item) : base()
        {
            Update(item);
        }

        /// <summary>
        /// Refreshes only NameText and TimeText; TeamNameIsVisible is left untouched, so it keeps
        /// its false default unless set directly.
        /// </summary>
        public void Update(RaceCalculatedTeamNameItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            NameText = item.Name;
            TimeText = item.Time.TimeStampToString();
        }

        public string NameText
        {
            get => _nameText;
            set => UiSetProperty(ref _nameText, value);
        }
        public string TimeText
        {
            get => _timeText;
            set => UiSetProperty(ref _timeText, value);
        }
        public bool TeamNameIsVisible
        {
            get => _teamNameIsVisible;
            set => UiSetProperty(ref _teamNameIsVisible, value);
        }
    }
}
