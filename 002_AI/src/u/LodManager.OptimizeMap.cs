/*
 * Rebuilds the merged render data for the blocks in VoxelStruct.level in a fixed order. First it
 * records the cells that usable blocks fill. Next it gathers each moving platform's blocks and
 * instantiates the platform. Then it threads the remaining usable blocks into one linked list per
 * (type, platform) key, combines each list and copies the results into static arrays. The parent
 * and next fields of each block are cleared first and reused as platform number and list link, so
 * these passes depend on running in this order. AppendMesh appends one block's mesh to shared
 * vertex lists, dropping faces hidden by occluder cells.
 */
using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

namespace u {
    public static partial class LodManager {
        /// <summary>
        /// Builds the destruction level from VoxelStruct.level: marks filled cells, attaches blocks to
        /// moving platforms, then instantiates and merges blocks per (type, platform) list.
        /// </summary>
        public static void OptimizeMap() {
            var vs = VoxelStruct.level;
            visualFilledSpace.Clear();
            var allFilled = new AllFilledContext { allFilled = new Dictionary<int3s, ushort>() };
            var fill = new FillIndexContext { allFilledContext = allFilled };
            // The delegate is bound once to the same fill object and reused for every block, which
            // is why fill.i is updated before each enumeration.
            Action<int3s> markFilled = fill.MarkFilled;
            // The ??= keeps one delegate across runs instead of allocating a new one each time.
            VisualFilledCallbacks.addVisualFilled ??= VisualFilledCallbacks.instance.AddVisualFilled;

            // Index 0 is unused and skipped. Every block from 1 on, usable or not, has parent and
            // next cleared, so links from an earlier run cannot leak into the lists built below.
            for (var i = 1; i < vs.Length; i++) {
                ref var v = ref vs[i];
                v.parent = 0;
                v.next = 0;
                if (!IsUsable(ref v)) continue;
                fill.i = i;
                EnumerateFilled(ref v, markFilled);
                // Occluders are enumerated a second time into visualFilledSpace, which is cleared
                // above and which AppendMesh checks when dropping hidden faces.
                if (v.meta.isOccluder) EnumerateFilled(ref v, VisualFilledCallbacks.addVisualFilled);
            }

            var ctx = new CombineContext {
                vs = vs,
                filledPerRoot = new HashSet<int3s>(),
                _lodDynamic = new List<LodDynamic>(),
                _lodStatic = new LodStatic.Lists { l = new List<LodStatic>(), v = new List<LodStatic.V>() },
                _fadeStatic = new List<FadeoutStatic>(),
                _fadeDynamic = new List<FadeoutDynamic>(),
            };
            ctx.addFilledPerRoot = ctx.AddFilledPerRoot;

            // Moving platforms first: their objects must exist before blocks are parented to them.
            for (var i = 1; i < vs.Length && ctx.movingPlatforms.Count < byte.MaxValue; i++) {
                if (!IsUsable(ref vs[i]) || !((VoxelType)vs[i].voxelType).IsMovingPlatform()) continue;
                ctx.movingPlatforms.Add(new PairUShort((ushort)i, 0));
                // p is the count after the Add, so the first platform is 1 and 0 stays free for
                // blocks on no platform. The loop cap of byte.MaxValue keeps p within the byte
                // parent field.
                var p = (byte)ctx.movingPlatforms.Count;
                ushort list = 0;
                AttachToMovingPlaform((ushort)i, allFilled.allFilled, p, ref list);
                var direct = new List<ushort>();
                // The directly attached blocks are copied into a snapshot because
                // AttachToStickyBlock receives the same list by ref. Walking the snapshot avoids
                // following links that the call changes.
                for (var id = list; id != 0; id = vs[id].next) direct.Add(id);
                foreach (var id in direct) AttachToStickyBlock((ushort)i, id, allFilled.allFilled, p, ref list);
                ctx.GetOrInstantiate(i);
            }

            // Thread each (type, platform) group into one list through next.
            var heads = new Dictionary<int, ushort>();
            // Walking downward and prepending leaves each list in ascending index order. For
            // example, blocks 9, 7 and 3 of one key give the list 3, then 7, then 9.
            for (var i = vs.Length - 1; i >= 1; i--) {
                ref var v = ref vs[i];
                // A block is skipped when it is unusable, or when its index is within
                // VoxelLevel.voxels and already holds a live VoxelData. Because && binds tighter
                // than ||, the bounds check and the null test go together.
                if (!IsUsable(ref v) || VoxelLevel.voxels.Length > i && VoxelLevel.voxels[i] != null) continue;
                // The type sits above the platform byte: type 5 on platform 2 gives (5 << 8) | 2 =
                // 1282. The loop below recovers the type with >> 8 and the platform with & 0xff.
                var key = (v.voxelType << 8) | v.parent;
                // A key not yet seen leaves head at 0, which marks the end of a list.
                heads.TryGetValue(key, out var head);
                v.next = head;
                heads[key] = (ushort)i;
            }

            foreach (var pair in heads) {
                var type = pair.Key >> 8;
                var meta = VoxelMetadata.all[type];
                var prefab = SaveLoadManager.prefabs[type];
                var cb = new CombineParams {
                    meta = meta,
                    prefab = prefab,
                    isOccluder = meta.isOccluder,
                    isOnMovingPlatform = (pair.Key & 0xff) != 0,
                };
                // Mesh data is read only when the prefab's root has a MeshFilter with a mesh.
                // Otherwise cb reaches CombineList without meshes or a material.
                var filter = prefab.GetComponent<MeshFilter>();
                if (filter != null && filter.sharedMesh != null) {
                    var filters = prefab.GetComponentsInChildren<MeshFilter>(true);
                    // The array starts with the root's own filter, so a second filter, when
                    // present, is taken as the lower-detail mesh.
                    var lod = filters.Length > 1 ? filters[1].sharedMesh : null;
                    // The cache and material are stored on the metadata once, then reused by later
                    // runs and by other platform keys of the same type.
                    meta.meshCache ??= MeshCache.Get(filter.sharedMesh, lod);
                    var renderer = prefab.GetComponent<MeshRenderer>();
                    if (renderer != null) meta.material ??= renderer.sharedMaterial;
                    cb.meshCache = meta.meshCache;
                    cb.lod0 = meta.meshCache.mesh;
                    cb.lod1 = meta.meshCache.lodMesh;
                    if (meta.material != null) cb.lodMat = meta.material.GetLod(false);
                }
                ctx.CombineList(pair.Value, ref cb);
            }

            lodStatic = ctx._lodStatic.l.ToArray();
            lodStaticV = ctx._lodStatic.v.ToArray();
            lodDynamic = ctx._lodDynamic.ToArray();
            fadeoutStatic = ctx._fadeStatic.ToArray();
            fadeoutDynamic = ctx._fadeDynamic.ToArray();
        }

        /// <summary>
        /// A block counts only if its type has both metadata and a prefab. The marking, platform
        /// and list passes above each apply this test.
        /// </summary>
        private static bool IsUsable(ref VoxelStruct v) =>
            v.voxelType < VoxelMetadata.all.Length && VoxelMetadata.all[v.voxelType] != null
            && SaveLoadManager.prefabs != null && v.voxelType < SaveLoadManager.prefabs.Length && SaveLoadManager.prefabs[v.voxelType] != null;

        /// <summary>
        /// Appends an occluder block's mesh in baseXf's frame. Faces of a one-cell block that lie
        /// against a cell filled by another occluder are hidden and dropped; only used vertices are copied.
        /// </summary>
        private static unsafe void AppendMesh(List<Vector3> vertList, List<Vector3> normalList, List<Vector4> tangentList, List<Vector2> uvList, List<int> triList,
            Basis baseXf, ref VoxelStruct tr,
            Vector3[] verts, Vector2[] uvs, Vector3[] normals, Vector4[] tangents, int[] tris) {
            var size = tr.meta.voxelSize;
            // Culling applies only when the sizes sum to 3, which for sizes of at least 1 per axis
            // means a single cell. Larger blocks keep every face.
            var canCull = size.x + size.y + size.z == 3;
            var cell = tr.voxelC;
            var rot = tr.rotation;
            var used = new VList<int>();
            var n = vertList.Count;
            // The pinned map is given with used to MapVert for each triangle corner. Returned
            // indices are offset by n, the vertex count before this block, because its vertices go
            // after those already in the list.
            var map = new int[verts.Length];
            fixed (int* vertMap = map) {
                for (var i = 0; i + 2 < tris.Length; i += 3) {
                    if (canCull) {
                        // The normal at the provokingVertex corner, rotated by the block's
                        // rotation, stands for the whole face. Only faces pointing along an axis
                        // are tested against the neighbouring cell.
                        var dir = rot * normals[tris[i + provokingVertex]];
                        if (Quat.IsCardinalDirection(dir)) {
                            var d = new int3((int)math.round(dir.x), (int)math.round(dir.y), (int)math.round(dir.z));
                            var neighbour = new int3s((short)(cell.x + d.x), (short)(cell.y + d.y), (short)(cell.z + d.z));
                            if (visualFilledSpace.Contains(neighbour)) continue;
                        }
                    }
                    triList.Add(MapVert(tris[i], ref used, vertMap) + n);
                    triList.Add(MapVert(tris[i + 1], ref used, vertMap) + n);
                    triList.Add(MapVert(tris[i + 2], ref used, vertMap) + n);
                }
            }

            // Positions use delta in full, while normals and tangents use only its rotation
            // delta.r.
            var delta = baseXf.TDot(tr.basis);
            // Tangents are written only when the source mesh has them and a tangent list was
            // passed. The w handedness sign is copied unrotated.
            var hasTangents = tangents != null && tangents.Length > 0 && tangentList != null;
            // Vertices are appended in used's order, which has to match the indices already
            // written to triList.
            for (var k = 0; k < used.Count; k++) {
                var i = used[k];
                vertList.Add(delta * verts[i]);
                normalList.Add(delta.r * normals[i]);
                uvList.Add(uvs[i]);
                if (!hasTangents) continue;
                var t = delta.r * (Vector3)tangents[i];
                tangentList.Add(new Vector4(t.x, t.y, t.z, tangents[i].w));
            }
        }
    }
}
