/*
 * Shows Google Play in-app products in a dialog and lets the user buy or restore them. When the
 * view is created, the dialog checks for Play Services and closes if they are missing. Otherwise
 * it wires the buttons and starts a background task that loads product details and existing
 * purchases through BillingSupport. That task then fills a recycler view on the main thread.
 * Tapping a row buys that product, refreshes purchases and the license flag, passes the flag to
 * the constructor callback and closes the dialog. The product cache and purchase list are shared
 * by the load task, row binding and the click handler.
 */
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using GalaSoft.MvvmLight.Helpers;
using LivetimingHub.Helpers;
using LivetimingHub.Resources;
using LivetimingMedleyReader.Droid.Helpers;
using LivetimingHub.ViewModels;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using AndroidX.RecyclerView.Widget;
using AndroidX.Core.Content;
using Android.BillingClient.Api;
using Microsoft.AppCenter.Crashes;
using Android.Gms.Common;
using Xamarin.Essentials;

namespace LivetimingMedleyReader.Droid
{
    public class PurchaseDialogFragment : AppCompatDialogFragment
    {
        #region Properties
        /// <summary>
        /// Receives the license state computed after a purchase attempt; it is called only from the
        /// purchase path in OnItemClick.
        /// </summary>
        private Action<bool> DialogPurchaseSubscription { set; get; }

        public bool BuyInProgressAlertMessage { get; set; }

        public bool RestoreInProgressAlertMessage { get; set; }

        public string Message { get; set; } = string.Empty;
        #endregion

        #region services injection
        /// <summary>
        /// Resolved from StartUp.ServiceProvider while the field initializes, so the provider must
        /// be built before this fragment is constructed.
        /// </summary>
        readonly ILogger<PurchaseDialogFragment> Logger =
            (ILogger<PurchaseDialogFragment>)StartUp.ServiceProvider.GetService(typeof(ILogger<PurchaseDialogFragment>));
        #endregion

        #region private feilds
        /// <summary>
        /// Cache puchase products
        /// </summary>
        private List<Purchase> AppBillingPurchasedProduct = new List<Purchase>();

        /// <summary>
        /// Row order in the recycler view is the order of this collection, so a clicked position
        /// indexes straight into it.
        /// </summary>
        private ObservableRangeCollection<SkuDetails> AppBillingProductCache { set; get; } = new ObservableRangeCollection<SkuDetails>();
        #endregion

        public PurchaseDialogFragment(Action<bool> dialogPurchaseSubscription)
        {
            DialogPurchaseSubscription = dialogPurchaseSubscription;
        }

        public override void OnStart()
        {
            Logger.ModuleCalled(nameof(OnStart));
            base.OnStart();

            // Missing resources fall back to 0, which makes the window 0 by 0 pixels.
            var width = Activity.Resources?.Configuration?.ScreenWidthDp ?? 0;
            var height = Activity.Resources?.Configuration?.ScreenHeightDp ?? 0;
            var density = Activity.Resources?.DisplayMetrics?.Density ?? 0;
            // Caps the width at 570 dp and otherwise uses 95% of the screen width, in pixels. With
            // a width of 400 dp and a density of 2.625, 380 × 2.625 = 997.5 is below 1496.25, so
            // the width is 997. With a width of 800 dp, 1995 exceeds 1496.25, so it becomes 1496.
            var dpWidth = ((width * 0.95) * density > (570f * density)) ? 570f * density : (width * 0.95) * density;

            // The height is the full screen height in pixels; the layout is applied after
            // base.OnStart so the dialog window already exists.
            Dialog.Window?.SetLayout((int)dpWidth, (int)(height * density));
        }

        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            Logger.ModuleCalled(nameof(OnConfigurationChanged));
            base.OnConfigurationChanged(newConfig);

            // Repeats the OnStart sizing so that a rotation or screen change gets the new width
            // and height.
            var width = Activity.Resources?.Configuration?.ScreenWidthDp ?? 0;
            var height = Activity.Resources?.Configuration?.ScreenHeightDp ?? 0;
            var density = Activity.Resources?.DisplayMetrics?.Density ?? 0;
            var dpWidth = ((width * 0.95) * density > (570f * density)) ? 570f * density : (width * 0.95) * density;

            Dialog.Window?.SetLayout((int)dpWidth, (int)(height * density));
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // With no inflater, no view is created.
            if (inflater == null)
            {
                return null;
            }

            // attachToRoot is false because the fragment returns the view and the framework
            // attaches it.
            var view = inflater.Inflate(LivetimingMedleyReader.Droid.Resource.Layout.purchase_dialog, container, false);
            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // The reason Play Services are unavailable is logged inside IsPlayServicesAvailable
            // before the dialog closes.
            if (view == null || IsPlayServicesAvailable() == false)
            {
                Dismiss();
                return;
            }

            var buttonCancel = view.FindViewById<Button>(LivetimingMedleyReader.Droid.Resource.Id.purchase_buttonCancel);
            if (buttonCancel != null)
            {
                Observable.FromEventPattern(
                    (EventHandler handler) => buttonCancel.Click += handler,
                    (EventHandler handler) => buttonCancel.Click -= handler)
                    .Subscribe(_ => Dismiss());
            }

            // Billing queries run off the UI thread; anything that touches views or the shared
            // collections is posted back through MainThread.
            Task.Run(async () =>
            {
                try
                {
                    var skuList = await ((BillingSupport)StartUp.ServiceProvider.GetService(typeof(BillingSupport))).GetSkuDetailsAsync().ConfigureAwait(true);
                    // A null product result becomes an empty list, so the Count check below never
                    // sees null.
                    skuList ??= new List<SkuDetails>();
                    var purchaseList = await ((BillingSupport)StartUp.ServiceProvider.GetService(typeof(BillingSupport))).PurchasesResult().ConfigureAwait(true);

                    MainThread.BeginInvokeOnMainThread(delegate
                    {
                        // An empty result leaves the existing cache as it is rather than clearing
                        // it.
                        if (skuList.Count > 0)
                        {
                            AppBillingProductCache.ReplaceRange(skuList, false);
                        }
                        // The purchase list is replaced only when it is non-empty, so the row
                        // checkmarks in BindViewHolder keep the last known purchases.
                        if (purchaseList.Count > 0)
                        {
                            AppBillingPurchasedProduct = purchaseList;
                        }

                        if (view.FindViewById<RecyclerView>(LivetimingMedleyReader.Droid.Resource.Id.purchase_recyclerview) is RecyclerView purchase_recyclerview)
                        {
                            // The adapter draws rows with BindViewHolder and sends taps to
                            // OnItemClick.
                            var skuRecyclerAdapter = AppBillingProductCache.GetRecyclerAdapter(BindViewHolder, Resource.Layout.LayoutPurchaseSting, OnItemClick);
                            using var layoutManager = new LinearLayoutManager(Activity);
                            purchase_recyclerview.SetLayoutManager(layoutManager);
                            purchase_recyclerview.SetAdapter(skuRecyclerAdapter);
                            // Forces every row to bind again, so checkmarks reflect the purchases
                            // loaded just above.
                            purchase_recyclerview.GetAdapter().NotifyDataSetChanged();
                        }
                    });
                }
                catch (Exception ex)
                {
                    // On failure the dialog stays open, showing whatever the cache already held.
                    Logger.CriticalException(ex, nameof(OnViewCreated));
                }
            });

            //text label
            var purchase_textview_title = view.FindViewById<TextView>(LivetimingMedleyReader.Droid.Resource.Id.purchase_textview_title);
            // Each label is localized only when its view exists and already has text.
            if (purchase_textview_title?.Text != null)
            {
                purchase_textview_title.Text = LocalizedString.text_purchase_title;
            }
            var purchase_textview_subTitle = view.FindViewById<TextView>(LivetimingMedleyReader.Droid.Resource.Id.purchase_textview_subTitle);
            if (purchase_textview_subTitle?.Text != null)
            {
                purchase_textview_subTitle.Text = LocalizedString.text_purchase_subTitle;
            }
            var purchase_textview_detail = view.FindViewById<TextView>(LivetimingMedleyReader.Droid.Resource.Id.purchase_textview_detail);
            if (purchase_textview_detail?.Text != null)
            {
                purchase_textview_detail.Text = LocalizedString.text_purchase_details;
            }
            var purchase_textview_privacy_detail = view.FindViewById<TextView>(LivetimingMedleyReader.Droid.Resource.Id.purchase_textview_privacy_detail);
            if (purchase_textview_privacy_detail?.Text != null)
            {
                purchase_textview_privacy_detail.Text = LocalizedString.text_privacy_delatil_android_label;
            }

            var button_purchase = view.FindViewById<Button>(LivetimingMedleyReader.Droid.Resource.Id.purchase_button_purchase);
            // The cast to TextView works because Button derives from TextView.
            if (((TextView)button_purchase)?.Text != null)
            {
                ((TextView)button_purchase).Text = LocalizedString.text_button_purchase;
            }
            var button_restore = view.FindViewById<Button>(LivetimingMedleyReader.Droid.Resource.Id.purchase_button_restore);
            if (((TextView)button_restore)?.Text != null)
            {
                ((TextView)button_restore).Text = LocalizedString.text_button_restore;
            }
            if (button_restore != null)
            {
                // Restore looks for an earlier purchase of the products the dialog lists.
                Observable.FromEventPattern(
                    (EventHandler handler) => button_restore.Click += handler,
                    (EventHandler handler) => button_restore.Click -= handler)
                    .Subscribe(_ => Task.Run(() => ((IInAppPurchaseViewModel)StartUp.ServiceProvider.GetService(typeof(IInAppPurchaseViewModel))).WasItemPurchased(AppBillingProductCache.Select(x => x.Sku).ToArray())));
            }
            // buttonCancel may be null here, so the null-conditional cast keeps this from
            // throwing.
            if (((TextView)buttonCancel)?.Text != null)
            {
                ((TextView)buttonCancel).Text = LocalizedString.text_button_cancel;
            }
        }

        /// <summary>
        /// Process when purchase list row selected.
        /// </summary>
        /// <param name="oldPosition">old position.</param>
        /// <param name="oldView">old view.</param>
        /// <param name="newPosition">new position.</param>
        /// <param name="newView">new view.</param>
        private void OnItemClick(int oldPosition, View oldView, int newPosition, View newView)
        {
            // Acts only for a position inside the cache and only while fewer purchases than
            // products exist. For example, with 2 products and 2 purchases every tap is ignored;
            // with 2 products and 1 purchase the tap goes on.
            if (AppBillingProductCache != null && newPosition < AppBillingProductCache.Count && AppBillingProductCache.Count != AppBillingPurchasedProduct.Count)
            {
                // Only the first SKU of the first purchase is compared. With purchases [A],
                // tapping A does nothing and tapping B starts a purchase.
                if (AppBillingPurchasedProduct.Count == 0 || AppBillingProductCache.ElementAt(newPosition).Sku != AppBillingPurchasedProduct.ElementAt(0).Skus[0])
                {
                    Task.Run(async () =>
                {
                    try
                    {
                        // Both branches call PurchaseAsync with the tapped product.
                        if (AppBillingPurchasedProduct.Count > 0)
                        {
                            await ((BillingSupport)StartUp.ServiceProvider.GetService(typeof(BillingSupport))).PurchaseAsync(AppBillingProductCache[newPosition]).ConfigureAwait(true);
                        }
                        else
                        {
                            await ((BillingSupport)StartUp.ServiceProvider.GetService(typeof(BillingSupport))).PurchaseAsync(AppBillingProductCache[newPosition]).ConfigureAwait(true);
                        }

                        // Reloads purchases so the checkmarks can be refreshed; an empty reload
                        // keeps the previous list.
                        var purchaseList = await ((BillingSupport)StartUp.ServiceProvider.GetService(typeof(BillingSupport))).PurchasesResult().ConfigureAwait(true);
                        if (purchaseList.Count > 0)
                        {
                            AppBillingPurchasedProduct = purchaseList;
                        }

                        var iMeetListViewModel = (IMeetListViewModel)StartUp.ServiceProvider.GetService(typeof(IMeetListViewModel));
                        iMeetListViewModel.IsLicensed = await ((BillingSupport)StartUp.ServiceProvider.GetService(typeof(BillingSupport))).IsLicensedAsync().ConfigureAwait(true);

                        DialogPurchaseSubscription(((IMeetListViewModel)StartUp.ServiceProvider.GetService(typeof(IMeetListViewModel))).IsLicensed);

                        // Refreshing and closing the dialog happen only if the recycler view is
                        // found; otherwise the dialog stays open.
                        if (View.FindViewById<RecyclerView>(LivetimingMedleyReader.Droid.Resource.Id.purchase_recyclerview) is RecyclerView purchase_recyclerview)
                        {
                            MainThread.BeginInvokeOnMainThread(delegate
                            {
                                purchase_recyclerview.GetAdapter().NotifyDataSetChanged();
                                Dismiss();
                            });
                        }
                    }
                    catch (BillingClientException billingClientException)
                    {
                        Logger.LogCritical($"Billing exception: {billingClientException.BillingClientError}");
                        // Only DeveloperError and Error are sent to App Center with name, severity
                        // and code properties; other billing codes are logged only.
                        if (
                            billingClientException.BillingClientError == BillingResponseCode.DeveloperError
                            || billingClientException.BillingClientError == BillingResponseCode.Error
                            )
                        {
                            var ex = billingClientException;
                            var props = new Dictionary<string, string>
                            {
                                { "Name", nameof(PurchaseDialogFragment) },
                                { "Severity", "Error" },
                                { "BillingClientException", billingClientException.BillingClientError.ToString() }
                            };
                            Crashes.TrackError(ex, props);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.CriticalException(ex, nameof(OnItemClick));
                        // Rethrowing faults the Task returned by Task.Run, which nothing in this
                        // method awaits.
                        throw;
                    }
                });
                }
            }
        }

        /// <summary>
        /// Binds the view holder.
        /// </summary>
        /// <returns>The view holder.</returns>
        /// <param name="holder">Holder.</param>
        /// <param name="item">Item.</param>
        /// <param name="position">Position.</param>
        private void BindViewHolder(CachingViewHolder holder, SkuDetails item, int position)
        {
            // Views are looked up through the holder's cache, so repeated binds of a recycled
            // holder avoid new searches.
            var purchase_checkbox = holder.FindCachedViewById<ImageView>(Resource.Id.purchase_checkbox);
            var purchase_title_textView = holder.FindCachedViewById<TextView>(Resource.Id.purchaseTitleSting);
            var purchase_title_subtitle_textView =
                holder.FindCachedViewById<TextView>(Resource.Id.purchaseTitleSubtitleSting);

            purchase_title_textView.Text = item.Title;
            // For example, a description of "Monthly access" and a price of "$1.99" give "Monthly
            // access $1.99".
            purchase_title_subtitle_textView.Text = item.Description + " " + item.Price;

            if (AppBillingPurchasedProduct.Any())
            {
                foreach (var row in AppBillingPurchasedProduct)
                {
                    // A row gets the primary-color tint when the first SKU of any purchase matches
                    // its SKU.
                    if (row.Skus[0] == item.Sku)
                    {
                        purchase_checkbox.SetColorFilter(new Color(ContextCompat.GetColor(Context, LivetimingMedleyReader.Droid.Resource.Color.primaryColor))); // check mark.
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when availability is ConnectionResult.Success; every other result
        /// returns false after logging.
        /// </summary>
        private bool IsPlayServicesAvailable()
        {
            Logger.ModuleCalled(nameof(IsPlayServicesAvailable));

            var availablility = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(Platform.CurrentActivity);

            if (availablility != ConnectionResult.Success)
            {
                // Resolvable errors are logged with their error string and unresolvable ones with
                // a warning; neither case shows a resolution prompt.
                if (GoogleApiAvailability.Instance.IsUserResolvableError(availablility))
                {
                    Logger.ErrorLog(GoogleApiAvailability.Instance.GetErrorString(availablility) ?? "", nameof(IsPlayServicesAvailable));
                }
                else
                {
                    Logger.WarningLog("This device is not supported", nameof(IsPlayServicesAvailable));
                }
                return false;
            }
            else
            {
                Logger.InformationLog("Google Play Services is available.", nameof(IsPlayServicesAvailable));
                return true;
            }
        }
    }
}
