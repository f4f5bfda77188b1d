/*
 * Holds the category names a trait group requires and those it accepts optionally.
 */
using System;
using Sirenix.Serialization;
using Sirenix.OdinInspector;

[Serializable]
public class TraitGroupCategoryRecord {
    [OdinSerialize, ReadOnly] public string[] required;
    [OdinSerialize, ReadOnly] public string[] optional;
}
