/*
 * Holds lists of emoji and emote ids and tests whether an id is among them.
 */
using System;

[Serializable]
public class EmojiRecord
{
    public string[] emojis;
    public string[] emotes;

    public bool ContainsEmoji(string id)
    {
        // A null or empty list answers false before UGen.Contains is called.
        if (emojis == null || emojis.Length == 0) return false;
        return UGen.Contains(emojis, id);
    }

    public bool ContainsEmote(string id)
    {
        if (emotes == null || emotes.Length == 0) return false;
        return UGen.Contains(emotes, id);
    }
}
