/*
 * Meet events view model: holds the MeetEvents model and a title list, raises load and
 * network-exception events, and finds the neighbouring heat or event item.
 */
using System;
using System.Collections.Generic;
using MvvmHelpers;
using MvvmHelpers.Interfaces;
using LivetimingHub.Models;
using MvvmHelpers.Commands;

namespace LivetimingHub.ViewModels
{
    public interface IMeetEventsViewModel : IBaseViewModel
    {
        #region Data source

        MeetEvents MeetEvents { get; set; }

        List<string> MeetEventsTitle { get; }

        #endregion Data source

        event Action<Exception> NetworkException;

        event Action ViewModelLoadData;

        event Action ViewModelDataLoaded;

        /// <summary>
        /// Heat lookups take the event and heat numbers as ints, while item lookups take the
        /// current item.
        /// </summary>
        MeetEventHeatItem GetNextMeetEventHeat(int eventNumber, int heatNumber);

        MeetEventItem GetNextMeetEventItem(MeetEventItem meetEventItem);

        MeetEventHeatItem GetPreviousMeetEventHeat(int eventNumber, int heatNumber);

        MeetEventItem GetPreviousMeetEventItem(MeetEventItem meetEventItem);
    }
}
