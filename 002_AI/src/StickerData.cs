/*
 * EmojiData subtype with no added fields, kept in the guestbook list because it is not EmoteData.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "StickerData", menuName = "UGenData/Objects/StickerData", order = 2)]
public class StickerData : EmojiData
{
    public StickerData(string debug, Emote defaultType) : base(debug, defaultType)
    {
    }
}
