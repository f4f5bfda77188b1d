using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A many-key gradient over a UI graphic's rect (horizontal, vertical, radial or diamond), blended
/// into the vertex colours.
/// </summary>
[AddComponentMenu("UI/Effects/Multi Gradient")]
public class UIMultiGradient : BaseMeshEffect
{
    public enum Type { Horizontal, Vertical, Radial, Diamond }
    public enum Blend { Override, Add, Multiply }

    [SerializeField] private Type gradientType = Type.Horizontal;
    [SerializeField] private Blend blendMode = Blend.Multiply;
    [SerializeField] private Gradient effectGradient = new Gradient();

    public Graphic Graphic => graphic;

    public Gradient EffectGradient
    {
        get => effectGradient;
        // Marks the vertices dirty so the mesh is rebuilt with the new gradient.
        set { effectGradient = value; if (graphic != null) graphic.SetVerticesDirty(); }
    }

    public override void ModifyMesh(VertexHelper vh)
    {
        if (!enabled || graphic == null || effectGradient == null) return;
        var r = graphic.rectTransform.rect;
        var v = new UIVertex();
        for (int i = 0; i < vh.currentVertCount; i++)
        {
            vh.PopulateUIVertex(ref v, i);
            // x and y are normalised to 0..1 across the rect. A zero width or height maps to the
            // centre, 0.5, instead of dividing by zero.
            float x = r.width == 0 ? 0.5f : (v.position.x - r.xMin) / r.width;
            float y = r.height == 0 ? 0.5f : (v.position.y - r.yMin) / r.height;
            float t;
            switch (gradientType)
            {
                case Type.Vertical: t = y; break;
                // Distance from the centre times 2 gives 0 at the centre and 1 at the middle of
                // each edge. Corners, at about 0.71 * 2 = 1.41, clamp to 1.
                case Type.Radial: t = Mathf.Clamp01(new Vector2(x - 0.5f, y - 0.5f).magnitude * 2f); break;
                // Manhattan distance times 2 reaches 1 at the edge midpoints and along the diamond
                // joining them.
                case Type.Diamond: t = Mathf.Clamp01((Mathf.Abs(x - 0.5f) + Mathf.Abs(y - 0.5f)) * 2f); break;
                default: t = x; break;
            }
            Color c = effectGradient.Evaluate(t);
            switch (blendMode)
            {
                case Blend.Override: v.color = c; break;
                // Sums can pass 1 per channel; they are clamped when stored back into the vertex's
                // Color32.
                case Blend.Add: v.color = (Color)v.color + c; break;
                default: v.color = (Color)v.color * c; break;
            }
            vh.SetUIVertex(v, i);
        }
    }
}
