/*
 * Wraps the cross-platform in-app billing plugin for three store operations: buying a product,
 * restoring earlier purchases, and loading product details for display. Each operation connects to
 * the store, makes one request, and disconnects in a finally block. Each has its own busy flag, so
 * a second call made while one is running returns false at once. Purchase and restore results are
 * stored in IsLicensed, which also writes to settings, and are broadcast as alert messages through
 * the MVVM Light messenger. Product details fill InAppBillingProductCollection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Runtime;
using GalaSoft.MvvmLight.Messaging;
using LivetimingHub.Messages;
using LivetimingHub.Models;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.Logging;
using MvvmHelpers;
using Plugin.InAppBilling;

namespace LivetimingHub.ViewModels
{ 
    /// <summary>
    /// Keeps every member from being stripped by the Xamarin linker, since bindings and reflection
    /// may reach members that no code references.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class InAppPurchaseViewModel : BaseViewModel, IInAppPurchaseViewModel
    {
        private ILogger<InAppPurchaseViewModel> Logger { get; }
        /// <summary>
        /// True while any of the three store operations sits between setting and clearing its own
        /// busy flag.
        /// </summary>
        public bool ViewModelIsBussyExecuting => _gettingBillableProducts || _purchasingAnItem || _veryfingIfAnItemWasPurchased;

        private bool _isLicensed;
        public bool IsLicensed { 
            get { return _isLicensed; }
            set
            {
                // Logging and the settings write happen only when UiSetProperty reports a change.
                if (!this.UiSetProperty(ref _isLicensed, value))
                    return;

                using (Logger.BeginScope(nameof(IsLicensed)))
                {
                    Logger.LogDebug($"[{System.Threading.Thread.CurrentThread.ManagedThreadId}] Setting {nameof(IsLicensed)} to {value}");
                    Helpers.LTMSettings.SettingsIsLicensed = value;
                }
            } 
        }

        /// <summary>
        /// Bound list of store product details, which GetBillableProducts empties and then refills.
        /// </summary>
        public UiObservableRangeCollection<InAppBillingProduct> InAppBillingProductCollection { get; } = new UiObservableRangeCollection<InAppBillingProduct>();

        public InAppPurchaseViewModel(ILogger<InAppPurchaseViewModel> logger)
        {
            Logger = logger;
            Logger.LogInformation("Initialized {Module}", nameof(InAppPurchaseViewModel));
        }

        private bool _purchasingAnItem = false;
        /// <summary>
        /// Returns false only when a purchase is already running or the store cannot be connected.
        /// Otherwise it returns true even if the purchase failed, so callers read the outcome from
        /// IsLicensed or from BuyInProgressAlertMessage. The payload is used only as a crash-report
        /// property.
        /// </summary>
        public async Task<bool> PurchaseItem(string productId, string payload)
        {
            using (Logger.BeginScope(nameof(PurchaseItem)))
            {
                Logger.LogDebug($"[{System.Threading.Thread.CurrentThread.ManagedThreadId}] {nameof(PurchaseItem)}");
                if (_purchasingAnItem)
                    return false;

                _purchasingAnItem = true;
                
                var billing = CrossInAppBilling.Current;
                try
                {
                    // On the offline path the failure alert is sent and the flag is reset before
                    // returning. The finally block still calls DisconnectAsync.
                    if (!await billing.ConnectAsync().ConfigureAwait(false))
                    {
                        Messenger.Default.Send(new BuyInProgressAlertMessage { Success = false });
                        Logger.LogWarning($"[{System.Threading.Thread.CurrentThread.ManagedThreadId}] {nameof(PurchaseItem)} Offline, unable to purchase");
                        _purchasingAnItem = false;
                        return false;
                    }
                    var purchase = await billing.PurchaseAsync(productId, ItemType.InAppPurchaseConsumable).ConfigureAwait(false);

                    //possibility that a null came through.
                    if (purchase == null)
                    {
                        // A null result counts as an unfinished purchase and clears the license.
                        IsLicensed = false;
                        Logger.LogWarning($"[{System.Threading.Thread.CurrentThread.ManagedThreadId}] {nameof(PurchaseItem)} Purchase not completed");
                    }
                    else
                    {
                        //purchased!
                        IsLicensed = true;

                        Logger.LogDebug($"[{System.Threading.Thread.CurrentThread.ManagedThreadId}] {nameof(PurchaseItem)} Purchased");
                    }
                }
                catch (InAppBillingPurchaseException ex)
                {
                    // Billing exceptions are only logged, and IsLicensed keeps its earlier value,
                    // which the alert sent after the finally block then reports.
                    Logger.LogError($"[{System.Threading.Thread.CurrentThread.ManagedThreadId}] {ex.Message}", ex);
                }
                catch (Exception ex)
                {
                    // Any other exception goes to App Center, tagged with the product id and
                    // payload.
                    Crashes.TrackError(ex, new Dictionary<string, string>
                    {
                        {"productId", productId},
                        {"payload", payload},
                    });
                    
                    Logger.LogCritical($"[{System.Threading.Thread.CurrentThread.ManagedThreadId}] {ex.Message}", ex);
                }
                finally
                {
                    // Runs on every exit from the try block, including the offline early return.
                    await billing.DisconnectAsync().ConfigureAwait(false);
                }
                // Success mirrors IsLicensed. For example, if IsLicensed was already true and
                // PurchaseAsync threw, this alert still reports Success = true.
                Messenger.Default.Send(new BuyInProgressAlertMessage { Success = IsLicensed });
            }
            _purchasingAnItem = false;
            return true;
        }

        private bool _veryfingIfAnItemWasPurchased = false;
        /// <summary>
        /// Restores the license from the store's non-consumable purchase history. It returns true
        /// only when a returned purchase's ProductId is in productIds. Being busy, being offline,
        /// finding no match and any exception all return false.
        /// </summary>
        public async Task<bool> WasItemPurchased(string[] productIds)
        {
            using (Logger.BeginScope(nameof(WasItemPurchased)))
            {
                Logger.LogDebug($"[{System.Threading.Thread.CurrentThread.ManagedThreadId}] {nameof(WasItemPurchased)}");

                if (_veryfingIfAnItemWasPurchased)
                    return false;

                _veryfingIfAnItemWasPurchased = true;

                var billing = CrossInAppBilling.Current;
                try
                {
                    if (!await billing.ConnectAsync().ConfigureAwait(false))
                    {
                        Messenger.Default.Send(new ShowRestoreInProgressAlertMessage { Success = false });
                        Logger.LogWarning($"[{System.Threading.Thread.CurrentThread.ManagedThreadId}] {nameof(WasItemPurchased)} Offline, unable to verify purchase");
                        _veryfingIfAnItemWasPurchased = false;
                        return false;
                    }
                    var purchases = await billing.GetPurchasesAsync(ItemType.InAppPurchase).ConfigureAwait(false);
                    
                    //check purchase
                    if (purchases?.Any(p => productIds.Contains(p.ProductId)) == true)
                    {
                        IsLicensed = true;
                        Messenger.Default.Send(new ShowRestoreInProgressAlertMessage { Success = IsLicensed });
                        
                        Logger.LogDebug($"[{System.Threading.Thread.CurrentThread.ManagedThreadId}] {nameof(WasItemPurchased)} Purchase restored");
                        _veryfingIfAnItemWasPurchased = false;

                        return true;
                    }
                    else
                    {
                        IsLicensed = false;
                        Messenger.Default.Send(new ShowRestoreInProgressAlertMessage { Success = IsLicensed });
                        
                        Logger.LogWarning($"[{System.Threading.Thread.CurrentThread.ManagedThreadId}] {nameof(WasItemPurchased)} Purchase not found");
                        _veryfingIfAnItemWasPurchased = false;
                        
                        return false;
                    }
                }
                catch (InAppBillingPurchaseException ex)
                {
                    Logger.LogError($"[{System.Threading.Thread.CurrentThread.ManagedThreadId}] {ex.Message}", ex);
                }
                catch (Exception ex)
                {
                    Logger.LogError($"[{System.Threading.Thread.CurrentThread.ManagedThreadId}] {ex.Message}", ex);
                }
                finally
                {
                    await billing.DisconnectAsync().ConfigureAwait(false);
                }
                // Reached only after an exception. The failure alert is sent, but IsLicensed is
                // left unchanged.
                Messenger.Default.Send(new ShowRestoreInProgressAlertMessage { Success = false });
            }
            _veryfingIfAnItemWasPurchased = false;

            return false;
        }

        private bool _gettingBillableProducts = false;
        /// <summary>
        /// Returns false when a load is already running or the store is offline. Once connected, it
        /// returns true even if the store returned nothing or threw.
        /// </summary>
        public async Task<bool> GetBillableProducts(string[] productIds)
        {
            if (_gettingBillableProducts)
                return false;

            // Emptied before connecting, so an offline or failed load leaves an empty list rather
            // than old entries.
            InAppBillingProductCollection.ReplaceRange(new UiObservableRangeCollection<InAppBillingProduct>());

            var billing = CrossInAppBilling.Current;

            // Set after the list is cleared, so a rejected concurrent call cannot empty a list
            // while another call is filling it.
            _gettingBillableProducts = true;

            using (Logger.BeginScope(nameof(GetBillableProducts)))
            {
                try
                {
                    if (!await billing.ConnectAsync().ConfigureAwait(false))
                    {
                        _gettingBillableProducts = false;
                        Logger.LogWarning($"[{System.Threading.Thread.CurrentThread.ManagedThreadId}] {nameof(GetBillableProducts)} Offline, unable to load products");
                        return false;
                    }

                    var items = await billing.GetProductInfoAsync(ItemType.InAppPurchase, productIds).ConfigureAwait(false);

                    // A null reply is logged, and the list stays empty.
                    if (items != null)
                        InAppBillingProductCollection.AddRange(items);
                    else
                        Logger.LogError($"[{System.Threading.Thread.CurrentThread.ManagedThreadId}] {nameof(GetBillableProducts)}: Unable to retrieve subscriptions from store");
                }
                catch (InAppBillingPurchaseException ex)
                {
                    Logger.LogError($"[{System.Threading.Thread.CurrentThread.ManagedThreadId}] {ex.Message}", ex);
                }
                catch (Exception ex)
                {
                    Logger.LogError($"[{System.Threading.Thread.CurrentThread.ManagedThreadId}] {ex.Message}", ex);
                }
                finally
                {
                    await billing.DisconnectAsync().ConfigureAwait(false);
                }
            }
            // Reached after both success and caught exceptions. Only the offline path resets the
            // flag earlier.
            _gettingBillableProducts = false;

            return true;
        }
    }
}
