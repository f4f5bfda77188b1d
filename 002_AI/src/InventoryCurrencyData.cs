/*
 * Holds one inventory currency's editor-set values: display sizes, colors, sprites, slot styling
 * and token data. The collection asset and CurrencyRecord read these fields, and the entry's type
 * alone decides which kind of currency it is.
 */
using EvviNex;
using Sirenix.OdinInspector;
using UnityEngine;

[CreateAssetMenu(menuName = "BellaRenData/Objects/InventoryCurrencyData", fileName = "InventoryCurrencyData", order = 10)]
[System.Serializable]
public class InventoryCurrencyData : UGenBaseScriptableObject<InventoryCurrencyType>
{
    public int PriorityOrder;
    
    [PropertySpace(16)]
    public int FragmentMax;

    public float PrimaryImageSize = 170;
    public float QuantityTextMinSize = 18;
    
    [PropertySpace(16)]
    public Color PrimaryColor = Color.white;
    public Color SecondaryColor = Color.white;
    
    [PropertySpace(16)]
    [InlineEditor(InlineEditorObjectFieldModes.Boxed, DrawPreview = true, DrawGUI = false, DrawHeader = false, Expanded = true, PreviewWidth = 128, PreviewHeight = 128)]
    public Sprite PrimarySprite;

    [InlineEditor(InlineEditorObjectFieldModes.Boxed, DrawPreview = true, DrawGUI = false, DrawHeader = false, Expanded = true, PreviewWidth = 128, PreviewHeight = 128)]
    public Sprite SecondarySprite;
    
    [PropertySpace(16)]
    public InventorySlotData SlotData;
    public InventorySlotColorData SlotColorData;

    public TokenData TokenData;

    public int CurrencyTypeIndex => Id;
    /// <summary>
    /// The kinds never overlap: Crystals and Credits are currencies, GoldenShards is a fragment,
    /// any other type except None is a token, and None is none of the three.
    /// </summary>
    public bool IsCurrency => Type.IsEqualToOneOfThese(InventoryCurrencyType.Crystals, InventoryCurrencyType.Credits);
    public bool IsToken => Type.IsNotEqualToOneOfThese(InventoryCurrencyType.Crystals, InventoryCurrencyType.Credits, InventoryCurrencyType.GoldenShards,
        InventoryCurrencyType.None);
    public bool IsTokenFragment => Type.IsEqualToOneOfThese(InventoryCurrencyType.GoldenShards);

    public InventoryCurrencyData(string debug, InventoryCurrencyType defaultType) : base(debug, defaultType)
    {
    }
}
