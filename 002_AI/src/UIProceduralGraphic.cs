/*
 * Base for UI graphics whose shape is generated in code. Subclasses call OnPopulateMesh to reset
 * the shared buffers, then add geometry with BuildQuad, or with BuildVertex and BuildTriangle.
 * Vertices are deduplicated by position, and triangles refer to them through the indices stored in
 * posToIndex. IsRaycastLocationValid tests a hit point against mesh with ContainsPoint.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

[ExecuteInEditMode]
public abstract class UIProceduralGraphic : MaskableGraphic
{
    public bool useGradient;
    public Color gradientColor;

    protected Mesh mesh;
    protected List<int> triangles;
    protected List<Vector3> vertices;

    protected Dictionary<Vector2, int> posToIndex;

    /// <summary>
    /// Subclass overrides must call this first, so indices in posToIndex start again at 0 for each
    /// rebuild and match the cleared VertexHelper.
    /// </summary>
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
        if(mesh == null)
            mesh = new Mesh();
        else
            mesh.Clear();
        if(vertices == null)
            vertices = new List<Vector3>();
        else
            vertices.Clear();
        if(triangles == null)
            triangles = new List<int>();
        else
            triangles.Clear();
        if(posToIndex == null)
            posToIndex = new Dictionary<Vector2, int>();
        else
            posToIndex.Clear();
    }

    public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
    {
        Vector2 localPos;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, sp, eventCamera, out localPos);

        // Converts the pivot-relative point into a centre-relative one. With pivot (0,0) and size
        // 100×50 the offset is (-50,-25), so the rect centre at local (50,25) becomes (0,0).
        var pivotOffset = rectTransform.pivot - new Vector2(0.5f, 0.5f);
        var dimOffset = Vector2.Scale(rectTransform.rect.size, pivotOffset);

        localPos = localPos + dimOffset;

        return mesh.ContainsPoint(localPos);
    }

    protected UIVertex BuildVertex(VertexHelper vh, UIVertex vert, Vector2 position)
    {
        vert.position = position;
        // A repeated position reuses the first vertex's index, so a later vertex at that spot does
        // not replace the first one's color or UVs.
        if (!posToIndex.ContainsKey(vert.position))
        {
            posToIndex.Add(vert.position, vertices.Count);
            vertices.Add(vert.position);
            vh.AddVert(vert);
        }

        return vert;
    }
    
    /// <summary>
    /// Every vertex must already have gone through BuildVertex, otherwise the posToIndex lookup
    /// throws.
    /// </summary>
    protected void BuildTriangle(VertexHelper vh, UIVertex v0, UIVertex v1, UIVertex v2)
    {
        triangles.Add(posToIndex[v0.position]);
        triangles.Add(posToIndex[v1.position]);
        triangles.Add(posToIndex[v2.position]);

        vh.AddTriangle(posToIndex[v0.position], posToIndex[v1.position], posToIndex[v2.position]);
    }

    protected void BuildQuad(VertexHelper vh, UIVertex vert, Vector2 min, Vector2 max)
    {
        var v0 = BuildVertex(vh, vert, new Vector2(min.x, min.y));
        var v1 = BuildVertex(vh, vert, new Vector2(max.x, min.y));
        var v2 = BuildVertex(vh, vert, new Vector2(max.x, max.y));
        var v3 = BuildVertex(vh, vert, new Vector2(min.x, max.y));

        // The two triangles share the v0–v2 diagonal. Corners already built by a neighbouring quad
        // are reused rather than added again.
        BuildTriangle(vh, v0, v1, v2);
        BuildTriangle(vh, v2, v3, v0);
    }

    public void SetAlpha(float alpha)
    {
        // color returns a struct copy, so the edited copy has to be assigned back for the new
        // alpha to apply.
        var c = color;
        c.a = alpha;
        color = c;
    }
}
