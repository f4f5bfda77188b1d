/*
 * Converts an avatar outfit between its field form and a fixed byte layout, and links it to trait
 * set data from the catalog managers. PackData writes a 58-byte array, using defaults when there
 * is no outfit or no item ids. The byte-array constructor reads either that layout or a shorter
 * 47-byte one, where alt flags sit in the item high bytes. Set membership is worked out from the
 * item ids when asked for. RefreshTraitGroup must run before TraitGroup or RoleplaySetData reflect
 * the current items.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

using Daldatec.Catalog;
using EvviNex;

[Serializable]
public class AvatarOutfitData
{
    public int bodyType;
    /// <summary>
    /// One entry per body part, indexed 0 to partCount-1; PackData expects itemIDs, altIDs and both
    /// dye arrays to hold at least partCount values.
    /// </summary>
    public int[] itemIDs;
    public int[] altIDs;
    public int[] primaryDyeIDs;
    public int[] teamDyeIDs;
    public int skinColorId;
    public int hairDyeId;

    /// <summary>
    /// Byte layout: body type at 0, two bytes per part item id from 1, one byte per part for
    /// primary dye and then team dye, then skin and hair, then one alt byte per part.
    /// </summary>
    public const int partCount = 11;
    public const int bodyTypeOffset = 0;
    public const int itemOffset = 1;
    public const int primaryDyeOffset = itemOffset + (partCount * 2); // 23
    public const int teamDyeOffset = primaryDyeOffset + partCount;
    public const int skinColorOffset = teamDyeOffset + partCount; // 34+11 45
    public const int hairDyeOffset = skinColorOffset + 1; // 45+1 46
    public const int altItemOffset = hairDyeOffset + 1; // 46+1 47

    public const int byteCount = altItemOffset + partCount; // 58

    /// <summary>
    /// Part index whose team dye GetTorsoTeamColor reads.
    /// </summary>
    public const int torsoId = 10;

    public const int torsoTeamDyeId = teamDyeOffset + torsoId; // 44

    [JsonIgnore] public TraitGroupRecord TraitGroup;
    /// <summary>
    /// Resolved from itemIDs on every read, so it follows edits to the array.
    /// </summary>
    [JsonIgnore] public AvatarItemLookupData[] AvatarItems { get => AvatarItemManager.GetItems(itemIDs); }

    [JsonIgnore]
    public RoleplaySetData RoleplaySetData
    {
        get
        {
            // Null until RefreshTraitGroup has cached a complete set.
            return TraitGroup?.RoleplaySetData;
        }
    }

    public static Color GetTorsoTeamColor(byte[] data)
    {
        // An array of 44 bytes or fewer has no team dye for part 10, so white is returned instead
        // of reading out of range.
        if (data.IsNullOrEmpty() || data.Length <= torsoTeamDyeId) return Color.white;

        return DyeItemManager.GetItem(data[torsoTeamDyeId]).color;
    }

    public AvatarOutfitData()
    {
    }

    public static byte[] PackData(AvatarOutfitData outfit)
    {
        // A null outfit, or one with no item ids, packs as a default outfit instead of failing.
        if (outfit == null || (outfit.itemIDs.IsNullOrEmpty()))
        {
            outfit = new AvatarOutfitData();
            outfit.SetDefaults();
        }

        return outfit.PackData();
    }

    public static byte GetBodyType(byte[] preset)
    {
        // Assumes a non-empty array; byte 0 holds the body type in both packed layouts.
        return preset[bodyTypeOffset];
    }

    public byte[] PackData()
    {
        // Always the full 58-byte layout, so alt state is written twice: as a flag bit and as full
        // alt bytes.
        byte[] packed = new byte[byteCount];

        packed[bodyTypeOffset] = (byte)bodyType;
        for (int i = 0; i < partCount; i++)
        {
            // 2 byte (16bit) item index
            int itemID = itemIDs[i];
            // Item ids are split low byte first; only 15 bits fit because the top bit of the high
            // byte carries the alt flag. Example: id 300 with alt 2 gives low 44 and high 0x81.
            packed[itemOffset + (i * 2)] = (byte)(itemID); //low byte
            packed[itemOffset + (i * 2) + 1] = (byte)((itemID >> 8) | (altIDs[i] > 0 ? 0x80 : 0)); //high byte and alt bit


            // Casting to byte keeps only the low 8 bits, so dye, skin and hair ids must fit in
            // 0..255.
            packed[primaryDyeOffset + i] = (byte)primaryDyeIDs[i];
            packed[teamDyeOffset + i] = (byte)teamDyeIDs[i];
        }
        packed[skinColorOffset] = (byte)skinColorId;
        packed[hairDyeOffset] = (byte)hairDyeId;
        for (int j = 0; j < partCount; j++)
        {
            // A 58-byte reader uses these full alt values; the flag bit only records whether alt
            // is above zero.
            packed[altItemOffset + j] = (byte)altIDs[j];
        }

        return packed;
    }

    public AvatarOutfitData(Photon.Realtime.Player player, byte[] packed)
    {
        // On null input every field keeps its default and the id arrays stay null; the log is
        // written only when a player is given.
        if (packed == null)
        {
            if (player != null)
            {
                Debug.LogError("AvatarOutfitData <PACKED IS NULL> -- player: " + player.NickName + ", player id: " + player.GetUGID() + ", photon id: " + player.UserId);
            }
            return;
        }

        // An array of exactly 47 bytes is the short layout with no alt bytes, so its alt values
        // come from the flag bits.
        bool altBitsCompliant = packed.Length == altItemOffset;

        // Rejects anything under 47 bytes and any length from 48 to 57, because the alt bytes
        // would run past the end; the fields then keep their defaults.
        if (packed.Length < altItemOffset || (!altBitsCompliant && packed.Length < byteCount))
        {
            Debug.LogError("AvatarOutfitData <PACKED IS TOO SHORT> -- length: " + packed.Length);
            return;
        }

        bodyType = packed[bodyTypeOffset];

        itemIDs = new int[partCount];
        primaryDyeIDs = new int[partCount];
        altIDs = new int[partCount];
        teamDyeIDs = new int[partCount];

        for (int i = 0; i < partCount; i++)
        {
            var itemLow = packed[itemOffset + (i * 2)];
            var itemHigh = packed[itemOffset + (i * 2) + 1];
            // Masking with 0x7F drops the alt flag before the id is rebuilt: high 0x81 and low 44
            // give 44 + (1 << 8) = 300.
            itemIDs[i] = itemLow + ((itemHigh & 0x7F) << 8);

            if (altBitsCompliant)
            {
                // The short layout only records whether alt is set, so any non-zero alt comes back
                // as 1.
                altIDs[i] = (itemHigh & 0x80) == 0 ? 0 : 1;
            }
            else
            {
                // The full layout keeps the stored alt byte, which may be above 1.
                var alt = packed[altItemOffset + i];
                altIDs[i] = alt;
            }

            primaryDyeIDs[i] = packed[primaryDyeOffset + i];
            teamDyeIDs[i] = packed[teamDyeOffset + i];
        }

        skinColorId = packed[skinColorOffset];
        hairDyeId = packed[hairDyeOffset];
    }

    public void SetDefaults()
    {
        itemIDs = AvatarItemLookupData.GetDefaultIDs();
        altIDs = AvatarItemLookupData.GetDefaultAlts();
        primaryDyeIDs = AvatarItemLookupData.GetDefaultPrimaryDyeIds(itemIDs);
        teamDyeIDs = AvatarItemLookupData.GetDefaultTeamDyeIds(itemIDs);
        skinColorId = DyeItemData.GetDefaultSkinId();
        hairDyeId = DyeItemData.GetDefaultHairId();
        // Body type becomes 0, the value of bodyTypeOffset.
        bodyType = bodyTypeOffset;
    }

    public void RefreshTraitGroup()
    {
        // Caches the complete set found for the current items; call again after changing itemIDs.
        TraitGroup = GetCompleteSet();
    }

    public List<AvatarItemLookupData> GetSetItems(TraitGroupRecord groupRecord)
    {
        List<AvatarItemLookupData> result = new List<AvatarItemLookupData>();

        var items = AvatarItems;
        for (int i = 0; i < items.Length; i++)
        {
            // Keeps only items whose group equals the record's id.
            if (items[i].Group.Equals(groupRecord.id))
            {
                result.Add(items[i]);
            }
        }

        return result;
    }

    public bool HasCompleteSet(TraitGroupRecord groupRecord)
    {
        return groupRecord.IsSetComplete(AvatarItemManager.GetItemsAsList(itemIDs));
    }

    public TraitGroupRecord GetCompleteSet()
    {
        return AvatarItemManager.FindCompleteSet(AvatarItemManager.GetItemsAsList(itemIDs));
    }

    /// <summary>
    /// Stores the passed arrays themselves, so later changes the caller makes to them show up here.
    /// </summary>
    public AvatarOutfitData(int body, int[] items, int[] alts, int[] primaryDyes, int[] teamDyes, int skin, int hair)
    {
        bodyType = body;
        itemIDs = items;
        altIDs = alts;
        primaryDyeIDs = primaryDyes;
        teamDyeIDs = teamDyes;
        skinColorId = skin;
        hairDyeId = hair;
    }
}

/// <summary>
/// Asset holding one list of build tool item metadata, created from the Build asset menu.
/// </summary>
[CreateAssetMenu(menuName = "Build/Block Default Palette")]
public class BlockDefaultPalette : ScriptableObject
{
    
    public List<BuildToolItemMetadata> metadataList;
}
