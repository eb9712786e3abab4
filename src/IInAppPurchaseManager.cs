using System.Collections.Generic;
using System.Threading.Tasks;
using MilaVan.Utility;

namespace MilaVan
{
    /// <summary>The store's subscriptions, which each platform reaches its own way.</summary>
    public interface IInAppPurchaseManager
    {
        bool CanMakePayments();
        Task<bool> RestorePastPurchases();
        Task<List<InAppProduct>> RequestProductData(List<string> productIds);
        Task<bool> PurchaseProduct(string productId);
        string GetReceipt();
    }
}
