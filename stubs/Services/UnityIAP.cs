// Stand-in for Unity IAP (UnityEngine.Purchasing; the store's billing is not rebuilt): Initialize
// answers OnInitialized on the next frame with the products the code defined; a purchase answers
// unpaid (OnPurchaseFailed, PaymentDeclined) on the next frame, unless the host set
// StandInStore.NextPurchasePaid, in which case ProcessPurchase gets the product with a Google Play
// style receipt. Every product is offered as "<id>" at 0.99 USD ("$0.99").
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing
{
    /// <summary>The host's handle on the stand-in store (not Unity IAP's API).</summary>
    public static class StandInStore
    {
        /// <summary>When set, the next purchase is paid (then it turns false again). Host.Reset clears it.</summary>
        public static bool NextPurchasePaid { get; set; }

        static StandInStore()
        {
            Host.ResetHooks += () => NextPurchasePaid = false;
        }

        internal static bool TakePaid()
        {
            bool paid = NextPurchasePaid;
            NextPurchasePaid = false;
            return paid;
        }
    }

    public enum ProductType
    {
        Consumable
    }

    public enum PurchaseProcessingResult
    {
        Complete
    }

    public enum PurchaseFailureReason
    {
        UserCancelled = 4,
        PaymentDeclined = 5
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable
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
        void InitiatePurchase(Product product);
    }

    public interface IExtensionProvider
    {
    }

    public class ProductDefinition
    {
        internal ProductDefinition(string id)
        {
            this.id = id;
        }

        public string id { get; }
    }

    public class ProductMetadata
    {
        public string localizedTitle { get; internal set; }
        public decimal localizedPrice { get; internal set; }
        public string localizedPriceString { get; internal set; }
        public string isoCurrencyCode { get; internal set; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            metadata = new ProductMetadata { localizedTitle = definition.id, localizedPrice = 0.99m, localizedPriceString = "$0.99", isoCurrencyCode = "USD" };
        }

        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        /// <summary>
        /// Always true here; in Unity IAP it is false for a product that the store does not offer.
        /// </summary>
        public bool availableToPurchase { get { return true; } }
        public string receipt { get; internal set; }
        public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }
    }

    public class ProductCollection
    {
        internal ProductCollection(Product[] products)
        {
            all = products;
        }

        public Product[] all { get; }

        public Product WithID(string id)
        {
            return all.FirstOrDefault(p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; }
    }

    public class StandardPurchasingModule
    {
        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (definitions.All(d => d.id != id)) definitions.Add(new ProductDefinition(id));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var controller = new StoreController(listener, builder.definitions.Select(d => new Product(d)).ToArray());
            // Initialization always succeeds here, whatever products were defined; Unity IAP calls
            // OnInitializeFailed when the store is unavailable or offers none of the products.
            Host.Post(() => listener.OnInitialized(controller, controller));
        }

        sealed class StoreController : IStoreController, IExtensionProvider
        {
            readonly IStoreListener listener;
            int orders;

            public StoreController(IStoreListener listener, Product[] products)
            {
                this.listener = listener;
                this.products = new ProductCollection(products);
            }

            public ProductCollection products { get; }

            public void InitiatePurchase(Product product)
            {
                bool paid = StandInStore.TakePaid();
                Host.Post(() =>
                {
                    if (!paid)
                    {
                        listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                        return;
                    }
                    var order = "GPA.0000-" + (++orders);
                    var json = new JObject { ["orderId"] = order, ["productId"] = product.definition.id, ["purchaseToken"] = "token-" + order }.ToString(Formatting.None);
                    var payload = new JObject { ["json"] = json, ["signature"] = "stand-in-signature" }.ToString(Formatting.None);
                    product.receipt = new JObject { ["Store"] = "GooglePlay", ["TransactionID"] = order, ["Payload"] = payload }.ToString(Formatting.None);
                    // The result ProcessPurchase returns is ignored here; in Unity IAP, Complete
                    // finishes the transaction and Pending leaves it open until
                    // ConfirmPendingPurchase.
                    listener.ProcessPurchase(new PurchaseEventArgs(product));
                });
            }
        }
    }

    /// <summary>Unity IAP's small JSON reader: objects as Dictionary&lt;string, object&gt;, arrays as List&lt;object&gt;.</summary>
    public static class MiniJson
    {
        public static object JsonDecode(string json)
        {
            try
            {
                using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
                {
                    return Convert(JToken.Load(reader));
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        static object Convert(JToken token)
        {
            switch (token)
            {
                case JObject o:
                    return o.Properties().ToDictionary(p => p.Name, p => Convert(p.Value));
                case JArray a:
                    return a.Select(Convert).ToList();
                case JValue v:
                    return v.Type == JTokenType.Integer ? System.Convert.ToInt64(v.Value) : v.Value;
                default:
                    return null;
            }
        }
    }
}
