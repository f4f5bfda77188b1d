/*
 * Serializable definition of one gizmo stat with base and maximum values.
 */
using System;

[Serializable]
public class GizmoStatData 
{
    public GizmoStatType StatType;
    public float MaxStatValue;
    public float BaseStatValue;
    public int OrderPriority;
    public string StatTextName = "";
}
