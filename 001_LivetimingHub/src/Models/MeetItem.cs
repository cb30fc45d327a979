using System;

namespace LivetimingHub.Models
{
    /// <summary>
    /// A meet in the meet list; MedleyLivetimingPath is the meet's id in every other route.
    /// </summary>
    public class MeetItem
    {
        public string MedleyLivetimingPath { get; set; }
        public string Name { get; set; }
        public string Location { get; set; }
        public string Organizer { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        /// <summary>
        /// 3 is a 25 m pool, 4 a 50 m pool.
        /// </summary>
        public int PoolSize { get; set; }
        public int Lanes { get; set; }
        public bool ShowStartList { get; set; }
        public bool ShowHeatList { get; set; }
        public bool ShowResultList { get; set; }
        public bool ShowTimeSchedule { get; set; }
        public bool IsLicensed { get; set; }
    }
}
