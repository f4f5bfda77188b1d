/*
 * Builds the fill mesh of a polygon or arc. Each covered side gets a triangle from two points on
 * the outer edge to the inner edge, which is the centre for a solid shape, and a second triangle
 * closes each quad when the shape is a ring. The working collections are reset on every rebuild.
 * When isOn is false, the vertex helper is left empty.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// No point having a compound of border and fill
// since there is nothing that prevents messing up their individual scale
[RequireComponent( typeof( Polygon ) )]
public class PolygonGraphicFill : PolygonGraphicElement
{
    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Releases the mesh that OnPopulateMesh creates, so a new one is not leaked on every
        // destroyed component.
        DestroyImmediate( mesh );
    }

    protected override void OnPopulateMesh( VertexHelper vh )
    {
        vh.Clear();
        if( mesh == null )
        {
            mesh = new Mesh();
        }
        else
        {
            mesh.Clear();
        }

        if( vertices == null )
        {
            vertices = new List<Vector3>();
        }
        else
        {
            vertices.Clear();
        }

        if( triangles == null )
        {
            triangles = new List<int>();
        }
        else
        {
            triangles.Clear();
        }

        if( posToIndex == null )
        {
            posToIndex = new Dictionary<Vector2, int>();
        }
        else
        {
            posToIndex.Clear();
        }

        // The early return comes after clearing, so an off element renders nothing instead of its
        // previous shape.
        if( !isOn )
        {
            return;
        }

        UIVertex vert = UIVertex.simpleVert;
        vert.color = color; // outer edge

        UIVertex vert2 = UIVertex.simpleVert;
        // With useGradient set, inner vertices take gradientColor, so the colour blends from the
        // edge inward.
        vert2.color = useGradient ? gradientColor : color; // inner radius

        vh.Clear();


        float outerRadius = Polygon.radiusPercent / 100 * rectTransform.rect.width / 2;
        float arc = this.Polygon.arcPercent / 100;
        float angleStep = (360f / this.Polygon.sides);
        // The side count is rounded here, so 100 sides at arcPercent 25.4 draws 25 sides.
        int length = Mathf.RoundToInt( this.Polygon.sides * arc );

        for( int i = 0; i < length; i++ ) // each side
        {
            //// Don't forget degrees to radial conversion factor 0.01745 ( Mathf.PI / 180 )

            float rad0 = 0.017453292f * (this.Polygon.startAngle - ( i ) * angleStep);

            float cos0 = Mathf.Cos( rad0 );
            float sin0 = Mathf.Sin( rad0 );


            float rad1 = 0.017453292f * (this.Polygon.startAngle - ( i + 1 ) * angleStep);

            float cos1 = Mathf.Cos( rad1 );
            float sin1 = Mathf.Sin( rad1 );


            var c0b = BuildVertex( vh, vert, new Vector2( outerEdge * cos0, outerEdge * sin0 ) );
            var c1b = BuildVertex( vh, vert, new Vector2( outerEdge * cos1, outerEdge * sin1 ) );
            // For a solid shape innerEdge is 0, so c2 is the centre and the sides form a fan.
            var c2 = BuildVertex( vh, vert2, new Vector2( innerEdge * cos0, innerEdge * sin0 ) );

            BuildTriangle( vh, c0b, c1b, c2 );

            // A ring's inner edge lies radiusPercent of the radius inside the outer edge. With
            // radius 100 and 50 percent, that is -100 + 50 = -50.
            if( this.Polygon.isRing )
            {
                var c3 = BuildVertex( vh, vert2, new Vector2( innerEdge * cos1, innerEdge * sin1 ) );

                BuildTriangle( vh, c1b, c2, c3 );

            }
        }

        mesh.vertices = vertices.ToArray();
        mesh.triangles = triangles.ToArray();

        // The mesh is only filled once more than one triangle's worth of vertices exists.
        if( vh.currentVertCount > 3 )
        {
            vh.FillMesh( mesh );
        }

        if( vh.currentVertCount > 3 )
        {
            vh.FillMesh( mesh );
        }
    }
}
