/*
 * Marketplace catalog reply with sku, dlc, reward and special records; special entries resolve
 * their price through the sku table.
 */
using UnityEngine;

[ResponseGET]
[ResponseMarketplace]
public class MarketplaceItemsResponse
{
    public SkuRecord[] skus;
    public DlcRecord[] dlcs;
    public RewardRecord[] rewards;
    public SpecialRecord[] special;
    
    public class SpecialRecord
    {
        public int id;
        public string kind;
        public int sku;

        /// <summary>
        /// Looks up the sku by id; when none exists it logs an error and returns -1, so callers
        /// must check for -1.
        /// </summary>
        public int PriceId
        {
            get
            {
                var skuData = SkuData.GetSkuById(sku);
                if (skuData == null)
                {
                    Debug.LogError("NO SKU FOR Sku: " + sku);
                    return -1;
                }
                return skuData.PriceId;
            }
        }
    }
}
