/*
 * Maps a HUD edge effect kind to an inspector-configured color and starts a color vignette on the
 * tonemapper with that color. Show is the only entry point. Each of the three handled kinds passes
 * the same second argument, and any other enum value falls through the switch and does nothing.
 */
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;

internal sealed class HUDEdgeEffectManager : SingleMonoBehaviour<HUDEdgeEffectManager>
{
    [SerializeField] private Colors _edgeColors;
    [System.Serializable]
    private class Colors
    {
        [SerializeField] internal Color damageColor;
        [SerializeField] internal Color poisonDamageColor;
        [SerializeField] internal Color crossGoalColor;
    }

    private const float duration = 0.5f;

    protected override void Awake()
    {
        base.Awake();
    }

    internal void Show(HUDEdgeEffect edgeEffect)
    {
        switch (edgeEffect)
        {
            case HUDEdgeEffect.Damage:
                // 1.5 × 0.33333333 evaluates to roughly 0.5.
                DeluxeTonemapper.instance.StartColorVignette(_edgeColors.damageColor, 1.5f * 0.33333333f);
                break;
            case HUDEdgeEffect.Poison:
                DeluxeTonemapper.instance.StartColorVignette(_edgeColors.poisonDamageColor, 1.5f * 0.33333333f);
                break;
            case HUDEdgeEffect.CrossGoal:
                DeluxeTonemapper.instance.StartColorVignette(_edgeColors.crossGoalColor, 1.5f * 0.33333333f);
                break;
        }
    }
}
