// Stand-in for Google Play billing as the in-app billing library reaches it: subscriptions and prices
// come from play-products.json, the Play account has no past purchases, and every purchase is
// answered as not paid, through the activity's OnActivityResult as Google Play answers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Newtonsoft.Json;

namespace Xamarin.InAppBilling
{
    public static class ItemType
    {
        public const string Subscription = "subs";
    }

    public class Product
    {
        public string ProductId { get; set; }
        public string Price { get; set; }
        public string Type { get; set; }
    }

    public class Purchase
    {
        public string ProductId { get; set; }
        public string Type { get; set; }
        public string OrderId { get; set; }
        public string PurchaseToken { get; set; }
    }

    /// <summary>The Play account of the person on the phone. Only a test's own call gives it a purchase.</summary>
    public static class GooglePlay
    {
        internal static readonly List<Purchase> Purchases = new List<Purchase>();

        public static void GivePurchase(string productId) => Purchases.Add(new Purchase
        {
            ProductId = productId,
            Type = ItemType.Subscription,
            OrderId = "GPA." + Guid.NewGuid().ToString("N"),
            PurchaseToken = Guid.NewGuid().ToString("N"),
        });

        public static void ClearPurchases() => Purchases.Clear();
    }

    public class InAppBillingServiceConnection
    {
        readonly Activity activity;

        public InAppBillingServiceConnection(Activity activity)
        {
            this.activity = activity;
        }

        public bool Connected { get; private set; }
        public InAppBillingHandler BillingHandler { get; private set; }

        /// <summary>
        /// Connects at once: Connected and BillingHandler are set before this returns, unlike the
        /// library, which binds to Google Play's billing service and reports the connection later
        /// through its OnConnected event.
        /// </summary>
        public void Connect()
        {
            BillingHandler = new InAppBillingHandler(activity);
            Connected = true;
        }

        public void Disconnect()
        {
            Connected = false;
            BillingHandler = null;
        }
    }

    public class InAppBillingHandler
    {
        public const int PurchaseRequestCode = 1001;
        const int ResponseOk = 0, ResponseError = 6;
        readonly Activity activity;
        string pendingProductId;

        internal InAppBillingHandler(Activity activity)
        {
            this.activity = activity;
        }

        public event Action<Purchase> OnProductPurchased;
        public event Action<int, string> OnProductPurchasedError;

        public Task<IList<Product>> QueryInventoryAsync(IList<string> productIds, string itemType) => MainLoop.Background(() =>
        {
            var products = JsonConvert.DeserializeObject<List<Product>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "play-products.json")));
            return (IList<Product>)products.Where(p => p.Type == itemType && productIds.Contains(p.ProductId)).ToList();
        });

        public IList<Purchase> GetPurchases(string itemType) => GooglePlay.Purchases.Where(p => p.Type == itemType).ToList();

        public void BuyProduct(Product product)
        {
            // No Google Play purchase screen opens, unlike the library. The answer is always
            // result Ok with response code ResponseError, posted to the main loop, so it reaches
            // HandleActivityResult only if the activity passes its activity result on.
            pendingProductId = product.ProductId;
            var answer = new Intent().PutExtra("RESPONSE_CODE", ResponseError);
            MainLoop.Current.Post(() => activity.DispatchActivityResult(PurchaseRequestCode, Result.Ok, answer));
        }

        public void HandleActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode != PurchaseRequestCode)
                return;
            var response = data?.GetIntExtra("RESPONSE_CODE", ResponseOk) ?? ResponseError;
            if (resultCode == Result.Ok && response == ResponseOk)
            {
                var purchase = JsonConvert.DeserializeObject<Purchase>(data.GetStringExtra("INAPP_PURCHASE_DATA"));
                GooglePlay.Purchases.Add(purchase);
                OnProductPurchased?.Invoke(purchase);
            }
            else
            {
                OnProductPurchasedError?.Invoke(response, pendingProductId);
            }
        }
    }
}

// A namespace that MainActivity imports and uses nothing from.
namespace Xamarin.InAppBilling.Utilities { internal static class Imported { } }
