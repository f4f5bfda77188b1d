/*
 * Answers emoji, sticker and emote lookups by Emote, numeric id or server name over this asset's
 * entries. Id lookups fall back to GetDefaultObject, and name lookups log an error and return the
 * first entry. Guestbook lookups use a cached list that drops null and EmoteData entries. A lazily
 * built alias map keyed by ServerName sits on top of that list.
 */
using System.Collections.Generic;
using System.Linq;
using EvviNex;
using UnityEngine;
using Object = UnityEngine.Object;

#pragma warning disable 0649

[CreateAssetMenu(fileName = "EmojiDataCollection", menuName = "UGenData/Collections/EmojiDataCollection", order = 1)]
public class EmojiDataCollection : UGenBaseDataCollectionObject<EmojiData, Emote>
{
    public EmojiData HappyEmojiData => GetData(Emote.happy);
    public EmojiData HappyTongueEmojiData => GetData(Emote.happyTongue);
    public EmojiData HeartEmojiData => GetData(Emote.heart);
    public EmojiData SadEmojiData => GetData(Emote.sad);

    public EmojiData BearEmojiData => GetData(Emote.bear);
    public EmojiData BeeEmojiData => GetData(Emote.bee);

    private EmojiData[] cachedEmojiDataCollection;
    private EmoteData[] cachedEmoteDataCollection;
    private EmojiData[] cachedGuestbookCollection;

    private Dictionary<string, EmojiData> emojiAliasMap;

    public Sprite GetSprite(Emote type)
    {
        return GetData(type).IconSprite;
    }

    public Sprite GetSprite(int typeId)
    {
        return GetData(typeId).IconSprite;
    }

    public string GetChatText(int typeId)
    {
        return GetData(typeId).ChatText;
    }

    public string GetChatText(Emote type)
    {
        return GetData(type).ChatText;
    }

    public EmojiData GetEmojiData(int typeId)
    {
        // Takes the first entry that GetDataPredicate accepts for typeId; a null result falls back
        // to the default object for that id.
        EmojiData data = GetEmojiCollection().Where(d => GetDataPredicate(d, typeId)).FirstElement();
        return data != null ? data : GetDefaultObject(typeId);
    }

    public EmojiData GetEmojiData(Emote type)
    {
        return GetEmojiData((int)type);
    }

    public EmojiData GetEmojiData(string serverName)
    {
        // Server names are compared case-sensitively with Equals. An unknown name logs an error
        // and returns the first emoji, so the collection must not be empty.
        EmojiData data = GetEmojiCollection().Where(d => d.ServerName.Equals(serverName)).FirstElement();
        if (data == null)
        {
            Debug.LogError("Could not find emoji/emote with name <" + serverName + ">");
            return GetEmojiCollection()[0];
        }
        else
        {
            return data;
        }
    }

    public EmojiData GetGuestbookEmojiData(int typeId)
    {
        EmojiData data = GetEmojiAndStickerCollection().Where(d => GetDataPredicate(d, typeId)).FirstElement();
        return data != null ? data : GetDefaultObject(typeId);
    }

    public EmojiData GetGuestbookEmojiData(Emote type)
    {
        return GetGuestbookEmojiData((int)type);
    }

    /// <summary>
    /// The alias map is built on first use, and an unknown alias returns null rather than a
    /// fallback.
    /// </summary>
    public EmojiData GetGuestbookEmojiData(string alias)
    {
        if(emojiAliasMap == null)
        {
            PopulateAliasMap();
        }

        if (!emojiAliasMap.ContainsKey(alias))
        {
            return null;
        }

        return emojiAliasMap[alias];
    }

    public EmoteData GetEmoteData(int typeId)
    {
        EmoteData data = GetEmoteCollection().Where(d => GetDataPredicate(d, typeId)).FirstElement();
        // The default object is cast with as, so it comes back null when it is not an EmoteData.
        return data != null ? data : GetDefaultObject(typeId) as EmoteData;
    }

    public EmojiData GetEmoteData(Emote type)
    {
        return GetEmoteData((int)type);
    }

    public EmoteData GetEmoteData(string serverName)
    {
        EmoteData data = GetEmoteCollection().Where(d => d.ServerName.Equals(serverName)).FirstElement();
        if (data == null)
        {
            Debug.LogError("Could not find emoji/emote with name <" + serverName + ">");
            return GetEmoteCollection()[0];
        }
        else
        {
            return data;
        }
    }

    public EmojiData[] GetEmojiCollection()
    {
        return GetDerivedCollection<EmojiData>();
    }

    /// <summary>
    /// Gives one result per name, in the given order, with unknown names replaced by the first
    /// emoji, so the output length equals the input length.
    /// </summary>
    public EmojiData[] GetEmojiCollection(string[] serverNames)
    {
        List<EmojiData> personaEmojiList = new List<EmojiData>();
        for (int i = 0; i < serverNames.Length; i++)
        {
            personaEmojiList.Add(GetEmojiData(serverNames[i]));
        }
        return personaEmojiList.ToArray();
    }

    public EmoteData[] GetEmoteCollection()
    {
        // The cache is refilled whenever IsGreaterThanZero() is false for it. Once filled it is
        // kept, so later changes to the entries are not picked up.
        if (!cachedEmoteDataCollection.IsGreaterThanZero())
        {
            cachedEmoteDataCollection = GetDerivedCollection<EmoteData>();
        }

        return cachedEmoteDataCollection;
    }

    public EmoteData[] GetEmoteCollection(string[] serverNames)
    {
        List<EmoteData> personaEmoteList = new List<EmoteData>();
        for (int i = 0; i < serverNames.Length; i++)
        {
            personaEmoteList.Add(GetEmoteData(serverNames[i]));
        }
        return personaEmoteList.ToArray();
    }

    public EmojiData[] GetEmojiAndStickerCollection()
    {
        if (!cachedGuestbookCollection.IsGreaterThanZero())
        {
            List<EmojiData> allEmojiList = new List<EmojiData>(collection);
            List<EmojiData> preFilteredGuestbookList = new List<EmojiData>();

            for (int i = 0; i < allEmojiList.Count; i++)
            {
                if (allEmojiList[i] == null)
                    continue;

                // The exact type is compared, so StickerData and plain EmojiData stay while
                // EmoteData is dropped.
                if (allEmojiList[i].GetType() == typeof(EmoteData))
                    continue;


                preFilteredGuestbookList.Add(allEmojiList[i]);
            }

            cachedGuestbookCollection = preFilteredGuestbookList.ToArray();
        }

        return cachedGuestbookCollection;
    }

    private void PopulateAliasMap()
    {
        // This is called for its side effect of filling cachedGuestbookCollection, which the loop
        // below reads.
        GetEmojiAndStickerCollection();

        emojiAliasMap = new Dictionary<string, EmojiData>();

        for(int i = 0; i < cachedGuestbookCollection.Length; i++)
        {
            EmojiData emojiData = cachedGuestbookCollection[i];
            if (emojiData.GetType() == typeof(EmoteData))
                continue;

            // With duplicate server names, the first entry keeps the key and later ones are logged
            // and skipped.
            if (emojiAliasMap.ContainsKey(emojiData.ServerName))
            {
                Debug.LogError("Emoji data collection contains item with duplicate server name/key: '" + emojiData.ServerName + "'");
                continue;
            }

            emojiAliasMap.Add(emojiData.ServerName, emojiData);
        }
    }
}
