namespace LivetimingMedleyReader.Droid.Helpers
{
    /// <summary>
    /// A purchase as the licence server checks it.
    /// </summary>
    public class GoogleReceipt
    {
        public string Id { get; set; }
        public string BundleId { get; set; }
        public string PurchaseToken { get; set; }
    }
}
