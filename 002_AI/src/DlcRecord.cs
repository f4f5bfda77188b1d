/*
 * Holds the localized title and description of downloadable content and shows them read-only in
 * the inspector, plus a plain record pairing a content id with its sku and key.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using System;
using Sirenix.Serialization;

[Serializable]
public class DlcContent : ILocalContent
{
    [OdinSerialize, HideInInspector] string title;
    [OdinSerialize, HideInInspector] string desc;

    [ShowInInspector, OdinSerialize, LabelWidth(100)]
    public string Label { get { return title; } }

    [ShowInInspector, OdinSerialize, LabelWidth(100)]
    public string Description { get { return desc; } }
}

public class DlcRecord
{
    public int id;
    public int sku;
    public string key;
}
