// Billing stand-in for Plugin.InAppBilling (not served). It answers unpaid: the store connects, holds no
// purchases and a purchase returns nothing bought. Only a test's own call on
// StandInBilling.Purchases may put a purchase in it. Product information describes the products asked for.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    public enum ItemType
    {
        InAppPurchase,
        InAppPurchaseConsumable,
        Subscription
    }

    public class InAppBillingPurchase
    {
        public string Id { get; set; }
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
        public ItemType ItemType { get; set; }
    }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string LocalizedPrice { get; set; }
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(string message) : base(message)
        {
        }
    }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync(bool enablePendingPurchases = true);
        Task DisconnectAsync();
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType);
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
    }

    public static class CrossInAppBilling
    {
        public static IInAppBilling Current { get; } = new StandInBilling();
    }

    public class StandInBilling : IInAppBilling
    {
        /// <summary>
        /// Empty: only a test's own call may add a purchase.
        /// </summary>
        public static List<InAppBillingPurchase> Purchases { get; } = new List<InAppBillingPurchase>();

        public Task<bool> ConnectAsync(bool enablePendingPurchases = true) => Task.FromResult(true);

        public Task DisconnectAsync() => Task.CompletedTask;

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType) => Task.FromResult<InAppBillingPurchase>(null);

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType) =>
            Task.FromResult<IEnumerable<InAppBillingPurchase>>(Purchases.Where(x => x.ItemType == itemType).ToList());

        /// <summary>
        /// Describes each product asked for, under its own id.
        /// </summary>
        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds) =>
            Task.FromResult<IEnumerable<InAppBillingProduct>>(productIds.Select(x => new InAppBillingProduct { ProductId = x, Name = x, Description = x }).ToList());
    }
}
