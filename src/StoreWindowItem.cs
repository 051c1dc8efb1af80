/*
 * Displays one store product as a row. Assigning storeProductsData fills the value, price and
 * bonus texts and sets type, which picks the badges, background and text colour. storeIndex picks
 * the coin icon, and MakePurchase starts the purchase and adds a loader that
 * StoreWindow.OnPurchase removes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class StoreWindowItem : MonoBehaviour
{
    public Text totalValueText;
    public Text priceText;
    public Text baseCoinsText;
    public Text percentageText;

    public GameObject mostPopularGameObject;
    public GameObject bestValueGameObject;

    public Sprite normalBackgroundSprite;
    public Color normalTextColor;

    public Sprite specialBackgroundSprite;
    public Color specialTextColor;

    public GameObject colorTextContainer;

    public Image background;
    public Image iconImage;
    public List<Sprite> coinsIcons;
    public Image icon;

    public Button buyButton;
    public StoreWindow storeScreen;

    private StoreData.IAPProduct _storeProductsData;
    public StoreData.IAPProduct storeProductsData
    {
        get
        {
            return _storeProductsData;
        }
        set
        {
            _storeProductsData = value;
            type = _storeProductsData.promotionTag;
            totalValueText.text = Tools.FormatCurrency(_storeProductsData.totalValue, false, false);
            // baseValue is in cents: 25000 shows as 250 and 1999 as 19.99.
            priceText.text = _storeProductsData.currencySymbol + (_storeProductsData.baseValue % 100 == 0 ? Tools.FormatCurrency((_storeProductsData.baseValue / 100), false, false) : (_storeProductsData.baseValue / 100m).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
            baseCoinsText.text = Tools.FormatCurrency(_storeProductsData.baseValue, false, false);
            // The bonus percentage is (total - base) / base * 100 in decimal, rounded to even:
            // base 1000 and total 1500 give 50%, and base 1000 with total 1125 gives 12.5, shown
            // as 12%; a base of zero throws DivideByZeroException.
            percentageText.text = ((long)System.Math.Round(((decimal)_storeProductsData.totalValue - (decimal)_storeProductsData.baseValue) / (decimal)_storeProductsData.baseValue * 100.0m)).ToString() + "%";

        }
    }

    public StoreData.IAPProduct.PromotionTag _type;
    public StoreData.IAPProduct.PromotionTag type
    {
        get
        {
            return _type;
        }
        set
        {
            _type = value;

            // Both badges are hidden first, so at most one shows; a tag other than the three
            // handled leaves the background and text colours as they were.
            mostPopularGameObject.SetActive(false);
            bestValueGameObject.SetActive(false);

            switch (_type)
            {
                case StoreData.IAPProduct.PromotionTag.NULL:
                    this.background.sprite = normalBackgroundSprite;

                    ColorText(normalTextColor);

                    break;
                case StoreData.IAPProduct.PromotionTag.MOST_POPULAR:
                    mostPopularGameObject.SetActive(true);

                    this.background.sprite = specialBackgroundSprite;

                    ColorText(specialTextColor);

                    break;
                case StoreData.IAPProduct.PromotionTag.BEST_VALUE:
                    bestValueGameObject.SetActive(true);

                    this.background.sprite = specialBackgroundSprite;

                    ColorText(specialTextColor);

                    break;
            }

        }
    }

    public void ColorText(Color p_color)
    {
        // Only active Text components under the container are recoloured, as this call skips
        // inactive ones.
        Text[] texts = colorTextContainer.GetComponentsInChildren<Text>();

        foreach (Text text in texts)
        {
            text.color = p_color;
        }
    }

    public int storeIndex
    {
        set
        {
            // An index past the icon list leaves the current icon; with three icons, the fourth
            // item (index 3) keeps the prefab's sprite.
            if (value < coinsIcons.Count)
            {
                iconImage.sprite = coinsIcons[value];
            }
        }
    }

    public void MakePurchase()
    {
        IAPManager.BuyProduct(storeProductsData, "STORE", string.Empty);
        // StoreWindow.OnPurchase removes this loader when the purchase reports its result.
        LoaderManager.instance.AddLoader();
    }


}
