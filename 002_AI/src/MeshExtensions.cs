using System.Collections.Generic;
using UnityEngine;

public static class MeshExtensions
{
	/// <summary>
	/// Tests the point against each triangle in index order and stops at the first hit.
	/// </summary>
	public static bool ContainsPoint(this Mesh m, Vector2 p)
	{
		bool result = false;
		List<Vector2> list = new List<Vector2>();
		int[] triangles = m.triangles;
		foreach (int num in triangles)
		{
			// m.vertices returns a copied array on every access, so this allocates once per index.
			list.Add(m.vertices[num]);
			if (list.Count == 3)
			{
				result = list.ContainsPoint(p);
				if (result)
				{
					break;
				}
				list.Clear();
			}
		}
		return result;
	}
}
