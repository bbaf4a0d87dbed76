// Stand-in for Unity IAP (UnityEngine.Purchasing): a billing service that knows the configured products, prices them
// from its catalogue (store-catalogue.json) and pays nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable
    }

    public enum PurchaseProcessingResult
    {
        Complete
    }

    public enum PurchaseFailureReason
    {
        PaymentDeclined
    }

    public enum InitializationFailureReason
    {
    }

    /// <summary>
    /// The Google Play store's name in IDs.
    /// </summary>
    public class GooglePlay
    {
        public const string Name = "GooglePlay";
    }

    /// <summary>
    /// The stand-in's own test switch (not Unity IAP API): only tests set it.
    /// </summary>
    public static class StandInStore
    {
        /// <summary>
        /// When true, the next InitiatePurchase is paid (ProcessPurchase gets a receipt) and the switch turns off again.
        /// </summary>
        public static bool NextPurchaseSucceeds = false;
    }

    /// <summary>
    /// Store-specific ids of one product: store name -> id.
    /// </summary>
    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> byStore = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (var store in stores)
                byStore[store] = id;
        }

        internal string For(string store, string fallback)
        {
            string id;
            return byStore.TryGetValue(store, out id) && !string.IsNullOrEmpty(id) ? id : fallback;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return byStore.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public interface IGooglePlayConfiguration : IStoreConfiguration
    {
        void SetPublicKey(string key);
    }

    /// <summary>
    /// The module of the standard stores; the stand-in's store is Google Play.
    /// </summary>
    public class StandardPurchasingModule : AbstractPurchasingModule
    {
        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }
    }

    /// <summary>
    /// The products and store settings to initialize with.
    /// </summary>
    public class ConfigurationBuilder
    {
        private class GooglePlayConfiguration : IGooglePlayConfiguration
        {
            public string publicKey;

            public void SetPublicKey(string key)
            {
                publicKey = key;
            }
        }

        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
        private readonly GooglePlayConfiguration googlePlay = new GooglePlayConfiguration();

        /// <summary>
        /// The modules are ignored and every builder stands for Google Play, whereas Unity picks
        /// the stores from the modules given.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            products.Add(new ProductDefinition(id, storeIDs != null ? storeIDs.For(GooglePlay.Name, id) : id, type));
            return this;
        }

        public T Configure<T>() where T : IStoreConfiguration
        {
            return (T)(IStoreConfiguration)googlePlay;
        }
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

    /// <summary>
    /// Store data of a product: price and currency from the store's catalogue, the title and description are the id.
    /// </summary>
    public class ProductMetadata
    {
        public decimal localizedPrice { get; private set; }
        public string isoCurrencyCode { get; private set; }
        public string localizedTitle { get; private set; }
        public string localizedDescription { get; private set; }

        internal ProductMetadata(decimal price, string title, string description, string currencyCode)
        {
            localizedPrice = price;
            localizedTitle = title;
            localizedDescription = description;
            isoCurrencyCode = currencyCode;
        }
    }

    public class Product
    {
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public bool availableToPurchase { get; private set; }
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
        public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }

        internal Product(ProductDefinition definition, decimal price, string currencyCode)
        {
            this.definition = definition;
            // Title and description are both the product id here, where Unity fills them from the
            // store's listing.
            metadata = new ProductMetadata(price, definition.id, definition.id, currencyCode);
            availableToPurchase = true;
        }
    }

    public class ProductCollection
    {
        internal readonly List<Product> all = new List<Product>();

        /// <summary>
        /// The product with this id or store-specific id, or null.
        /// </summary>
        public Product WithID(string id)
        {
            var found = all.Find(p => p.definition.id == id);
            return found ?? all.Find(p => p.definition.storeSpecificId == id);
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }

        internal PurchaseEventArgs(Product product)
        {
            purchasedProduct = product;
        }
    }

    public interface IExtensionProvider
    {
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public static class UnityPurchasing
    {
        private class Extensions : IExtensionProvider
        {
        }

        /// <summary>
        /// A product's entry in the store's catalogue.
        /// </summary>
        private class CatalogueEntry
        {
            public decimal price;
            public string currency = string.Empty;
        }

        private class Controller : IStoreController
        {
            private readonly IStoreListener listener;
            private int purchases;

            public ProductCollection products { get; private set; }

            public Controller(IStoreListener listener, ConfigurationBuilder builder)
            {
                this.listener = listener;
                products = new ProductCollection();
                // The store's catalogue, by store-specific id; a product it does not list has no price.
                var catalogue = JsonConvert.DeserializeObject<Dictionary<string, CatalogueEntry>>(
                    File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Purchasing", "store-catalogue.json")));
                foreach (var definition in builder.products)
                {
                    CatalogueEntry entry;
                    if (!catalogue.TryGetValue(definition.storeSpecificId, out entry))
                        entry = new CatalogueEntry();
                    // A product missing from the catalogue is still listed, with price 0 and an
                    // empty currency, and stays available to purchase; in Unity, a product the
                    // store does not return is not available to purchase.
                    products.all.Add(new Product(definition, entry.price, entry.currency));
                }
            }

            /// <summary>
            /// Declined unless a test turned StandInStore.NextPurchaseSucceeds on.
            /// </summary>
            public void InitiatePurchase(Product product)
            {
                Debug.Log("[UnityIAP] purchase " + product.definition.id + (StandInStore.NextPurchaseSucceeds ? ": paid (test switch)" : ": declined"));
                if (!StandInStore.NextPurchaseSucceeds)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                StandInStore.NextPurchaseSucceeds = false;
                purchases++;
                string storeId = product.definition.storeSpecificId;
                product.transactionID = "standin." + storeId + "." + purchases;
                string order = JsonConvert.SerializeObject(new Dictionary<string, object> {
                    { "orderId", product.transactionID }, { "packageName", Application.identifier },
                    { "productId", storeId }, { "purchaseToken", "token." + product.transactionID } });
                // The signature is left empty, unlike a real Google Play receipt, which carries
                // the store's signature of the order.
                string payload = JsonConvert.SerializeObject(new Dictionary<string, object> { { "json", order }, { "signature", string.Empty } });
                product.receipt = JsonConvert.SerializeObject(new Dictionary<string, object> {
                    { "Store", GooglePlay.Name }, { "TransactionID", product.transactionID }, { "Payload", payload } });
                listener.ProcessPurchase(new PurchaseEventArgs(product));
            }
        }

        /// <summary>
        /// Answers at once with OnInitialized and the builder's products, priced from the store's catalogue.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            Debug.Log("[UnityIAP] initialize: " + builder.products.Count + " products");
            // OnInitialized is called before Initialize returns, and OnInitializeFailed is never
            // called, whereas Unity initializes asynchronously after fetching the products from
            // the store.
            listener.OnInitialized(new Controller(listener, builder), new Extensions());
        }
    }
}
