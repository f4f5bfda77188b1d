using UnityEngine;
using UnityEngine.UI;

/// <summary>A chevron arrow pointing right across the rect; thickness is a fraction of the rect width.</summary>
public class ArrowGraphic : UIProceduralGraphic
{
    [Range(0.05f, 1f)] public float thickness = 0.35f;

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        base.OnPopulateMesh(vh);
        var r = rectTransform.rect;
        float t = r.width * thickness;
        var vert = UIVertex.simpleVert;
        vert.color = color;
        // Upper and lower arms, each a quad from the back edge to the tip.
        var tip = new Vector2(r.xMax, r.center.y);
        var tipBack = new Vector2(r.xMax - t, r.center.y);
        var top = BuildVertex(vh, vert, new Vector2(r.xMin, r.yMax));
        var topIn = BuildVertex(vh, vert, new Vector2(r.xMin + t, r.yMax));
        var bottom = BuildVertex(vh, vert, new Vector2(r.xMin, r.yMin));
        var bottomIn = BuildVertex(vh, vert, new Vector2(r.xMin + t, r.yMin));
        var a = BuildVertex(vh, vert, tip);
        var b = BuildVertex(vh, vert, tipBack);
        BuildTriangle(vh, top, topIn, a);
        BuildTriangle(vh, top, a, b);
        BuildTriangle(vh, bottom, b, a);
        BuildTriangle(vh, bottom, a, bottomIn);
    }
}
