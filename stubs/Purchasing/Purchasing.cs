// Stand-in for Unity IAP (UnityEngine.Purchasing): an IAP button for a product id, whose purchases the
// store stand-in answers. The store answers unpaid unless a test's own call sets StoreStandIn.Pays.
using System;
using UnityEngine.Events;

namespace UnityEngine.Purchasing
{
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

    public class ProductDefinition
    {
        public string id;

        public ProductDefinition(string id)
        {
            this.id = id;
        }
    }

    public class Product
    {
        public ProductDefinition definition;

        public Product(string id)
        {
            definition = new ProductDefinition(id);
        }
    }

    /// <summary>The billing service: nothing in the game, the stand-ins or the host sets Pays; only tests do.</summary>
    public static class StoreStandIn
    {
        public static bool Pays;
        public static PurchaseFailureReason FailureReason = PurchaseFailureReason.PurchasingUnavailable;

        /// <summary>Answers a purchase: completed when the store pays, else failed with FailureReason.</summary>
        public static void Purchase(string productId, Action<Product> completed, Action<Product, PurchaseFailureReason> failed)
        {
            var product = new Product(productId);
            if (string.IsNullOrEmpty(productId)) failed(product, PurchaseFailureReason.ProductUnavailable);
            else if (Pays) completed(product);
            else failed(product, FailureReason);
        }
    }

    public class IAPButton : MonoBehaviour
    {
        [Serializable]
        public class OnPurchaseCompletedEvent : UnityEvent<Product> { }

        [Serializable]
        public class OnPurchaseFailedEvent : UnityEvent<Product, PurchaseFailureReason> { }

        public string productId = string.Empty;
        public OnPurchaseCompletedEvent onPurchaseComplete = new OnPurchaseCompletedEvent();
        public OnPurchaseFailedEvent onPurchaseFailed = new OnPurchaseFailedEvent();

        public void PurchaseProduct() =>
            StoreStandIn.Purchase(productId, onPurchaseComplete.Invoke, onPurchaseFailed.Invoke);
    }
}
