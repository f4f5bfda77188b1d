using System;
using UnityEngine;

/// <summary>Which parts of a RectTransform a RectTransformState applies.</summary>
[Flags]
public enum RectTransformProperties
{
    None = 0,
    AnchoredPosition = 1 << 0,
    AnchorMin = 1 << 1,
    AnchorMax = 1 << 2,
    OffsetMin = 1 << 3,
    OffsetMax = 1 << 4,
    Pivot = 1 << 5,
    Rotation = 1 << 6,
    Scale = 1 << 7,
}

/// <summary>A saved RectTransform layout that can be put back, in whole or in part.</summary>
[Serializable]
public struct RectTransformState
{
    public Vector2 anchoredPosition, anchorMin, anchorMax, offsetMin, offsetMax, pivot;
    public Quaternion rotation;
    public Vector3 scale;

    public RectTransformState(RectTransform rt)
    {
        anchoredPosition = rt.anchoredPosition;
        anchorMin = rt.anchorMin;
        anchorMax = rt.anchorMax;
        offsetMin = rt.offsetMin;
        offsetMax = rt.offsetMax;
        pivot = rt.pivot;
        rotation = rt.localRotation;
        scale = rt.localScale;
    }

    /// <summary>Anchors and pivot go first so the offsets and position land where they were saved.</summary>
    public void Apply(RectTransform rt, RectTransformProperties props)
    {
        if ((props & RectTransformProperties.AnchorMin) != 0) rt.anchorMin = anchorMin;
        if ((props & RectTransformProperties.AnchorMax) != 0) rt.anchorMax = anchorMax;
        if ((props & RectTransformProperties.Pivot) != 0) rt.pivot = pivot;
        if ((props & RectTransformProperties.OffsetMin) != 0) rt.offsetMin = offsetMin;
        if ((props & RectTransformProperties.OffsetMax) != 0) rt.offsetMax = offsetMax;
        if ((props & RectTransformProperties.AnchoredPosition) != 0) rt.anchoredPosition = anchoredPosition;
        if ((props & RectTransformProperties.Rotation) != 0) rt.localRotation = rotation;
        if ((props & RectTransformProperties.Scale) != 0) rt.localScale = scale;
    }
}
