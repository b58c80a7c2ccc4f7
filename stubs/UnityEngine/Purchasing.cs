// Stand-in for Unity IAP (UnityEngine.Purchasing, .Security, .Extension; billing service not
// available here): a store that lists the configured products and answers every purchase unpaid,
// except the one a test's own UnityPurchasing.TakeOnePayment() lets through; the receipt validator
// accepts only receipts this store issued, once each. Answers come on a later frame, logged "[Store]".
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using UnityEngine.Purchasing.Extension;
using UnityEngine.Purchasing.Security;

namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule { }
}

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason
    {
        PaymentDeclined,
    }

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
    public interface IStoreConfiguration { }
    public interface IGooglePlayConfiguration : IStoreConfiguration { void SetPublicKey(string key); }

    public class GooglePlay { public const string Name = "GooglePlay"; }

    public class ProductDefinition
    {
        public ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }
        public string id { get; }
        public string storeSpecificId { get; }
        public ProductType type { get; }
    }

    public class ProductMetadata
    {
        public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal localizedPrice)
        {
            localizedPriceString = priceString;
            localizedTitle = title;
            localizedDescription = description;
            isoCurrencyCode = currencyCode;
            this.localizedPrice = localizedPrice;
        }
        public string localizedPriceString { get; }
        public string localizedTitle { get; }
        public string localizedDescription { get; }
        public string isoCurrencyCode { get; }
        public decimal localizedPrice { get; }
    }

    public class Product
    {
        public Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
        }
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        public string receipt { get; internal set; }
        public bool hasReceipt => !string.IsNullOrEmpty(receipt);
    }

    public class ProductCollection
    {
        internal ProductCollection(Product[] all) { this.all = all; }
        public Product[] all { get; }
        public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        public PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
        public Product purchasedProduct { get; }
    }

    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        readonly Dictionary<string, string> byStore = new Dictionary<string, string>();
        public void Add(string id, params string[] stores)
        {
            foreach (string s in stores) byStore[s] = id;
        }
        internal string For(string store) => byStore.TryGetValue(store, out string id) ? id : null;
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => byStore.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule instance = new StandardPurchasingModule();
        public static StandardPurchasingModule Instance() => instance;
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
        ConfigurationBuilder() { }

        /// <summary>
        /// The modules passed in are ignored and each call returns a new, empty builder, unlike
        /// Unity IAP, which takes its stores from the module.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();
        public ConfigurationBuilder AddProduct(string id, ProductType type) => AddProduct(id, type, null);
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            products.Add(new ProductDefinition(id, storeIDs?.For(UnityPurchasing.StoreName) ?? id, type));
            return this;
        }
        public T Configure<T>() where T : IStoreConfiguration => (T)(object)new StoreConfiguration();

        class StoreConfiguration : IGooglePlayConfiguration
        {
            /// <summary>
            /// The key is dropped in this stub; in Unity IAP it sets the Google Play public key
            /// used to check purchases.
            /// </summary>
            public void SetPublicKey(string key) { }
        }
    }

    public static class UnityPurchasing
    {
        static bool payNext;
        internal static readonly Dictionary<string, GooglePlayReceipt> issued = new Dictionary<string, GooglePlayReceipt>();

        // What the store console lists as each product's price (by product id; absent: 0).
        public static Dictionary<string, decimal> Prices { get; } = new Dictionary<string, decimal>();

        // Test hook: only the next purchase is paid, and the store issues a receipt for it.
        public static void TakeOnePayment() => payNext = true;

        internal static string StoreName =>
            Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer ? "AppleAppStore" : GooglePlay.Name;

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            Product[] products = builder.products.Select(d =>
            {
                Prices.TryGetValue(d.id, out decimal price);
                return new Product(d, new ProductMetadata(price.ToString(CultureInfo.InvariantCulture), d.id, "", "", price));
            }).ToArray();
            var store = new Store(listener, new ProductCollection(products));
            Debug.Log("[Store] " + StoreName + " lists " + string.Join(", ", products.Select(p => p.definition.storeSpecificId)));
            Engine.Later(() => listener.OnInitialized(store, store));
        }

        class Store : IStoreController, IExtensionProvider
        {
            readonly IStoreListener listener;
            public ProductCollection products { get; }
            public Store(IStoreListener listener, ProductCollection products)
            {
                this.listener = listener;
                this.products = products;
            }

            public void InitiatePurchase(string productId)
            {
                Product product = products.WithID(productId);
                if (product == null)
                    Debug.Log("[Store] unknown product " + productId + ": no purchase started");
                else if (!payNext)
                {
                    Debug.Log("[Store] purchase declined " + product.definition.storeSpecificId);
                    Engine.Later(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
                }
                else
                {
                    payNext = false;
                    string transaction = Guid.NewGuid().ToString("N");
                    string receipt = "{\"Store\":\"" + StoreName + "\",\"TransactionID\":\"" + transaction + "\",\"Payload\":\"" + Guid.NewGuid().ToString("N") + "\"}";
                    issued[receipt] = new GooglePlayReceipt(product.definition.storeSpecificId, transaction, Application.bundleIdentifier,
                        Guid.NewGuid().ToString("N"), DateTime.Now, GooglePurchaseState.Purchased);
                    product.receipt = receipt;
                    Debug.Log("[Store] payment taken for " + product.definition.storeSpecificId + ", transaction " + transaction);
                    Engine.Later(() => listener.ProcessPurchase(new PurchaseEventArgs(product)));
                }
            }
        }
    }
}

namespace UnityEngine.Purchasing.Security
{
    public enum GooglePurchaseState { Purchased, Cancelled, Refunded }

    public interface IPurchaseReceipt
    {
        string transactionID { get; }
        string productID { get; }
        DateTime purchaseDate { get; }
    }

    public class GooglePlayReceipt : IPurchaseReceipt
    {
        public GooglePlayReceipt(string productID, string transactionID, string packageName, string purchaseToken, DateTime purchaseTime, GooglePurchaseState purchaseState)
        {
            this.productID = productID;
            this.transactionID = transactionID;
            this.packageName = packageName;
            this.purchaseToken = purchaseToken;
            purchaseDate = purchaseTime;
            this.purchaseState = purchaseState;
        }
        public string productID { get; }
        public string transactionID { get; }
        public string packageName { get; }
        public string purchaseToken { get; }
        public DateTime purchaseDate { get; }
        public GooglePurchaseState purchaseState { get; }
    }

    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string message) : base(message) { }
    }

    public class CrossPlatformValidator
    {
        /// <summary>
        /// All three arguments are ignored here, so no signature or bundle id is checked, whereas
        /// Unity's validator verifies the receipt's signature with the Google key and the Apple
        /// root certificate.
        /// </summary>
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId) { }

        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            // Remove takes the receipt out of the issued table, so a second check of the same
            // receipt throws, whereas Unity's validator keeps no record and accepts a valid
            // receipt every time.
            if (unityIAPReceipt != null && UnityPurchasing.issued.Remove(unityIAPReceipt, out GooglePlayReceipt r))
                return new IPurchaseReceipt[] { r };
            throw new IAPSecurityException("receipt not issued by the store, or already validated");
        }
    }

    // Stand-ins for the obfuscated key classes Unity IAP generates: opaque bytes nothing decodes.
    public static class GooglePlayTangle
    {
        static readonly byte[] data = RandomNumberGenerator.GetBytes(64);
        public static byte[] Data() => (byte[])data.Clone();
    }

    public static class AppleTangle
    {
        static readonly byte[] data = RandomNumberGenerator.GetBytes(64);
        public static byte[] Data() => (byte[])data.Clone();
    }
}
