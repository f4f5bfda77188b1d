/*
 * Defines the serialized shape of a dye record: its id, localized text in a content matrix, colour
 * components, tags and metadata holding a friendly id. Every record field is read-only in the
 * inspector. DyeContent stores title and desc hidden and shows them through Label and Description.
 */
using Newtonsoft.Json;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System;
using UnityEngine;

[Serializable]
public class DyeContent : ILocalContent
{
    [OdinSerialize, HideInInspector] public string title;
    [OdinSerialize, HideInInspector] public string desc;

    [ShowInInspector, OdinSerialize, LabelWidth(100)]
    public string Label { get { return title; } }

    [ShowInInspector, OdinSerialize, LabelWidth(100)]
    public string Description { get { return desc; } }
}

[Serializable]
public class DyeMetadata
{
    [OdinSerialize, ReadOnly]
    public int friendly_id;
}

[Serializable]
public class DyeRecord
{
    [OdinSerialize, ReadOnly]
    public int id;

    [OdinSerialize, ReadOnly]
    public ContentMatrix<DyeContent> content;

    [OdinSerialize, ReadOnly]
    public float[] color;

    [OdinSerialize, ReadOnly]
    public string[] tags;

    [OdinSerialize, ReadOnly]
    public DyeMetadata meta;
}
