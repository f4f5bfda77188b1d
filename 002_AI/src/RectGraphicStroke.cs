/*
 * Builds a rectangular outline from four quads, one per side, placed inside the RectTransform rect
 * and sized by thickness in local units, then fills the VertexHelper from the resulting mesh.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


[ExecuteInEditMode]
public class RectGraphicStroke : UIProceduralGraphic
{

	public float              thickness = 1f;
	[SerializeField] Texture
		m_Texture;



	protected override void OnDestroy()
	{
		base.OnDestroy();
		// DestroyImmediate also works in edit mode, where this component runs because of
		// ExecuteInEditMode.
		DestroyImmediate(mesh);
	}
	
	protected override void OnPopulateMesh(VertexHelper vh)
	{
		// The mesh, the vertex and triangle lists and the position-to-index map are emptied on
		// each rebuild, so no geometry from an earlier pass is kept.
		vh.Clear();

		if (mesh == null)
			mesh = new Mesh();
		else
			mesh.Clear();

		if (vertices == null)
			vertices = new List<Vector3>();
		else
			vertices.Clear();

		if (triangles == null)
			triangles = new List<int>();
		else
			triangles.Clear();

		if (posToIndex == null)
			posToIndex = new Dictionary<Vector2, int>();
		else
			posToIndex.Clear();


		// Color
		UIVertex c1 = UIVertex.simpleVert;
		c1.color = color;
		
		Rect rect = rectTransform.rect;
		// Edges are offset by the pivot: width 100 with pivot x 0.5 gives x1 -50 and x2 50.
		float x1 = -rect.width * rectTransform.pivot.x; // Min X
		float x2 = rect.width - rect.width * rectTransform.pivot.x; // Max X
		float y1 = -rect.height * rectTransform.pivot.y; // Min Y
		// The bottom and top strips take the full width and the side strips fit between them, so
		// no corner is covered twice.
		float y2 = rect.height - rect.height * rectTransform.pivot.y; // Max Y

		// Bottom
		BuildQuad(vh, c1, new Vector2(x1, y1), new Vector2(x2, y1 + thickness));
		// Right
		BuildQuad(vh, c1, new Vector2(x2 - thickness, y1 + thickness), new Vector2(x2, y2 - thickness));
		// Top
		BuildQuad(vh, c1, new Vector2(x2, y2 - thickness), new Vector2(x1, y2));
		// Left
		BuildQuad(vh, c1, new Vector2(x1, y2 - thickness), new Vector2(x1 + thickness, y1 + thickness));
		
		
		mesh.vertices = vertices.ToArray();
		mesh.triangles = triangles.ToArray();
		
		// FillMesh runs only when the helper holds more than three vertices.
		if (vh.currentVertCount > 3)
			vh.FillMesh(mesh);
	}
}
