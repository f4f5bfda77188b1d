/*
 * Localized gadget text whose name, desc and stats fields are serialized but hidden in the
 * inspector, then shown read-only through Label, Description and StatNameArray at a label width of
 * 100.
 */
using System;
using UnityEngine;
using Sirenix.OdinInspector;
using Sirenix.Serialization;

[Serializable]
public class GadgetsContent: ILocalContent
{
    [OdinSerialize, HideInInspector]
    public string name;

    [OdinSerialize, HideInInspector]
    public string desc;

    [OdinSerialize, HideInInspector]
    public string[] stats;

    [OdinSerialize, ShowInInspector, LabelWidth(100)]
    public string Label => name;

    [OdinSerialize, ShowInInspector, LabelWidth(100)]
    public string Description => desc;

    [OdinSerialize, ShowInInspector, LabelWidth(100)]
    public string[] StatNameArray => stats;
}
