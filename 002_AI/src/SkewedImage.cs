/*
 * An Image whose quad is skewed by moving each corner with four offset values, and which shrinks
 * toward the local origin when fill is off. Editing the skew or child fields in the Odin inspector
 * calls OnSkewValueChanged. That pushes the skew, childBorderThickness and this image's alpha down
 * to childSkewedImage and to any gradient components on it. Public update methods let code change
 * skew and border values and set IsDirty. The UpdateGradient overloads write colors into whichever
 * gradient component is attached.
 */
using Sirenix.OdinInspector;
using EvviNex;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class SkewedImage : Image
{
    
    /// <summary>
    /// Skew values are used directly as position offsets in local units when the mesh is built, not
    /// as angles.
    /// </summary>
    [SerializeField] [Range(-360, 360)] [OnValueChanged("OnSkewValueChanged", false)] 
    float skewXLeft = 0;
    
    [SerializeField] [Range(-360, 360)] [OnValueChanged("OnSkewValueChanged", false)] 
    float skewXRight = 0;
    
    [SerializeField] [Range(-360, 360)] [OnValueChanged("OnSkewValueChanged", false)] 
    float skewYTop = 0;
    
    [SerializeField] [Range(-360, 360)] [OnValueChanged("OnSkewValueChanged", false)] 
    float skewYBottom = 0;

    /// <summary>
    /// This field has no OnValueChanged hook, so changing borderThickness in the inspector does not
    /// run OnSkewValueChanged.
    /// </summary>
    [SerializeField] [Range(0, 100)] 
    float borderThickness;
    
    [SerializeField] [Range(0, 100)]  [OnValueChanged("OnSkewValueChanged", false)] 
    float childBorderThickness;

    [SerializeField] bool fill = true;

    [SerializeField] [OnValueChanged("OnSkewValueChanged", false)] 
    SkewedImage childSkewedImage;
    public SkewedImage ChildSkewedImage => childSkewedImage;
    
    [SerializeField] [OnValueChanged("OnSkewValueChanged", false)] 
    SkewedImage[] childSkewedImages;
    public SkewedImage[] ChildSkewedImages => childSkewedImages;

    public bool IsDirty;
    
    /// <summary>
    /// The order is left, right, top, bottom, the same order UpdateSkewValues reads them back in.
    /// </summary>
    public Vector4 SkewValues => new Vector4(skewXLeft, skewXRight, skewYTop, skewYBottom);


    public UIMultiGradient MultiGradient
    {
        get { return this.GetComponentIfNull(ref multiGradient); }
    }
    UIMultiGradient multiGradient;
    
    public UIGradient Gradient
    {
        get { return this.GetComponentIfNull(ref gradient); }
    }
    UIGradient gradient;
    
    public UICornersGradient CornersGradient
    {
        get { return this.GetComponentIfNull(ref cornersGradient); }
    }
    UICornersGradient cornersGradient;
    
    
    public void UpdateSkewValues(Vector4 skewValues)
    {
        skewXLeft = skewValues.x;
        skewXRight = skewValues.y;
        skewYTop = skewValues.z;
        skewYBottom = skewValues.w;
        IsDirty = true;
    }
    
    public void UpdateBorderThickness(float thickness)
    {
        borderThickness = thickness;
        IsDirty = true;
    }
    
    public void UpdateChildBorderThickness(float thickness)
    {
        childBorderThickness = thickness;
        IsDirty = true;
    }

    void OnSkewValueChanged()
    {
        // With no child set, nothing happens.
        if (childSkewedImage != null)
        {
            childSkewedImage.UpdateSkewValues(SkewValues);
            // The child's border thickness comes from childBorderThickness, not from this image's
            // own borderThickness.
            childSkewedImage.UpdateBorderThickness(childBorderThickness);
            
            childSkewedImage.GetComponent<RectTransform>().ForceUpdateRectTransforms();
            childSkewedImage.IsDirty = true;

            // Alpha from this image's color is copied to the child and to every color and alpha
            // key of the child's gradients, so the child fades along with its parent.
            childSkewedImage.SetAlpha(color.a);
            
            var childMultiGradient = childSkewedImage.GetComponent<UIMultiGradient>();
            if (childMultiGradient != null)
            {
                var colorKeys = childMultiGradient.EffectGradient.colorKeys;
                var alphaKeys = childMultiGradient.EffectGradient.alphaKeys;
                // Each key array is walked by its own length, since the counts may differ.
                for (var index = 0; index < colorKeys.Length; index++)
                {
                    colorKeys[index].color.a = color.a;
                }
                for (var index = 0; index < alphaKeys.Length; index++)
                {
                    alphaKeys[index].alpha = color.a;
                }
                // Unity's Gradient returns copies of its key arrays, so the edited keys only take
                // effect once SetKeys writes them back.
                childMultiGradient.EffectGradient.SetKeys(colorKeys, alphaKeys);
            }
            
            var childGradient = childSkewedImage.GetComponent<UIGradient>();
            if (childGradient != null)
            {
                childGradient.m_color1.a = color.a;
                childGradient.m_color2.a = color.a;
            }
            
            var childCornersGradient = childSkewedImage.GetComponent<UICornersGradient>();
            if (childCornersGradient != null)
            {
                childCornersGradient.m_topLeftColor.a = color.a;
                childCornersGradient.m_topRightColor.a = color.a;
                childCornersGradient.m_bottomLeftColor.a = color.a;
                childCornersGradient.m_bottomRightColor.a = color.a;
            }
        }
    }
    
    public void UpdateGradient(Gradient gradient)
    {
        // Nothing happens when no UIMultiGradient is attached or when gradient is null.
        if (MultiGradient != null && gradient != null)
        {
            MultiGradient.EffectGradient?.SetKeys(gradient.colorKeys, gradient.alphaKeys);
        }
    }
    
    public void UpdateGradient(Color color1, Color color2)
    {
        if (Gradient != null)
        {
            Gradient.m_color1 = color1;
            Gradient.m_color2 = color2;
        }
    }
    
    public void UpdateGradient(Color topLeftColor, Color topRightColor, Color bottomLeftColor, Color bottomRightColor)
    {
        if (CornersGradient != null)
        {
            CornersGradient.m_topLeftColor = topLeftColor;
            CornersGradient.m_topRightColor = topRightColor;
            CornersGradient.m_bottomLeftColor = bottomLeftColor;
            CornersGradient.m_bottomRightColor = bottomRightColor;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }
    
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        Rect r = GetPixelAdjustedRect();

        // v holds xMin, yMin, xMax and yMax of the pixel-adjusted rect.
        Vector4 v = new Vector4(
            r.x,
            r.y,
            r.x + r.width,
            r.y + r.height);
        
        Color32 color32 = color;  
        vh.Clear();

        if (fill)
        {
            // Corners go bottom-left, top-left, top-right, bottom-right with matching UVs; a
            // skewXLeft of 10 moves bottom-left 10 to the left and top-left 10 to the right,
            // tilting the left edge.
            vh.AddVert(new Vector3(v.x - skewXLeft, v.y - skewYBottom), color32, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(v.x + skewXLeft, v.w - skewYTop), color32, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(v.z + skewXRight, v.w + skewYTop), color32, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(v.z - skewXRight, v.y + skewYBottom), color32, new Vector2(1f, 0f));
        }
        else
        {
            // fill is false in this branch, so scale is 1 - borderThickness / 100; a thickness of
            // 25 multiplies every position by 0.75 and shrinks the quad toward the local origin.
            var scale = fill ? 0f : 1f - borderThickness / 100;
            
            vh.AddVert(new Vector3(v.x - skewXLeft, v.y - skewYBottom) * scale, color32, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(v.x + skewXLeft, v.w - skewYTop) * scale, color32, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(v.z + skewXRight, v.w + skewYTop) * scale, color32, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(v.z - skewXRight, v.y + skewYBottom) * scale, color32, new Vector2(1f, 0f));
        }
        
        // Two triangles over indices 0-3 cover the quad.
        vh.AddTriangle(0, 1, 2);
        vh.AddTriangle(2, 3, 0);
    }


    protected override void OnEnable()
    {
        base.OnEnable();
    }

    void Update()
    {
        EditorUpdate();
    }

    void EditorUpdate()
    {
        
    }
}
