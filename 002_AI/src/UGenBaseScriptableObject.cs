/*
 * Base asset tagged with a TType value, usually an enum, and a display name; Id converts that
 * value to an int with Convert.ToInt32 on every read.
 */
using System;
using Sirenix.Serialization;
using Sirenix.OdinInspector;
using UnityEngine;

public class UGenBaseScriptableObject<TType> : SerializedScriptableObject
{
    [SerializeField] protected TType type;
    [SerializeField, LabelText("TextName")] protected string name = "No Name Assigned";

    public TType Type => type;
    public string TextName => name;

    [LabelText("Enum Int Id")]
    [ShowInInspector,ReadOnly]
    public int Id => GetIntFromEnumType();

    public UGenBaseScriptableObject(string debug, TType defaultType) {
        type = defaultType;
    }

    public int GetIntFromEnumType() {
        return Convert.ToInt32(Type);
    }

    public static TType GetEnumTypeFromInt(int value) {
        // Unboxing cast, which succeeds only when TType is int or an enum backed by int and
        // otherwise throws InvalidCastException.
        return (TType)(object)value;
    }

    public static int GetIntFromEnumType(TType typeValue) {
        return Convert.ToInt32(typeValue);
    }
}
