using System;
using UnityEngine;

/// <summary>
/// Shared dynamics of a Stimuli animation: curves over the 0-1 progress for scale, rotation and
/// alpha, and a colour gradient. Progress is shared by every animation that uses this asset.
/// </summary>
[CreateAssetMenu(menuName = "EvviNex/Stimuli Data")]
public sealed class StimuliData : ScriptableObject
{
    public float duration = 1f;
    public bool loop;

    public bool useScale;
    public AnimationCurve scale;
    public bool useRotation;
    [Tooltip("Degrees about z")]
    public AnimationCurve rotation;
    public bool useAlpha;
    public AnimationCurve alpha;
    public bool useColor;
    public Gradient color;

    [NonSerialized] internal float progress;
    [NonSerialized] internal bool progressed;

    internal void Step(Stimuli stimuli, float t)
    {
        if (stimuli.rectTransform != null)
        {
            if (useScale)
                stimuli.rectTransform.localScale = Vector3.one * scale.Evaluate(t);
            if (useRotation)
                stimuli.rectTransform.localEulerAngles = new Vector3(0f, 0f, rotation.Evaluate(t));
        }
        if (useAlpha && stimuli.canvasGroup != null)
            stimuli.canvasGroup.alpha = alpha.Evaluate(t);
        if (useColor && stimuli.graphic != null)
            stimuli.graphic.color = color.Evaluate(t);
    }
}
