/*
 * Localized text for a purchasable item. The serialized title, desc and desc2 strings are hidden
 * in the Inspector and shown instead as the read-only Label, Description and Description2
 * properties.
 */
using System;
using Newtonsoft.Json;
using Sirenix.OdinInspector;
using UnityEngine;
using Sirenix.Serialization;

[Serializable]
public class SkuContent : ILocalContent
{
    [ShowInInspector, LabelWidth(100)]
    [OdinSerialize]
    public string Label => title;

    [ShowInInspector, LabelWidth(100)]
    [OdinSerialize]
    public string Description => desc;
    
    [ShowInInspector, LabelWidth(100)]
    [OdinSerialize]
    public string Description2 => desc2;
    
    [HideInInspector]
    [OdinSerialize]
    public string title;

    [HideInInspector]
    [OdinSerialize]
    public string desc;

    [HideInInspector]
    [OdinSerialize]
    public string desc2;
}
