using System;
using System.Collections.Generic;
using MvvmHelpers;

namespace LivetimingHub.Models
{
    /// <summary>
    /// A meet's settings with its sessions and their events.
    /// </summary>
    public class MeetEvents
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Location { get; set; }
        public string Organizer { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public DateTime QualificationStartDate { get; set; }
        public DateTime QualificationEndDate { get; set; }
        public int Lanes { get; set; }
        public int NumberOfLanes { get; set; }
        public int NumberOfPlates { get; set; }
        public int PoolSize { get; set; }
        public int LowestLaneNumber { get; set; }
        /// <summary>
        /// Touch pads per lane; the live lanes divide the pool length by it.
        /// </summary>
        public int PressurePlates { get; set; } = 1;
        /// <summary>
        /// Added to every live lane number.
        /// </summary>
        public int AdjustLaneNumbering { get; set; }
        public string PreviousMedleyLivetimingCodes { get; set; }
        public string MedleyLivetimingCode { get; set; }
        public string MedleyLivetimingPath { get; set; }
        public string MedleyNsfMeetId { get; set; }
        public string MedleyMeetNumber { get; set; }
        public DateTime UpdateTimeStamp { get; set; }
        public bool ShowDocuments { get; set; }
        public bool ShowHeatList { get; set; }
        public bool ShowResultList { get; set; }
        public bool ShowStartList { get; set; }
        public bool ShowTimeSchedule { get; set; }
        public bool ShowTimeScheduleHeat { get; set; }
        public bool IsLicensed { get; set; }
        public UiObservableRangeCollection<MeetEventSessionItem> Sessions { get; set; } = new UiObservableRangeCollection<MeetEventSessionItem>();
    }

    public class MeetEventSessionItem
    {
        public List<MeetEventItem> MeetEvents { get; set; } = new List<MeetEventItem>();
    }

    public class MeetEventItem
    {
        public long EventNumber { get; set; }
        public string EventDescription { get; set; }
        /// <summary>
        /// The number of heats; heats are numbered from 1.
        /// </summary>
        public int AntallHeat { get; set; }
        public int Session { get; set; }
        public DateTime EventDate { get; set; }
    }

    /// <summary>
    /// One heat of an event.
    /// </summary>
    public class MeetEventHeatItem
    {
        public MeetEventHeatItem(MeetEventItem meetEventItem) => MeetEventItem = meetEventItem;

        public MeetEventItem MeetEventItem { get; set; }
        public int Heat { get; set; }
    }
}
