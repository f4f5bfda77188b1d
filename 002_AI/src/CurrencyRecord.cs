/*
 * Wraps one inventory currency's configured data so UI code can read its colors, sprites, sizes
 * and kind, and works out how much of it the player holds. Records are built lazily into a shared
 * array stored on InventoryManager, one for each configured entry that has a primary sprite, and
 * lookups by type search that array. Each record fetches its data from the DataCollectionManager
 * singleton.
 */
using System.Linq;
using EvviNex;
using UnityEngine;

[System.Serializable]
public class CurrencyRecord
{
    [UnityEngine.HideInInspector]
    public bool IsNewAlert = false;
    
    private InventoryCurrencyData CurrencyData;

    public static CurrencyRecord[] CurrencyRecordCache => GetCurrencyRecordCache();
    /// <summary>
    /// Falls back to None when no data was found for the type; the properties below read
    /// CurrencyData directly.
    /// </summary>
    public InventoryCurrencyType CurrencyType => CurrencyData?.Type ?? InventoryCurrencyType.None;
    public int CurrencyTypeIndex => (int)CurrencyType;
    public int FragmentMax => CurrencyData.FragmentMax;
    public float PrimaryImageSize => CurrencyData.PrimaryImageSize;
    public float QuantityTextMinSize => CurrencyData.QuantityTextMinSize;
    public bool IsCurrency => CurrencyData.IsCurrency;
    public bool IsToken => CurrencyData.IsToken;
    public bool IsTokenFragment => CurrencyData.IsTokenFragment;

	public Color PrimaryColor => CurrencyData.PrimaryColor;
	public Color SecondaryColor => CurrencyData.SecondaryColor;
	public Sprite PrimarySprite => CurrencyData.PrimarySprite;
    public Sprite SecondarySprite => CurrencyData.SecondarySprite;
    public InventorySlotData SlotData => CurrencyData.SlotData;
    public InventorySlotColorData SlotColorData => CurrencyData.SlotColorData;
    public TokenData TokenData => CurrencyData.TokenData;
    public static int CurrencyTypesCount => GetCurrencyTypesCount();
    
    /// <summary>
    /// Counts every configured entry, including those without a primary sprite, so it can exceed
    /// the cached array's length; 0 when the manager or its data is absent.
    /// </summary>
    private static int GetCurrencyTypesCount() => SingleMonoBehaviour<DataCollectionManager>.instance?.InventoryCurrencyData?.GetCollection()?.Length ?? 0;

    private static CurrencyRecord[] GetCurrencyRecordCache()
    {
        // The array is built once and then reused; if the manager or its data is absent, the chain
        // yields null, nothing is kept, and the next access tries again.
        if (InventoryManager.CurrencyRecordCache == null)
        {
            InventoryManager.CurrencyRecordCache = SingleMonoBehaviour<DataCollectionManager>.instance?.InventoryCurrencyData?.GetCollection()
                .Where(i => i.PrimarySprite != null)
                .Select(i => new CurrencyRecord(i.Type))
                .ToArray();
        }
        
        return InventoryManager.CurrencyRecordCache;
    }

    public CurrencyRecord(InventoryCurrencyType type)
    {
        CurrencyData = SingleMonoBehaviour<DataCollectionManager>.instance?.InventoryCurrencyData?.GetCurrencyData(type);
    }

    public static CurrencyRecord GetCurrencyByType(InventoryCurrencyType currencyType) => GetCurrencyByType((int)currencyType);

    public static CurrencyRecord GetCurrencyByType(int currencyType)
    {
        // Compares each cached record's (int)CurrencyType with the given int; types left out of
        // the cache for lacking a sprite are never found here.
        return CurrencyRecordCache.Where(c => c.CurrencyTypeIndex == currencyType).FirstElement();
    }

    public int GetQuantity()
    {
        if (CurrencyData == null){
            return 0;
        }

        // Credits reads the player's credits, and any other currency, which IsCurrency limits to
        // Crystals, reads crystals.
        if (CurrencyData.IsCurrency)
        {
            if (CurrencyType == InventoryCurrencyType.Credits)
                return LoginManager.player.credits;
            return LoginManager.player.crystals;
        }
        
        if (CurrencyData.IsToken)
            return TokenRecord.CountFromType(CurrencyData.CurrencyTypeIndex);
        
        // Every fragment type reports the treasure token's fragment count.
        if (CurrencyData.IsTokenFragment)
            return TokenRecord.FragmentCountFromType((int)TokenRecord.Type.treasure);
        
        return 0;
    }
}
