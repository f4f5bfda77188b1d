/*
 * ScriptableObject asset holding an inspector-edited array of EmojiData, created from the asset
 * menu.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Emoji Active Collection")]
public class EmojiActiveCollection : ScriptableObject
{
    public EmojiData[] emojiCollection;
}
