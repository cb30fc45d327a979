using System.Collections.Generic;

namespace LivetimingHub.Models
{
    /// <summary>
    /// A month heading in the meet list.
    /// </summary>
    public class MeetItemMonthBaseModel
    {
        public string MonthName { get; set; }
    }

    /// <summary>
    /// A meet in the grouped meet list.
    /// </summary>
    public class MeetItemModel : MeetItemMonthBaseModel
    {
        public MeetItem Meet { get; set; }
    }

    /// <summary>
    /// The meets of one month.
    /// </summary>
    public class MeetMonthCollectionModel : List<MeetItemModel>
    {
        public string MonthName { get; set; }
    }

    /// <summary>
    /// A position in the grouped meet list: the month and the meet within it.
    /// </summary>
    public class LtIndexPath
    {
        public int Section { get; set; }
        public int Row { get; set; }
    }
}
