/*
 * Localized title and description for a trait. They are exposed through the read-only Label and
 * Description properties, while the raw fields stay hidden in the Inspector.
 */
using System;
using Newtonsoft.Json;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

[Serializable]
public class TraitContent : ILocalContent
{
    [HideInInspector]
    [OdinSerialize]
    public string title;

    [HideInInspector]
    [OdinSerialize]
    public string desc;

    [ShowInInspector, LabelWidth(100)]
    [OdinSerialize]
    public string Label => title;

    [ShowInInspector, LabelWidth(100)]
    [OdinSerialize]
    public string Description => desc;
}
