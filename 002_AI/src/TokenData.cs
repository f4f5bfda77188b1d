/*
 * Asset holding one token type's display data: a priority value, four colors, an inventory slot
 * color entry and a sprite, keyed by TokenRecord.Type through the base class.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "TokenData", menuName = "UGenData/Objects/TokenData", order = 3)]
public class TokenData : UGenBaseScriptableObject<TokenRecord.Type>
{
    public int PriorityOrder;
    public Color PrimaryColor;
    public Color SecondaryColor;
    public Color FillColor;
    public Color CapsuleColor;
    public InventorySlotColorData InventorySlotColor;
    public Sprite TokenSprite;

    public TokenData(string debug, TokenRecord.Type defaultType) : base(debug, defaultType)
    {
        // The constructor clears the name, sets all four colors to black with alpha 0, and leaves
        // the sprite null.
        name = "";
        var transparentColor = Color.black;
        transparentColor.a = 0;
        PrimaryColor = transparentColor;
        SecondaryColor = transparentColor;
        FillColor = transparentColor;
        CapsuleColor = transparentColor;
        TokenSprite = null;
    }
}
