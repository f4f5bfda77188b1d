/*
 * Asset collection of TokenData keyed by TokenRecord.Type. Named properties fetch the entry for
 * each known type, and each getter pair reads one field by enum or by integer id, all through the
 * base GetData.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "TokenDataCollection", menuName = "UGenData/Collections/TokenDataCollection", order = 3)]
public class TokenDataCollection : UGenBaseDataCollectionObject<TokenData, TokenRecord.Type>
{
    public TokenData goldTokenData => GetData(TokenRecord.Type.gold);
    public TokenData silverTokenData => GetData(TokenRecord.Type.silver);
    public TokenData bronzeTokenData => GetData(TokenRecord.Type.bronze);
    public TokenData treasureTokenData => GetData(TokenRecord.Type.treasure);
    public TokenData basicTokenData => GetData(TokenRecord.Type.basic);
    /// <summary>
    /// This is the entry for type none, which TokenButton and TokenImage treat as the unfilled
    /// state.
    /// </summary>
    public TokenData emptyTokenData => GetData(TokenRecord.Type.none);

    public Color GetPrimaryColor(TokenRecord.Type type) => GetData(type).PrimaryColor;
    /// <summary>
    /// The int overloads take a type id, which matches TokenUIElement.CurrentTokenID as it exposes
    /// currentTokenData.Id.
    /// </summary>
    public Color GetPrimaryColor(int typeId) => GetData(typeId).PrimaryColor;

    public Color GetSecondaryColor(TokenRecord.Type type) => GetData(type).SecondaryColor;
    public Color GetSecondaryColor(int typeId) => GetData(typeId).SecondaryColor;

    public Color GetFillColor(TokenRecord.Type type) => GetData(type).FillColor;
    public Color GetFillColor(int typeId) => GetData(typeId).FillColor;

    public Color GetCapsuleColor(TokenRecord.Type type) => GetData(type).CapsuleColor;
    public Color GetCapsuleColor(int typeId) => GetData(typeId).CapsuleColor;

    public Sprite GetTokenSprite(TokenRecord.Type type) => GetData(type).TokenSprite;
    public Sprite GetTokenSprite(int typeId) => GetData(typeId).TokenSprite;
}
