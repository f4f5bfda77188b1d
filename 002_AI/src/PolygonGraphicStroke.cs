/*
 * Draws the stroke band of a polygon or ring, adding to whatever the base class already put into
 * the VertexHelper. For each segment from Polygon it builds a quad between the outer edge and a
 * row offset by width. When the polygon is a ring it adds a matching quad at the inner edge. When
 * only part of the shape is drawn, it adds end caps at the first and last segment. Geometry goes
 * through BuildVertex and BuildTriangle, and the collected vertex and triangle lists are then
 * copied into mesh.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Polygon))]
public class PolygonGraphicStroke : PolygonGraphicElement
{

	[Range(0f, 100f)]
	public float      thickness;
	
	public StrokeDirection direction;
	[Serializable]
	public enum StrokeDirection
	{
		inward,
		outward
	}


	/// <summary>
	/// width is thickness taken as a percentage of radius, with its sign set by direction:
	/// thickness 10 and radius 200 give 20 for outward and -20 for inward.
	/// </summary>
	public float width { get { return (thickness / 100f) * radius * (direction == StrokeDirection.inward ? -1 : 1); } }

	protected override void OnPopulateMesh(VertexHelper vh)
	{
		base.OnPopulateMesh(vh);
		
		if (isOn)
		{
			var c1 = UIVertex.simpleVert;
			c1.color = color;

			var c2 = UIVertex.simpleVert;
			c2.color = useGradient ? gradientColor : color;

			// The outer band spans outerEdge to outerEdge - w and the ring band spans innerEdge to
			// innerEdge + w; with outerEdge 200, a w of 20 puts the second outer row at 180 and a
			// w of -20 puts it at 220.
			float w = width;


			for (int i = 0; i < Polygon.segments; i++)
			{
				// 0.017453292 is pi/180 and turns degrees into radians; angles step down from
				// startAngle by degreesPerSide, so p and q are the start and end of segment i.
				var p = 0.017453292f * (Polygon.startAngle - (i * Polygon.degreesPerSide));
				var cosA = Mathf.Cos(p);
				var sinA = Mathf.Sin(p);
				var q = 0.017453292f * (Polygon.startAngle - ((i + 1) * Polygon.degreesPerSide));
				var cosB = Mathf.Cos(q);
				var sinB = Mathf.Sin(q);

				var v1 = BuildVertex(vh, c1, new Vector2((Mathf.Cos(p) * outerEdge), (Mathf.Sin(p) * outerEdge)));
				var v2 = BuildVertex(vh, c1, new Vector2((Mathf.Cos(q) * outerEdge), (Mathf.Sin(q) * outerEdge)));
				var v3 = BuildVertex(vh, c2, new Vector2((Mathf.Cos(p) * (outerEdge - w)), (Mathf.Sin(p) * (outerEdge - w))));
				var v4 = BuildVertex(vh, c2, new Vector2((Mathf.Cos(q) * (outerEdge - w)), (Mathf.Sin(q) * (outerEdge - w))));

				// Two triangles close the quad between the two outer points and their two offset
				// points.
				BuildTriangle(vh, v1, v2, v3);
				BuildTriangle(vh, v2, v3, v4);


				if (Polygon.isRing)
				{
					var v5 = BuildVertex(vh, c1, new Vector2((Mathf.Cos(p) * innerEdge), (Mathf.Sin(p) * innerEdge)));
					var v6 = BuildVertex(vh, c1, new Vector2((Mathf.Cos(q) * innerEdge), (Mathf.Sin(q) * innerEdge)));
					var v7 = BuildVertex(vh, c2, new Vector2((Mathf.Cos(p) * (innerEdge + w)), (Mathf.Sin(p) * (innerEdge + w))));
					var v8 = BuildVertex(vh, c2, new Vector2((Mathf.Cos(q) * (innerEdge + w)), (Mathf.Sin(q) * (innerEdge + w))));
					
					BuildTriangle(vh, v5, v6, v7);
					BuildTriangle(vh, v6, v7, v8);
				}


				// Caps are added only when fewer segments than sides are drawn, so a closed shape
				// gets none.
				if (Polygon.segments < Polygon.sides)
				{
					if (i == 0)
					{
						var x1 = (outerEdge * cosA);
						var y1 = (outerEdge * sinA);

						var x2 = (innerEdge * cosA);
						var y2 = (innerEdge * sinA);

						// r is the radial distance between the outer and inner points, so
						// outerEdge and innerEdge must differ for the divisions below; (y2 - y1,
						// x1 - x2) / r is the unit perpendicular to that radius, and it is scaled
						// by w.
						var r = (float) Math.Sqrt(Mathf.Pow((x1 - x2), 2) + Mathf.Pow((y1 - y2), 2));
						var xa = ((x1 + ((w * (y2 - y1)) / r)) - ((w / 16) * cosA));
						var ya = ((y1 + ((w * (x1 - x2)) / r)) - ((w / 16) * sinA));

						var xa2 = x2 + ((w * (y2 - y1)) / r);
						var ya2 = y2 + ((w * (x1 - x2)) / r);

						var v1_1 = BuildVertex(vh, c1, new Vector2(x1, y1));
						var v2_1 = BuildVertex(vh, c2, new Vector2(xa, ya));

						var v3_1 = BuildVertex(vh, c1, new Vector2(x2, y2));
						var v4_1 = BuildVertex(vh, c2, new Vector2(xa2, ya2));

						BuildTriangle(vh, v1_1, v2_1, v3_1);
						BuildTriangle(vh, v2_1, v3_1, v4_1);
					}

					if (i == Polygon.segments - 1)
					{
						var x1 = (outerEdge * cosB);
						var y1 = (outerEdge * sinB);

						var x2 = (innerEdge * cosB);
						var y2 = (innerEdge * sinB);

						var r = (float) Math.Sqrt(Mathf.Pow((x1 - x2), 2) + Mathf.Pow((y1 - y2), 2));

						// The end cap negates the perpendicular term and pulls back along the
						// start angle by w / 8.
						var xb = ((x1 - ((w * (y2 - y1)) / r)) - ((w / 8) * cosA));
						var yb = ((y1 - ((w * (x1 - x2)) / r)) - ((w / 8) * sinA));

						var xb2 = x2 - ((w * (y2 - y1)) / r);
						var yb2 = y2 - ((w * (x1 - x2)) / r);

						var v1_1 = BuildVertex(vh, c1, new Vector2(x1, y1));
						var v2_1 = BuildVertex(vh, c2, new Vector2(xb, yb));

						var v3_1 = BuildVertex(vh, c1, new Vector2(x2, y2));
						var v4_1 = BuildVertex(vh, c2, new Vector2(xb2, yb2));

						BuildTriangle(vh, v1_1, v2_1, v3_1);
						BuildTriangle(vh, v2_1, v3_1, v4_1);
					}
				}
			}


			mesh.vertices = vertices.ToArray();
			mesh.triangles = triangles.ToArray();
		}
	}
}
