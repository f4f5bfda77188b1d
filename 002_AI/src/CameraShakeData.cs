using System;
using Sirenix;
using Sirenix.Serialization;
using UnityEngine;

using Sirenix.OdinInspector;

[Serializable]
[CreateAssetMenu(fileName = "CameraShakeData", menuName = "UGenData/Other/CameraShakeData", order = 1)]
public class CameraShakeData : ScriptableObject
{
    /// <summary>
    /// Scale and progress are not serialized, so they reset to their defaults when the asset loads.
    /// They hold runtime state while a shake plays.
    /// </summary>
    internal float scale;

    /// <summary>
    /// How long the CameraShake will shake for, in seconds
    /// </summary>
    [SerializeField] internal float duration;

    /// <summary>
    /// Indicates how far through the shake the camera is
    /// 0 equals no shake (at the start of the shake)
    /// 1 equals full shake (at the end of the shake)
    /// 
    /// Uses this to determines how much shake should be applied to the camera according to this value
    /// </summary>
    internal float progress = 0;

    /// <summary>
    /// How much the CameraShake will effect the camera's x axis
    /// </summary>
    [SerializeField]
    internal Vector2 xRange = Vector2.zero;

    /// <summary>
    /// How much the CameraShake will effect the camera's y axis
    /// </summary>
    [SerializeField]
    internal Vector2 yRange = Vector2.zero;

    /// <summary>
    /// How much the CameraShake will effect the camera's z axis
    /// </summary>
    [SerializeField]
    internal Vector2 zRange = Vector2.zero;

    /// <summary>
    /// How much the CameraShake will effect the camera's field of view
    /// </summary>
    [SerializeField]
    internal Vector2 fieldOfViewRange = Vector2.zero;

    /// <summary>
    /// How much the CameraShake will effect the HUD's position horizontally
    /// </summary>
    [SerializeField]
    internal Vector2 hudXRange = Vector2.zero;

    /// <summary>
    /// How much the CameraShake will effect the HUD's position vertically
    /// </summary>
    [SerializeField]
    internal Vector2 hudYRange = Vector2.zero;

    /// <summary>
    /// This animation curve determines the intensity at which this camera shake is applied
    /// The X axis represents duration and the Y axis represents the intensity at which it is applied based off how far through its duration
    /// we currently are
    /// </summary>
    [SerializeField]
    internal AnimationCurve intensityOverDuration;
}
