/*
 * Builds and tracks level-of-detail and distance-fade render entries for voxel level objects.
 * GetLod makes and caches a reduced copy of a material. SetLodDistanceThreshold maps a quality
 * setting to an LOD distance, Unity's lodBias and a draw-distance gain, and rescales entries
 * already stored in the static arrays. CombineList walks a voxel linked list threaded through
 * VoxelStruct.next: it either instantiates each voxel on its own, or splits the group in space and
 * merges its meshes into the first voxel's object, then files each result into its
 * CombineContext's LOD or fade lists. AttachToStickyBlock and AttachToMovingPlaform build such
 * lists by claiming neighbouring voxels with a parent mark, and EnumerateFilled reports the cells
 * a voxel occupies to callbacks like those in the small context classes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Unity.Mathematics;
using UnityEngine;
using static Unity.Mathematics.math;
using Time = UnityEngine.Time;
using EvviNex;

namespace u {
    public static partial class LodManager {
        public const int provokingVertex = 2;

        /// <summary>
        /// Upper limits on the longest side of a merged batch in CombineList, measured on the
        /// bounding box of the voxels' c positions: 24 when the metadata allows static merging,
        /// else 16. The 16 is also the bit shift in VoxelsByType.GetHashCode.
        /// </summary>
        private const int maxBatchSizeDynamic = 16, maxBatchSizeStatic = 24;
        private const int lodsPerFrame = 20;
        private static int currentLodIteratorStatic;
        private static int currentFadeIteratorStatic;
        private static int currentLodIteratorDynamic;
        private static int currentFadeIteratorDynamic;
        /// <summary>
        /// Cache for GetLod holding one reduced copy per source material, keyed with
        /// UnityEqualityComparer, so lookups follow that comparer rather than default equality.
        /// </summary>
        private static Dictionary<Material, Material> lodMaterials = new Dictionary<Material, Material>(64, UnityEqualityComparer<Material>.d);

        /// <summary>
        /// Returns the cached reduced copy of m, creating it on first use. The copy drops the
        /// normal and occlusion maps and their keywords, and also the specular keyword when
        /// wantSpecular is false. The cache is keyed only by m, so a later call with a different
        /// wantSpecular returns the copy made by the first call.
        /// </summary>
        public static Material GetLod(this Material m, bool wantSpecular) {
            if (lodMaterials.TryGetValue(m, out var lod))
                return lod;

            // new Material(m) makes a separate material, so the keyword and texture changes below
            // leave the source untouched.
            var l = new Material(m);
            l.DisableKeyword("_NORMALMAP");
            l.SetTexture("_BumpMap", null);
            l.DisableKeyword("_OCCLUSION");
            l.SetTexture("_OcclusionMap", null);
            if (!wantSpecular) {
                l.DisableKeyword("_SPECULAR");
            }
            lodMaterials.Add(m, l);
            return l;
        }

        /// <summary>
        /// True when the normal-map keyword is on; GetLod turns this keyword off on its copies, so
        /// those copies report false.
        /// </summary>
        static bool WantsTangents(Material mat) => mat.IsKeywordEnabled("_NORMALMAP");

        static float lodDistance = 20.0f;
        /// <summary>
        /// Kept equal to lodDistance squared (20² = 400 here) so that distance checks can compare
        /// squared lengths; SetLodDistanceThreshold updates both together.
        /// </summary>
        internal static float lodDistanceSquared = 400.0f;
        /// <summary>
        /// Multiplier applied to each VoxelMetadata.maxDrawDistance when an entry is added;
        /// SetLodDistanceThreshold pushes later changes into entries already stored.
        /// </summary>
        internal static float maxDrawDistanceGain = 1f;

        /// <summary>
        /// Maps a quality setting to a draw-distance gain, the LOD switch distance and Unity's
        /// QualitySettings.lodBias. It then rescales every stored maxDrawDistanceSquared so that
        /// existing entries match the new gain.
        /// </summary>
        public static void SetLodDistanceThreshold(QualitySetting quality) {
            var prev = maxDrawDistanceGain;
            switch (quality) {
                case QualitySetting.Low:
                    maxDrawDistanceGain = 0.75f;
                    break;
                case QualitySetting.Medium:
                    maxDrawDistanceGain = 1.0f;
                    break;
                case QualitySetting.Fancy:
                    maxDrawDistanceGain = 1.625f;
                    break;
                case QualitySetting.Admin:
                    maxDrawDistanceGain = 3f;
                    break;
                // Unspecified keeps the current gain, so the ratio below is 1 and stored distances
                // stay as they are.
                case QualitySetting.Unspecified:
                    break;
                // Any other value, High included, gets 1.25.
                default:
                    maxDrawDistanceGain = 1.25f;
                    break;
            }
            // Both ladders depend on the enum's declared order: each value takes the first bracket
            // it falls into, and anything ordered after Fancy gets 1024. Fancy, for example, gives
            // lodDistance 26, lodDistanceSquared 676 and lodBias 24.
            lodDistance = quality <= QualitySetting.Low ? 14 :
                quality <= QualitySetting.Medium ? 18 :
                quality <= QualitySetting.High ? 24 :
                quality <= QualitySetting.Fancy ? 26 : 1024;
            lodDistanceSquared = lodDistance * lodDistance;
            QualitySettings.lodBias = quality <= QualitySetting.Low ? 8 :
                quality <= QualitySetting.Medium ? 12 :
                quality <= QualitySetting.High ? 16 :
                quality <= QualitySetting.Fancy ? 24 : 1024;

            // Entries store squared distances, so the gain ratio is squared too. Going from Medium
            // (1.0) to Fancy (1.625) gives a ratio of 2.640625, which turns a stored 100² = 10000
            // into 26406.25 = 162.5². prev is never zero because no case sets a zero gain.
            var ratio = FloatN.Squared(maxDrawDistanceGain / prev);
            // Static LOD distances live in lodStaticV rather than lodStatic. Each array may still
            // be null before it is first assigned, hence the checks.
            if (lodStaticV != null)
                for (var i = 0; i < lodStaticV.Length; i++)
                    lodStaticV[i].maxDrawDistanceSquared *= ratio;
            if (lodDynamic != null)
                for (var i = 0; i < lodDynamic.Length; i++)
                    lodDynamic[i].maxDrawDistanceSquared *= ratio;
            if (fadeoutStatic != null)
                for (var i = 0; i < fadeoutStatic.Length; i++)
                    fadeoutStatic[i].maxDrawDistanceSquared *= ratio;
            if (fadeoutDynamic != null)
                for (var i = 0; i < fadeoutDynamic.Length; i++)
                    fadeoutDynamic[i].maxDrawDistanceSquared *= ratio;
        }


        /// <summary>
        /// Counts the axes on which the point lies outside the minCb..maxCb box. A point outside on
        /// zero or one axis is returned unchanged; on two or more, each offending axis is snapped
        /// to minC or maxC. With maxCb = (4,4,4) and c = (5,5,0), xH = yH = 1, so x and y become
        /// maxC.x and maxC.y while z stays 0.
        /// </summary>
        static Vector3 ClampCorner(Vector3 c, ref CornerBounds a) {
            var xH = c.x > a.maxCb.x ? 1 : 0;
            var xL = c.x < a.minCb.x ? 1 : 0;
            var yH = c.y > a.maxCb.y ? 1 : 0;
            var yL = c.y < a.minCb.y ? 1 : 0;
            var zH = c.z > a.maxCb.z ? 1 : 0;
            var zL = c.z < a.minCb.z ? 1 : 0;

            if (xH + xL + yH + yL + zH + zL <= 1)
                return c;

            if (xH != 0) c.x = a.maxC.x;
            else if (xL != 0) c.x = a.minC.x;
            if (yH != 0) c.y = a.maxC.y;
            else if (yL != 0) c.y = a.minC.y;
            if (zH != 0) c.z = a.maxC.z;
            else if (zL != 0) c.z = a.minC.z;

            return c;
        }

        internal struct MaterialPair {
            public Material mat;
            public Material lodMat;
        }

        /// <summary>
        /// Static LOD entry split in two. The object references sit here, while the values
        /// (extents, visibility, squared draw distance, disabled flag) sit in V. Add appends one of
        /// each to the two lists of Lists at the same moment, so index i in one matches index i in
        /// the other.
        /// </summary>
        internal struct LodStatic {
            public MeshFilter meshFilter;
            public MeshRenderer meshRenderer;
            public Material material0;
            public Material material1;
            public UnityEngine.Mesh lod0;
            public UnityEngine.Mesh lod1;

            /// <summary>
            /// Records go with lod0 and lod1 as its meshes, the renderer's current shared material
            /// as material0 and lodMat as material1. Extents come from the lod1 mesh under go's
            /// transform. The draw distance is the metadata value times the current gain, squared:
            /// 50 with gain 1.25 stores 62.5² = 3906.25. go must carry a MeshRenderer, because its
            /// sharedMaterial is read directly.
            /// </summary>
            public static void Add(GameObject go, UnityEngine.Mesh lod0, UnityEngine.Mesh lod1, VoxelMetadata meta,
                Material lodMat, bool disabled, Lists l) {
                var filter0 = go.GetComponent<MeshFilter>();
                var lod_static = new LodStatic();
                var v = new V();
                v.extents = new Extents(go.transform, lod1);
                lod_static.meshFilter = filter0;
                lod_static.lod0 = lod0;
                lod_static.lod1 = lod1;
                v.maxDrawDistanceSquared = FloatN.Squared(meta.maxDrawDistance * maxDrawDistanceGain);
                v.disabled = disabled;
                lod_static.meshRenderer = go.GetComponent<MeshRenderer>();
                lod_static.material0 = lod_static.meshRenderer.sharedMaterial;
                lod_static.material1 = lodMat;
                // The two lists grow together here; appending to only one would misalign every
                // later index pair.
                l.l.Add(lod_static);
                l.v.Add(v);
            }

            public struct Lists {
                public List<LodStatic> l;
                public List<V> v;
            }

            public struct V {
                public Extents extents;
                public VisibilityState visibility;
                public float maxDrawDistanceSquared;
                public const bool swapMaterials = true;
                public bool disabled;
            }
        }

        /// <summary>
        /// Dynamic LOD entry: unlike LodStatic it stores the transform and game object instead of
        /// precomputed extents, and it keeps all fields in one struct and one list.
        /// </summary>
        internal struct LodDynamic {
            public Transform tr;
            public GameObject go;
            public MeshFilter meshFilter;
            public MeshRenderer meshRenderer;
            public Material material0;
            public Material material1;
            public UnityEngine.Mesh lod0;
            public UnityEngine.Mesh lod1;
            public const bool swapMaterials = true;
            public float maxDrawDistanceSquared;
            public VisibilityState visibility;
            public bool disabled;

            /// <summary>
            /// Same recording as LodStatic.Add, with the same gain-scaled squared distance, but
            /// with no extents computed and into a single list.
            /// </summary>
            public static void Add(GameObject go, UnityEngine.Mesh lod0, UnityEngine.Mesh lod1, VoxelMetadata meta,
                Material lodMat, bool disabled, List<LodDynamic> _lodDynamic) {

                var filter0 = go.GetComponent<MeshFilter>();
                var lod_static = new LodDynamic();
                lod_static.go = go;
                lod_static.tr = go.transform;
                lod_static.meshFilter = filter0;
                lod_static.lod0 = lod0;
                lod_static.lod1 = lod1;
                lod_static.maxDrawDistanceSquared = FloatN.Squared(meta.maxDrawDistance * maxDrawDistanceGain);
                lod_static.meshRenderer = go.GetComponent<MeshRenderer>();
                lod_static.disabled = disabled;
                lod_static.material0 = lod_static.meshRenderer.sharedMaterial;
                lod_static.material1 = lodMat;
                _lodDynamic.Add(lod_static);
            }
        }


        internal enum VisibilityState : byte {
            // ReSharper disable once InconsistentNaming
            full,
            low,
            culled,
        }

        /// <summary>
        /// Distance-fade entry for objects registered without a LOD mesh pair; it tracks a plain
        /// culled flag instead of a VisibilityState.
        /// </summary>
        internal struct FadeoutStatic {
            public Extents extents;
            public MeshRenderer meshRenderer;
            public bool culled;
            public bool disabled;
            public float maxDrawDistanceSquared;

            /// <summary>
            /// Registers go only when exactly one MeshRenderer exists on it and its children,
            /// inactive ones included because of the true argument; with none or several, nothing
            /// is added. Extents come from lod0 under go's transform.
            /// </summary>
            public static void Add(GameObject go, UnityEngine.Mesh lod0, VoxelMetadata meta, bool disabled, List<FadeoutStatic> _lods) {
                var mrs = go.GetComponentsInChildren<MeshRenderer>(true);
                if (mrs.Length != 1)
                    return;
                var f = new FadeoutStatic();
                f.maxDrawDistanceSquared = FloatN.Squared(meta.maxDrawDistance * maxDrawDistanceGain);
                f.meshRenderer = mrs[0];
                f.disabled = disabled;
                f.extents = new Extents(go.transform, lod0);
                _lods.Add(f);
            }
        }

        internal struct FadeoutDynamic {
            public GameObject go;
            public Transform tr;
            public MeshRenderer meshRenderer;
            public bool culled;
            public bool disabled;
            public float maxDrawDistanceSquared;

            /// <summary>
            /// Same single-renderer rule as FadeoutStatic.Add, but it stores go and its transform
            /// instead of extents; lod0 is not read here.
            /// </summary>
            public static void Add(GameObject go, UnityEngine.Mesh lod0, VoxelMetadata meta, bool disabled, List<FadeoutDynamic> _lods) {
                var mrs = go.GetComponentsInChildren<MeshRenderer>(true);
                if (mrs.Length != 1)
                    return;
                var f = new FadeoutDynamic();
                f.maxDrawDistanceSquared = FloatN.Squared(meta.maxDrawDistance * maxDrawDistanceGain);
                f.meshRenderer = mrs[0];
                f.go = go;
                f.disabled = disabled;
                f.tr = go.transform;
                _lods.Add(f);
            }
        }

        internal static LodStatic[] lodStatic;
        /// <summary>
        /// Static LOD values are kept apart from the references in lodStatic. This is the array
        /// SetLodDistanceThreshold rescales for static LOD entries.
        /// </summary>
        internal static LodStatic.V[] lodStaticV;
        internal static LodDynamic[] lodDynamic;
        internal static FadeoutStatic[] fadeoutStatic;
        internal static FadeoutDynamic[] fadeoutDynamic;

        internal static RenderBatchStatic[] renderBatchStatics;

        internal static void ClearStaticRenderBatches(int id) {

        }

        /// <summary>
        /// Maps source vertex i to its index in used, appending it the first time it is seen.
        /// vertMap stores index + 1 so that zero means unseen; the caller must zero it and size it
        /// past the largest i. With used empty, MapVert(7) adds 7, sets vertMap[7] = 1 and returns
        /// 0; a second MapVert(7) returns 0 without adding.
        /// </summary>
        private static unsafe int MapVert(int i, ref VList<int> used, int* vertMap) {
            var m = vertMap[i];
            if (m > 0)
                return m - 1;
            m = used.Count;
            used.Add(i);
            vertMap[i] = m + 1;
            return m;
        }

        /// <summary>
        /// Appends one voxel's mesh to the shared output lists. Triangles come first, with their
        /// indices offset past the vertices already present; then each vertex is transformed by
        /// delta, the relation between baseXf and the voxel's own basis.
        /// </summary>
        private static void AppendMeshNonOccluder(List<Vector3> vertList, List<Vector3> normalList, List<Vector4> tangentList, List<Vector2> uvList, List<int> triList,
            Basis baseXf, ref VoxelStruct tr,
            Vector3[] verts, Vector2[] uvs, Vector3[] normals, Vector4[] tangents, int[] tris) {
            var numTris = 0;
            var lenTris = tris.Length / 3;
            var xf = new Basis(tr.position, tr.rotation);
            // n is read before any vertex is appended, so a second 24-vertex mesh maps its index 0
            // to 24 and its index 23 to 47.
            var n = vertList.Count;
            for (var i = 0; i < lenTris; i++) {
                var t0 = tris[i * 3 + 0];
                var t1 = tris[i * 3 + 1];
                var t2 = tris[i * 3 + 2];
                triList.Add(t0 + n);
                triList.Add(t1 + n);
                triList.Add(t2 + n);
                numTris++;
            }

            var len = verts.Length;
            // Positions go through the full delta, while normals and tangents go through its
            // rotation delta.r only, since they are directions.
            var delta = baseXf.TDot(xf);
            for (var i = 0; i < len; i++) {
                vertList.Add(delta * verts[i]);
                normalList.Add(delta.r * normals[i]);
                uvList.Add(uvs[i]);
                // This check runs per vertex, and when the source has no tangents the tangent list
                // is never touched, which is what lets the LOD calls pass null for both. Tangent w
                // is copied unchanged.
                if ((tangents).IsNullOrEmpty())
                    continue;
                var t = delta.r * (Vector3)(tangents[i]);
                tangentList.Add(new Vector4(t.x, t.y, t.z, tangents[i].w));
            }
        }

        public static void AttachToStickyBlock(ushort platformId, int id, Dictionary<int3s, ushort> blocks, byte parent, ref ushort list) {
            var vs = VoxelStruct.level;
            ref var tr = ref vs[id];
            var type = tr.voxelType;
            var roundedIntPos = tr.c;
            var roundedRotation = (quaternion)(tr.rotation);
            var meta = VoxelMetadata.all[type];
            // Adding 0.25 before truncating to int3 absorbs small float error from the rotation,
            // so a rotated size of 2.9999 still counts as 3.
            var extents = new int3(abs(Quat.Mul(roundedRotation, (float3)meta.voxelSize)) + .25f);
            var offset = Quat.Mul(roundedRotation, (float3)meta.voxelOffset);

            // The offset is pushed 0.25 away from zero on each axis before the int cast, which
            // truncates toward zero, for the same reason.
            offset += .25f * sign(offset);
            var offsetI = (int3)offset + (int3)roundedIntPos;
            // Walks a box one cell larger than the voxel on every side but keeps only the cells
            // outside on exactly one axis: face neighbours, not edge or corner ones. For extents
            // (1,1,1) these are the six cells two grid units away along ±x, ±y and ±z.
            for (var x = -1; x < extents.x + 1; x++)
            for (var y = -1; y < extents.y + 1; y++)
            for (var z = -1; z < extents.z + 1; z++) {
                if (((x < 0 || x == extents.x) ? 1 : 0) + ((y < 0 || y == extents.y) ? 1 : 0) + ((z < 0 || z == extents.z) ? 1 : 0) != 1)
                    continue;
                var key = global::Grid.ToVoxelC(
                    new int3s((short)(x * 2 - (extents.x - 1) + offsetI.x),
                    (short)(y * 2 - (extents.y - 1) + offsetI.y),
                    (short)(z * 2 - (extents.z - 1) + offsetI.z)));
                if (!blocks.TryGetValue(key, out var value) || value == (int)platformId)
                    continue;
                ref var v = ref vs[value];
                // A voxel that already has a parent is never claimed again; this also ends the
                // recursion, since each voxel is claimed at most once.
                if (v.parent != 0)
                    continue;
                v.parent = parent;
                // Moving platforms get the parent mark but are neither linked into the list nor
                // searched from.
                if (((VoxelType)v.voxelType).IsMovingPlatform())
                    continue;
                // Pushes the voxel onto the front of the list threaded through next, then recurses
                // so that blocks touching it are claimed as well.
                v.next = list;
                list = (ushort)value;
                AttachToStickyBlock(platformId, value, blocks, parent, ref list);
            }
        }

        /// <summary>
        /// Claims every unparented voxel inside a fixed box over the platform and links it into
        /// list. The box is the 3.25 x 2.25 x 3.25 size rotated with the platform, placed at its
        /// offset plus 3 in local y. Unlike AttachToStickyBlock it covers the whole box instead of
        /// a shell and does not recurse.
        /// </summary>
        public static void AttachToMovingPlaform(ushort platformId, Dictionary<int3s, ushort> blocks, byte parent, ref ushort list) {
            var vs = VoxelStruct.level;
            ref var platform = ref vs[platformId];
            var platformC = platform.voxelC;
            var rot = (quaternion)platform.rotation;
            var meta = platform.meta;
            var platformSize = meta.voxelSize;
            // With no rotation the box is 3 x 2 x 3 cells: x and z keys run -2, 0, 2 and y keys
            // -1, 1 around offsetI, giving 18 cells.
            var extents = new int3(abs(Quat.Mul(rot, new float3(3.25f, 2.25f, 3.25f))));
            var offset = (float3)platform.meta.voxelOffset;
            offset.y += 3;
            var rotOffset = Quat.Mul(rot, offset);
            rotOffset.x += .25f * sign(rotOffset.x);
            rotOffset.y += .25f * sign(rotOffset.y);
            rotOffset.z += .25f * sign(rotOffset.z);
            var offsetI = (int3)rotOffset + (int3)platform.c;
            for (var x = 0; x < extents.x; x++)
            for (var y = 0; y < extents.y; y++)
            for (var z = 0; z < extents.z; z++) {
                var key = global::Grid.ToVoxelC(new int3s(
                    (short)(x*2 - (extents.x-1) + offsetI.x), 
                    (short)(y*2 - (extents.y-1) + offsetI.y), 
                    (short)(z*2 - (extents.z-1)+offsetI.z )));
                if (!blocks.TryGetValue(key, out var value) || value == (int)platformId)
                    continue;
                if (vs[value].parent != 0)
                    continue;
                // form link list, mark parent, ids
                vs[value].parent = parent;
                if (((VoxelType)vs[value].voxelType).IsMovingPlatform())
                    continue;
                vs[value].next = list;
                list = (ushort)value;
            }
        }

        /// <summary>
        /// Calls act once for every grid cell the voxel covers, taking its rotated size and offset
        /// into account.
        /// </summary>
        static void EnumerateFilled(ref VoxelStruct vs, Action<int3s> act) {
            var meta = vs.meta;
            var cSize = meta.voxelSize;

            // When the size components add up to 3, only the voxel's own voxelC is reported.
            if (cSize.x + cSize.y + cSize.z == 3) {
                act(vs.voxelC);
                return;
            }

            var roundedIntPos = vs.c;
            var roundedRotation = (quaternion)(vs.rotation);
            // Rounds with 0.5 here, where the attach methods use 0.25, both for the rotated size
            // and for the offset.
            var extents = new int3(abs(Quat.Mul(roundedRotation, cSize)) + 0.5f);
            var offset = Quat.Mul(roundedRotation, meta.voxelOffset);
            offset.x += 0.5f * sign(offset.x);
            offset.y += 0.5f * sign(offset.y);
            offset.z += 0.5f * sign(offset.z);
            var offsetI = (int3)offset + (int3)roundedIntPos;
            for (var x = 0; x < extents.x; x++)
            for (var y = 0; y < extents.y; y++)
            for (var z = 0; z < extents.z; z++) {
                var key = global::Grid.ToVoxelC(new int3s(
                    (short) (x * 2 - (extents.x - 1) + offsetI.x),
                    (short) (y * 2 - (extents.y - 1) + offsetI.y),
                    (short) (z*2 - (extents.z-1) + offsetI.z)));
                act(key);
            }
        }

        private struct VoxelsByType : IEquatable<VoxelsByType> {
            ushort voxelType;
            ushort root;

            public bool Equals(VoxelsByType b) {
                return GetHashCode() == b.GetHashCode();
            }

            /// <summary>
            /// voxelType fills the upper 16 bits and root the lower 16, because the shift is
            /// maxBatchSizeDynamic, which is 16. Distinct pairs therefore give distinct hashes,
            /// which is what lets Equals compare hashes. Type 3 with root 5 gives 0x30005.
            /// </summary>
            public override int GetHashCode() {
                return (voxelType << maxBatchSizeDynamic) | root;
            }

            public static bool operator ==(VoxelsByType left, VoxelsByType right) => left.Equals(right);
            public static bool operator !=(VoxelsByType left, VoxelsByType right) => !(left == right);
        }

        /// <summary>
        /// Swaps two components of axis in place through the int3s indexer: (1,2,3) with indices 0
        /// and 2 becomes (3,2,1).
        /// </summary>
        private static void Swap(ref int3s axis, int v0, int v1) {
            var t = axis[v0];
            axis[v0] = axis[v1];
            axis[v1] = t;
        }

        /// <summary>
        /// Static set filled by VisualFilledCallbacks.AddVisualFilled and shared by every caller.
        /// </summary>
        public static HashSet<int3s> visualFilledSpace = new HashSet<int3s>();

        private const float borderThresh = 0.08f;

        /// <summary>
        /// Two boxes for ClampCorner: minCb..maxCb decides which axes are out of range, and
        /// minC..maxC supplies the replacement coordinates.
        /// </summary>
        [StructLayout(LayoutKind.Auto)] struct CornerBounds {
            public Vector3 maxCb;
            public Vector3 minCb;
            public Vector3 maxC;
            public Vector3 minC;
        }

        /// <summary>
        /// Inputs CombineList needs for one voxel list; they are passed by ref so the struct is not
        /// copied on each recursive split.
        /// </summary>
        [StructLayout(LayoutKind.Auto)] struct CombineParams {
            public VoxelMetadata meta;
            public MeshCache meshCache;
            public bool isOccluder;
            public UnityEngine.Mesh lod1;
            public UnityEngine.Mesh lod0;
            public bool isOnMovingPlatform;
            public Material lodMat;
            public GameObject prefab;
        }

        /// <summary>
        /// Holds the output lists and lookup state for one combine pass; CombineList appends LOD
        /// and fade entries to these lists as it runs.
        /// </summary>
        private sealed class CombineContext {
            public VList<PairUShort> movingPlatforms;
            public VoxelStruct[] vs;
            public System.Collections.Generic.HashSet<int3s> filledPerRoot;
            public System.Collections.Generic.List<LodDynamic> _lodDynamic;
            public LodStatic.Lists _lodStatic;
            public System.Collections.Generic.List<FadeoutStatic> _fadeStatic;
            public System.Collections.Generic.List<FadeoutDynamic> _fadeDynamic;
            public System.Action<int3s> addFilledPerRoot;

            public CombineContext() {
            }

            /// <summary>
            /// Returns the voxel's existing VoxelData, or instantiates its type's prefab at the
            /// stored position and rotation and registers it.
            /// </summary>
            internal VoxelData GetOrInstantiate(int _id) {
                var vd = VoxelLevel.voxels[_id];
                if (vd != null)
                    return vd;
                ref var v = ref VoxelStruct.level[_id];
                var isPlat = v.parent != 0;
                // v.parent is 1-based: 0 means no platform, and a value p reads movingPlatforms[p
                // - 1], whose v0 is used as the platform voxel's id. That platform must already be
                // instantiated, since its gameObject is read without a check.
                var parent = isPlat ? movingPlatforms[v.parent - 1].v0 : 0;
                var newParent = isPlat ? VoxelLevel.voxels[parent].gameObject.transform : DestructionGameStateManager.levelTransform;
                var instantiate = UnityEngine.Object.Instantiate(SaveLoadManager.prefabs[v.voxelType], v.position, v.rotation, newParent);
                var data = VoxelLevel.RegisterVoxel(instantiate, _id);
                // DestroyImmediate removes the instance's own collider at once, so it is gone
                // before the caller carries on.
                if (v.meta.canBlockTogetherColliders) {
                    var collider = instantiate.GetComponent<Collider>();
                    if (collider)
                        UnityEngine.Object.DestroyImmediate(collider);
                }

                return data;
            }

            internal void AddFilledPerRoot(int3s _c) {
                filledPerRoot.Add(_c);
            }

            /// <summary>
            /// Turns the linked list starting at id into render entries, recursing on halves until
            /// each batch fits the size and vertex limits.
            /// </summary>
            internal void CombineList(ushort id, ref CombineParams cb) {
                // Falls back to one object per voxel when merging is off, there is no mesh cache,
                // or the list is short: occluders need at least two voxels and others at least
                // four.
                if (!cb.meta.canMerge || cb.meshCache == null
                    || !(cb.isOccluder ? VoxelStruct.LlIstHas2OrMore(id) : VoxelStruct.LlIstHas4OrMore(id))) {
                    do {
                        var single = GetOrInstantiate(id).gameObject;
                        // With both meshes, each voxel becomes a LOD entry, dynamic when it is not
                        // kinematic or rides a moving platform. Without them it can only become a
                        // fade entry, static when it is kinematic and not on a platform.
                        if (cb.lod1 != null && cb.lod0 != null) {
                            if (!cb.meta.isKinematic || cb.isOnMovingPlatform) {
                                LodDynamic.Add(single, cb.lod0, cb.lod1, cb.meta, cb.lodMat, false, _lodDynamic);
                            } else {
                                LodStatic.Add(single, cb.lod0, cb.lod1, cb.meta, cb.lodMat, false, _lodStatic);
                            }
                        } else if (cb.meta.canDistanceCull) {
                            if (cb.meta.isKinematic && !cb.isOnMovingPlatform) {
                                FadeoutStatic.Add(single, cb.lod0, cb.meta, false, _fadeStatic);
                            } else {
                                FadeoutDynamic.Add(single, cb.lod0, cb.meta, false, _fadeDynamic);
                            }
                        }
                        id = vs[(int)id].next;
                    } while (id != 0);
                    return;
                }

                // The bounds and count of all voxel positions decide whether the list is small
                // enough to merge as one mesh.
                ref var first = ref vs[(int)id];
                var oBounds = new AabbI(first.c);
                var count = 1;
                var just_id = first.next;
                while (just_id != 0) {
                    ref var v = ref vs[(int)just_id];
                    oBounds.Include(v.c);
                    just_id = v.next;
                    count++;
                }

                var size = oBounds.Size;
                // Picks the longest side. Ties favour x and then z, because a later axis replaces
                // the choice only when it is strictly larger, so sizes (30, 4, 30) pick x.
                var axis = 0;
                var max = size.x;
                if (size.z > max) {
                    max = size.z;
                    axis = 2;
                }

                if (size.y > max) {
                    max = size.y;
                    axis = 1;
                }

                // Splits when the longest side exceeds the batch limit, or when the merged vertex
                // count would pass 65534, the 16-bit index range. A 300-vertex mesh times 220
                // voxels is 66000, so that list splits even if its box is small.
                if (max > (cb.meta.canStaticallyMerge ? maxBatchSizeStatic : maxBatchSizeDynamic)
                    || cb.meta.meshCache.verts.Length * count > 65534) {
                    // Voxels above the centre on the chosen axis go to list i1 and the rest to i0.
                    // next is rewritten as each voxel moves, so each half ends up as a valid
                    // linked list in reverse order.
                    var c = (short) oBounds.Center[axis];
                    ushort i0 = 0, i1 = 0;
                    while (true) {
                        ref var v = ref vs[(int) id];
                        var nid = v.next;
                        if (v.c[axis] > c) {
                            v.next = i1;
                            i1 = id;
                        } else {
                            v.next = i0;
                            i0 = id;
                        }

                        if (nid == 0)
                            break;
                        id = nid;
                    }

                    // If every voxel lands on one side, the call returns here; recursing would
                    // split the same list again without end.
                    if (i0 == 0 || i1 == 0)
                        return;
                    CombineList(i0, ref cb);
                    CombineList(i1, ref cb);
                    return;
                }

                // The first voxel's object, tr0, hosts the merged mesh and any copied colliders.
                // Pooled lists collect geometry for the full mesh and, when lod1 exists, for the
                // LOD mesh.
                var data0 = GetOrInstantiate(id);
                var tr0 = data0.gameObject;
                List<Vector3> vs0 = null, vs1 = null;
                List<Vector4> tans0 = null;
                List<int> tris0 = null;
                List<Vector2> uvs0 = null;
                List<Vector3> vs1_lod0 = null, vs1_lod1 = null;
                List<int> tris1_lod0 = null;
                List<Vector2> uvs1_lod0 = null;

                vs0 = Pool<List<Vector3>>.Alloc();
                vs1 = Pool<List<Vector3>>.Alloc();
                tans0 = Pool<List<Vector4>>.Alloc();
                tris0 = Pool<List<int>>.Alloc();
                uvs0 = Pool<List<Vector2>>.Alloc();

                if (cb.lod1 != null) {
                    vs1_lod0 = Pool<List<Vector3>>.Alloc();
                    vs1_lod1 = Pool<List<Vector3>>.Alloc();
                    tris1_lod0 = Pool<List<int>>.Alloc();
                    uvs1_lod0 = Pool<List<Vector2>>.Alloc();
                }

                // Every voxel's geometry is appended relative to xf0, the first voxel's basis,
                // which is the local space of tr0's mesh.
                var xf0 = first.basis;
                if (cb.isOccluder) {
                    AppendMesh(vs0, vs1, tans0, uvs0, tris0, xf0, ref first,
                        cb.meshCache.verts, cb.meshCache.uvs, cb.meshCache.normals, cb.meshCache.tangents,
                        cb.meshCache.indices);
                    if (cb.lod1)
                        AppendMesh(vs1_lod0, vs1_lod1, null, uvs1_lod0, tris1_lod0, xf0, ref first,
                            cb.meshCache.lodVerts, cb.meshCache.lodUvs, cb.meshCache.lodNormals, null,
                            cb.meshCache.lodIndices);
                } else {
                    AppendMeshNonOccluder(vs0, vs1, tans0, uvs0, tris0, xf0, ref first,
                        cb.meshCache.verts, cb.meshCache.uvs, cb.meshCache.normals, cb.meshCache.tangents,
                        cb.meshCache.indices);
                    if (cb.lod1)
                        AppendMeshNonOccluder(vs1_lod0, vs1_lod1, null, uvs1_lod0, tris1_lod0, xf0, ref first,
                            cb.meshCache.lodVerts, cb.meshCache.lodUvs, cb.meshCache.lodNormals, null,
                            cb.meshCache.lodIndices);
                }

                // append meshes
                id = first.next;
                // The body runs once before id is tested, so this loop relies on the list holding
                // more than one voxel.
                do {
                    ref var v0 = ref vs[(int)id];
                    if (cb.isOccluder) {
                        AppendMesh(vs0, vs1, tans0, uvs0, tris0, xf0, ref v0,
                            cb.meshCache.verts, cb.meshCache.uvs, cb.meshCache.normals, cb.meshCache.tangents,
                            cb.meshCache.indices);
                        if (cb.lod1)
                            AppendMesh(vs1_lod0, vs1_lod1, null, uvs1_lod0, tris1_lod0, xf0, ref v0,
                                cb.meshCache.lodVerts, cb.meshCache.lodUvs, cb.meshCache.lodNormals, null,
                                cb.meshCache.lodIndices);
                    } else {
                        AppendMeshNonOccluder(vs0, vs1, tans0, uvs0, tris0, xf0, ref v0,
                            cb.meshCache.verts, cb.meshCache.uvs, cb.meshCache.normals, cb.meshCache.tangents,
                            cb.meshCache.indices);
                        if (cb.lod1)
                            AppendMeshNonOccluder(vs1_lod0, vs1_lod1, null, uvs1_lod0, tris1_lod0, xf0, ref v0,
                                cb.meshCache.lodVerts, cb.meshCache.lodUvs, cb.meshCache.lodNormals, null,
                                cb.meshCache.lodIndices);
                    }

                    // When physics can merge, the prefab's colliders are copied onto tr0 with
                    // their centres moved into tr0's space and rounded through
                    // RoundToMultipleOf64, and box sizes are re-oriented for the relative
                    // rotation. Otherwise the voxel keeps its own instance, with only its renderer
                    // turned off, since its geometry is already in the merged mesh.
                    if (cb.meta.CanMergePhysics()) {
                        if (!cb.meta.canBlockTogetherColliders)
                            foreach (var c in cb.prefab.GetComponents<Collider>())
                                switch (c) {
                                    case SphereCollider sc:
                                        var scv = tr0.AddComponent<SphereCollider>();
                                        scv.center = global::Grid.RoundToMultipleOf64(xf0.TDot(v0.basis * sc.center));
                                        scv.radius = sc.radius;
                                        scv.isTrigger = sc.isTrigger;
                                        scv.sharedMaterial = sc.sharedMaterial;
                                        break;
                                    case BoxCollider bc:
                                        var bcv = tr0.gameObject.AddComponent<BoxCollider>();
                                        bcv.center = global::Grid.RoundToMultipleOf64(xf0.TDot(v0.basis * bc.center));
                                        var nq = Quat.TDot(xf0.r, v0.basis.r);
                                        var deltaExtents = Quat.RotateExtents(nq, bc.size);
                                        bcv.size = global::Grid.RoundToMultipleOf64(deltaExtents);
                                        bcv.isTrigger = bc.isTrigger;
                                        bcv.sharedMaterial = bc.sharedMaterial;
                                        break;
                                }
                    } else {
                        GetOrInstantiate(id).GetComponent<Renderer>().enabled = false;
                    }

                    id = v0.next;
                } while (id != 0);

                // UploadMeshData(true) sends the data to the GPU and frees the CPU copy, so these
                // meshes can no longer be read or edited from script.
                var combinedMesh = new UnityEngine.Mesh();
                combinedMesh.name = "Combined " + cb.lod0.name;
                combinedMesh.SetVertices(vs0);
                combinedMesh.SetNormals(vs1);
                combinedMesh.SetTangents(tans0);
                combinedMesh.SetUVs(0, uvs0);
                combinedMesh.SetTriangles(tris0, 0);
                combinedMesh.UploadMeshData(true);
                tr0.GetComponent<MeshFilter>().sharedMesh = combinedMesh;
                // The merged result is filed by platform alone: dynamic on a moving platform and
                // static otherwise, whatever isKinematic says.
                if (cb.lod1 != null) {
                    var combinedMeshLod = new UnityEngine.Mesh();
                    combinedMeshLod.name = "CombinedLod " + cb.lod1.name;
                    combinedMeshLod.SetVertices(vs1_lod0);
                    combinedMeshLod.SetNormals(vs1_lod1);
                    combinedMeshLod.SetUVs(0, uvs1_lod0);
                    combinedMeshLod.SetTriangles(tris1_lod0, 0);
                    combinedMeshLod.UploadMeshData(true);
                    if (cb.isOnMovingPlatform) {
                        LodDynamic.Add(tr0, combinedMesh, combinedMeshLod, cb.meta, cb.lodMat, false, _lodDynamic);
                    } else {
                        LodStatic.Add(tr0, combinedMesh, combinedMeshLod, cb.meta, cb.lodMat, false, _lodStatic);
                    }
                } else {
                    if (cb.meta.canDistanceCull) {
                        if (cb.isOnMovingPlatform) {
                            FadeoutDynamic.Add(tr0, combinedMesh, cb.meta, false, _fadeDynamic);
                        } else {
                            FadeoutStatic.Add(tr0, combinedMesh, cb.meta, false, _fadeStatic);
                        }
                    }
                }

                // Returns the pooled lists for reuse. The LOD lists were only allocated when lod1
                // existed, hence the same check.
                PoolExtensions.Free(vs0, 1024);
                PoolExtensions.Free(vs1, 1024);
                PoolExtensions.Free(uvs0, 1024);
                PoolExtensions.Free(tris0, 4096);
                if (cb.lod1 != null) {
                    PoolExtensions.Free(vs1_lod0, 1024);
                    PoolExtensions.Free(vs1_lod1, 1024);
                    PoolExtensions.Free(uvs1_lod0, 1024);
                    PoolExtensions.Free(tris1_lod0, 4096);
                }
            }
        }

        private sealed class AllFilledContext {
            /// <summary>
            /// Map from grid cell to the index of the voxel filling it, written through
            /// FillIndexContext.MarkFilled.
            /// </summary>
            public System.Collections.Generic.Dictionary<int3s, ushort> allFilled;
            public AllFilledContext() {
            }

        }

        /// <summary>
        /// Carries the current voxel index i so that MarkFilled can be passed wherever an
        /// Action&lt;int3s&gt; is taken, such as EnumerateFilled; i must be set before each voxel.
        /// </summary>
        private sealed class FillIndexContext {
            public int i;
            public AllFilledContext allFilledContext;
            public FillIndexContext() {
            }

            internal void MarkFilled(int3s _c) {
                // A later voxel overwrites an earlier one in the same cell. i is cast to ushort,
                // so it must stay below 65536.
                allFilledContext.allFilled[_c] = (ushort)i;
            }
        }

        /// <summary>
        /// Shared instance whose AddVisualFilled matches the Action&lt;int3s&gt; shape and writes
        /// into the static visualFilledSpace.
        /// </summary>
        [Serializable] private sealed class VisualFilledCallbacks {
            public static readonly VisualFilledCallbacks instance = new VisualFilledCallbacks();
            public static System.Action<int3s> addVisualFilled;

            public VisualFilledCallbacks() {
            }

            internal void AddVisualFilled(int3s _c) {
                visualFilledSpace.Add(_c);
            }
        }

        /// <summary>
        /// Same pattern as FillIndexContext, but it collects cells into the context's own filled
        /// set.
        /// </summary>
        private sealed class FilledContext {
            public System.Collections.Generic.HashSet<int3s> filled;
            public System.Action<int3s> addFilled;
            public FilledContext() {
            }

            internal void AddFilled(int3s _c) {
                filled.Add(_c);
            }
        }
    }
}
