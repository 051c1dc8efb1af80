/*
 * Opens purchase offer windows named by an engagement response and counts how many were shown.
 * Awake collects the child offer windows and registers this component under offer; HandleResponse
 * matches the reply's id against window names.
 */
using System.Collections.Generic;
using UnityEngine;

public class DeltaDNAAdAction : DeltaDNAAction
{
    public List<PurchaseOfferWindow> purchaseOffers = new List<PurchaseOfferWindow>();

    /// <summary>
    /// The session count lives only in memory; the lifetime count is kept in PlayerPrefs.
    /// </summary>
    public static int totalAdsShownInSession = 0;
    public static int totalAdsShownInLifetime
    {
        get
        {
            return PlayerPrefs.GetInt("DeltaDNAAdAction.adsShownInLifetime", 0);
        }
        set
        {
            PlayerPrefs.SetInt("DeltaDNAAdAction.adsShownInLifetime", value);
        }
    }

    public void Awake()
    {
        PurchaseOfferWindow[] purchaseOfferWindows = GetComponentsInChildren<PurchaseOfferWindow>();
        foreach (PurchaseOfferWindow purchaseOfferWindow in purchaseOfferWindows)
        {
            purchaseOffers.Add(purchaseOfferWindow);
        }

        DeltaDNAActionsManager.instance.supportedActions.Add("offer", this);

    }

    public override void HandleResponse(string p_engagementPoint, Newtonsoft.Json.Linq.JObject p_response)
    {
        if (p_response["id"] == null)
        {
            return;
        }

        foreach (PurchaseOfferWindow purchaseOffer in purchaseOffers)
        {
            // Every window whose GameObject name equals the id opens and adds one to both counts.
            if (purchaseOffer.gameObject.name == (string)p_response["id"])
            {
                totalAdsShownInLifetime++;
                totalAdsShownInSession ++;
                purchaseOffer.Open("DDNA");
            }
        }
    }
}
