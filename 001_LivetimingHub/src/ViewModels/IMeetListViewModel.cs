/*
 * Meet list view model: meets grouped by month, a flat object list for binding, selectable years,
 * a license flag, and load and network-exception events.
 */
using System;
using System.Collections.Generic;
using LivetimingHub.Models;
using MvvmHelpers;

namespace LivetimingHub.ViewModels
{
    public interface IMeetListViewModel : IBaseViewModel
    {
        UiObservableRangeCollection<MeetMonthCollectionModel> MonthCollection { get; }

        UiObservableRangeCollection<object> MeetObjectList { get; }

        UiObservableRangeCollection<string> Years { get; }

        List<MeetItemMonthBaseModel> MeetItemsList { get; set; }

        string Year { get; set; }

        bool IsLicensed { get; set; }

        event Action<Exception> NetworkException;

        event Action ViewModelLoadData;

        event Action ViewModelDataLoaded;

        /// <summary>
        /// meetItem is optional and defaults to null; the other lookup returns a plain int index
        /// instead of an LtIndexPath.
        /// </summary>
        LtIndexPath GetMonthCollectionIndexPath(MeetItemModel meetItem = null);

        int GetObjectCollectionIndex();
    }
}
