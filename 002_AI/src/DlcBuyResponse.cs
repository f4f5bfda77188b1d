/// <summary>
/// Marketplace DLC purchase reply with the granted packages and a success flag.
/// </summary>
[ResponseMarketplace]
public struct DlcBuyResponse
{
    public ItemPackageRecord[] package;
    public bool success;

    /// <summary>
    /// A successful reply with no package array counts as already consumed; success with packages,
    /// or any failure, gives false.
    /// </summary>
    public bool AlreadyConsumed => package is null && success == true;
}
