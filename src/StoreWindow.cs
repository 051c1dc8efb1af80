/*
 * Loads the store from the server each time the window has opened and shows an item for every
 * product the IAP store controller has and can sell, with its localized price. Open clears old
 * items and resets the purchase flags. A purchase result removes the loader that item clicks add
 * and closes the window on success, and Close reports an exit action unless a purchase succeeded.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Newtonsoft.Json.Linq;
using UnityEngine.Purchasing;

public class StoreWindow : GenericWindow
{
    public static StoreWindow instance = null;

    public GameObject storeItemPrefab;

    public Transform itemsContainer;
    public RectTransform storeContainer;
    public StoreWindowItem itemTemplate;
    public Text titleText;

    /// <summary>
    /// Reused across loads; OnGotItems repopulates it from each response.
    /// </summary>
    private StoreData storeData = new StoreData();

    private bool hadPurchase = false;
    private bool wasSuccessfulPurchase = false;

    public StoreWindow()
    {
        instance = this;
    }

    public override void Start()
    {
        base.Start();

        openedEvent += OnOpened;

        IAPManager.purchaseEvent +=OnPurchase;
        storeItemPrefab.SetActive(false);
    }

    private void OnDestroy()
    {
        IAPManager.purchaseEvent -= OnPurchase;
    }

    private void OnPurchase(string p_productId, bool p_success, string p_reason, GrantData p_grantData)
    {
        // These flags last until the next Open resets them, and Close reads them to pick the exit
        // tag.
        hadPurchase = true;
        wasSuccessfulPurchase = p_success;

        LoaderManager.instance.RemoveLoader();

        if (p_success)
        {
            Close("PurchaseSuccessful");
        }
    }

    private void OnOpened(GenericWindow p_window)
    {
        LoadItems();
    }

    public override void Close(string p_link)
    {

        base.Close(p_link);

        string purchaseTag = string.Empty;

        if (hadPurchase && wasSuccessfulPurchase)
        {
            purchaseTag = "SuccessfulPurchase";
        } else if (hadPurchase && !wasSuccessfulPurchase)
        {
            purchaseTag = "FailedPurchase";
        } else
        {
            purchaseTag = "NoPurchase";
        }

        // The exit action goes out only without a successful purchase, tagged FailedPurchase if a
        // purchase event reported failure and NoPurchase otherwise.
        if (!wasSuccessfulPurchase)
        {
            DeltaDNAActionsManager.instance.RequestEngagementPointAction("Client_Store_Exit_" + purchaseTag, null);
        }
    }

    public override void Open(string p_link)
    {
        base.Open(p_link);

        hadPurchase = false;
        wasSuccessfulPurchase = false;

        while(itemsContainer.childCount > 0)
        {
            // DestroyImmediate removes the child at once; a deferred Destroy would leave
            // childCount unchanged and the loop would never end.
            DestroyImmediate(itemsContainer.GetChild(0).gameObject);
        }
    }

    private void LoadItems()
    {
        // Paired with the RemoveLoader at the end of OnGotItems.
        LoaderManager.instance.AddLoader();

        ComManager.main.SendRequest("store", new ComManager.RequestConfig()
        {
            requestType = ComManager.RequestConfig.RequestType.GET,
            afterHandlersDelegate = OnGotItems,
        });
        
    }

    public void OnGotItems(JToken p_responseData, ComManager.RequestConfig p_config)
    {
        storeData.Populate(p_responseData["store"]);

        storeItemPrefab.SetActive(false);

        int index = 0;

        foreach (var product in storeData.products)
        {
            // Products unknown to the store controller or not available are skipped, and index
            // counts only shown items, so icons follow the displayed order.
            Product iapProduct = IAPManager.storeController.products.WithID(product.productId);
            
            if (iapProduct != null && iapProduct.availableToPurchase)
            {
                product.localizedPrice = iapProduct.metadata.localizedPriceString;

                GameObject newStoreItem = Instantiate(storeItemPrefab);

                newStoreItem.SetActive(true);

                RectTransform storeItemRectTransform = newStoreItem.GetComponent<RectTransform>();
                // Passing false keeps the prefab's local layout values instead of its world
                // position.
                storeItemRectTransform.SetParent(itemsContainer, false);

                StoreWindowItem storeWindowItem = newStoreItem.GetComponent<StoreWindowItem>();
                storeWindowItem.storeProductsData = product;
                storeWindowItem.storeIndex = index;

                index++;
            }


        }


        LoaderManager.instance.RemoveLoader();
    }

}
