/*
 * Builds a UI mesh of triangles approximating a circle slice, either a pie fanned out from the
 * centre or a ring between two radii.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A circle slice filling the rect: fillPercent of a full turn starting at fillStartAngle
/// (degrees); a ring borderWidth thick when borderWidth is above zero, else a solid pie.
/// </summary>
public class GeometricGraphic : UIProceduralGraphic
{
    [Range(0, 100)] public float fillPercent = 100f;
    public float fillStartAngle;
    public float borderWidth;
    [Range(3, 360)] public int segments = 64;

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        base.OnPopulateMesh(vh);
        var r = rectTransform.rect;
        float outer = Mathf.Min(r.width, r.height) * 0.5f;
        // The outer radius is half the smaller side, so the circle fits the rect. A border at
        // least that wide clamps inner to 0 and takes the pie path.
        float inner = borderWidth > 0f ? Mathf.Max(0f, outer - borderWidth) : 0f;
        var center = r.center;
        // Steps scale with the filled share. segments 64 at fillPercent 25 gives 16 steps over a
        // 90° sweep, 5.625° each. fillPercent 0 still gives one step with zero sweep.
        int steps = Mathf.Max(1, Mathf.CeilToInt(segments * fillPercent / 100f));
        float sweep = 360f * fillPercent / 100f;
        var vert = UIVertex.simpleVert;
        vert.color = color;
        for (int i = 0; i < steps; i++)
        {
            float a0 = (fillStartAngle + sweep * i / steps) * Mathf.Deg2Rad;
            float a1 = (fillStartAngle + sweep * (i + 1) / steps) * Mathf.Deg2Rad;
            var d0 = new Vector2(Mathf.Cos(a0), Mathf.Sin(a0));
            var d1 = new Vector2(Mathf.Cos(a1), Mathf.Sin(a1));
            var o0 = BuildVertex(vh, vert, center + d0 * outer);
            var o1 = BuildVertex(vh, vert, center + d1 * outer);
            var i0 = BuildVertex(vh, vert, center + d0 * inner);
            // With no inner radius, i0 is the centre and one triangle per step forms the pie;
            // otherwise two triangles fill the quad between the arcs.
            if (inner <= 0f) { BuildTriangle(vh, i0, o0, o1); continue; }
            var i1 = BuildVertex(vh, vert, center + d1 * inner);
            BuildTriangle(vh, i0, o0, o1);
            BuildTriangle(vh, i0, o1, i1);
        }
    }
}
