using System;
using UnityEngine;

/// <summary>One entry of a ColorStateCollection: the colour shown in a given state.</summary>
[Serializable]
public class ColorState<TEnum> where TEnum : struct, IComparable, IFormattable, IConvertible
{
    public TEnum state;
    public Color color = Color.white;
}
