/*
 * Runs an offer window whose purchase buttons are each tied to a store item id. Opening waits,
 * frame by frame, until the products behind the buttons report a positive coin value, filling the
 * coin and price texts before the window really opens. The background is fetched per language from
 * the banner host, falling back to English when that image fails. A click buys the button's
 * product and subscribes OnPurchase, which unsubscribes itself and closes the window on success.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using Newtonsoft.Json.Linq;
using System;
using I2.Loc;
using UnityEngine.Events;

public class PurchaseOfferWindow : GenericWindow
{
    [System.Serializable]
    public class PurchaseButton
    {
        public Button button;
        public Text coinsValueText;
        public string itemId;
        public string iapProductId;

        public Text priceText;

    }

    public Image backgroundImage;
    /// <summary>
    /// Code of the language whose background was last requested or shown; RefreshLanguage skips a
    /// request for the same code.
    /// </summary>
    private string currentLanguageCode = string.Empty;

    public List<PurchaseButton> purchaseButtons = new List<PurchaseButton>();

    public override void Awake()
    {
        base.Awake();

        foreach (var purchaseButton in purchaseButtons)
        {
            // Each foreach pass captures its own purchaseButton, so every listener reports the
            // button it was added to.
            purchaseButton.button.onClick.AddListener(() => {OnPurchaseButtonClicked(purchaseButton.button);});
        }

        ComDataManager.main.GetDataObject<IAPProductsData>().dataChangedEvent += OnIAPInitialized;

        Tools.safeLocalizeDelegates.Add(OnLocalize);

        openingEvent +=OnOpening;
    }

    public void OnOpening (GenericWindow p_window)
    {
    }

    public void OnIAPInitialized(IAPProductsData p_data)
    {

    }

    private void OnLocalize()
    {
        // English is the fallback: if the current language's image fails, OnHTTPRequestResult
        // requests the English one instead.
        RefreshLanguage(LocalizationManager.CurrentLanguageCode, "en");
    }

    public void RefreshLanguage(string p_language, string p_fallback)
    {
        // A repeated call for the code already requested returns here, so switching to the same
        // language sends no second download.
        if (currentLanguageCode == p_language)
            return;

        currentLanguageCode = p_language;

        string hostName = ComManager.main.serverData.bannerHost;

        UriBuilder uriBuilder = new UriBuilder();
        uriBuilder.Host = hostName;
        // The path combines the language code with this GameObject's name, so each offer window
        // loads its own picture; language de ends the path in de/<window name>.png.
        uriBuilder.Path = "/imgs.example/campaigns/V2/" + p_language + "/" + name + ".png";
        uriBuilder.Scheme = "http";
        uriBuilder.Port = ComManager.main.serverData.bannerPort;

        Uri uri = uriBuilder.Uri;

        HTTPRequest httpRequest = new HTTPRequest(uri, HTTPMethods.Get, OnHTTPRequestResult);
        // The tag carries both codes to OnHTTPRequestResult, which uses them to record success or
        // to pick the fallback.
        httpRequest.Tag = new JObject { { "language", p_language }, { "fallback", p_fallback } };

        TimeSpan timeout = new TimeSpan(0, 0, 10);
        httpRequest.Timeout = timeout;
        httpRequest.ConnectTimeout = timeout;

        httpRequest.DisableCache = false;
        httpRequest.Send();

    }

    private void OnHTTPRequestResult(HTTPRequest originalRequest, HTTPResponse response)
    {
        JObject jObject = (JObject)originalRequest.Tag;

        // A null response (timeout or connection error) tries the fallback as a failed one does.
        if (response != null && response.IsSuccess)
        {
            Texture2D texture = new Texture2D(0, 0);
            texture.LoadImage(response.Data);

            backgroundImage.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);

            currentLanguageCode = (string)jObject["language"];
        } else if (!((string)jObject["fallback"]).Equals((string)jObject["language"]))
        {
            // Retrying with the fallback as both codes ends the chain: if the English image also
            // fails, language equals fallback and nothing more is requested. Example: de fails, en
            // is requested, en fails, stop.
            RefreshLanguage((string)jObject["fallback"], (string)jObject["fallback"]);
        }
    }

    public void OnPurchaseButtonClicked(Button p_button)
    {
        foreach(PurchaseButton purchaseButton in purchaseButtons)
        {
            if (purchaseButton.button == p_button)
            {
                // Subscribing before buying lets OnPurchase receive this purchase's result;
                // OnPurchase removes itself on any outcome.
                IAPManager.purchaseEvent += OnPurchase;

                IAPProductsData.IAPProduct iapProduct;

                if (ComDataManager.main.GetDataObject<IAPProductsData>().products.TryGetValue(purchaseButton.itemId, out iapProduct))
                {
                    IAPManager.BuyProduct(iapProduct, "OFFER", name);
                }
            }
        }
    }

    public override void Open(string p_sourceLink)
    {
        StartCoroutine(CoOpen(p_sourceLink));
    }

    public IEnumerator CoOpen(string p_sourceLink)
    {
        // A pass sets allGood false only when a found product has a coin value of zero or less;
        // buttons whose item id is missing, or a pass while storeController is null, do not hold
        // up opening.
        bool allGood = false;

        while (allGood == false)
        {
            allGood = true;

            foreach (PurchaseButton purchaseButton in purchaseButtons)
            {
                IAPProductsData.IAPProduct iapProduct;

                if (purchaseButton != null)
                {
                    if (IAPManager.storeController != null)
                    {
                        if (ComDataManager.main.GetDataObject<IAPProductsData>().products.TryGetValue(purchaseButton.itemId, out iapProduct))
                        {
                            if (iapProduct.coinValue <= 0)
                            {
                                allGood = false;
                            }

                            if (purchaseButton.coinsValueText != null)
                            {
                                purchaseButton.coinsValueText.text = Tools.FormatCurrency(iapProduct.coinValue, false, false);
                            }

                            if (purchaseButton.priceText != null)
                            {
                                purchaseButton.priceText.text = iapProduct.localizedPrice;
                            }

                            purchaseButton.iapProductId = iapProduct.productId;
                        }
                    }
                }
            }

            // Waiting for the end of the frame between passes makes the loop poll once per frame.
            yield return new WaitForEndOfFrame();

        }

        // The window opens only after a pass in which every found product had a positive coin
        // value.
        base.Open(p_sourceLink);

    }

    private void OnPurchase(string p_productId, bool p_success, string p_reason, GrantData p_grantData)
    {
        // Unsubscribing on success and failure alike means each subscription handles exactly one
        // purchase result.
        IAPManager.purchaseEvent -= OnPurchase;

        if (p_success)
        {
            Close();
        }
    }
}
