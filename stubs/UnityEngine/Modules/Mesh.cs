// Stand-in for the Unity engine: Mesh (vertex and index data, bounds, normals) kept on the CPU.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public struct BoneWeight
    {
        public float weight0 { get; set; }
        public float weight1 { get; set; }
        public float weight2 { get; set; }
        public float weight3 { get; set; }
        public int boneIndex0 { get; set; }
        public int boneIndex1 { get; set; }
        public int boneIndex2 { get; set; }
        public int boneIndex3 { get; set; }
    }

    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0], norms = new Vector3[0];
        Vector4[] tans = new Vector4[0];
        Color[] cols = new Color[0];
        BoneWeight[] weights = new BoneWeight[0];
        readonly Vector2[][] uvs = new Vector2[8][];
        List<int[]> subs = new List<int[]> { new int[0] };
        List<MeshTopology> topo = new List<MeshTopology> { MeshTopology.Triangles };

        public Mesh() { name = ""; }
        internal override Object CloneObject() { var m = new Mesh(); m.CopyFrom(this); return m; }
        internal void CopyFrom(Mesh s)
        {
            verts = s.verts.ToArray(); norms = s.norms.ToArray(); tans = s.tans.ToArray(); cols = s.cols.ToArray(); weights = s.weights.ToArray();
            for (int i = 0; i < uvs.Length; i++) uvs[i] = s.uvs[i]?.ToArray();
            subs = s.subs.Select(a => a.ToArray()).ToList(); topo = s.topo.ToList(); bounds = s.bounds;
        }

        public Bounds bounds { get; set; }
        public int vertexCount => verts.Length;
        public int subMeshCount { get => subs.Count; set { while (subs.Count < value) { subs.Add(new int[0]); topo.Add(MeshTopology.Triangles); } if (value < subs.Count) { subs.RemoveRange(value, subs.Count - value); topo.RemoveRange(value, topo.Count - value); } } }
        public Vector3[] vertices { get => verts.ToArray(); set => verts = (value ?? new Vector3[0]).ToArray(); }
        /// <summary>
        /// Arrays of any length are stored here; Unity rejects a normals array whose length differs
        /// from the vertex count with an error.
        /// </summary>
        public Vector3[] normals { get => norms.ToArray(); set => norms = (value ?? new Vector3[0]).ToArray(); }
        public Vector4[] tangents { get => tans.ToArray(); set => tans = (value ?? new Vector4[0]).ToArray(); }
        public Color[] colors { get => cols.ToArray(); set => cols = (value ?? new Color[0]).ToArray(); }
        public Color32[] colors32 { get => cols.Select(c => (Color32)c).ToArray(); set => cols = (value ?? new Color32[0]).Select(c => (Color)c).ToArray(); }
        public Vector2[] uv { get => GetUv(0); set => uvs[0] = value?.ToArray(); }
        public Vector2[] uv2 { get => GetUv(1); set => uvs[1] = value?.ToArray(); }
        public Vector2[] uv3 { get => GetUv(2); set => uvs[2] = value?.ToArray(); }
        public BoneWeight[] boneWeights { get => weights.ToArray(); set => weights = (value ?? new BoneWeight[0]).ToArray(); }
        /// <summary>
        /// Indices are stored without a range check here; Unity refuses triangles that reference
        /// vertices past the vertex count and reports an error.
        /// </summary>
        public int[] triangles { get => subs.SelectMany(s => s).ToArray(); set { subs = new List<int[]> { (value ?? new int[0]).ToArray() }; topo = new List<MeshTopology> { MeshTopology.Triangles }; RecalculateBounds(); } }
        Vector2[] GetUv(int ch) => uvs[ch]?.ToArray() ?? new Vector2[0];

        public void Clear(bool keepVertexLayout = true)
        {
            verts = new Vector3[0]; norms = new Vector3[0]; tans = new Vector4[0]; cols = new Color[0]; weights = new BoneWeight[0];
            Array.Clear(uvs); subs = new List<int[]> { new int[0] }; topo = new List<MeshTopology> { MeshTopology.Triangles }; bounds = default;
        }
        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default; return; }
            var b = new Bounds(verts[0], Vector3.zero); foreach (var v in verts) b.Encapsulate(v); bounds = b;
        }
        // Area-weighted vertex normals from the triangles.
        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            for (int s = 0; s < subs.Count; s++)
            {
                if (topo[s] != MeshTopology.Triangles) continue;
                var t = subs[s];
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    var f = Vector3.Cross(verts[t[i + 1]] - verts[t[i]], verts[t[i + 2]] - verts[t[i]]);
                    n[t[i]] += f; n[t[i + 1]] += f; n[t[i + 2]] += f;
                }
            }
            norms = n.Select(v => v.normalized).ToArray();
        }
        /// <summary>
        /// Empty here; in Unity this only hints that the mesh will be updated often.
        /// </summary>
        public void MarkDynamic() { }
        /// <summary>
        /// Empty here, so the mesh stays readable even when markNoLongerReadable is true; in Unity
        /// that flag frees the CPU copy of the data after upload.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable) { }

        public void SetVertices(List<Vector3> inVertices) => verts = inVertices.ToArray();
        public void SetVertices(Vector3[] inVertices) => verts = inVertices.ToArray();
        public void SetNormals(List<Vector3> inNormals) => norms = inNormals.ToArray();
        public void SetTangents(List<Vector4> inTangents) => tans = inTangents.ToArray();
        public void SetColors(List<Color> inColors) => cols = inColors.ToArray();
        public void SetUVs(int channel, List<Vector2> uvs) => this.uvs[channel] = uvs.ToArray();
        public void SetUVs(int channel, Vector2[] uvs) => this.uvs[channel] = uvs.ToArray();
        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true) => SetIndices(triangles.ToArray(), MeshTopology.Triangles, submesh, calculateBounds);
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true) => SetIndices(triangles, MeshTopology.Triangles, submesh, calculateBounds);
        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds = true)
        {
            if (submesh >= subMeshCount) subMeshCount = submesh + 1;
            subs[submesh] = indices.ToArray(); topo[submesh] = topology;
            if (calculateBounds) RecalculateBounds();
        }
        public void SetIndices(List<int> indices, MeshTopology topology, int submesh, bool calculateBounds = true) => SetIndices(indices.ToArray(), topology, submesh, calculateBounds);
        public int[] GetIndices(int submesh) => subs[submesh].ToArray();
        public void GetIndices(List<int> indices, int submesh) { indices.Clear(); indices.AddRange(subs[submesh]); }
        public uint GetIndexCount(int submesh) => (uint)subs[submesh].Length;
        public void GetVertices(List<Vector3> vertices) { vertices.Clear(); vertices.AddRange(verts); }
        public void GetNormals(List<Vector3> normals) { normals.Clear(); normals.AddRange(norms); }
        public void GetUVs(int channel, List<Vector2> uvs) { uvs.Clear(); if (this.uvs[channel] != null) uvs.AddRange(this.uvs[channel]); }
        public void GetBoneWeights(List<BoneWeight> boneWeights) { boneWeights.Clear(); boneWeights.AddRange(weights); }
    }
}
