/*
 * Serializable metadata used by trait and trait group records: category, friendly id and sort
 * order.
 */
using System;
using Sirenix.Serialization;
using Sirenix.OdinInspector;

[Serializable]
public class TraitMetadata {
    [OdinSerialize, ReadOnly] public string category;
    [OdinSerialize, ReadOnly] public int friendly_id;
    [OdinSerialize, ReadOnly] public float sort_order;
}
