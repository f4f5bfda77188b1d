// Stand-in for Unity IAP (UnityEngine.Purchasing): products are known but no store takes payment, so every purchase fails as unpaid
// unless a test's own call approves it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using ServicesSdk;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public static class GooglePlay { public const string Name = "GooglePlay"; }
    public static class AppleAppStore { public const string Name = "AppleAppStore"; }

    // Store-specific ids of one product: Add(id, store names...).
    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        readonly Dictionary<string, string> byStore = new Dictionary<string, string>();
        public void Add(string id, params string[] stores) { foreach (var s in stores) byStore[s] = id; }
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => byStore.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        internal string For(string store, string fallback) => byStore.TryGetValue(store, out var id) ? id : fallback;
    }

    public class ProductDefinition
    {
        public string id { get; }
        public string storeSpecificId { get; }
        public ProductType type { get; }
        public ProductDefinition(string id, string storeSpecificId, ProductType type) { this.id = id; this.storeSpecificId = storeSpecificId; this.type = type; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; }
        public string localizedTitle { get; }
        public string localizedDescription { get; }
        public string isoCurrencyCode { get; }
        public decimal localizedPrice { get; }
        public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal localizedPrice)
        { localizedPriceString = priceString; localizedTitle = title; localizedDescription = description; isoCurrencyCode = currencyCode; this.localizedPrice = localizedPrice; }
    }

    public class Product
    {
        public ProductDefinition definition { get; }
        // No store reports prices here: empty until a test gives some.
        public ProductMetadata metadata { get; internal set; } = new ProductMetadata("", "", "", "", 0m);
        /// <summary>
        /// Always true in this stub, even for a product no store lists. In Unity IAP it comes from
        /// the store's product query and is false for an id the store does not know.
        /// </summary>
        public bool availableToPurchase { get; internal set; } = true;
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }
        public bool hasReceipt => !string.IsNullOrEmpty(receipt);
        internal Product(ProductDefinition definition) { this.definition = definition; }
    }

    public class ProductCollection
    {
        readonly List<Product> products;
        internal ProductCollection(List<Product> products) { this.products = products; }
        public Product[] all => products.ToArray();
        public HashSet<Product> set => new HashSet<Product>(products);
        public Product WithID(string id) => products.FirstOrDefault(p => p.definition.id == id);
        public Product WithStoreSpecificID(string id) => products.FirstOrDefault(p => p.definition.storeSpecificId == id);
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }
        internal PurchaseEventArgs(Product p) { purchasedProduct = p; }
    }

    public interface IPurchasingModule { }
    public interface IStoreExtension { }
    public interface IAppleExtensions : IStoreExtension { void RestoreTransactions(Action<bool> callback); }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseEvent);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
        /// <summary>
        /// The modules are ignored here and an empty builder is returned. In Unity IAP the module
        /// passed here supplies the store that later serves products and purchases.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();
        public ConfigurationBuilder AddProduct(string id, ProductType type) => AddProduct(id, type, null);
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            products.Add(new ProductDefinition(id, storeIDs?.For(UnityPurchasing.StoreName, id) ?? id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        // The store this device would use (Google Play here, as the game's receipts are parsed as Google receipts).
        public static string StoreName = GooglePlay.Name;
        static readonly Queue<string> approved = new Queue<string>();
        static Controller current;
        static UnityPurchasing() => SdkLoop.Resetting += () => { approved.Clear(); current = null; StoreName = GooglePlay.Name; };

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var c = new Controller(listener, builder.products.Select(d => new Product(d)).ToList());
            current = c;
            SdkLoop.Later(() =>
            {
                if (c.products.all.Length == 0) listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                else listener.OnInitialized(c, c);
            });
        }

        // Test hooks: the next purchase of productId (any product when null) is paid; a product's store price.
        public static void TestApproveNextPurchase(string productId = null) => approved.Enqueue(productId);
        public static void TestSetMetadata(string productId, ProductMetadata metadata)
        {
            var p = current?.products.WithID(productId);
            if (p != null) p.metadata = metadata;
        }

        static bool TakeApproval(string id)
        {
            if (approved.Count == 0 || (approved.Peek() != null && approved.Peek() != id)) return false;
            approved.Dequeue();
            return true;
        }

        sealed class Controller : IStoreController, IExtensionProvider, IAppleExtensions
        {
            readonly IStoreListener listener;
            bool purchasing;
            public ProductCollection products { get; }
            public Controller(IStoreListener listener, List<Product> list) { this.listener = listener; products = new ProductCollection(list); }

            public void InitiatePurchase(Product product)
            {
                if (product == null) return;
                if (purchasing) { SdkLoop.Later(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending)); return; }
                purchasing = true;
                bool paid = TakeApproval(product.definition.id);
                SdkLoop.Later(() =>
                {
                    purchasing = false;
                    if (!paid) { listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined); return; }
                    string tx = Guid.NewGuid().ToString("N");
                    var data = JsonConvert.SerializeObject(new
                    {
                        orderId = tx, packageName = Application.identifier, productId = product.definition.storeSpecificId,
                        purchaseTime = (ulong)DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), purchaseState = 0, purchaseToken = tx
                    });
                    product.transactionID = tx;
                    // The signature is left empty, unlike a real Google Play receipt, whose
                    // payload carries the store's signature of the json.
                    product.receipt = JsonConvert.SerializeObject(new { Store = StoreName, TransactionID = tx, Payload = JsonConvert.SerializeObject(new { json = data, signature = "" }) });
                    // The result of ProcessPurchase is ignored here, so a Pending answer leaves
                    // nothing open and nothing is delivered again. Unity IAP keeps a Pending
                    // transaction and offers it again until ConfirmPendingPurchase is called.
                    listener.ProcessPurchase(new PurchaseEventArgs(product));
                });
            }

            public T GetExtension<T>() where T : IStoreExtension => this is T t ? t : default;
            // Nothing was ever bought from a store here, so there is nothing to restore.
            public void RestoreTransactions(Action<bool> callback) => SdkLoop.Later(() => callback?.Invoke(true));
        }
    }
}

namespace UnityEngine.Store
{
    // Unity IAP's app-store sign-in settings (Xiaomi / Unity Channel); only carried, no store is contacted.
    public class AppInfo
    {
        public string appId, appKey, clientId, clientKey;
        public bool debug;
    }
}
