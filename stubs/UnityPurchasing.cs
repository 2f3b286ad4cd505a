// Stand-in for Unity IAP (UnityEngine.Purchasing), which is billing: the store initialises with the products of the
// builder that its price list holds, and answers every purchase unpaid, unless a test's own call lets it pay.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable }
    public enum PurchaseProcessingResult { Complete }
    public enum PurchaseFailureReason { PaymentDeclined }
    public enum InitializationFailureReason { NoProductsAvailable }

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
        void InitiatePurchase(Product product);
    }

    public interface IExtensionProvider { }
    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ConfigurationBuilder
    {
        internal readonly List<string> _ids = new List<string>();

        /// <summary>
        /// The module argument is ignored here and AddProduct keeps only the id, dropping the
        /// product type, which Unity's builder keeps with each product.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first) => new ConfigurationBuilder();

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            _ids.Add(id);
            return this;
        }
    }

    public class ProductDefinition
    {
        public string id { get; internal set; }
        public string storeSpecificId { get; internal set; }
    }

    public class ProductMetadata
    {
        public decimal localizedPrice { get; internal set; }
        public string isoCurrencyCode { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
        public bool availableToPurchase { get; internal set; }
    }

    public class ProductCollection
    {
        internal List<Product> _all;

        public Product WithID(string id) => _all.FirstOrDefault(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }

        public Product purchasedProduct { get; }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            // Unlike Unity, where initialisation completes asynchronously through the store, this
            // calls the listener before returning. It keeps only ids that have an entry in
            // StandInStore.Prices, each priced in USD.
            var products = builder._ids.Where(StandInStore.Prices.ContainsKey).Select(id => new Product
            {
                definition = new ProductDefinition { id = id, storeSpecificId = id },
                metadata = new ProductMetadata { localizedPrice = StandInStore.Prices[id], isoCurrencyCode = "USD" },
                availableToPurchase = true,
            }).ToList();
            if (products.Count == 0)
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
            else
            {
                var store = new StandInStore(listener, products);
                listener.OnInitialized(store, store);
            }
        }
    }

    // Not Unity's: the store that stands in for the platform's. The host fills its price list; a purchase is paid
    // only after a test's own call to PayNextPurchase.
    public class StandInStore : IStoreController, IExtensionProvider
    {
        public static readonly Dictionary<string, decimal> Prices = new Dictionary<string, decimal>();
        static bool _payNext;
        readonly IStoreListener _listener;

        internal StandInStore(IStoreListener listener, List<Product> products)
        {
            _listener = listener;
            this.products = new ProductCollection { _all = products };
        }

        public ProductCollection products { get; }

        public static void PayNextPurchase() => _payNext = true;

        public void InitiatePurchase(Product product)
        {
            // Unlike Unity, a purchase is paid only once per PayNextPurchase call, and any other
            // purchase fails as PaymentDeclined.
            if (_payNext)
            {
                _payNext = false;
                _listener.ProcessPurchase(new PurchaseEventArgs(product));
            }
            else
                _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
        }
    }
}
