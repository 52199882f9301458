// Stand-in for Unity's In-App Purchasing (UnityEngine.Purchasing): an unpaid store. Initialize lists the products
// the game adds, none owned; each purchase fails as declined through the listener, unless a test's own call to
// UnityPurchasing.MarkPaidForTest(productId) has marked that product paid, when the purchase goes through with a
// receipt and waits, if the listener answers Pending, for ConfirmPendingPurchase.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Only Consumable exists here; Unity's ProductType also has NonConsumable and Subscription.
    /// </summary>
    public enum ProductType
    {
        Consumable
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    /// <summary>
    /// Only three reasons exist here. Unity's PurchaseFailureReason also has PurchasingUnavailable,
    /// ExistingPurchasePending, SignatureInvalid, DuplicateTransaction and Unknown.
    /// </summary>
    public enum PurchaseFailureReason
    {
        ProductUnavailable,
        UserCancelled,
        PaymentDeclined
    }

    /// <summary>
    /// Only NoProductsAvailable exists here; Unity's InitializationFailureReason also has
    /// PurchasingUnavailable and AppNotKnown.
    /// </summary>
    public enum InitializationFailureReason
    {
        NoProductsAvailable
    }

    public interface IPurchasingModule
    {
    }

    public interface IExtensionProvider
    {
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IDetailedStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        void OnInitializeFailed(InitializationFailureReason error, string message);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseEvent);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
        void OnPurchaseFailed(Product product, PurchaseFailureDescription failureDescription);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

        private StandardPurchasingModule()
        {
        }

        public static StandardPurchasingModule Instance()
        {
            return instance;
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

        private ConfigurationBuilder()
        {
        }

        /// <summary>
        /// The modules are ignored and each call gives a new empty builder; in Unity the modules
        /// passed here decide which stores the configuration is built for.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (definitions.Find(d => d.id == id) == null)
                definitions.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public class ProductDefinition
    {
        internal ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            this.type = type;
        }

        public string id { get; }
        public ProductType type { get; }
    }

    // The store knows no prices, so every localized price is 0.
    public class ProductMetadata
    {
        public decimal localizedPrice { get; internal set; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            metadata = new ProductMetadata();
        }

        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }

        // The receipt of the last purchase that went through, as JSON with Store, TransactionID and Payload; else null.
        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        private readonly List<Product> products = new List<Product>();

        internal ProductCollection(IEnumerable<ProductDefinition> definitions)
        {
            foreach (ProductDefinition definition in definitions)
                products.Add(new Product(definition));
        }

        public Product WithID(string id)
        {
            return products.Find(p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product)
        {
            purchasedProduct = product;
        }

        public Product purchasedProduct { get; }
    }

    public class PurchaseFailureDescription
    {
        internal PurchaseFailureDescription(string productId, PurchaseFailureReason reason, string message)
        {
            this.productId = productId;
            this.reason = reason;
            this.message = message;
        }

        public string productId { get; }
        public PurchaseFailureReason reason { get; }
        public string message { get; }
    }

    public static class UnityPurchasing
    {
        private static readonly HashSet<string> paid = new HashSet<string>();

        // Lists the builder's products to the listener on the next frame.
        public static void Initialize(IDetailedStoreListener listener, ConfigurationBuilder builder)
        {
            var definitions = new List<ProductDefinition>(builder.definitions);
            PlayerLoop.Post(() =>
            {
                if (definitions.Count == 0)
                {
                    listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable, "No products to sell");
                    return;
                }
                listener.OnInitialized(new StoreController(listener, new ProductCollection(definitions)), new ExtensionProvider());
            });
        }

        // Test hook, called by tests only: from now on purchases of this product are paid.
        public static void MarkPaidForTest(string productId)
        {
            lock (paid)
                paid.Add(productId);
        }

        internal static bool IsPaid(string productId)
        {
            lock (paid)
                return paid.Contains(productId);
        }

        private sealed class ExtensionProvider : IExtensionProvider
        {
        }

        private sealed class StoreController : IStoreController
        {
            private readonly IDetailedStoreListener listener;
            private readonly HashSet<string> pending = new HashSet<string>();

            public StoreController(IDetailedStoreListener listener, ProductCollection products)
            {
                this.listener = listener;
                this.products = products;
            }

            public ProductCollection products { get; }

            public void InitiatePurchase(string productId)
            {
                Product product = products.WithID(productId);
                PlayerLoop.Post(() =>
                {
                    if (product == null)
                    {
                        listener.OnPurchaseFailed(null, new PurchaseFailureDescription(productId,
                            PurchaseFailureReason.ProductUnavailable, $"No product {productId} in the store"));
                        return;
                    }
                    if (!IsPaid(productId))
                    {
                        listener.OnPurchaseFailed(product, new PurchaseFailureDescription(productId,
                            PurchaseFailureReason.PaymentDeclined, "The payment was declined"));
                        return;
                    }
                    string transactionId = Guid.NewGuid().ToString("N");
                    product.receipt = JsonConvert.SerializeObject(new
                    {
                        Store = "FakeStore",
                        TransactionID = transactionId,
                        Payload = JsonConvert.SerializeObject(new { productId, transactionId })
                    });
                    pending.Add(transactionId);
                    if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Complete)
                        pending.Remove(transactionId);
                });
            }

            // Finishes the product's pending transaction.
            public void ConfirmPendingPurchase(Product product)
            {
                if (product?.receipt == null)
                    return;
                string transactionId = Newtonsoft.Json.Linq.JObject.Parse(product.receipt).Value<string>("TransactionID");
                pending.Remove(transactionId);
            }
        }
    }
}
