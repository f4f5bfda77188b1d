/*
 * Serves sprites for marketplace entries from arrays set up in the Unity inspector, each lookup
 * scanning its own array and taking the first matching entry. Kind icons can change with quantity
 * through numeric ranges, plain items match by alias or sprite name, and avatar items, avatar
 * categories and tokens match by id, body part or type. A miss gives a blank 1x1 sprite, a
 * configured fallback sprite, or null for avatar items.
 */
using System;
using Daldatec.Catalog;
using UnityEngine;
using Object = UnityEngine.Object;

[CreateAssetMenu(menuName = "Marketplace/Item Data")]
internal sealed class MarketplaceItemData : ScriptableObject
{
    [SerializeField] private ItemData[]            _itemDatas;
    [SerializeField] private KindQuantity[]        _kindQuantities;
    [SerializeField] private Sprite                _avatarIconFallback;
    [SerializeField] private AvatarItemData[]      _avatarItemData;
    [SerializeField] private AvatarItemCategoryData[] _avatarItemCategoryData;
    [SerializeField] private Sprite                _tokenIconFallback;
    [SerializeField] private TokenItemData[]       _tokenItemData;

    internal Sprite GetKindIcon(string kind, int quantity)
    {
        // Only the first entry whose kind equals the argument is used, so later entries with the
        // same kind are never reached.
        foreach (var kindQuantity in _kindQuantities)
        {
            if (kindQuantity.kind != kind)
                continue;
            
            if (kindQuantity.ignoreRanges)
                return kindQuantity.icon;
                
            foreach (var range in kindQuantity.ranges)
            {
                // The lower bound is exclusive and the upper one inclusive: range (0, 5) matches
                // quantities 1 to 5, and 0 falls through to the kind's own icon. Ranges are tried
                // in array order and the first match wins.
                if (range.range.x < quantity && range.range.y >= quantity)
                    return range.icon;
            }
            
            return kindQuantity.icon;
        }

        // Reached only when no entry has this kind.
        return NullSprite();
    }

    internal Sprite GetItemIcon(string name)
    {
        var data = Array.Find(_itemDatas, i => i.aliases.Contains(name));
        // An alias match takes priority, and the sprite's asset name is tried only when no alias
        // matched.
        if (data == null) data = Array.Find(_itemDatas, i => i.icon.name == name);
        if (data == null) return NullSprite();
        return data.icon;
    }

    internal Sprite GetAvatarItemIcon(int friendlyId)
    {
        var data = Array.Find(_avatarItemData, i => i.friendlyId == friendlyId);
        // Unlike the category and token lookups, there is no fallback sprite here, so callers get
        // null.
        if (data == null) return null;
        return data.icon;
    }
    
    internal Sprite GetAvatarItemCategoryIcon(DollParts dollPart)
    {
        var data = Array.Find(_avatarItemCategoryData, i => i.dollPart == dollPart);
        if (data == null) return _avatarIconFallback;
        return data.icon;
    }
    
    internal Sprite GetTokenIcon(TokenRecord.Type type)
    {
        var data = Array.Find(_tokenItemData, i => i.type == type);
        if (data == null) return _tokenIconFallback;
        return data.icon;
    }

    /// <summary>
    /// Builds a 1x1 sprite from Unity's white texture with a centered pivot.
    /// </summary>
    private Sprite NullSprite() => Sprite.Create(Texture2D.whiteTexture,
        new Rect(0, 0, 1, 1), Vector2.one * 0.5f);

    [Serializable]
    private class ItemData
    {
        [SerializeField] internal string[] aliases;
        [SerializeField] internal Sprite icon;
    }
    
    [Serializable]
    private class KindQuantity
    {
        [SerializeField] internal string  kind;
        [SerializeField] internal bool    ignoreRanges;
        [SerializeField] internal Sprite  icon;
        [SerializeField] internal Range[] ranges;

        [Serializable]
        internal class Range
        {
            /// <summary>
            /// x is the exclusive lower bound and y the inclusive upper bound on quantity, as
            /// GetKindIcon reads them.
            /// </summary>
            [SerializeField] internal Vector2Int range;
            [SerializeField] internal Sprite     icon;
        }
    }
    
    [Serializable]
    private class AvatarItemData
    {
        [SerializeField] internal int friendlyId;
        [SerializeField] internal Sprite     icon;
    }
    
    [Serializable]
    private class AvatarItemCategoryData
    {
        [SerializeField] internal DollParts dollPart;
        [SerializeField] internal Sprite     icon;
    }

    [Serializable]
    private class TokenItemData
    {
        [SerializeField] internal TokenRecord.Type type;
        [SerializeField] internal Sprite           icon;
    }
}
