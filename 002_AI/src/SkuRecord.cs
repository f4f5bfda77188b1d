/*
 * Catalog entry for one SKU: its id, platform and region lists, per-locale content, item package,
 * price list and icon names. Only the first PriceItem is ever read; it counts as priced in credits
 * when its credit record exists, otherwise in crystals. Icon names are turned into sprites through
 * the marketplace controller's item data.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Daldatec.Catalog;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

[Serializable]
public class SkuRecord
{
    [ReadOnly]
    [OdinSerialize]
    public int id;

    [OdinSerialize]
    [HideInInspector]
    public PlatformRecord[] platforms;
    
    [OdinSerialize]
    [HideInInspector]
    public string[] regions;

    [OdinSerialize]
    [DictionaryDrawerSettings(KeyLabel = "Locale", ValueLabel = "Content", DisplayMode = Sirenix.OdinInspector.DictionaryDisplayOptions.Foldout)]
    [ReadOnly]
    public ContentMatrix<SkuContent> content;

    [OdinSerialize]
    [ReadOnly]
    public ItemPackageRecord package;

    /// <summary>
    /// Both checks go through HasPrice first, so an empty or missing price list is never indexed.
    /// </summary>
    public bool IsPricedCredits => HasPrice && prices[0].IsPricedCredits;

    public bool IsPricedCrystals => HasPrice && prices[0].IsPricedCrystals;

    [HideInInspector]
    public List<PriceItem> prices;
    
    /// <summary>
    /// False for a null list, an empty list or a null first entry.
    /// </summary>
    public bool HasPrice => prices != null && prices.Count > 0 && prices[0] != null;

    public string[] icons;
    
    public class PriceItem
    {
        public PriceRecord credit;
        public PriceRecord crystal;
        public int id;

        /// <summary>
        /// An item with both records counts as credit-priced, because BasePrice and DiscountedPrice
        /// check credits first.
        /// </summary>
        public bool IsPricedCredits => credit != null;

        public bool IsPricedCrystals => crystal != null;
    }
    
    public Sprite GetSprite(int index)
    {
        if (icons == null)
            return null;
        // index must lie within icons; a null icons array returns null.
        return MarketplaceController.instance.marketplaceItemData.GetItemIcon(icons[index]);
    }

    public Sprite[] GetSprites()
    {
        if (icons == null)
            return null;

        var sprites = new List<Sprite>();
        // Returns one sprite per icon name, in the same order.
        for (int i = 0; i < icons.Length; i++)
        {
            sprites.Add(MarketplaceController.instance.marketplaceItemData.GetItemIcon(icons[i]));
        }
        return sprites.ToArray();
    }

    /// <summary>
    /// The same single-entry rule SkuData uses: the package must contain exactly one entry.
    /// </summary>
    public bool IsTraitItem => package.Count == 1 && package.ContainsTraits;

    public bool IsBlockItem => package.Count == 1 && package.ContainsBlocks;

    public bool IsGadgetItem => package.Count == 1 && package.ContainsGadgets;

    public bool IsGizmoItem => package.Count == 1 && package.ContainsGizmos;

    public int PriceId
    {
        get
        {
            // -1 when no price is present.
            if (!HasPrice)
                return -1;
            return prices[0].id;
        }
    }

    public int BasePrice
    {
        get
        {
            // Cast to int; when the first price has neither a credit nor a crystal record the
            // result is 0.
            if (IsPricedCredits)
                return (int)(prices[0].credit.base_price);
            else if (IsPricedCrystals)
                return (int)(prices[0].crystal.base_price);
            return 0;
        }
    }

    public int DiscountedPrice
    {
        get
        {
            if (IsPricedCredits)
                return (int)(prices[0].credit.discounted_price);
            else if (IsPricedCrystals)
                return (int)(prices[0].crystal.discounted_price);
            return 0;
        }
    }
}
