/*
 * Describes the contents of a store package: currency amounts plus arrays or maps of tokens,
 * capsules, blocks, gadgets, gizmos, dyes, traits, a roleplay set, emotes and emojis. The Contains
 * checks treat null and empty alike. They drive the counting members, the lookups that turn ids
 * into catalog data, and GetIconsAndCounts, which gathers display icons from the marketplace
 * controller. ComparePercentage compares two packages by Quantity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Daldatec.Catalog;
using EvviNex;

[Serializable]
public struct ItemPackageRecord
{
    public int credit;
    public int crystal;
    public int[] tokens;
    public int[] capsules;
    public Dictionary<string, int?> blocks;
    public string[] gadgets;
    public int[] gizmos;
    public int[] dyes;
    public string[] traits;
    public Dictionary<string, string[]> roleplay;
    public string[] emotes;
    public string[] emojis;

    /// <summary>
    /// Tokens, credits and crystals are not checked, so a package holding only those counts as
    /// currency; any other kind of content makes this false.
    /// </summary>
    public bool isCurrency
    {
        get
        {
            if (ContainsTraits) return false;
            if (ContainsCapsules) return false;
            if (ContainsDyes) return false;
            if (ContainsBlocks) return false;
            if (ContainsGadgets) return false;
            if (ContainsGizmos) return false;
            if (ContainsEmotes) return false;
            if (ContainsEmojis) return false;
            if (ContainsRoleplaySet) return false;
            return true;
        }
    }

    /// <summary>
    /// Count tallies entries, not amounts. Each trait, capsule, dye, gadget, gizmo, emote and emoji
    /// adds one; blocks add one per key; a roleplay set, credits and crystals add one each. Tokens
    /// are not counted. For example, 500 credits and two traits give 3, so IsBundle is true.
    /// </summary>
    public bool IsItem { get { return Count == 1; } }
    public bool IsBundle { get { return Count > 1; } }
    public int Count
    {
        get
        {
            return
                (ContainsTraits ? traits.Length : 0) +
                (ContainsRoleplaySet ? 1 : 0) +
                (ContainsCapsules ? capsules.Length : 0) +
                (ContainsDyes ? dyes.Length : 0) +
                (ContainsBlocks ? blocks.Count : 0) +
                (ContainsGadgets ? gadgets.Length : 0) +
                (ContainsGizmos ? gizmos.Length : 0) +
                (ContainsEmotes ? emotes.Length : 0) +
                (ContainsEmojis ? emojis.Length : 0) +
                (ContainsCredits ? 1 : 0) +
                (ContainsCrystals ? 1 : 0);
        }
    }

    /// <summary>
    /// Quantity adds amounts. Credits and crystals add their full values, a roleplay set adds the
    /// size of its first set, and blocks add BlockCount. For example, 500 credits and two traits
    /// give 502.
    /// </summary>
    public int Quantity
    {
        get
        {
            int quantity = 0;
            if (ContainsTraits)
                quantity += traits.Length;
            if (ContainsRoleplaySet)
                quantity += roleplay.FirstElement().Value.Length;
            if (ContainsCapsules)
                quantity += capsules.Length;
            if (ContainsDyes)
                quantity += dyes.Length;
            // BlockCount is -1 when any block quantity is negative, and that -1 is added as it is.
            if (ContainsBlocks)
                quantity += BlockCount;
            if (ContainsGadgets)
                quantity += gadgets.Length;
            if (ContainsGizmos)
                quantity += gizmos.Length;
            if (ContainsEmotes)
                quantity += emotes.Length;
            if (ContainsEmojis)
                quantity += emojis.Length;
            quantity += credit;
            quantity += crystal;
            return quantity;
        }
    }

    /// <summary>
    /// Sums block quantities, and returns -1 when there are no blocks or when any entry is
    /// negative, which marks it as unlimited. For example, quantities 10 and 5 give 15, while 10
    /// and -1 give -1.
    /// </summary>
    public int BlockCount
    {
        get
        {
            if (!ContainsBlocks) return -1;
            int total = 0;

            foreach (int count in VoxelQuantities)
            {
                if (count < 0) return -1; // unlimited
                total += count;
            }
            return total;
        }
    }

    public bool ContainsCredits { get { return credit > 0; } }
    public bool ContainsCrystals { get { return crystal > 0; } }

    public bool ContainsTokens { get { return tokens != null && tokens.Length > 0; } }
    public bool ContainsCapsules { get { return capsules != null && capsules.Length > 0; } }
    public bool ContainsBlocks { get { return blocks != null && blocks.Count > 0; } }
    public bool ContainsGadgets { get { return gadgets != null && gadgets.Length > 0; } }
    public bool ContainsGizmos { get { return gizmos != null && gizmos.Length > 0; } }
    public bool ContainsDyes { get { return dyes != null && dyes.Length > 0; } }
    public bool ContainsTraits { get { return traits != null && traits.Length > 0; } }
    /// <summary>
    /// Only the first dictionary entry is examined, and it must list at least one item id.
    /// </summary>
    public bool ContainsRoleplaySet { get { return roleplay != null && roleplay.Count > 0 && roleplay.FirstElement().Value.Length > 0; } }
    public bool ContainsEmotes { get { return emotes != null && emotes.Length > 0; } }
    public bool ContainsEmojis { get { return emojis != null && emojis.Length > 0; } }

    /// <summary>
    /// Quantities come from blocks through ToNonNullable(-1). BlockCount reads this only after
    /// ContainsBlocks holds.
    /// </summary>
    public int[] VoxelQuantities { get { return blocks.ToNonNullable(-1).Values.ToArray(); } }
    public VoxelMetadata[] VoxelData { get { return VoxelMetadataCollection.GetItems(blocks.Keys.ToArray()); } }
    public DyeItemData[] DyeItems { get { return DyeItemManager.GetItems(dyes); } }
    public AvatarItemLookupData[] AvatarItemLookups { get { return AvatarItemManager.GetItemsByVariantId(traits)?.ToArray(); } }
    /// <summary>
    /// Like ContainsRoleplaySet, these use only the first roleplay entry: its value lists the item
    /// ids and its key names the trait group.
    /// </summary>
    public AvatarItemLookupData[] RoleplaySetItems { get { return AvatarItemManager.GetItemsByVariantId(roleplay.FirstElement().Value)?.ToArray(); } }
    public TraitGroupRecord TraitGroupRecord { get { return AvatarItemManager.GetTraitGroupRecord(roleplay.FirstElement().Key); } }
    /// <summary>
    /// Emoji and emote ids resolve through the emoji data of the data collection manager.
    /// </summary>
    public EmojiData[] EmojiItems { get { return SingleMonoBehaviour<DataCollectionManager>.instance.EmojiData.GetEmojiCollection(emojis); } }
    public EmoteData[] EmoteItems { get { return SingleMonoBehaviour<DataCollectionManager>.instance.EmojiData.GetEmoteCollection(emotes); } }

    /// <summary>
    /// Builds one icon per kind of content with the number to show. Tokens of the same type share
    /// an icon and add up, as do traits sharing an icon. Gadgets use Add, so two entries with the
    /// same sprite would throw; this is caught and logged as missing.
    /// </summary>
    internal Dictionary<Sprite, int> GetIconsAndCounts()
    {
        Dictionary<Sprite, int> spriteAndCountList = new Dictionary<Sprite, int>();
        if (credit > 0)
        {
            // Credits, crystals, capsules and blocks each get one fixed icon. Capsules show how
            // many capsule ids there are, and blocks show how many block kinds there are rather
            // than their quantities.
            Sprite icon = SingleMonoBehaviour<MarketplaceController>.instance.marketplaceItemData.GetItemIcon("Tier1-Credits");
            spriteAndCountList.Add(icon, credit);
        }
        if (crystal > 0)
        {
            Sprite icon = SingleMonoBehaviour<MarketplaceController>.instance.marketplaceItemData.GetItemIcon("Tier2-Crystal-Alt");
            spriteAndCountList.Add(icon, crystal);
        }
        if (capsules != null && capsules.Length > 0)
        {
            Sprite icon = SingleMonoBehaviour<MarketplaceController>.instance.marketplaceItemData.GetItemIcon("Capsule");
            spriteAndCountList.Add(icon, capsules.Length);
        }
        if (tokens != null && tokens.Length > 0)
        {
            foreach (int t in tokens)
            {
                // Each token id is cast to TokenRecord.Type to pick its icon.
                TokenRecord.Type type = (TokenRecord.Type)t;
                Sprite icon = SingleMonoBehaviour<MarketplaceController>.instance.marketplaceItemData.GetTokenIcon(type);
                if (spriteAndCountList.ContainsKey(icon))
                {
                    spriteAndCountList[icon]++;
                }
                else
                {
                    spriteAndCountList.Add(icon, 1);
                }
            }
        }
        if (blocks != null && blocks.Count > 0)
        {
            Sprite icon = SingleMonoBehaviour<MarketplaceController>.instance.marketplaceItemData.GetItemIcon("Block");
            spriteAndCountList.Add(icon, blocks.Count);
        }
        if (gadgets != null && gadgets.Length > 0)
        {
            foreach (string t in gadgets)
            {
                try
                {
                    GadgetRecord record = InventoryManager.GetGadgetRecordByFriendlyId(t);
                    spriteAndCountList.Add(record.GadgetSprite, 1);
                }
                catch (Exception)
                {
                    Debug.LogError("Missing " + t);
                }
            }
        }

        if (traits != null && traits.Length > 0)
        {
            AvatarItemLookupData[] recordLookups = AvatarItemLookups;
            foreach (AvatarItemLookupData recordLookup in recordLookups)
            {
                Sprite icon = SingleMonoBehaviour<MarketplaceController>.instance.marketplaceItemData.GetAvatarItemIcon(recordLookup.FriendlyId);
                // Items without their own icon fall back to the icon of their doll part category,
                // so several such traits can share one entry.
                if (icon == null)
                {
                    DollParts cat = Daldatec.Catalog.Avatar.CategoryToPart(recordLookup.PrimaryCategory);
                    icon = SingleMonoBehaviour<MarketplaceController>.instance.marketplaceItemData.GetAvatarItemCategoryIcon(cat);
                }
                if (spriteAndCountList.ContainsKey(icon))
                {
                    spriteAndCountList[icon]++;
                }
                else
                {
                    spriteAndCountList.Add(icon, 1);
                }
            }
        }

        return spriteAndCountList;
    }

    internal static int ComparePercentage(ItemPackageRecord itemPackageRecordA, ItemPackageRecord itemPackageRecordB)
    {
        int a = itemPackageRecordA.Quantity;
        int b = itemPackageRecordB.Quantity;
        // Returns how close the two quantities are, as a whole percent of the larger one. Equal
        // quantities, including both zero, give 100; one zero gives 0; 50 against 200 gives 25.
        if (a == b) return 100;
        else if (a == 0 || b == 0) return 0;
        else return Mathf.RoundToInt(a > b ? ((float)b / (float)a) * 100 : ((float)a / (float)b) * 100);
    }
}
