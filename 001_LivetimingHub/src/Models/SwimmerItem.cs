using System.Collections.Generic;

namespace LivetimingHub.Models
{
    /// <summary>
    /// A swimmer, or a team when BirthYear is 0, entered in a meet.
    /// </summary>
    public class SwimmerItem
    {
        public string Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string FullName { get; set; }
        public int BirthYear { get; set; }
        /// <summary>
        /// Gender.M or Gender.F; other values are teams.
        /// </summary>
        public int Gender { get; set; }
        public string SwimClubName { get; set; }
        public int MeetSwimmerNumber { get; set; }
        public int MeetSwimClubNumber { get; set; }
        /// <summary>
        /// Ten characters per event the swimmer is entered in.
        /// </summary>
        public string Events { get; set; } = string.Empty;
        /// <summary>
        /// The key of favourites and selection.
        /// </summary>
        public string Search { get; set; }
        public bool Favorite { get; set; }
        public bool Selected { get; set; }
        public bool FavoriteSwimClub { get; set; }
    }

    /// <summary>
    /// The values of SwimmerItem.Gender.
    /// </summary>
    public static class Gender
    {
        public const int M = 0;
        public const int F = -1;
    }

    public class SwimClubItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Male { get; set; }
        public int Female { get; set; }
        public int Teams { get; set; }
        public int Swims { get; set; }
    }

    /// <summary>
    /// Swimmers under one initial of their last name.
    /// </summary>
    public class SectionedSwimmerItem
    {
        public string Section { get; set; }
        public List<SwimmerItem> Swimmers { get; set; }
    }
}
