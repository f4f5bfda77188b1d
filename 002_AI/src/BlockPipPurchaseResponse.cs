/// <summary>
/// Purchase response whose yield array lists the resulting purchase yield records.
/// </summary>
[ResponseMarketplace]
public struct BlockPipPurchaseResponse
{
	public PurchaseYieldRecord[] @yield;
}
