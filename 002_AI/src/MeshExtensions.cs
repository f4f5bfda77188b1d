/*
 * Tests whether a 2D point lies inside any triangle of a mesh and stops at the first hit. Vertices
 * are converted to Vector2, so their z is dropped, and each group of three indices is checked as
 * one triangle.
 */
using System.Collections.Generic;
using UnityEngine;

public static class MeshExtensions
{
	public static bool ContainsPoint(this Mesh m, Vector2 p)
	{
		bool result = false;
		List<Vector2> triangle = new List<Vector2>();
		int[] triangles = m.triangles;
		foreach (int vertexIndex in triangles)
		{
			triangle.Add(m.vertices[vertexIndex]);
			if (triangle.Count == 3)
			{
				result = triangle.ContainsPoint(p);
				if (result)
				{
					break;
				}
				triangle.Clear();
			}
		}
		return result;
	}
}
