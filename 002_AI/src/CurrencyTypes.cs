/// <summary>
/// Items yielded by a single sku purchase
/// </summary>
[ResponseMarketplace]
public struct SkuBuyResponse
{
	/// <summary>
	/// Each record is one item granted by the purchase.
	/// </summary>
	public PurchaseYieldRecord[] purchased;
}

/// <summary>
/// Items yielded by a multiple sku purchase
/// </summary>
[ResponseMarketplace]
public struct SkuMultiBuyResponse
{
	public PurchaseYieldRecord[] yields;
}
