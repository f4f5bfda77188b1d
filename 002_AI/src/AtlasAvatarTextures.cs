/*
 * Bakes an avatar's separate skinned part meshes into one mesh and one material, shown through a
 * single renderer. AtlasSkinMeshTextures draws each part's diffuse texture, and its mask combined
 * with its occlusion, into fixed cells of two render textures and turns them into textures. It
 * then joins every part's vertices, normals, bone weights and indices, remaps each part's UVs into
 * its cell, and puts the result on part 10 while hiding the other parts. Results go into a static
 * cache keyed by the appearance bytes; later calls reuse them and ClearCache trims them.
 */
using System.Collections;
using System.Collections.Generic;
using Daldatec.Catalog;
using u;
using UnityEngine;

public class AtlasAvatarTextures : MonoBehaviour
{
    /// <summary>
    /// Atlas cell for each part index, in the 0..1 space set by GL.LoadOrtho. Part i is drawn into
    /// atlas[i] and its UVs are remapped to that cell, so the array needs an entry for every index
    /// below partCount. For example, index 10 gets a 0.5 by 0.5 cell starting at (0.5, 0.375).
    /// </summary>
    private static readonly Rect[] atlas =
    {
        new Rect(0, 0, 0.125f, 0.125f), new Rect(0.125f, 0, 0.125f, 0.125f), new Rect(0, 0.125f, 0.25f, 0.25f),
        new Rect(0, 0.375f, 0.25f, 0.25f), new Rect(0, 0.625f, 0.25f, 0.25f), new Rect(0.25f, 0.125f, 0.25f, 0.25f),
        new Rect(0.5f, 0.125f, 0.25f, 0.25f), new Rect(0.75f, 0.125f, 0.25f, 0.25f), new Rect(0.25f, 0.375f, 0.25f, 0.25f),
        new Rect(0.25f, 0.625f, 0.25f, 0.25f), new Rect(0.5f, 0.375f, 0.5f, 0.5f)
    };

    /// <summary>
    /// Shared by every instance. Each uncached bake adds an entry, and only ClearCache removes
    /// them.
    /// </summary>
    private static List<CacheEntry> cache = new List<CacheEntry>();
    private const int maxCacheSize = 32;

    private const int maxAtlasSizeDiffuse = 512;
    /// <summary>
    /// Also used as the diffuse size when GPU copy is unavailable or memory is low.
    /// </summary>
    private const int maxAtlasSizeMask = 256;

    private const int partCount = AvatarOutfitData.partCount;

    /// <summary>
    /// Drops cached bakes whose appearance differs from LoginManager.appearance, destroying their
    /// materials and counting them as possibly unused resources. One matching entry, the last one
    /// found, is kept. Returns false and changes nothing when the cache holds zero or one entry.
    /// </summary>
    public static bool ClearCache()
    {
        if (cache.Count <= 1)
            return false;

        var last = default(CacheEntry);
        for (int i = 0; i < cache.Count; ++i)
        {
            // Force keep cached copy if matches latest data
            byte appearanceDiff = 0;
            var oldData = cache[i].appearance;
            // Byte subtraction wraps, so any differing byte leaves a nonzero bit in the OR. The
            // result is zero only when all byteCount bytes match.
            for (int d = 0; d < AvatarOutfitData.byteCount; d++) appearanceDiff |= (byte)(oldData[d] - LoginManager.appearance[d]);
            if (appearanceDiff == 0) last = cache[i];
            else
            {
                cache[i].Dispose();
                MemoryManager.mightHaveUnusedResourcesCounter++;
            }
        }

        cache.Clear();
        // A default entry has a null appearance, so an entry is re-added only when a match was
        // found.
        if (last.appearance != null) cache.Add(last);

        return true;
    }

    /// <summary>
    /// Draws the full 0..1 texture coordinate range into rect r with immediate-mode GL, stretching
    /// whatever the current pass samples into that atlas cell.
    /// </summary>
    static void DrawQuad(Rect r)
    {
        GL.Begin(GL.QUADS);
        GL.TexCoord(new Vector3(0, 0, 0));
        GL.Vertex3(r.xMin, r.yMin, 0);
        GL.TexCoord(new Vector3(0, 1, 0));
        GL.Vertex3(r.xMin, r.yMax, 0);
        GL.TexCoord(new Vector3(1, 1, 0));
        GL.Vertex3(r.xMax, r.yMax, 0);
        GL.TexCoord(new Vector3(1, 0, 0));
        GL.Vertex3(r.xMax, r.yMin, 0);
        GL.End();
    }

    private void OnDestroy()
    {
    }

    private struct CacheEntry
    {
        public byte[] appearance;
        public Material material;
        public Mesh mesh;

        /// <summary>
        /// Destroys the cached material; the mesh and appearance references are only dropped.
        /// </summary>
        public void Dispose() {
            Destroy(material);
            material = null;
            mesh = null;
            appearance = null;
        }
    }

    public IEnumerator AtlasSkinMeshTextures(Color teamColor, PlayerAvatar avatar)
    {
        List<SkinnedMeshRenderer> SMRs = avatar.meshes;
        byte[] appearance = avatar.appearance;
        // Cache hit: reuse the baked mesh with a fresh copy of its material, so each avatar gets
        // its own team color without changing the cached material.
        for (int i = 0; i < cache.Count; ++i)
        {
            CacheEntry cur = cache[i];
            if ((UGen.Equals(appearance, cur.appearance)))
            {
                for (int j = 0; j < partCount; j++)
                {
                    var smr = SMRs[j];
                    // Only part 10 keeps a renderer, which carries the merged mesh; every other
                    // part is deactivated.
                    if (j != 10)
                        smr.gameObject.SetActive(false);
                    else
                    {
                        var material = new Material(cur.material);
                        material.SetColor(MaterialProp.TeamColor, teamColor);
                        smr.material = material;
                        smr.sharedMesh = cur.mesh;
                    }
                }
                yield break;
            }
        }

        // Wait until LateUpdateAvatars copies mesh data to Main Thread buffers
        yield return new WaitForEndOfFrame();

        var supportsGpuCopy = QualityManager.supportsGpuCopy;

        // Full quality (GPU copy and not low memory) gives a 512 diffuse atlas, otherwise 256.
        // RGB565 is used only together with GPU copy.
        var texDim = supportsGpuCopy && !QualityManager.isLowMem ? maxAtlasSizeDiffuse : maxAtlasSizeMask;
        bool support565 = QualityManager.supports565 && supportsGpuCopy;
        var colorFormat = support565 ? RenderTextureFormat.RGB565 : RenderTextureFormat.ARGB32;
        var texColorFormat = support565 ? TextureFormat.RGB565 : TextureFormat.ARGB32;

        var rtDesc = new RenderTextureDescriptor(texDim, texDim, colorFormat, 0);
        rtDesc.autoGenerateMips = false;
        // Mips are generated on the render texture only when they can be copied on the GPU; the
        // readback path builds them with Apply instead.
        rtDesc.useMipMap = supportsGpuCopy;

        var diffuseRT = RenderTexture.GetTemporary(rtDesc);

        Graphics.SetRenderTarget(diffuseRT);

        GL.LoadOrtho();
        for (int i = 0; i < partCount; i++)
        {
            var material = SMRs[i].sharedMaterial;
            var prevShader = material.shader;
            // The part's shared material is switched to the bake shader only for this pass and
            // restored right after, so the part's material ends up as it was.
            material.shader = SingleWindow<AvatarCustomizationController>.instance.bakeDiffuseShader;
            material.SetPass(0);

            DrawQuad(atlas[i]);

            material.shader = prevShader;
        }

        var tx = new Texture2D(texDim, texDim, texColorFormat, true, false);

        // Without GPU copy, the diffuse render texture stays allocated and is read back after the
        // mask pass.
        if (supportsGpuCopy)
        {
            diffuseRT.GenerateMips();
            Graphics.CopyTexture(diffuseRT, tx);
            diffuseRT.DiscardContents();
            RenderTexture.ReleaseTemporary(diffuseRT);
        }

        // The mask atlas is 256 at full quality and 128 otherwise, reusing the diffuse
        // descriptor's format and mip settings.
        var maskDim = supportsGpuCopy && !QualityManager.isLowMem ? maxAtlasSizeMask : 128;
        rtDesc.width = maskDim;
        rtDesc.height = maskDim;
        var maskRt = RenderTexture.GetTemporary(rtDesc);

        Graphics.SetRenderTarget(maskRt);

        GL.LoadOrtho();
        for (int i = 0; i < partCount; i++)
        {
            var material = SMRs[i].sharedMaterial;
            Texture2D mask = (Texture2D)material.GetTexture("_Mask");
            Texture2D occl = (Texture2D)material.GetTexture("_Occlusion");

            // A new blit material per part, copied from the pool's blit material, takes _Mask as
            // main texture and _Occlusion as _Tex2, combining both into the part's mask cell.
            Material blit = new Material(SingleMonoBehaviour<PhotonPool>.instance.blitTextureMaterial.shader);
            blit.CopyPropertiesFromMaterial(SingleMonoBehaviour<PhotonPool>.instance.blitTextureMaterial);

            blit.mainTexture = mask;
            blit.SetTexture("_Tex2", occl);
            blit.SetPass(0);

            DrawQuad(atlas[i]);
        }

        var tmx = new Texture2D(maskDim, maskDim, texColorFormat, true, false);

        if (supportsGpuCopy)
        {
            maskRt.GenerateMips();
            Graphics.CopyTexture(maskRt, tmx);
            maskRt.DiscardContents();
            RenderTexture.ReleaseTemporary(maskRt);
        }
        else
        {
            // Readback path: wait one frame, then ReadPixels from whichever render texture is
            // active. Apply(true, true) builds mips and drops the CPU copy. The mask is read
            // first, then diffuseRT is made active for the diffuse read.
            yield return null;
            RenderTexture.active = maskRt;
            tmx.ReadPixels(new Rect(0, 0, maskDim, maskDim), 0, 0, false);
            tmx.Apply(true, true);
            maskRt.DiscardContents();

            RenderTexture.active = diffuseRT;
            RenderTexture.ReleaseTemporary(maskRt);

            tx.ReadPixels(new Rect(0, 0, texDim, texDim), 0, 0, false);
            tx.Apply(true, true);
            RenderTexture.active = null;
            diffuseRT.DiscardContents();
            RenderTexture.ReleaseTemporary(diffuseRT);
        }

        var meshMaterial = new Material(SingleWindow<AvatarCustomizationController>.instance.mergedAOShader);
        meshMaterial.name = "Wardrobe_TeamMaterial";
        meshMaterial.SetTexture("_MainTex", tx);
        meshMaterial.SetTexture("_Mask", tmx);
        // Occlusion is already baked into the mask atlas, so the merged material has no occlusion
        // texture of its own.
        meshMaterial.SetTexture("_Occlusion", null);
        meshMaterial.SetFloat("_teamColorAmount", 0.98f);
        meshMaterial.SetFloat("_dyeAmount", 0f);
        meshMaterial.SetFloat("_skinColorAmount", 0f);

        // Totals of vertices and submesh-0 indices over all parts size the merged arrays; only
        // submesh 0 of each part is merged.
        int v = 0, i_i = 0;
        for (int i = 0; i < partCount; i++)
        {
            var mesh = SMRs[i].sharedMesh;
            v += mesh.vertexCount;
            i_i += (int)mesh.GetIndexCount(0);
        }

        // The pooled lists are refilled by each Get call per part and returned with Free after the
        // loop.
        List<Vector3> vertsList = Pool<List<Vector3>>.Alloc();
        var verts = new Vector3[v];
        var normals = new Vector3[v];
        List<int> indexList = Pool<List<int>>.Alloc();
        var indices = new int[i_i];
        List<Vector2> uvList = Pool<List<Vector2>>.Alloc();
        var uvs = new Vector2[v];
        List<BoneWeight> boneWeightList = Pool<List<BoneWeight>>.Alloc();
        var boneWeights = new BoneWeight[v];

        Mesh newMesh = null;
        int indiceOffset = 0;
        int vertOffset = 0;
        for (int i = 0; i < partCount; i++)
        {
            var smr = SMRs[i];

            var mesh = smr.sharedMesh;
            mesh.GetVertices(vertsList);
            int tVerts = vertsList.Count;
            vertsList.CopyTo(verts, vertOffset);

            // vertsList is reused for normals after its count was saved in tVerts and its vertices
            // copied.
            mesh.GetNormals(vertsList);
            vertsList.CopyTo(normals, vertOffset);

            mesh.GetBoneWeights(boneWeightList);
            boneWeightList.CopyTo(boneWeights, vertOffset);

            mesh.GetUVs(0, uvList);

            mesh.GetIndices(indexList, 0);
            int tIndices = indexList.Count;

            // Each part's indices are shifted by the vertices already copied. For example, if the
            // first part has 300 vertices, index 0 of the second part becomes 300.
            for (int j = 0; j < tIndices; j++) indices[indiceOffset + j] = indexList[j] + vertOffset;
            for (int j = 0; j < tVerts; j++)
            {
                Vector2 uv = uvList[j];
                // Remap into the part's cell. Fractional parts wrap tiled UVs, but exactly 1 stays
                // 1 so a right or top edge does not fold back to the cell start. For atlas[2] =
                // (0, 0.125, 0.25, 0.25), uv (0.5, 1) becomes (0.125, 0.375). Mathf.Lerp clamps,
                // so negative remainders land on the cell's min edge.
                uv.x = Mathf.Lerp(atlas[i].xMin, atlas[i].xMax, uv.x == 1f ? 1f : uv.x % 1);
                uv.y = Mathf.Lerp(atlas[i].yMin, atlas[i].yMax, uv.y == 1f ? 1f : uv.y % 1);
                uvs[vertOffset + j] = uv;
            }

            if (i != 10)
            {
                smr.gameObject.SetActive(false);
            }
            else
            {
                var material = new Material(meshMaterial);
                material.SetColor(MaterialProp.TeamColor, teamColor);
                smr.material = material; //! assigns a brand new material instance
                // Part 10's mesh is copied with Instantiate, so the merged mesh keeps that part's
                // bind poses while its vertex data is replaced below. Its renderer's bones are
                // then used for every part's bone weights.
                newMesh = Instantiate(mesh);
                smr.sharedMesh = newMesh;
            }

            vertOffset += tVerts;
            indiceOffset += tIndices;
        }

        vertsList.Free();
        indexList.Free();
        uvList.Free();
        boneWeightList.Free();

        // Vertices are assigned before SetIndices so the new indices are in range of the larger
        // vertex count. UploadMeshData(true) then frees the CPU-side copy.
        newMesh.vertices = verts;
        newMesh.boneWeights = boneWeights;
        newMesh.normals = normals;
        newMesh.uv = uvs;
        newMesh.SetIndices(indices, MeshTopology.Triangles, 0);
        newMesh.UploadMeshData(true);

        // The appearance array is stored as the key that later calls compare by content through
        // UGen.Equals.
        cache.Add(
            new CacheEntry
            {
                appearance = appearance,
                material = meshMaterial,
                mesh = newMesh
            }
        );
    }
}
