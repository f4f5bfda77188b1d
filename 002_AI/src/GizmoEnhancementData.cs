/*
 * Serializable display data for one enhancement type (text, sort priority, tint colour and icon),
 * looked up by GizmoDataCollection.GetEnhancement.
 */
using System;
using EvviNex;
using UnityEngine;
using Sirenix.OdinInspector;

[Serializable]
public class GizmoEnhancementData
{
    [PropertySpace(16)]
    public GizmoEnhancementType EnhancementType;
    public string EnhancementText;
    public int OrderPriority;
    public Color EnhancementColor = ColorEx.HexToColor("FF8000FF");

    [PreviewField(Alignment = ObjectFieldAlignment.Right, Height = 64)]
    public Sprite EnhancementIcon;
}
