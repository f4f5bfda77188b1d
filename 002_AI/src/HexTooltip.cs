/*
 * Draws a tooltip-style outline, or a solid shape, with up to eight points. The four rect corners
 * are joined by edge midpoints, and each midpoint is pushed outward when its corner flag is set.
 * An inner copy of the outline is scaled by the border inset, and sixteen triangles bridge the two
 * rings. The overflow is measured relative to the rect size or in absolute units. The result is
 * filled into a lazily created mesh and set on the CanvasRenderer.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class HexTooltip : Graphic
{
    [Range( 0, 100 )]
    public float borderWidth;
    public bool fill;
    public bool topCorner;
    public bool bottomCorner;
    [Range( 0, 4 )]
    public float overflow = Mathf.Sqrt( 3 );
    public bool relativeOverflow = true;
    public bool leftCorner = true;
    public bool rightCorner = true;

    protected override void OnPopulateMesh( VertexHelper vh )
    {
        vh.Clear();
        // A fresh vertex list is allocated on every rebuild, while the mesh persists between
        // rebuilds.
        vertices = new List<UIVertex>();

        var canvasRenderer = GetComponentInParent<CanvasRenderer>();
        var rectTransform = GetComponentInParent<RectTransform>();
        var canvas = GetComponentInParent<Canvas>();

        // With the scale fixed at 1, outer vertices are in rect units.
        float scaleFactor = 1;

        // borderWidth is a percentage, so 20 places the inner outline at 80% of the outer. Setting
        // fill collapses the inner outline to the centre.
        float inset = fill ? 0 : 1 - borderWidth / 100f;

        float height = rectTransform.rect.height;
        float rectWidth = rectTransform.rect.width;

        // In relative mode with the default overflow of about 1.732 and a width of 200, h is about
        // 86.6. middleRight then lands at x = 0.5 * (200 + 86.6), about 143.3, which is 43.3
        // beyond the edge. In absolute mode both axes use overflow * 100.
        float h = relativeOverflow ? overflow * rectWidth / 4f : overflow * 100f;
        float v = relativeOverflow ? overflow * height / 4f : overflow * 100f;
        // A cleared flag gives zero overflow, leaving that midpoint on the edge so the side stays
        // straight.
        float ohl = leftCorner ? h : 0;
        float ohr = rightCorner ? h : 0;
        float ovt = topCorner ? v : 0;
        float ovb = bottomCorner ? v : 0;

        // Outside
        Vector3 topLeft = new Vector3(-0.5f * rectWidth, 0.5f * height);
        // Outer points run clockwise from the top-left, and each midpoint carries half of its
        // side's overflow.
        Vector3 topMiddle = new Vector3(0, 0.5f * (height + ovt));
        Vector3 topRight = new Vector3(0.5f * rectWidth, 0.5f * height);
        Vector3 middleRight = new Vector3(0.5f * (rectWidth + ohr), 0);
        Vector3 bottomRight = new Vector3(0.5f * rectWidth, -0.5f * height);
        Vector3 bottomMiddle = new Vector3(0, -0.5f * (height + ovb));
        Vector3 bottomLeft = new Vector3(-0.5f * rectWidth, -0.5f * height);
        Vector3 middleLeft = new Vector3(-0.5f * (rectWidth + ohl), 0);


        var vert = UIVertex.simpleVert;
        vert.color = color;

        // Outer points become indices 0 to 7 and inner points 8 to 15, in the same order.
        vert.position = topLeft * scaleFactor;
        vertices.Add( vert );

        vert.position = topMiddle * scaleFactor;
        vertices.Add( vert );

        vert.position = topRight * scaleFactor;
        vertices.Add( vert );

        vert.position = middleRight * scaleFactor;
        vertices.Add( vert );

        vert.position = bottomRight * scaleFactor;
        vertices.Add( vert );

        vert.position = bottomMiddle * scaleFactor;
        vertices.Add( vert );

        vert.position = bottomLeft * scaleFactor;
        vertices.Add( vert );

        vert.position = middleLeft * scaleFactor;
        vertices.Add( vert );

        // Internal
        vert.position = topLeft * inset;
        vertices.Add( vert );

        vert.position = topMiddle * inset;
        vertices.Add( vert );

        vert.position = topRight * inset;
        vertices.Add( vert );

        vert.position = middleRight * inset;
        vertices.Add( vert );

        vert.position = bottomRight * inset;
        vertices.Add( vert );

        vert.position = bottomMiddle * inset;
        vertices.Add( vert );

        vert.position = bottomLeft * inset;
        vertices.Add( vert );

        vert.position = middleLeft * inset;
        vertices.Add( vert );


        foreach( var uiVertex in vertices )
        {
            vh.AddVert( uiVertex );
        }

        // For side i, outer vertices i and i+1 and inner vertices i+8 and i+9 form a quad from two
        // triangles.
        vh.AddTriangle( 0, 1, 8 );
        vh.AddTriangle( 8, 1, 9 );

        vh.AddTriangle( 1, 2, 9 );
        vh.AddTriangle( 9, 2, 10 );

        vh.AddTriangle( 2, 3, 10 );
        vh.AddTriangle( 10, 3, 11 );

        vh.AddTriangle( 3, 4, 11 );
        vh.AddTriangle( 11, 4, 12 );

        vh.AddTriangle( 4, 5, 12 );
        vh.AddTriangle( 12, 5, 13 );

        vh.AddTriangle( 5, 6, 13 );
        vh.AddTriangle( 13, 6, 14 );

        vh.AddTriangle( 6, 7, 14 );
        vh.AddTriangle( 14, 7, 15 );

        vh.AddTriangle( 7, 8, 15 );
        vh.AddTriangle( 7, 8, 0 );

        // The mesh is created only once and is cleared by FillMesh on later rebuilds.
        if( mesh == null )
            mesh = new Mesh();
        vh.FillMesh( mesh );

        canvasRenderer.SetMesh( mesh );
    }

    List<UIVertex> vertices;
    Mesh mesh;
}
