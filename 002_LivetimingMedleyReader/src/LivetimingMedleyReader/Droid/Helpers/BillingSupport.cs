/*
 * Sells and checks the app's licence through the in-app billing plugin: two subscriptions and one
 * one-off product. Each public method connects, does its work and disconnects in a finally block,
 * so the connection is closed even when the work throws. The plugin's product and purchase types
 * are mapped to the app's SkuDetails and Purchase, and IsLicensedAsync reuses PurchasesResult to
 * check whether any of the app's products is bought.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.BillingClient.Api;
using Plugin.InAppBilling;

namespace LivetimingMedleyReader.Droid.Helpers
{
    /// <summary>
    /// The store's side of the licence: the subscriptions and the one-off product the app sells, what the
    /// user has bought, and buying.
    /// </summary>
    public class BillingSupport
    {
        static readonly string[] SubscriptionIds = { "subscription_monthly_01", "subscription_yearly_01" };
        const string ProductId = "unlimited_access";

        /// <summary>
        /// Any SKU that is not one of the two subscriptions is bought as an in-app product.
        /// </summary>
        static ItemType ItemTypeOf(string sku) => SubscriptionIds.Contains(sku) ? ItemType.Subscription : ItemType.InAppPurchase;

        static async Task<IInAppBilling> ConnectAsync()
        {
            var billing = CrossInAppBilling.Current;
            // A failed connection throws before any try block, so no disconnect follows.
            if (!await billing.ConnectAsync(true).ConfigureAwait(false))
                throw new BillingClientException(BillingResponseCode.ServiceUnavailable);
            return billing;
        }

        public async Task<List<SkuDetails>> GetSkuDetailsAsync()
        {
            var billing = await ConnectAsync().ConfigureAwait(false);
            try
            {
                // The subscriptions come first, then the one-off product, in a single list.
                var products = (await billing.GetProductInfoAsync(ItemType.Subscription, SubscriptionIds).ConfigureAwait(false))
                    .Concat(await billing.GetProductInfoAsync(ItemType.InAppPurchase, ProductId).ConfigureAwait(false));
                return products.Select(x => new SkuDetails { Sku = x.ProductId, Title = x.Name, Description = x.Description, Price = x.LocalizedPrice }).ToList();
            }
            finally
            {
                await billing.DisconnectAsync().ConfigureAwait(false);
            }
        }

        public async Task<List<Purchase>> PurchasesResult()
        {
            var billing = await ConnectAsync().ConfigureAwait(false);
            try
            {
                // Bought subscriptions and one-off purchases are fetched separately and joined.
                var purchases = (await billing.GetPurchasesAsync(ItemType.Subscription).ConfigureAwait(false))
                    .Concat(await billing.GetPurchasesAsync(ItemType.InAppPurchase).ConfigureAwait(false));
                // Each purchase becomes one Purchase whose Skus list holds only its product id.
                return purchases.Select(x => new Purchase { Skus = new List<string> { x.ProductId }, PurchaseToken = x.PurchaseToken }).ToList();
            }
            finally
            {
                await billing.DisconnectAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Throws BillingClientException with UserCancelled when nothing was bought.
        /// </summary>
        public async Task PurchaseAsync(SkuDetails skuDetails)
        {
            var billing = await ConnectAsync().ConfigureAwait(false);
            try
            {
                // The plugin returns null when no purchase was made.
                if (await billing.PurchaseAsync(skuDetails.Sku, ItemTypeOf(skuDetails.Sku)).ConfigureAwait(false) == null)
                    throw new BillingClientException(BillingResponseCode.UserCancelled);
            }
            finally
            {
                await billing.DisconnectAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Licensed while any of the app's products is bought.
        /// </summary>
        public async Task<bool> IsLicensedAsync() =>
            (await PurchasesResult().ConfigureAwait(false)).Any(x => x.Skus.Any(sku => SubscriptionIds.Contains(sku) || sku == ProductId));
    }
}
