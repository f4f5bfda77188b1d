/*
 * Draws a hexagonal outline, or a solid hexagon, as a UI Graphic. Six outer corners come from the
 * rect size scaled by the canvas scale factor, and six inner copies are scaled by an inset. Twelve
 * triangles join the two rings. The mesh and vertex list are reused across rebuilds, pushed
 * straight to the CanvasRenderer found on this object or a parent, and the mesh is destroyed along
 * with the component.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


[ExecuteInEditMode]
public class HexBorder : Graphic {

    [Range(0, 2)]
    public float width;
    public bool fill;


    private List<UIVertex> vertices;
    private Mesh mesh;


    protected override void OnDestroy()
    {
        base.OnDestroy();
        // The mesh is created by OnPopulateMesh rather than by Unity, so it has to be released
        // here.
        Destroy(mesh);
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
        if (mesh == null)
        {
            mesh = new Mesh();
        }
        else
        {
            mesh.Clear();
        }

        if (vertices == null)
        {
            vertices = new List<UIVertex>();
        }
        else
        {
            vertices.Clear();
        }


        // A Canvas must exist on this object or a parent, because its scaleFactor is read without
        // a null check.
        var canvasRenderer = GetComponentInParent<CanvasRenderer>();
        var rectTransform = GetComponentInParent<RectTransform>();
        var canvas = GetComponentInParent<Canvas>();
        float scaleFactor = canvas.scaleFactor;
        // Setting fill collapses the inner ring to the centre, which gives a solid hexagon.
        // Otherwise the inner-to-outer ratio is 1 - width / 10, so a width of 2 puts the inner
        // ring at 80% of the outer.
        float inset = fill ? 0 : canvas.scaleFactor * (1 - width / 10);
        float height = rectTransform.rect.height;
        float rectWidth = rectTransform.rect.width;

        // Outside
        Vector3 topLeft = new Vector3(-0.25f * rectWidth, -0.5f * height);
        // The hexagon has points at mid-left and mid-right, and its other corners sit at a quarter
        // of the width either side of centre on the top and bottom edges.
        Vector3 topRight = new Vector3(0.25f * rectWidth, -0.5f * height);
        Vector3 middleRight = new Vector3(0.5f * rectWidth, 0);
        Vector3 bottomRight = new Vector3(0.25f * rectWidth, 0.5f * height);
        Vector3 bottomLeft = new Vector3(-0.25f * rectWidth, 0.5f * height);
        Vector3 middleLeft = new Vector3(-0.5f * rectWidth, 0);
        
        var vert = UIVertex.simpleVert;
        vert.color = color;

        // Outer corners become indices 0 to 5 in ring order, and the inner copies become 6 to 11
        // in the same order. The triangle indices below rely on this ordering.
        vert.position = topLeft * scaleFactor;
        vertices.Add(vert);

        vert.position = topRight * scaleFactor;
        vertices.Add(vert);

        vert.position = middleRight * scaleFactor;
        vertices.Add(vert);

        vert.position = bottomRight * scaleFactor;
        vertices.Add(vert);

        vert.position = bottomLeft * scaleFactor;
        vertices.Add(vert);

        vert.position = middleLeft * scaleFactor;
        vertices.Add(vert);

        // Internal
        vert.position = topLeft * inset;
        vertices.Add(vert);

        vert.position = topRight * inset;
        vertices.Add(vert);

        vert.position = middleRight * inset;
        vertices.Add(vert);

        vert.position = bottomRight * inset;
        vertices.Add(vert);

        vert.position = bottomLeft * inset;
        vertices.Add(vert);

        vert.position = middleLeft * inset;
        vertices.Add(vert);


        foreach (var uiVertex in vertices)
        {
            vh.AddVert(uiVertex);
        }

        // For side i, outer vertices i and i+1 and inner vertices i+6 and i+7 form a quad from two
        // triangles.
        vh.AddTriangle(0, 1, 6);
        vh.AddTriangle(6, 1, 7);

        vh.AddTriangle(1, 2, 7);
        vh.AddTriangle(7, 2, 8);

        vh.AddTriangle(2, 3, 8);
        vh.AddTriangle(8, 3, 9);

        vh.AddTriangle(3, 4, 9);
        vh.AddTriangle(9, 4, 10);

        vh.AddTriangle(4, 5, 10);
        vh.AddTriangle(10, 5, 11);

        vh.AddTriangle(5, 6, 11);
        vh.AddTriangle(5, 6, 0);

        vh.FillMesh(mesh);

        canvasRenderer.SetMesh(mesh);
    }
}
