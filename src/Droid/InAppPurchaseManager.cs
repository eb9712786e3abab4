/*
 * Wraps a Google Play billing connection for subscriptions. Setup must run before anything that
 * reaches BillingHandler. It connects and hooks the purchase events, which keep the purchase token
 * as the receipt and settle the pending purchase task. PurchaseProduct opens that task and starts
 * the buy flow. The purchase screen's answer reaches those events through HandleActivityResult.
 * RestorePastPurchases also sets the receipt, from a subscription already owned.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using MilaVan.Utility;
using Xamarin.Forms;
using Xamarin.InAppBilling;

[assembly: Dependency(typeof(MilaVan.Droid.InAppPurchaseManager))]
namespace MilaVan.Droid
{
    /// <summary>
    /// Subscriptions through Google Play billing. MainActivity connects it at start, hands it the
    /// purchase screen's answers and disconnects it when the activity ends.
    /// </summary>
    public class InAppPurchaseManager : IInAppPurchaseManager
    {
        InAppBillingServiceConnection _serviceConnection;
        /// <summary>
        /// PurchaseProduct replaces this on each call, and the handlers settle whichever one is
        /// current. TrySetResult ignores any later event for a task that is already settled.
        /// </summary>
        TaskCompletionSource<bool> _purchaseCompletion;
        string _receipt;

        InAppBillingHandler BillingHandler => _serviceConnection.BillingHandler;

        public void Setup(Activity activity)
        {
            _serviceConnection = new InAppBillingServiceConnection(activity);
            _serviceConnection.Connect();
            BillingHandler.OnProductPurchased += purchase =>
            {
                _receipt = purchase.PurchaseToken;
                _purchaseCompletion?.TrySetResult(true);
            };
            BillingHandler.OnProductPurchasedError += (responseCode, productId) => _purchaseCompletion?.TrySetResult(false);
        }

        public void HandleActivityResult(int requestCode, Result resultCode, Intent data)
        {
            _serviceConnection?.BillingHandler?.HandleActivityResult(requestCode, resultCode, data);
        }

        public void Disconnect()
        {
            _serviceConnection?.Disconnect();
        }

        public bool CanMakePayments()
        {
            // False before Setup has run, and false while the connection does not report itself
            // connected.
            return _serviceConnection != null && _serviceConnection.Connected;
        }

        public Task<bool> RestorePastPurchases()
        {
            // Only the first owned subscription counts. With none, the receipt keeps its earlier
            // value and the result is false.
            var purchase = BillingHandler.GetPurchases(ItemType.Subscription).FirstOrDefault();
            if (purchase != null)
                _receipt = purchase.PurchaseToken;
            return Task.FromResult(purchase != null);
        }

        public async Task<List<InAppProduct>> RequestProductData(List<string> productIds)
        {
            var products = await BillingHandler.QueryInventoryAsync(productIds, ItemType.Subscription);
            return products.Select(p => new InAppProduct { ProductIdentifier = p.ProductId, Price = p.Price }).ToList();
        }

        /// <summary>True once Google Play reports the subscription bought.</summary>
        public async Task<bool> PurchaseProduct(string productId)
        {
            var products = await BillingHandler.QueryInventoryAsync(new List<string> { productId }, ItemType.Subscription);
            _purchaseCompletion = new TaskCompletionSource<bool>();
            // If the store lists no product with this id, the query comes back empty and First
            // throws InvalidOperationException.
            BillingHandler.BuyProduct(products.First());
            return await _purchaseCompletion.Task;
        }

        public string GetReceipt()
        {
            return _receipt;
        }
    }
}
