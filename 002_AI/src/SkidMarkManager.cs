/*
 * Draws up to 16 skid-mark strips as one dynamic mesh. Start fixes the UVs and triangles once.
 * Line objects write positions into the shared static verts array and set pointsDirty, and
 * LateUpdate re-uploads the vertices when dirty and draws every frame. Allocate hands out strip
 * slots in a ring, so a 17th allocation reuses slot 0.
 */
using UnityEngine;

public class SkidMarkManager : SingleMonoBehaviour<SkidMarkManager>
{
	public const int pointsPerLine = 6;
	const int quadsPerLine = 5;
	public const int vertsPerPoint = 2;
	public const int maxLines = 16;
	const int indexesPerQuad = 6;

	internal int validLines;
	internal int linePut;

	internal static bool pointsDirty;

	Mesh mesh;
	protected static Vector3[] verts;

	public Material lineMaterial = null;


	void Start ()
	{
		// Each strip has 6 points of 2 vertices (12) and 5 quads of 6 indexes (30), giving 192
		// vertices and 480 indexes in all.
		verts = new Vector3[vertsPerPoint * pointsPerLine * maxLines];
		var uvs = new Vector2[vertsPerPoint * pointsPerLine * maxLines];
		var tris = new int[quadsPerLine * indexesPerQuad * maxLines];

		for (int i = 0; i < maxLines; i++)
		{
			var vi = i * pointsPerLine * vertsPerPoint;
			var ti = i * quadsPerLine * indexesPerQuad;
			for (int j = 0; j < pointsPerLine; ++j)
			{
				uvs[(j * vertsPerPoint) + vi] = new Vector2(0.0f, j / (float)quadsPerLine);
				uvs[(j * vertsPerPoint) + 1 + vi] = new Vector2(1.0f, j / (float)quadsPerLine);
			}
			for (int j = 0; j < quadsPerLine; ++j)
			{
				// Quad j joins pair a, a+1 to the next pair a+2, a+3 with triangles (a, a+1, a+3)
				// and (a+3, a+2, a), for example 0, 1, 3 and 3, 2, 0.
				tris[ti + (j * indexesPerQuad)] = vi + (j * vertsPerPoint);
				tris[ti + (j * indexesPerQuad) + 1] = vi + (j * vertsPerPoint) + 1;
				tris[ti + (j * indexesPerQuad) + 2] = vi + (j * vertsPerPoint) + vertsPerPoint + 1;
				tris[ti + (j * indexesPerQuad) + 3] = vi + (j * vertsPerPoint) + vertsPerPoint + 1;
				tris[ti + (j * indexesPerQuad) + 4] = vi + (j * vertsPerPoint) + vertsPerPoint;
				tris[ti + (j * indexesPerQuad) + 5] = vi + (j * vertsPerPoint);
			}
		}
		mesh = new()
		{
			name = "SkidMarks",
		};
		mesh.MarkDynamic();
		mesh.vertices = verts;
		mesh.uv = uvs;
		mesh.triangles = tris;
		// The bounds are fixed at a 2048-wide box because later vertex changes never recalculate
		// them.
		mesh.bounds = new Bounds(Vector3.zero, Vector3.one * 2048.0f);
		mesh.UploadMeshData(false);
	}


	internal static void Clear()
	{
		for (int i = 0; i < verts.Length; i++)
			verts[i] = Vector3.zero;
		pointsDirty = true;
	}


	void LateUpdate()
	{
		// hmm, mesh has to be modified before Drawmesh...
		if (pointsDirty)
		{
			mesh.vertices = verts;
			mesh.UploadMeshData(false);
			pointsDirty = false;
		}

		// mesh is drawn by shader directly, not used for maths
		Graphics.DrawMesh(mesh, Matrix4x4.identity, lineMaterial, 0, CameraManager.camera, 0, null, false, false);
	}


	public class Line
	{
		internal int vertexOffset;

		int vertexCount;
		Unity.Mathematics.float3 lastPoint0;
		Unity.Mathematics.float3 lastPoint1;

		const float thickness = 0.1875f;


		void SetPoints(Vector3 c0, Vector3 c1)
		{
			var i = vertexOffset;

			// The slots after the newest committed point are filled with that point, or with the
			// current point while fewer than two are committed. The current point always goes in
			// the last slot, so the strip reaches the wheel with zero-area quads in between.
			if (vertexCount < quadsPerLine)
			{
				Vector3 filler0;
				Vector3 filler1;
				if (vertexCount >= vertsPerPoint)
				{
					filler0 = lastPoint0;
					filler1 = lastPoint1;
				}
				else
				{
					filler0 = c0;
					filler1 = c1;
				}
				for (int j = vertexCount; j < quadsPerLine; j++)
				{
					SkidMarkManager.verts[i] = filler0;
					SkidMarkManager.verts[i + 1] = filler1;

					i += vertsPerPoint;
				}
			}

			SkidMarkManager.verts[i] = c0;
			SkidMarkManager.verts[i + 1] = c1;
		}


		public bool Update(Unity.Mathematics.float3 point, Unity.Mathematics.float3 sideDir)
		{
			var c0 = point + (sideDir * thickness);
			var c1 = point - (sideDir * thickness);

			SetPoints(c0, c1);

			if (vertexCount == 0)
			{
				vertexCount = 1;
				vertexOffset += vertsPerPoint;
				lastPoint0 = c0;
				lastPoint1 = c1;

				return true;
			}

			SkidMarkManager.pointsDirty = true;

			// Squared distance is compared with 0.1875, so a point is kept only once an edge moves
			// about 0.43 m. Nearer points stay uncommitted, and the next call rewrites the same
			// slots.
			if (Unity.Mathematics.math.max(u.Geometry.DistanceSquared(c1, lastPoint1), u.Geometry.DistanceSquared(c0, lastPoint0)) < thickness)
				return true;

			lastPoint0 = c0;
			lastPoint1 = c1;

			vertexCount++;
			vertexOffset += vertsPerPoint;

			// Returns false once all 6 points are committed.
			return vertexCount < pointsPerLine;
		}


		internal void Finish()
		{
		}
	}


	public static Line Allocate()
	{
		var line = new Line
		{
			vertexOffset = (instance.linePut * pointsPerLine * vertsPerPoint)
		};
		instance.linePut++;
		instance.linePut %= maxLines;
		return line;
	}
}
