// Stands in for Unity IAP (UnityEngine.Purchasing), a billing service: initialisation succeeds with the
// configured products, unpaid and without receipts; a purchase fails. Only a test's own call
// (StoreStandIn.MarkPaidForTest) makes a product paid: it then carries a receipt signed by this stand-in store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine.Purchasing.Security;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }

    public enum PurchaseProcessingResult { Complete, Pending }

    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelledPurchase, PaymentDeclined, DuplicateTransaction, Unknown }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
    }

    public interface IExtensionProvider { }

    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance() { return instance; }
    }

    public class ProductDefinition
    {
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }

        public ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }
    }

    // The store here has no price list: prices are empty.
    public class ProductMetadata
    {
        public string localizedPriceString = string.Empty;
        public decimal localizedPrice;
        public string isoCurrencyCode = string.Empty;
    }

    public class Product
    {
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public string receipt { get; internal set; }
        public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }

        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            metadata = new ProductMetadata();
        }
    }

    public class ProductCollection
    {
        readonly Product[] products;

        internal ProductCollection(Product[] products) { this.products = products; }

        public Product[] all { get { return products; } }

        public Product WithID(string id) { return products.FirstOrDefault(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }

        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
    }

    // A product's ids in each store (store name -> id).
    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        readonly Dictionary<string, string> ids = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (string store in stores) ids[store] = id;
        }

        internal string ForStore(string store, string fallback)
        {
            string id;
            return ids.TryGetValue(store, out id) ? id : fallback;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return ids.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        ConfigurationBuilder() { }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        // The stand-in store presents itself as Google Play.
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            string storeId = storeIDs == null ? id : storeIDs.ForStore(StoreStandIn.StoreName, id);
            products.RemoveAll(p => p.id == id);
            products.Add(new ProductDefinition(id, storeId, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            // OnInitialized is called before this returns and initialisation never fails, while in
            // Unity IAP the store answers later.
            StoreStandIn.Initialize(listener, builder.products);
        }
    }

    // The stand-in store: one per process, it keeps which products a test has paid for.
    public static class StoreStandIn
    {
        internal const string StoreName = "GooglePlay";

        static readonly Dictionary<string, string> receipts = new Dictionary<string, string>();
        static IStoreListener listener;
        static Controller controller;
        static int orders;

        class Controller : IStoreController, IExtensionProvider
        {
            public ProductCollection products { get; set; }

            /// <summary>
            /// ProcessPurchase or OnPurchaseFailed is called before this returns, with no store
            /// dialog and no payment, so an unpaid product always fails; in Unity IAP the purchase
            /// goes through the store and reports back later.
            /// </summary>
            public void InitiatePurchase(string productId)
            {
                Product product = products.WithID(productId);
                if (product == null)
                {
                    listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable);
                    return;
                }
                if (!product.hasReceipt)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable);
                    return;
                }
                if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Complete
                    && product.definition.type == ProductType.Consumable)
                {
                    receipts.Remove(productId);
                    product.receipt = null;
                }
            }
        }

        internal static void Initialize(IStoreListener storeListener, List<ProductDefinition> definitions)
        {
            listener = storeListener;
            controller = new Controller();
            controller.products = new ProductCollection(definitions.Select(d => new Product(d)).ToArray());
            foreach (Product product in controller.products.all)
            {
                string receipt;
                if (!receipts.TryGetValue(product.definition.id, out receipt)) continue;
                if (receipt == null) receipts[product.definition.id] = receipt = MakeReceipt(product.definition);
                product.receipt = receipt;
            }
            storeListener.OnInitialized(controller, controller);
        }

        // Test hook: the product counts as paid and carries a signed receipt (given at initialisation,
        // or at once if the store is initialised); a later InitiatePurchase of it delivers ProcessPurchase.
        public static void MarkPaidForTest(string productId)
        {
            Product product = controller == null ? null : controller.products.WithID(productId);
            receipts[productId] = product == null ? null : MakeReceipt(product.definition);
            if (product != null) product.receipt = receipts[productId];
        }

        static readonly JsonSerializerOptions plainJson = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        static string MakeReceipt(ProductDefinition definition)
        {
            orders++;
            string orderId = "GPA.STANDIN-" + orders;
            string json = JsonSerializer.Serialize(new Dictionary<string, string>
            {
                { "orderId", orderId },
                { "packageName", Application.identifier },
                { "productId", definition.storeSpecificId },
                { "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString() },
                { "purchaseState", "0" },
                { "purchaseToken", Guid.NewGuid().ToString("N") },
                { "autoRenewing", definition.type == ProductType.Subscription ? "true" : "false" }
            }, plainJson);
            string payload = JsonSerializer.Serialize(new Dictionary<string, string>
            {
                { "json", json },
                { "signature", StoreKey.Sign(json) }
            }, plainJson);
            return JsonSerializer.Serialize(new Dictionary<string, string>
            {
                { "Store", StoreName },
                { "TransactionID", orderId },
                { "Payload", payload }
            }, plainJson);
        }
    }
}
