using System.Collections.Generic;

/// <summary>
/// The products the store sells (reply key "store").
/// </summary>
public class StoreData : DataObject<StoreData>
{
	public class IAPProduct
	{
		public enum PromotionTag
		{
			NULL,
			MOST_POPULAR,
			BEST_VALUE
		}

		public string itemId = string.Empty;
		/// <summary>
		/// The billing product id.
		/// </summary>
		public string productId = string.Empty;
		public long coinValue;
		public long totalValue;
		public long baseValue;
		public string currencySymbol = string.Empty;
		public PromotionTag promotionTag = PromotionTag.NULL;
		/// <summary>
		/// Set from billing once it knows the product.
		/// </summary>
		public string localizedPrice = string.Empty;
	}

	public List<IAPProduct> products = new List<IAPProduct>();
}
