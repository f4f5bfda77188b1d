/*
 * Shared serializable pieces of gadget and trait replies: English-only content blocks, a gadget
 * text struct with hidden fields, and id-plus-content level entries that the gadget replies use
 * for rarities and tiers.
 */
using System;
using System.Collections.Generic;
using Sirenix.Serialization;
using UnityEngine;

[Serializable]
public class ContentResponse
{
    public Language en;

    [Serializable]
    public class Language
    {
        public string title;
        public string desc;
    }
}

[Serializable]
public class TraitContentResponse
{
    public Language en;

    [Serializable]
    public class Language
    {
        public string desc;
        public string label;
    }
}

[Serializable]
public struct GadgetContent: ILocalContent
{
    [OdinSerialize, HideInInspector]
    public string title;

    [OdinSerialize, HideInInspector]
    public string desc;

    public string Label => title;

    public string Description => desc;
}

[Serializable]
public struct GadgetLevelData
{
    public int id;
    public ContentResponse content;

    /// <summary>
    /// Reads content.en.title, so it throws NullReferenceException if content or en is null.
    /// </summary>
    public string defaultTitle => content.en.title;

    /// <summary>
    /// Pairs the id with that title, e.g. id 3 titled Rare gives (3, "Rare").
    /// </summary>
    public KeyValuePair<int, string> idTitlePair => new KeyValuePair<int, string>(id, defaultTitle);
}
