/*
 * Holds the currently selected meet and exposes its fields as read-only properties. Assigning a
 * non-null MeetItem raises ModelUpdated, which MeetEventsViewModel uses to clear and reload its
 * events.
 */
using System;
using LivetimingHub.Models;

namespace LivetimingHub.ViewModels
{
    public class MeetInformationViewModel : IMeetInformationViewModel
    {
        public MeetItem MeetItem{ get => meetItem; 
            set
            {
                // A null assignment is ignored, and no event is raised.
                if (value == null)
                    return;
                meetItem = value; 
                ModelUpdated?.Invoke();
            }
        }
        private MeetItem meetItem { get; set; } = new();
        public int RaceToNavigateTo { get; set; }

        public event Action ModelUpdated;

        /// <summary>
        /// The meet's MedleyLivetimingPath serves as its Id. MeetEventsViewModel passes this value
        /// to the rest service.
        /// </summary>
        public string Id => MeetItem.MedleyLivetimingPath;
        public DateTime StartDate => MeetItem.StartDate;
        public DateTime EndDate => MeetItem.EndDate;
        public int PoolSize => MeetItem.PoolSize;
        public string MeetName => MeetItem.Name;
        public string MeetLocation => MeetItem.Location;
        public string MeetOrganizer => MeetItem.Organizer;
        public int NumberOfLanes => MeetItem.Lanes;
        public bool IsLicensed => MeetItem.IsLicensed;

        public void SetLicense(bool licensed)
        {
            // Changes the stored item in place without raising ModelUpdated.
            MeetItem.IsLicensed = licensed;
        }
    }
}
