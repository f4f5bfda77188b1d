/*
 * Looks up emoji prefabs through the EmojiDataCollection held by DataCollectionManager, fetched
 * again on each access.
 */
using UnityEngine;

public static class Emoji
{
    internal static bool disabled = false;

    private static EmojiDataCollection collection => SingleMonoBehaviour<DataCollectionManager>.instance.EmojiData;

    public static GameObject GetPrefab(Emote e) => collection.GetEmojiData(e).Prefab;
}
