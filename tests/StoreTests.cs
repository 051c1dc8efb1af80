/*
 * Checks the store against the server's product list and the billing layer. It covers item texts
 * and badges, a declined purchase that leaves the store open, a paid purchase that opens the
 * success window, and how the balance display is held back until that window is claimed. OpenStore
 * waits until items exist and no loader is showing. Exit returns the last store exit decision
 * point requested, which tells the tests how the store was left.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

public class StoreTests
{
	static List<StoreWindowItem> OpenStore()
	{
		StoreWindow.instance.Open("TopBarWindow_StoreButton");
		// Both conditions are needed, because items can appear while a loader is still up.
		Play.Until(() => StoreWindow.instance.itemsContainer.childCount > 0 && LoaderManager.instance.loadersCount == 0, "the store items");
		return Enumerable.Range(0, StoreWindow.instance.itemsContainer.childCount).Select(i => StoreWindow.instance.itemsContainer.GetChild(i).GetComponent<StoreWindowItem>()).ToList();
	}

	static string Exit()
	{
		// LastOrDefault gives null if no exit engagement has been requested yet.
		return DeltaDNA.DDNA.Instance.requestedEngagements.Select(e => e.DecisionPoint).LastOrDefault(d => d.StartsWith("Client_Store_Exit_"));
	}

	[Fact]
	public void StoreShowsTheServersProductsAndBuysThroughBilling()
	{
		Play.Boot();
		List<StoreWindowItem> items = OpenStore();
		Assert.Equal(new[] { "com.slots.coins1", "com.slots.coins2", "com.slots.coins3", "com.slots.coins4" }, items.Select(i => i.storeProductsData.productId));
		StoreWindowItem item = items[1];
		// Item 1 adds 20% to a base of 25000 coins, for a total of 30000.
		Assert.Equal(new[] { "30000", "$250", "25000", "20%" }, new[] { item.totalValueText.text, item.priceText.text, item.baseCoinsText.text, item.percentageText.text });
		Assert.Equal(new[] { false, true, false, false }, items.Select(i => i.mostPopularGameObject.activeSelf));
		Assert.Equal(new[] { false, false, false, true }, items.Select(i => i.bestValueGameObject.activeSelf));
		Assert.All(items, i => Assert.Same(i.coinsIcons[items.IndexOf(i)], i.iconImage.sprite));

		// Without PayNextPurchase the billing layer declines, so this purchase fails and the store
		// stays open.
		item.MakePurchase();
		Play.Until(() => LoaderManager.instance.loadersCount == 0, "the failed purchase");
		Assert.True(StoreWindow.instance.isOpen);
		StoreWindow.instance.Close();
		Assert.Equal("Client_Store_Exit_FailedPurchase", Exit());

		items = OpenStore();
		UnityPurchasing.PayNextPurchase();
		items[1].MakePurchase();
		PurchaseSuccessWindow success = Object.FindObjectOfType<PurchaseSuccessWindow>();
		Play.Until(() => success.isOpen, "the purchase success window");
		Assert.Equal("30,000", success.coinsText.text);
		Assert.False(StoreWindow.instance.isOpen);

		// Assigning the product refreshes the texts. With a base value of 1999 the price reads
		// $19.99, one hundredth of it, matching $250 for 25000.
		items[0].storeProductsData = new StoreData.IAPProduct { totalValue = 2000, baseValue = 1999, currencySymbol = "$" };
		Assert.Equal("$19.99", items[0].priceText.text);
	}

	[Fact]
	public void PurchasesReportTheirOutcomeBalanceTheLoaderAndHoldTheAccountUntilClaimed()
	{
		Play.Boot();
		List<string> purchases = new List<string>();
		IAPManager.purchaseEvent += (p_id, p_success, p_reason, p_grant) => purchases.Add(p_id + " " + p_success + " " + p_reason + " " + p_grant?.coins);
		OpenStore();
		StoreWindow.instance.Close();
		Assert.Equal("Client_Store_Exit_NoPurchase", Exit());

		List<StoreWindowItem> items = OpenStore();
		items[0].MakePurchase();
		// The loader appears as soon as the purchase starts and is gone once the outcome arrives.
		Assert.Equal(1, LoaderManager.instance.loadersCount);
		Play.Until(() => purchases.Count == 1, "the failed purchase");
		// The grant is null on failure, so the coins part of the string is empty.
		Assert.Equal("com.slots.coins1 False PaymentDeclined ", purchases[0]);
		Assert.Equal(0, LoaderManager.instance.loadersCount);

		UnityPurchasing.PayNextPurchase();
		items[3].MakePurchase();
		Play.Until(() => purchases.Count == 2, "the paid purchase");
		// The 150000 grant brings the account to 250000, but the top bar still shows 100,000
		// because the account's change event is held.
		Assert.Equal("com.slots.coins4 True  150000", purchases[1]);
		Assert.Equal(0, LoaderManager.instance.loadersCount);
		Assert.Equal(250000, AccountManager.main.accountData.balance);
		Assert.Equal("100,000", TopBarWindow.instance.balanceText.text);
		// Only the earlier NoPurchase exit was requested. Neither purchase added another exit,
		// even though the paid one closed the store.
		Assert.Single(DeltaDNA.DDNA.Instance.requestedEngagements, e => e.DecisionPoint.StartsWith("Client_Store_Exit_"));

		// OnClaim gets a new button object. The claim releases the held change event, and the top
		// bar then catches up.
		Object.FindObjectOfType<PurchaseSuccessWindow>().OnClaim(new GameObject("ClaimButton").AddComponent<Button>());
		Play.Until(() => !AccountManager.main.accountData.lockDataChangedEvent, "the claim");
		Assert.Equal("250,000", TopBarWindow.instance.balanceText.text);

		// A purchase after the store and the success window are gone leaves the loaders and windows alone.
		Object.DestroyImmediate(StoreWindow.instance.gameObject);
		Object.DestroyImmediate(Object.FindObjectOfType<PurchaseSuccessWindow>().gameObject);
		// This loader is added by hand and must still be there afterwards, because the purchase
		// runs without the store.
		LoaderManager.instance.AddLoader();
		UnityPurchasing.PayNextPurchase();
		IAPManager.BuyProduct(items[0].storeProductsData, "OFFER", "offer");
		Play.Until(() => purchases.Count == 3, "the purchase without the store");
		Assert.Equal(1, LoaderManager.instance.loadersCount);
		Assert.False(WindowsManager.instance.stateMachine.HasState("PurchaseSuccessWindow"));
	}
}
