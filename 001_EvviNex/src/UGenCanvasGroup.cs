/*
 * Ties a canvas group's alpha to its child Graphic components: SetAlpha enables each cached child
 * Graphic when alpha is above zero and disables it otherwise. The cache, inactive children
 * included, is filled lazily and rebuilt when the canvas group changes.
 */
using System;
using Sirenix.OdinInspector;
using EvviNex;
using EvviNex.UI;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class UGenCanvasGroup : BellaRenUIBaseBehaviour
{
    public Graphic[] ChildrenGraphics
    {
        get
        {
            return this.GetComponentsInChildrenIfNull(ref childrenGraphics);
        }
    }

    protected override void Start()
    {
        base.Start();
        float alpha = CanvasGroup.alpha;
        // Dropping to 0 then restoring a nonzero starting alpha pushes SetAlpha past its equality
        // check, syncing graphics with it.
        SetAlpha(0f);
        SetAlpha(alpha);
    }

    private void RecalculateChildrenGraphics()
    {
        childrenGraphics = GetComponentsInChildren<Graphic>(true);
    }

    private bool ConvertAlphaValueToBool(float alphaValue)
    {
        alphaValue = Mathf.Clamp(alphaValue, 0f, 1f);
        return Convert.ToBoolean(alphaValue);
    }

    public void SetAlpha(float alphaValue)
    {
        // An unchanged alpha skips the graphic update.
        if (CanvasGroup.alpha == alphaValue)
        {
            return;
        }
        CanvasGroup.alpha = alphaValue;
        bool graphicsEnabled = alphaValue > 0f;
        if (ChildrenGraphics.IsGreaterThanZero<Graphic>())
        {
            for (int count = ChildrenGraphics.Length, i = 0; i < count; i++)
            {
                ChildrenGraphics[i].enabled = graphicsEnabled;
            }
        }
    }

    protected override void OnCanvasGroupChanged()
    {
        base.OnCanvasGroupChanged();
        RecalculateChildrenGraphics();
    }

    [SerializeField]
    [ReadOnly]
    private Graphic[] childrenGraphics;
}
