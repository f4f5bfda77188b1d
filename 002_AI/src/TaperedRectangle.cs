/*
 * Draws an eight-point shape around the rect: the four rect corners plus one extra point per side,
 * each set by that side's distance, pivot and invert values. With fill on, it fans eight triangles
 * from the local origin. Otherwise it builds a second ring of the same points scaled by 1 -
 * borderThickness / 100 and joins the two rings into a band of sixteen triangles. Geometry goes
 * through BuildVertex and BuildTriangle, the collected lists are copied into mesh, and mesh then
 * fills the VertexHelper.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using EvviNex;

[ExecuteInEditMode]
public class TaperedRectangle : UIProceduralGraphic
{
	[Serializable]
	public struct Side
	{
		/// <summary>
		/// distance pushes the side's extra point out past the edge in local units; pivot places it
		/// along the edge as a fraction of width or height.
		/// </summary>
		public float distance;
		[Range(-0.5f, 0.5f)]
		public float pivot;
		[SerializeField]
		bool invert;

		/// <summary>
		/// invert negates distance, so a positive distance then pulls the point into the rect.
		/// </summary>
		public int  multiplier { get { return invert ? -1 : 1; } }
	}

	public Side top;
	public Side right;
	public Side bottom;
	public Side left;
	
	[Range(0, 100)]
	public float          borderThickness;
	public bool			  fill;
	
	[SerializeField] Color[] stateColors;
	public Color[]		  StateColors => stateColors;
	
	/// <summary>
	/// color is left unchanged unless IsGreaterThanZero accepts stateColors; the index goes through
	/// WrapIndex before the lookup.
	/// </summary>
	public void SetColorFromState(int index)
	{
		if (stateColors.IsGreaterThanZero())
		{
			index = stateColors.WrapIndex(index);
			color = stateColors[index];
		}
	}


	protected override void OnDestroy()
	{
		base.OnDestroy();
		DestroyImmediate(mesh);
	}
	
	protected override void OnPopulateMesh(VertexHelper vh)
	{
		vh.Clear();
		
		if (mesh == null)
			mesh = new Mesh();
		else
			mesh.Clear();
		
		if (vertices == null)
			vertices = new System.Collections.Generic.List<Vector3>();
		else
			vertices.Clear();
		
		if (triangles == null)
			triangles = new System.Collections.Generic.List<int>();
		else
			triangles.Clear();
		
		if (posToIndex == null)
			posToIndex = new System.Collections.Generic.Dictionary<Vector2, int>();
		else
			posToIndex.Clear();

		// When filled, scale is 0 and is not used; a borderThickness of 20 gives 0.8 for the inner
		// ring.
		var scale = fill ? 0f : 1f - borderThickness / 100;
		
		var height = rectTransform.rect.height;
		var width = rectTransform.rect.width;

		var topA = new Vector3(-0.5f * width, 0.5f * height);
		// Width 100, height 60, top pivot 0.2 and distance 10 without invert put topB at (20, 40).
		var topB = new Vector3(top.pivot * width, 0.5f * height + top.distance * top.multiplier);
		var topC = new Vector3(0.5f * width, 0.5f * height);
		
		var rightA = new Vector3(0.5f * width + right.distance * right.multiplier, right.pivot * height);
		var rightB = new Vector3(0.5f * width, -0.5f * height);
		
		// Bottom and left pivots are negated, so the same pivot value places the bottom point
		// opposite the top one through the origin, and likewise left against right.
		var bottomA = new Vector3(-bottom.pivot * width, -(0.5f * height + bottom.distance * bottom.multiplier));
		var bottomB = new Vector3(-0.5f * width, -0.5f * height);
		
		var leftA = new Vector3(-(0.5f * width + left.distance * left.multiplier), -left.pivot * height);
		
		UIVertex cTemp = UIVertex.simpleVert;
		cTemp.color = color;

		var topAV = BuildVertex(vh, cTemp, topA);
		var topBV = BuildVertex(vh, cTemp, topB);
		var topCV  = BuildVertex(vh, cTemp, topC);
		
		var rightAV = BuildVertex(vh, cTemp, rightA);
		var rightBV = BuildVertex(vh, cTemp, rightB);
		
		var bottomAV = BuildVertex(vh, cTemp, bottomA);
		var bottomBV = BuildVertex(vh, cTemp, bottomB);
		
		var leftAV = BuildVertex(vh, cTemp, leftA);
		
		if (!fill)
		{
			var topAV2 = BuildVertex(vh, cTemp, topA * scale);
			var topBV2 = BuildVertex(vh, cTemp, topB * scale);
			var topCV2 = BuildVertex(vh, cTemp, topC * scale);
		
			var rightAV2 = BuildVertex(vh, cTemp, rightA * scale);
			var rightBV2 = BuildVertex(vh, cTemp, rightB * scale);
		
			var bottomAV2 = BuildVertex(vh, cTemp, bottomA * scale);
			var bottomBV2 = BuildVertex(vh, cTemp, bottomB * scale);
		
			var leftAV2 = BuildVertex(vh, cTemp, leftA * scale);

			// Each pair of triangles joins one outer edge to its scaled copy, walking from topA
			// through the top, right, bottom and left points back to topA.
			BuildTriangle(vh, topAV, topBV, topAV2);
			BuildTriangle(vh, topAV2, topBV, topBV2);
			BuildTriangle(vh, topBV, topCV, topBV2);
			BuildTriangle(vh, topBV2, topCV, topCV2);
			BuildTriangle(vh, topCV, rightAV, topCV2);
			BuildTriangle(vh, topCV2, rightAV, rightAV2);
			BuildTriangle(vh, rightAV, rightBV, rightAV2);
			BuildTriangle(vh, rightAV2, rightBV, rightBV2);
			BuildTriangle(vh, rightBV, bottomAV, rightBV2);
			BuildTriangle(vh, rightBV2, bottomAV, bottomAV2);
			BuildTriangle(vh, bottomAV, bottomBV, bottomAV2);
			BuildTriangle(vh, bottomAV2, bottomBV, bottomBV2);
			BuildTriangle(vh, bottomBV, leftAV, bottomBV2);
			BuildTriangle(vh, bottomBV2, leftAV, leftAV2);
			BuildTriangle(vh, leftAV, topAV2, leftAV2);
			BuildTriangle(vh, leftAV, topAV2, topAV);
		}
		else
		{
			// All eight fan triangles share this centre vertex at the local origin.
			var zeroV = BuildVertex(vh, cTemp, new Vector3(0f, 0f));

			BuildTriangle(vh, topAV, topBV, zeroV);
			BuildTriangle(vh, topBV, topCV, zeroV);
			BuildTriangle(vh, topCV, rightAV, zeroV);
			BuildTriangle(vh, rightAV, rightBV, zeroV);
			BuildTriangle(vh, rightBV, bottomAV, zeroV);
			BuildTriangle(vh, bottomAV, bottomBV, zeroV);
			BuildTriangle(vh, bottomBV, leftAV, zeroV);
			BuildTriangle(vh, leftAV, topAV, zeroV);
		}

		mesh.vertices = vertices.ToArray();
		mesh.triangles = triangles.ToArray();
		
		vh.FillMesh(mesh);
	}
}
