/*
 * Opens a reward window whenever a purchase succeeds, showing the granted coins. On claim it plays
 * a coin animation, closes, and two seconds later clears the account data's lockDataChangedEvent
 * flag. It subscribes to purchase events in Start and unsubscribes in OnDestroy.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class PurchaseSuccessWindow : GenericWindow
{
    public Text coinsText;

    private GrantData grantData;


    public override void Start()
    {
        base.Start();

        IAPManager.purchaseEvent +=OnPurchaseEvent;
    }

    private void OnDestroy()
    {
        IAPManager.purchaseEvent -= OnPurchaseEvent;
    }

    private void OnPurchaseEvent(string p_productId, bool p_success, string p_failReason, GrantData p_grantData)
    {
        if (p_success)
        {
            if (coinsText != null && p_grantData != null)
            {
                coinsText.text = Tools.FormatCurrency(p_grantData.coins, true, false);
            }
            grantData = p_grantData;

            Open("IAPManager_purchaseEvent");
        }
    }

    public void OnClaim(Button p_button)
    {
        CoinsAnimatorManager.instance.AnimateCoins(p_button.transform.position, 20);
        Close("PurchaseSuccessWindow_ClaimButton");
        // The delay runs on Core.instance rather than on this window, so it does not depend on
        // this window staying active after Close.
        Core.instance.StartCoroutine(CoOnClaim(p_button));
    }

    public IEnumerator CoOnClaim(Button p_button)
    {
        yield return new WaitForSeconds(2f);
        AccountManager.main.accountData.lockDataChangedEvent = false;
    }


}
