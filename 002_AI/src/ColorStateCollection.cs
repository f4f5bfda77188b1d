/*
 * An abstract Odin-serialized component that keeps colours keyed by enum state, so each TEnum can
 * carry its own colour list, list of pairs and dictionary editable in the inspector.
 */
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The constraint limits TEnum to value types implementing the comparison, formatting and
/// conversion interfaces that enums implement.
/// </summary>
public abstract class ColorStateCollection<TEnum> : SerializedMonoBehaviour where TEnum : struct, System.IComparable, System.IFormattable, System.IConvertible
{
    /// <summary>
    /// OnValueChanged makes the inspector call OnColorStateChangedInInspector whenever this field
    /// is edited there.
    /// </summary>
    [SerializeField, OnValueChanged(nameof(OnColorStateChangedInInspector))] public TEnum defaultState;

    private void OnColorStateChangedInInspector()
    {
        if(colorStates != null)
        {
            int count = colorStates.Count;
        }
    }
    [OdinSerialize] public List<ColorState<TEnum>> colorStates = new List<ColorState<TEnum>>();
    [SerializeField] public List<TEnum> test = new List<TEnum>();

    [OdinSerialize, CustomValueDrawer("MyStaticCustomDrawerStatic")] 
    public List<KeyValuePair<TEnum, Color>> test3 = new List<KeyValuePair<TEnum, Color>>();

    /// <summary>
    /// Unity's own serializer cannot store a Dictionary, so this field depends on OdinSerialize to
    /// persist.
    /// </summary>
    [OdinSerialize] public Dictionary<TEnum, Color> colorStatesD = new Dictionary<TEnum, Color>();
}
