// Stands in for the Unity engine's in-app purchasing (not rebuilt; plain stand-in): nothing is paid unless a test calls PayNextPurchase.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing;

public enum ProductType { Consumable, NonConsumable, Subscription }
public enum PurchaseProcessingResult { Complete, Pending }
public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

public interface IPurchasingModule { }
public interface IExtensionProvider { }

public interface IStoreListener
{
    void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    void OnInitializeFailed(InitializationFailureReason error);
    PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
    void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
}

public interface IStoreController
{
    ProductCollection products { get; }
    void InitiatePurchase(Product product);
    void InitiatePurchase(string productId);
    void ConfirmPendingPurchase(Product product);
}

public class StandardPurchasingModule : IPurchasingModule { public static StandardPurchasingModule Instance() => new StandardPurchasingModule(); }

public class ProductDefinition
{
    public string id, storeSpecificId;
    public ProductType type;
    public ProductDefinition(string id, ProductType type) { this.id = storeSpecificId = id; this.type = type; }
}

public class ProductMetadata
{
    /// <summary>
    /// Every product shows this fixed price; Unity fills metadata with store-localised prices.
    /// </summary>
    public string localizedPriceString = "$0.99";
    public decimal localizedPrice = 0.99m;
}

public class Product
{
    public ProductDefinition definition;
    public ProductMetadata metadata = new ProductMetadata();
    public bool availableToPurchase;
    public string receipt, transactionID;
}

public class ProductCollection
{
    internal readonly List<Product> list = new List<Product>();
    public Product WithID(string id) => list.FirstOrDefault(p => p.definition.id == id);
}

public class PurchaseEventArgs
{
    public Product purchasedProduct { get; }
    internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
}

public class ConfigurationBuilder
{
    public HashSet<ProductDefinition> products = new HashSet<ProductDefinition>();
    public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();
    public ConfigurationBuilder AddProduct(string id, ProductType type)
    {
        products.RemoveWhere(p => p.id == id);
        products.Add(new ProductDefinition(id, type));
        return this;
    }
}

// Answers come on the next frame: initialised with the builder's products (failed when none), a purchase fails
// as PaymentDeclined unless PayNextPurchase() was called, an unknown product fails as ProductUnavailable.
public static class UnityPurchasing
{
    static bool payNext;
    static int lastTransaction;

    public static void PayNextPurchase() => payNext = true;
    internal static void Clear() => payNext = false;

    public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
    {
        Controller controller = new Controller { listener = listener };
        foreach (ProductDefinition d in builder.products) controller.products.list.Add(new Product { definition = d, availableToPurchase = true });
        EngineHost.Post(() =>
        {
            if (controller.products.list.Count == 0) listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
            else listener.OnInitialized(controller, controller);
        });
    }

    class Controller : IStoreController, IExtensionProvider
    {
        internal IStoreListener listener;
        public ProductCollection products { get; } = new ProductCollection();
        /// <summary>
        /// In this stub the body is empty; in Unity this call completes a purchase that
        /// ProcessPurchase left pending.
        /// </summary>
        public void ConfirmPendingPurchase(Product product) { }
        public void InitiatePurchase(Product product) => InitiatePurchase(product?.definition.id);

        public void InitiatePurchase(string productId)
        {
            Product product = products.WithID(productId);
            bool paid = payNext && product != null;
            payNext &= !paid;
            EngineHost.Post(() =>
            {
                if (product == null) listener.OnPurchaseFailed(new Product { definition = new ProductDefinition(productId, ProductType.Consumable) }, PurchaseFailureReason.ProductUnavailable);
                else if (!paid) listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                else
                {
                    product.transactionID = "standin-" + ++lastTransaction;
                    product.receipt = "{\"Store\":\"StandIn\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":\"" + product.definition.id + "\"}";
                    // The returned PurchaseProcessingResult is ignored here, so Pending has no
                    // effect; in Unity, Pending keeps the transaction open until
                    // ConfirmPendingPurchase.
                    listener.ProcessPurchase(new PurchaseEventArgs(product));
                }
            });
        }
    }
}
