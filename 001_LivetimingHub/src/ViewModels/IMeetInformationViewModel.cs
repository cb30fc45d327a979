/*
 * Meet details view model built around a MeetItem, with read-only meet fields, a license flag set
 * through SetLicense and a ModelUpdated event. Unlike the other view models, it does not extend
 * IBaseViewModel.
 */
using System;
using LivetimingHub.Models;

namespace LivetimingHub.ViewModels
{
    public interface IMeetInformationViewModel
    {
        MeetItem MeetItem { get; set; }

        int RaceToNavigateTo { get; set; }

        event Action ModelUpdated;

        string Id { get; }

        DateTime StartDate { get; }

        DateTime EndDate { get; }

        int PoolSize { get; }

        string MeetName { get; }

        string MeetLocation { get; }

        string MeetOrganizer { get; }

        int NumberOfLanes { get; }

        bool IsLicensed { get; }

        void SetLicense(bool licensed);
    }
}
