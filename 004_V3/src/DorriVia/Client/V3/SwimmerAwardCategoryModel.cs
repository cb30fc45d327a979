/*
 * One award category of a swimmer, with its years and the awards won in it.
 */
using System.Collections.Generic;

namespace DorriVia.Client.V3
{
    public class SwimmerAwardCategoryModel
    {
        /// <summary>
        /// "nm", "nmjr", "um", "amo" or "lamo".
        /// </summary>
        public string AwardCategory { get; set; }
        /// <summary>
        /// Both collections start as empty lists, not null.
        /// </summary>
        public ICollection<int> Years { get; set; } = new List<int>();
        public ICollection<SwimmerAwardYearModel> Award { get; set; } = new List<SwimmerAwardYearModel>();
    }
}
