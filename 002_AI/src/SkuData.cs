/*
 * Wraps one catalog record for something that can be bought, along with optional real-money store
 * data. Create builds an instance from a record: SetRecord stores it and picks credits or crystals
 * as the currency, and Add registers it in static lookups by id and, for single-entry trait or
 * block packages, by friendly id. SetDlc and SetProduct attach a real-money record and a Unity IAP
 * product; once both exist, prices show the store's localized string instead of a currency sprite
 * tag. Most getters read through to the record's package, so the record must be set first.
 * GetCurrencySkus filters and sorts the registry for currency bundles.
 */
using Daldatec.Catalog;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using Newtonsoft.Json;
using Sirenix.OdinInspector;
using System.Linq;
using Sirenix.Serialization;
using EvviNex;

/// <summary>
/// Represents an item which can be purchased.
/// </summary>
[CreateAssetMenu(fileName = "SkuData", menuName = "BellaRenData/Other/SkuData", order = -10)]
public class SkuData : SerializedScriptableObject
{
    /// <summary>
    /// List of all loaded purchasable sku_ids locally.
    /// </summary>
    public static List<SkuData> PurchasableData = new List<SkuData>();

    /// <summary>
    /// Lookup table to find SkuData from other SkuData.
    /// </summary>
    public static Dictionary<int, SkuData> IdToSku = new Dictionary<int, SkuData>();

    /// <summary>
    /// Lookup table to find DlcRecord from other DlcRecord.
    /// </summary>
    public static Dictionary<string, DlcRecord> KeyToDlc = new Dictionary<string, DlcRecord>();

    /// <summary>
    /// Lookup table to find SkuData from other SkuData.
    /// </summary>
    public static Dictionary<int, SkuData> AvatarFriendlyIdToSku = new Dictionary<int, SkuData>();

    /// <summary>
    /// Lookup table to find SkuData from other SkuData.
    /// </summary>
    public static Dictionary<string, SkuData> GadgetIdToSku = new Dictionary<string, SkuData>();

    /// <summary>
    /// Lookup table to find SkuData from other SkuData.
    /// </summary>
    public static Dictionary<string, SkuData> BlockIdToSku = new Dictionary<string, SkuData>();

    /// <summary>
    /// Data file path, located in BellaRenData folder.
    /// </summary>
    const string dataPath = "Data/Purchasables";

    /// <summary>
    /// Used as the icon only for items that are not trait items.
    /// </summary>
    [UnityEngine.SerializeField]
    Sprite m_icon;

    [ShowInInspector]
    [ShowIf("IsTraitItem")]
    [ReadOnly]
    public Sprite Icon
    {
        get
        {
            if (IsTraitItem)
            {
                // Trait items take their icon from the first avatar lookup's default variant,
                // ignoring m_icon.
                var rasterIcon = Package.AvatarItemLookups[0].DefaultVariant.rasterIcon;
                return rasterIcon;
            }

            return m_icon;
        }
    }

    /// <summary>
    /// Set by SetRecord for credit or crystal prices and by SetDlc for dollars. Whichever runs last
    /// wins, and SetRecord leaves it unchanged when the record has no price.
    /// </summary>
    CurrencyData m_currency;

    AvatarItemData m_avatarItem;

    public string GadgetItem
    {
        get
        {
            // Each single-item accessor returns the first package entry only when its matching Is
            // check passes, and otherwise a sentinel: null, -1 or a new default lookup.
            if (IsGadgetItem)
                return Package.gadgets[0];
            return null;
        }
    }

    public int GizmoId
    {
        get
        {
            if (IsGizmoItem)
                return Package.gizmos[0];
            return -1;
        }
    }

    public AvatarItemLookupData AvatarItem
    {
        get
        {
            if (IsTraitItem)
                return Package.AvatarItemLookups[0];
            return new AvatarItemLookupData();
        }
    }

    public VoxelMetadata VoxelMetadata
    {
        get
        {
            if (IsBlockItem)
                return Package.VoxelData[0];
            return null;
        }
    }

    public int Quantity
    {
        get
        {
            if (IsBlockItem)
                return Package.VoxelQuantities[0];
            return -1;
        }
    }

    [ShowInInspector, ReadOnly]
    [LabelText("Price")]
    public int BasePrice => m_skuRecord.BasePrice;

    public int DiscountedPrice => m_skuRecord.DiscountedPrice;

    public int PriceId => m_skuRecord.PriceId;

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so this is true when both a DLC record and a product are
    /// attached, or when the record itself has a currency price.
    /// </summary>
    public bool HasPrice => HasDlc && HasProduct || m_skuRecord.HasPrice;

    public bool HasDigitalPrice => m_skuRecord.HasPrice;

    public bool HasCreditPrice => m_skuRecord.IsPricedCredits;

    public bool HasCrystalPrice => m_skuRecord.IsPricedCrystals;

    public CurrencyData Currency => m_currency;

    [OdinSerialize]
    [ReadOnly]
    SkuRecord m_skuRecord;
    public SkuRecord SkuRecord => m_skuRecord;

    [OdinSerialize]
    [ReadOnly]
    [ShowIf("HasDlc")]
    DlcRecord m_dlcRecord;
    public DlcRecord DlcRecord => m_dlcRecord;

    public ItemPackageRecord Package => m_skuRecord.package;

    public int Id => m_skuRecord.id;

    public string Label => LocalContent.Label;

    /// <summary>
    /// Returns an empty string when there is no content or no description text.
    /// </summary>
    public string Description => LocalContent == null || LocalContent.Description == null ? string.Empty : LocalContent.Description;

    public string Description2
    {
        get
        {
            // Reads desc2 through a cast to SkuContent and returns an empty string when the
            // content or the text is missing.
            var skuContent = (SkuContent)LocalContent;
            return skuContent == null || skuContent.Description2 == null ? string.Empty : skuContent.Description2;
        }
    }

    public ILocalContent LocalContent => m_skuRecord.content.en;

    public bool HasDlc => m_dlcRecord != null;

    private UnityEngine.Purchasing.Product m_product;

    public bool HasProduct => m_product != null;

    public bool IsTraitItem
    {
        get
        {
            // The type checks require exactly one entry in the package, so a package with two
            // entries is none of trait, block, gadget or gizmo.
            if (Package.Count == 1)
                return Package.ContainsTraits;
            return false;
        }
    }

    public bool IsBlockItem
    {
        get
        {
            if (Package.Count == 1)
                return Package.ContainsBlocks;
            return false;
        }
    }

    public bool IsGadgetItem
    {
        get
        {
            if (Package.Count == 1)
                return Package.ContainsGadgets;
            return false;
        }
    }

    public bool IsGizmoItem
    {
        get
        {
            if (Package.Count == 1)
                return Package.ContainsGizmos;
            return false;
        }
    }

    public bool IsGizmoBlockItem
    {
        get
        {
            // A block item whose package Quantity is above zero.
            if (IsBlockItem)
                return Package.Quantity > 0;
            return false;
        }
    }

    public string PriceText
    {
        get
        {
            return FormatPrice(BasePrice);
        }
    }

    public string ProductKey
    {
        get
        {
            // Returns an empty string when there is no DLC record.
            if (!HasDlc)
                return "";
            return m_dlcRecord.key;
        }
    }

    public string FormatPrice(int price)
    {
        // Without both a DLC record and a product, this builds a rich-text sprite tag, e.g. key
        // "gem" and price 150 give <sprite name="gem" tint=1> 150. With both, it returns the
        // product's localized price string and ignores the price argument.
        if (!HasDlc || !HasProduct)
            return string.Format("<sprite name=\"{0}\" tint=1> {1}", Currency.key, price);
        else
            return m_product.metadata.localizedPriceString;
    }

    /// <summary>
    /// Serializable class that represents a SKU price id from the Daldatec Marketplace.
    /// </summary>
    [Serializable]
    public class SerializedPriceId
    {
        [SerializeField]
        public string price_id;

        public SerializedPriceId(int _price_id)
        {
            // The id is stored as a decimal string, e.g. 42 becomes "42".
            this.price_id = _price_id.ToString();
        }
    }

    /// <summary>
    /// Builds a new wrapper on every access.
    /// </summary>
    public SerializedPriceId PriceIdJson { get { return new SerializedPriceId(this.PriceId); } }

    public void SetRecord(SkuRecord record)
    {
        m_skuRecord = record;

        if (record.IsPricedCredits)
            m_currency = MarketplaceController.Credits;
        else if (record.IsPricedCrystals)
            m_currency = MarketplaceController.Crystals;
    }

    public void SetDlc(DlcRecord record)
    {
        m_dlcRecord = record;

        m_currency = MarketplaceController.Dollars;

        // Only the first DLC record per key is kept in KeyToDlc, although m_dlcRecord is always
        // replaced.
        if (!KeyToDlc.ContainsKey(record.key))
            KeyToDlc.Add(record.key, record);
    }

    public void SetProduct(UnityEngine.Purchasing.Product product)
    {
        m_product = product;
    }

    public static SkuData Create(SkuRecord record)
    {
        // Creates a runtime instance rather than loading an asset, then registers it before
        // returning.
        var data = ScriptableObject.CreateInstance<SkuData>();
        data.SetRecord(record);
        Add(data);
        return data;
    }

    // Set up extra caches here, based on there types.
    // This way we can easily serach sorted lists for items based on some properties.
    private static void Add(SkuData data)
    {
        PurchasableData.Add(data);
        // Dictionary.Add throws on a repeated id, after the item has already been appended to
        // PurchasableData.
        IdToSku.Add(data.Id, data);

        if (data.IsTraitItem)
        {
            // Trait items are looked up by the package's first trait variant id. Registration
            // stops here when that item has no default variant.
            var item = AvatarItemManager.GetItemByVariantId(data.Package.traits[0]);
            if (item.DefaultVariant == null)
                return;
            
            // The first SKU seen for a friendly id is kept; later ones with the same id are not
            // registered here.
            if (!AvatarFriendlyIdToSku.ContainsKey(item.FriendlyId))
            {
                AvatarFriendlyIdToSku.Add(item.FriendlyId, data);
            }
        }
        else if (data.IsBlockItem)
        {
            //only care about the first one in this set
            var metadata = VoxelMetadataCollection.GetItem(data.Package.blocks.First().Key);
            // Blocks with no metadata are not added to BlockIdToSku; as with traits, the first SKU
            // per friendly id wins.
            if (metadata == null)
                return;
            
            if (!BlockIdToSku.ContainsKey(metadata.FriendlyId))
            {
                BlockIdToSku.Add(metadata.FriendlyId, data);
            }
        }
    }

    public static SkuData GetSkuById(int id)
    {
        // Unknown ids log a warning and return null instead of throwing.
        if (!IdToSku.ContainsKey(id))
        {
            Debug.LogWarning(string.Format("SkuData not found for id : {0}", id));
            return null;
        }

        return IdToSku[id];
    }

    public static string ParseId(string variantId)
    {
        // Input rejected by IsNullOrEmpty returns "-1".
        if (variantId.IsNullOrEmpty())
            return "-1";
        
        var id = variantId;

        // IndexOf finds the first 'v', and the Remove below cuts from there to the end, e.g.
        // "123v2" gives "123" and "12v3v4" gives "12". An id with no 'v' comes back unchanged.
        var lastIndex = id.IndexOf('v');
        // When no 'v' is found this value is computed but never used, because of the guard below.
        var lastOffset = (id.Length - lastIndex);

        if (lastIndex >= 0)
            id = id.Remove(lastIndex, lastOffset);

        return id;
    }

    public static List<SkuData> GetCurrencySkus(CurrencyData currencyData)
    {
        // Keeps priced SKUs whose package holds the requested currency, matched by reference
        // against the controller's Credits or Crystals, and holds no traits, dyes or capsules. Any
        // other currencyData yields an empty list. Results are sorted by base price, then by the
        // package's credit amount, or its crystal amount when it holds no credits.
        return //filter
            PurchasableData
                .Where(data => data.HasPrice &&
                               (data.Package.ContainsCredits && currencyData == MarketplaceController.Credits ||
                                data.Package.ContainsCrystals && currencyData == MarketplaceController.Crystals) &&
                               !data.Package.ContainsTraits && !data.Package.ContainsDyes && !data.Package.ContainsCapsules)
                // then sort
                .OrderBy(data => data.BasePrice)
                .ThenBy(data => !data.Package.ContainsCredits ? data.Package.crystal : data.Package.credit)
                .ToList();
    }
}
