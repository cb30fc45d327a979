using System.Collections.Generic;

namespace DorriVia.Client.V3
{
    /// <summary>
    /// One swimmer of a meet with the awards the swimmer has won, by category.
    /// </summary>
    public class SwimmerAwardsModel
    {
        public string Id { get; set; }
        public string SwimmerId { get; set; }
        public string SwimmerFirstName { get; set; }
        public string SwimmerLastName { get; set; }
        public int SwimmerBirthYear { get; set; }
        /// <summary>
        /// "female", "male" or "mix", in any case.
        /// </summary>
        public string SwimmerGender { get; set; }
        public string SwimmerHandicapClass { get; set; }
        public ICollection<SwimmerAwardCategoryModel> AwardCategory { get; set; } = new List<SwimmerAwardCategoryModel>();
    }
}
