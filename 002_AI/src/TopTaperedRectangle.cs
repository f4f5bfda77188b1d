using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs in edit mode so the shape is redrawn in the editor as well.
/// </summary>
[ExecuteInEditMode]
public class TopTaperedRectangle : TaperedRectangle
{
	protected override void OnDestroy()
	{
		base.OnDestroy();

		// The mesh is created by this class in OnPopulateMesh, so it is destroyed here along with
		// the component.
		DestroyImmediate(this.mesh);
	}

	protected override void OnPopulateMesh(VertexHelper vh)
	{
		// Clear the vertex helper to get rid of any previously generated geometry
		vh.Clear();

		// Mesh management
		if (this.mesh == null)
		{
			// The mesh and the lists below are created once and then cleared on later rebuilds
			// instead of being reallocated.
			this.mesh = new Mesh();
		}
		else
		{
			this.mesh.Clear();
		}

		if (this.vertices == null)
		{
			this.vertices = new List<Vector3>();
		}
		else
		{
			this.vertices.Clear();
		}

		if (this.triangles == null)
		{
			this.triangles = new List<int>();
		}
		else
		{
			this.triangles.Clear();
		}


		if (this.posToIndex == null)
		{
			this.posToIndex = new Dictionary<Vector2, int>();
		}
		else
		{
			this.posToIndex.Clear();
		}
		

		// Calculate the percentage of the margin on each side, based on % of the width / height, setting to 0 if this.fill is True
		float topPercent = (this.fill) ? 0f : (1f - (this.borderThickness / 100f));

		//Calculates the position of taper, given the percent setting.
		float height = rectTransform.rect.height;
		float width = rectTransform.rect.width;
		//(0,0) is the CENTER of the image! That is why these coordinates are to left of (0,0) and to the right of (0,0), making the whole image 200x200.
		//(-100,100) --- (100,100)
		//|             \ (0, 120)
		//|               /
		//|(-100, -100) -  (100, -100)
		Vector3 topLeft = new Vector3((-0.5f) * width, (0.5f) * height);
		// x comes from top.pivot times width, and y is lifted above the top edge by distance times
		// multiplier. With a 200x200 rect, pivot 0, distance 10 and multiplier 2, topPoint is (0,
		// 120).
		Vector3 topPoint = new Vector3((this.top.pivot) * width, (0.5f) * height + this.top.distance * this.top.multiplier);
		Vector3 topRight = new Vector3((0.5f) * width, (0.5f) * height);

		// Pushed past the right edge by right.distance times right.multiplier, at a height of
		// right.pivot times height.
		Vector3 rightPoint = new Vector3((0.5f) * width + this.right.distance * this.right.multiplier, (this.right.pivot * height));
		Vector3 bottomRight = new Vector3((-0.5f) * width, (-0.5f) * height);
		// Built from the left values and mirrored through the centre, since both coordinates are
		// negated.
		Vector3 rightBottomPoint = new Vector3(-((0.5f) * width + this.left.distance * this.left.multiplier), -(this.left.pivot * height));
		bottomRight = rightPoint;


		// Every vertex shares this.color.
		UIVertex vert = UIVertex.simpleVert;
		vert.color = this.color;

		//Builds the outer triangles, using the points defined above. Beginning to the left end, going to the right end.
		//About the vertex id: 0 -> topLeft, topPoint; 1 -> topPoint, topRight; 2 -> topRight, rightPoint; 3 -> rightPoint, bottomRight; 4 -> bottomRight, leftBottomPoint, 5 -> leftBottomPoint, topLeft
		UIVertex bottomLeftVertex = BuildVertex(vh, vert, topLeft);
		UIVertex topVertex = BuildVertex(vh, vert, topPoint);
		UIVertex topRightVertex = BuildVertex(vh, vert, topRight);
		UIVertex rightVertex = BuildVertex(vh, vert, rightPoint);
		UIVertex bottomRightVertex = BuildVertex(vh, vert, bottomRight);
		UIVertex leftBottomVertex = BuildVertex(vh, vert, rightBottomPoint);

		//Builds the inner triangles (or negative border triangles). Beginning to the left end, going to the right end.
		if (!fill)
		{
			// The inner ring is the outer points scaled toward the centre by topPercent. A
			// borderThickness of 10 gives 0.9, so (100, 100) becomes (90, 90).
			Vector3 innerTopLeft = topLeft * topPercent;
			Vector3 innerTopPoint = topPoint * topPercent;
			Vector3 innerTopRight = topRight * topPercent;
			Vector3 innerRightPoint = rightPoint * topPercent;
			Vector3 innerBottomRight = bottomRight * topPercent;
			Vector3 innerLeftBottomPoint = rightBottomPoint * topPercent;

			UIVertex innerBottomLeftVertex = BuildVertex(vh, vert, innerTopLeft);
			UIVertex innerTopVertex = BuildVertex(vh, vert, innerTopPoint);
			UIVertex innerTopRightVertex = BuildVertex(vh, vert, innerTopRight);
			UIVertex innerRightVertex = BuildVertex(vh, vert, innerRightPoint);
			UIVertex innerBottomRightVertex = BuildVertex(vh, vert, innerBottomRight);
			UIVertex innerLeftBottomVertex = BuildVertex(vh, vert, innerLeftBottomPoint);

			//Draws outer loop triangles clockwise, starting with topVert on the left.
			BuildTriangle(vh, bottomLeftVertex, topVertex, innerBottomLeftVertex); //OuterTop - MiddleLeftTopHalf
			BuildTriangle(vh, innerBottomLeftVertex, topVertex, innerTopVertex);   //MiddleLeftTopHalf - MiddleLeftTopHalf

			BuildTriangle(vh, topVertex, topRightVertex, innerTopVertex);          //OuterTop - MiddleTopRightHalf
			BuildTriangle(vh, innerTopVertex, topRightVertex, innerTopRightVertex);//MiddleTopRightHalf - MiddleRight

			BuildTriangle(vh, topRightVertex, rightVertex, innerTopRightVertex);   //OuterRight - MiddleRightBottomHalf
			BuildTriangle(vh, innerTopRightVertex, rightVertex, innerRightVertex); //MiddleRightBottomHalf - MiddleRightBottomHalf

			BuildTriangle(vh, bottomRightVertex, leftBottomVertex, innerBottomRightVertex); //OuterBottom - MiddleBottom
			BuildTriangle(vh, innerBottomRightVertex, leftBottomVertex, innerLeftBottomVertex);    //MiddleBottom - MiddleBottom

			BuildTriangle(vh, leftBottomVertex, innerBottomLeftVertex, innerLeftBottomVertex);  //OuterLeft - MiddleLeftBottomHalf
			BuildTriangle(vh, leftBottomVertex, innerBottomLeftVertex, bottomLeftVertex);  //OuterLeft - MiddleLeftTopHalf
		}
		else
		{
			//Center point
			UIVertex center = BuildVertex(vh, vert, Vector3.zero);

			//Draws triangles based on the next three points (center, leftVert and topVert), going clockwise, the uvs don't matter in since they colored it a solid color.
			BuildTriangle(vh, bottomLeftVertex, topVertex, center);
			// In the filled case each triangle fans out from the centre vertex.
			BuildTriangle(vh, topVertex, topRightVertex, center);
			BuildTriangle(vh, topRightVertex, rightVertex, center);
			BuildTriangle(vh, bottomRightVertex, leftBottomVertex, center);
			BuildTriangle(vh, leftBottomVertex, bottomLeftVertex, center);
		}

		//Apply the mesh
		this.mesh.vertices = this.vertices.ToArray();
		this.mesh.triangles = this.triangles.ToArray();

		// FillMesh writes the geometry collected in vh into mesh.
		vh.FillMesh(mesh);
	}
}
