/*
 * Sells consumable products through Unity Purchasing, with the server validating each payment.
 * Init listens for the products data, and a change to it builds the store catalogue and starts
 * initialisation. OnInitialized then keeps the controller and copies the store's localized prices
 * into that data. BuyProduct notes where each purchase came from and starts it; the store's
 * ProcessPurchase hands the product to ValidatePurchase, which posts the receipt and origin to the
 * server and reports the result through purchaseEvent. The initializing flag and storeController
 * together stop a second initialisation from starting.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Billing: once the server's products ("iapProducts") arrive it initialises the store with them.
/// A paid purchase is validated by the server, whose grant goes out with purchaseEvent; a failed
/// one goes out with its reason.
/// </summary>
public static class IAPManager
{
	/// <summary>
	/// On success the reason is empty and the grant is set; every failure passes a reason and a
	/// null grant.
	/// </summary>
	public delegate void PurchaseEventHandler(string p_productId, bool p_success, string p_reason, GrantData p_grantData);
	public static event PurchaseEventHandler purchaseEvent;
	public static void RaisePurchaseEvent(string p_productId, bool p_success, string p_reason, GrantData p_grantData)
	{
		if(purchaseEvent != null)
		{
			purchaseEvent(p_productId, p_success, p_reason, p_grantData);
		}
	}

	private class StoreListener : IStoreListener
	{
		public void OnInitialized(IStoreController p_controller, IExtensionProvider p_extensions)
		{
			IAPManager.OnInitialized(p_controller);
		}

		public void OnInitializeFailed(InitializationFailureReason p_reason)
		{
			initializing = false;
			Debug.Log("IAPManager: billing failed to initialise: " + p_reason);
		}

		public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs p_args)
		{
			ValidatePurchase(p_args.purchasedProduct);
			// Confirmed once the server has validated it.
			return PurchaseProcessingResult.Pending;
		}

		/// <summary>
		/// Failures reported by the store never reach validation, so the account lock is left
		/// untouched.
		/// </summary>
		public void OnPurchaseFailed(Product p_product, PurchaseFailureReason p_reason)
		{
			RaisePurchaseEvent(p_product.definition.id, false, p_reason.ToString(), null);
		}
	}

	public static IStoreController storeController = null;

	private static bool initializing = false;
	// Where each product's purchase started (source, offer id), sent with its validation.
	private static Dictionary<string, string[]> purchaseOrigins = new Dictionary<string, string[]>();

	public static void Init()
	{
		ComDataManager.main.ListenTo<IAPProductsData>("iapProducts").dataChangedEvent += OnProductsChanged;
	}

	public static bool IsInitialized()
	{
		return storeController != null;
	}

	private static void OnProductsChanged(IAPProductsData p_data)
	{
		// A failed initialisation clears initializing, so the next products change tries again.
		if(storeController != null || initializing)
		{
			return;
		}

		initializing = true;

		ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		foreach(IAPProductsData.IAPProduct product in p_data.products.Values)
		{
			builder.AddProduct(product.productId, ProductType.Consumable);
		}

		UnityPurchasing.Initialize(new StoreListener(), builder);
	}

	private static void OnInitialized(IStoreController p_controller)
	{
		storeController = p_controller;
		initializing = false;

		// Prices come from the store, in the player's currency.
		IAPProductsData productsData = ComDataManager.main.GetDataObject<IAPProductsData>();
		foreach(IAPProductsData.IAPProduct product in productsData.products.Values)
		{
			Product storeProduct = storeController.products.WithID(product.productId);
			if(storeProduct != null)
			{
				// Products the store does not know keep their previous localizedPrice.
				product.localizedPrice = storeProduct.metadata.localizedPriceString;
			}
		}
		productsData.Commit();
	}

	public static void BuyProduct(StoreData.IAPProduct p_product, string p_source, string p_offerId)
	{
		if(storeController == null)
		{
			RaisePurchaseEvent(p_product.productId, false, "NotInitialized", null);
			return;
		}

		// Keyed by product id: buying the same product again before its validation replaces its
		// origin.
		purchaseOrigins[p_product.productId] = new string[] { p_source, p_offerId };
		storeController.InitiatePurchase(p_product.productId);
	}

	private static void ValidatePurchase(Product p_product)
	{
		string productId = p_product.definition.id;
		string[] origin;
		if(!purchaseOrigins.TryGetValue(productId, out origin))
		{
			// A purchase with no recorded origin, such as one the store hands over again after a
			// restart, is validated with an empty source and offer id.
			origin = new string[] { string.Empty, string.Empty };
		}

		// The reply's account is held until the player collects the grant (PurchaseSuccessWindow).
		AccountManager.main.accountData.lockDataChangedEvent = true;

		ComManager.RequestConfig config = new ComManager.RequestConfig();
		config.requestType = ComManager.RequestConfig.RequestType.POST;
		config.requestBodyDictionary = new Dictionary<string, object>
		{
			{ "productId", productId },
			{ "receipt", p_product.receipt },
			{ "source", origin[0] },
			{ "offerId", origin[1] }
		};
		config.afterHandlersDelegate = delegate(JToken p_responseData, ComManager.RequestConfig p_config)
		{
			// Any reply without a grant, or with an error field, counts as a failed validation and
			// leaves the purchase unconfirmed.
			if(p_responseData == null || p_responseData["grant"] == null || p_responseData["error"] != null)
			{
				PurchaseFailed(productId, "ValidationFailed");
				return;
			}

			// Confirming only here keeps failed or timed-out validations pending, so the store
			// delivers them to ProcessPurchase again later.
			storeController.ConfirmPendingPurchase(p_product);
			// The grant JSON maps onto GrantData, e.g. {"coins": 500} gives coins 500.
			RaisePurchaseEvent(productId, true, string.Empty, p_responseData["grant"].ToObject<GrantData>());
		};
		config.timeoutDelegate = delegate(JToken p_responseData, ComManager.RequestConfig p_config)
		{
			PurchaseFailed(productId, "ValidationTimeout");
		};

		ComManager.main.SendRequest("store/actions/validate", config);
	}

	private static void PurchaseFailed(string p_productId, string p_reason)
	{
		// Releases the lock set before the request, since no grant will be collected.
		AccountManager.main.accountData.lockDataChangedEvent = false;
		RaisePurchaseEvent(p_productId, false, p_reason, null);
	}
}
