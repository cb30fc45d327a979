/*
 * In-app purchase view model: async calls that load products, buy one and check past purchases by
 * product id, each reporting its outcome as a bool. It also holds a product collection and a
 * license flag.
 */
using System.Threading.Tasks;
using MvvmHelpers;
using MvvmHelpers.Commands;
using MvvmHelpers.Interfaces;
using Plugin.InAppBilling;

namespace LivetimingHub.ViewModels
{
    public interface IInAppPurchaseViewModel : IBaseViewModel
    {
        Task<bool> GetBillableProducts(string[] productIds);

        Task<bool> PurchaseItem(string productId, string payload);

        Task<bool> WasItemPurchased(string[] productIds);

        bool ViewModelIsBussyExecuting { get; }

        UiObservableRangeCollection<InAppBillingProduct> InAppBillingProductCollection { get; }

        bool IsLicensed { get; set; }
    }
}
