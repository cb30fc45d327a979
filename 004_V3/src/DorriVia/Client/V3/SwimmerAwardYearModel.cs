using System.Collections.Generic;

namespace DorriVia.Client.V3
{
    public class SwimmerAwardYearModel
    {
        /// <summary>
        /// The medal or award, such as "gold" or "gold award".
        /// </summary>
        public string Award { get; set; }
        public ICollection<int> Years { get; set; } = new List<int>();
        public ICollection<SwimmerAwardRaceModel> AwardRaces { get; set; } = new List<SwimmerAwardRaceModel>();
    }
}
