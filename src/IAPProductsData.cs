using System.Collections.Generic;

/// <summary>
/// The products billing offers, keyed by item id (reply key "iapProducts").
/// </summary>
public class IAPProductsData : DataObject<IAPProductsData>
{
	public class IAPProduct : StoreData.IAPProduct
	{
	}

	public Dictionary<string, IAPProduct> products = new Dictionary<string, IAPProduct>();
}
