/*
 * Data-only message payloads with settable properties and no behaviour. One reports the live
 * screen moving from one event and heat to another; the other two each carry a single Success
 * flag.
 */
namespace LivetimingHub.Messages
{
    /// <summary>
    /// Sent when the live screen moves to another heat.
    /// </summary>
    public class LiveHeatChangedMessage
    {
        public int PreviousEvent { get; set; }
        public int CurrentEvent { get; set; }
        public int PresiousHeat { get; set; }
        public int CurrentHeat { get; set; }
        public bool MessageNeedsToBeSent { get; set; }
    }

    public class BuyInProgressAlertMessage
    {
        public bool Success { get; set; }
    }

    public class ShowRestoreInProgressAlertMessage
    {
        public bool Success { get; set; }
    }
}
