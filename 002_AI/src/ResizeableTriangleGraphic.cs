/*
 * Draws a solid triangle that fills the object's rect, with its apex at the middle of the side
 * named by direction and its base along the opposite side. It lists the three corners for the
 * chosen direction and adds them to the VertexHelper twice: once multiplied by the canvas scale
 * factor and once unchanged. It then bakes the helper into mesh and hands that mesh to the
 * CanvasRenderer found from this object upward.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ResizeableTriangleGraphic : UIProceduralGraphic
{
	public enum Direction
	{
		up,
		right,
		down, 
		left
	}
	
	public Direction              direction;
	/// <summary>
	/// This list is kept between rebuilds and cleared each time.
	/// </summary>
	List<UIVertex>                uiVertices;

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
		
		if (uiVertices == null)
			uiVertices = new List<UIVertex>();
		else
			uiVertices.Clear();
		
		// GetComponentInParent searches this object first, then its parents.
		CanvasRenderer targetCanvasRender = GetComponentInParent<CanvasRenderer>();
		RectTransform targetRThis = GetComponentInParent<RectTransform>();
		Canvas canvas = GetComponentInParent<Canvas>();
		// With no Canvas the factor is 0, which collapses the scaled copies onto the origin.
		float canvasScaleOffset = canvas ? canvas.scaleFactor : 0;

		float height = targetRThis.rect.height;
		float width = targetRThis.rect.width;

		
		// Points lie at plus or minus half the rect size from the local origin: width 100 and
		// height 50 give up_left (-50, 25) and down_mid (0, -25).
		Vector3 up_left    = new Vector3(-0.5f * width, 0.5f * height);
		Vector3 up_mid     = new Vector3(0, 0.5f * height);
		Vector3 up_right   = new Vector3(0.5f * width, 0.5f * height);
		
		Vector3 mid_left   = new Vector3(-0.5f * width, 0);
		Vector3 mid_right  = new Vector3(0.5f * width, 0);
		
		Vector3 down_left  = new Vector3(-0.5f * width, -0.5f * height);
		Vector3 down_mid   = new Vector3(0, -0.5f * height);
		Vector3 down_right = new Vector3(0.5f * width, -0.5f * height);

		
		List<Vector3> temp_vertices = new List<Vector3>();

		// For down, the base runs along the top edge and the apex sits at the bottom middle; the
		// other directions turn this layout.
		if (direction == Direction.down)
		{
			temp_vertices.Add(up_left);
			temp_vertices.Add(down_mid);
			temp_vertices.Add(up_right);
		}

		if (direction == Direction.left)
		{
			temp_vertices.Add(down_right);
			temp_vertices.Add(mid_left);
			temp_vertices.Add(up_right);
		}
		
		if (direction == Direction.up)
		{
			temp_vertices.Add(down_left);
			temp_vertices.Add(up_mid);
			temp_vertices.Add(down_right);
		}
		
		if (direction == Direction.right)
		{
			temp_vertices.Add(down_left);
			temp_vertices.Add(mid_right);
			temp_vertices.Add(up_left);
		}
		

		UIVertex vertexTemplate = UIVertex.simpleVert;
		vertexTemplate.color = color;
		
		// This first pass fills indices 0-2 with scaled copies, and the second pass fills 3-5.
		foreach (Vector3 v in temp_vertices)
		{
			vertexTemplate.position = v * canvasScaleOffset;
			uiVertices.Add(vertexTemplate);
		}
		
		foreach (Vector3 v in temp_vertices)
		{
			vertexTemplate.position = v;
			uiVertices.Add(vertexTemplate);
		}
		
		foreach (UIVertex uiVertex in uiVertices)
		{
			vh.AddVert(uiVertex);
		}
		
		// Indices 3-5 are the unscaled copies, so the triangle fills the rect whatever the
		// scaleFactor, and also when there is no Canvas.
		vh.AddTriangle(3, 4, 5);
		
		vh.FillMesh(mesh);
		
		targetCanvasRender.SetMesh(mesh);
	}
}
