/*
 * Covers level storage and the destruction copy of a level. Levels are saved with
 * GameArchive.SaveArchive to files named through FileLocations, then counted, costed and unpacked
 * from file or bytes, with voxel ids handed out from 1 in save order; the Grid helpers and the
 * file-name encoding are pinned to fixed values. The destruction tests build a construction level
 * and switch the game state so that DestructionGameStateManager clones it, with ids doubling as
 * indices into u.VoxelLevel.voxels. They then check the per-voxel status bits and, for occluder
 * blocks, the merging of touching cubes into one mesh.
 */
using System.Linq;
using System.IO;
using UnityEngine;
using Xunit;

namespace Tests.Gameplay
{
    public class G10_Tests : EngineTest
    {
        /// <summary>
        /// Registers a new metadata asset with the given cost for the type, into a slot emptied
        /// just before.
        /// </summary>
        static VoxelMetadata Meta(VoxelType t, int cost)
        {
            var m = ScriptableObject.CreateInstance<VoxelMetadata>();
            m.voxelType = t; m.cost = cost;
            VoxelMetadata.all[(int)t] = null;
            m.RegisterSelf();
            return m;
        }

        /// <summary>
        /// Places a block of the type at pos in its parent's local frame.
        /// </summary>
        static GameObject Block(VoxelType t, Transform parent, Vector3 pos)
        {
            var go = new GameObject(t.ToString());
            go.AddComponent<VoxelData>().voxelType = t;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = pos;
            return go;
        }

        [Fact]
        public void G10_LevelArchiveSavesCountsCostsAndLoadsBack()
        {
            Meta(VoxelType.blockRed, 5); Meta(VoxelType.blockBlue, 3);
            // The game mode current at save time goes into the archive and is read back below as
            // capture_the_flag.
            GameStateManager.gameState = GameState.destruction;
            ScoreManager.gameMode = GameMode.capture_the_flag;
            var level = new GameObject("level");
            Block(VoxelType.blockRed, level.transform, new Vector3(1, 1, 1));
            Block(VoxelType.blockRed, level.transform, new Vector3(3, 1, -5));
            Block(VoxelType.blockBlue, level.transform, new Vector3(-7, 3, 9)).transform.rotation = Quaternion.Euler(0, 90, 0);
            EngineHost.Step(1);

            // The name holds a slash and braces, which FileLocations encodes into a valid file
            // name under persistentDataPath.
            const string name = "My/Level {1}";
            Directory.CreateDirectory(FileLocations.levelPath); // the folder made once at start-up
            string path = FileLocations.LevelNameToFilePath(name);
            Assert.StartsWith(Application.persistentDataPath, path);
            var meta = new u.UGWMeta { spanX = 60, height = 40 };
            Assert.True(GameArchive.SaveArchive(path, new byte[] { 9, 8, 7 }, level, meta));
            Assert.True(File.Exists(path));

            Assert.Equal(3, GameArchive.CountVoxelsFromFile(name));
            Assert.Equal(2, GameArchive.CountVoxelTypesFromFile(name, VoxelType.blockRed));
            Assert.Equal(5 + 5 + 3, GameArchive.ComputeCostFromFile(name));
            Assert.Equal(0, GameArchive.CountVoxelsFromFile("no such level")); // missing file is logged, counts nothing
            Assert.False(GameArchive.SaveArchive(path, null, level, meta)); // a save that fails (no thumbnail) keeps the last one
            Assert.Equal(3, GameArchive.CountVoxelsFromFile(name));

            // Unpacking returns the thumbnail bytes, the voxel section and the mode saved with
            // them.
            Assert.True(GameArchive.ConvertFromFileArchiveToVoxelsAndImageAndGameMode(name, out var image, out var voxels, out var mode));
            Assert.Equal(new byte[] { 9, 8, 7 }, image);
            Assert.Equal(GameMode.capture_the_flag, mode);
            Assert.Equal(13, GameArchive.ComputeCostFromVoxels(voxels));
            Assert.False(GameArchive.ConvertFromFileArchiveToVoxelsAndImageAndGameMode("gone", out _, out _, out _));

            // Prefabs are indexed by voxel type, with one slot for each entry of
            // VoxelMetadata.all.
            var prefabs = new GameObject[VoxelMetadata.all.Length]; // as the PrefabLoader hands them over
            foreach (var t in new[] { VoxelType.blockRed, VoxelType.blockBlue })
                (prefabs[(int)t] = EngineHost.CreatePrefab(t.ToString(), typeof(VoxelData))).GetComponent<VoxelData>().voxelType = t;
            SaveLoadManager.SetBlockPrefabs(prefabs);
            // Ids follow save order, 1 to 3, so the blue block saved third sits at structs[3], and
            // the id counter is left at the next free id, 4.
            var (structs, readMeta) = GameArchive.LoadVoxelsFromArchive(voxels, false);
            Assert.Equal(4, structs.Length); // slot 0 is the unused id
            Assert.Equal(60, readMeta.spanX); Assert.Equal(40, readMeta.height);
            Assert.Equal(new Vector3(-7, 3, 9), structs[3].position);
            Assert.Equal((ushort)VoxelType.blockBlue, structs[3].voxelType);
            // Rotation is compared by angle, within 1 degree, not by exact value.
            Assert.True(Quaternion.Angle(Quaternion.Euler(0, 90, 0), structs[3].rotation) < 1f);
            Assert.Equal(4, ConstructionManager.voxelIDCounter);

            Add<CameraWeatherManager>();
            ConstructionGameStateManager.level = new GameObject("loaded");
            ScoreManager.gameMode = GameMode.destruction;
            // Loading from the whole file's bytes restores the meta and the saved game mode,
            // replacing the destruction mode set just before, and places the blocks under
            // ConstructionGameStateManager.level.
            var loadedMeta = GameArchive.LoadGameDataFromArchive(File.ReadAllBytes(path));
            Assert.Equal(60, loadedMeta.spanX);
            Assert.Equal(GameMode.capture_the_flag, ScoreManager.gameMode);
            var placed = ConstructionGameStateManager.level.GetComponentsInChildren<VoxelData>();
            // Blocks are placed in save order with ids 1, 2 and 3, so index 1 is the second red
            // block and index 2 the blue one.
            Assert.Equal(new long[] { 1, 2, 3 }, System.Array.ConvertAll(placed, v => v.id));
            Assert.Equal(VoxelType.blockBlue, placed[2].voxelType);
            Assert.Equal(new Vector3(3, 1, -5), placed[1].transform.localPosition);

            // a newer major version is refused
            var bad = GameArchive.SaveArchive(new byte[] { 0, 8 });
            // The load throws GameArchiveVersionException instead of reading the voxels.
            Assert.Throws<GameArchiveVersionException>(() => GameArchive.LoadVoxelsFromArchive(bad, false));
        }

        [Fact]
        public void G10_FileNamesEncodeAndGridMathRoundTrips()
        {
            // The inputs include braces and characters that are invalid in file names; each
            // encoded form must avoid those characters and decode back unchanged.
            foreach (var s in new[] { "plain", "a/b:c*?", "{brace}", "" })
            {
                var enc = FileLocations.Encode(s);
                Assert.Equal(-1, enc.IndexOfAny(Path.GetInvalidFileNameChars()));
                Assert.Equal(s, FileLocations.Decode(enc));
            }
            // A literal brace is written as a brace followed by its character code, 123.
            Assert.Equal("{123x", FileLocations.Encode("{x"));

            var c = new u.int3s(-2048, 4, 1);
            // Each direction of the voxel coordinate conversion is pinned to fixed values.
            var v = Grid.ToVoxelC(c);
            Assert.Equal(0, v.x); Assert.Equal(2, v.y); Assert.Equal(1024, v.z);
            Assert.Equal(new Vector3(1, 5, 1), Grid.FromVoxelC(new u.int3s(1024, 2, 1024)));
            // 0.51 × 64 = 32.64, which goes to 33, and 33 / 64 = 0.515625.
            Assert.Equal(0.515625f, Grid.RoundToMultipleOf64(0.51f));
            Grid.voxelOrigin = 1;
            Assert.Equal(new Vector3(1, 3, -3), Grid.GetWorldPosAlignedToGrid(new Vector3(1.9f, 2.2f, -3.4f)));
            // A point at height 1 is inside the build bounds, one at height -1 is not, and a
            // 1000-unit box around the origin is too large.
            Assert.True(Grid.IsInBuildBounds(new Vector3(0, 1, 0)));
            Assert.False(Grid.IsInBuildBounds(new Vector3(0, -1, 0)));
            Assert.False(Grid.IsInBuildBounds(new Bounds(Vector3.zero, Vector3.one * 1000)));
        }

        [Fact]
        public void G10_DestructionClonesTheLevelAndSyncsVoxelStatus()
        {
            Meta(VoxelType.blockRed, 5); Meta(VoxelType.blockBlue, 3);
            ScoreManager.gameMode = GameMode.destruction;
            var prefabs = new GameObject[VoxelMetadata.all.Length];
            foreach (var t in new[] { VoxelType.blockRed, VoxelType.blockBlue })
                (prefabs[(int)t] = EngineHost.CreatePrefab(t.ToString(), typeof(VoxelData))).GetComponent<VoxelData>().voxelType = t;
            SaveLoadManager.SetBlockPrefabs(prefabs);
            var cons = new GameObject("construction");
            // Ten blocks two units apart along x, the last one blue.
            for (int i = 0; i < 10; i++) Block(i == 9 ? VoxelType.blockBlue : VoxelType.blockRed, cons.transform, new Vector3(2 * i, 1, 0));
            ConstructionGameStateManager.level = cons; // the level being built, unsaved edits included
            EngineHost.Step(1);

            // Switching from construction to destruction builds the clone, numbers its voxels from
            // 1 and fills u.VoxelLevel.voxels.
            DestructionGameStateManager.GameStateChanged(GameState.construction, GameState.destruction);
            var level = DestructionGameStateManager.level;
            Assert.True(level.activeSelf);
            Assert.Equal(11, u.VoxelLevel.voxels.Length); // ids double as indices; slot 0 unused
            // The counter is left at 11, the next free id after ids 1 to 10.
            Assert.Equal(11, ConstructionManager.voxelIDCounter);
            Assert.Equal(10, level.GetComponentsInChildren<VoxelData>().Length);
            // Id 4 is the fourth block, i = 3, placed at x = 2 × 3 = 6.
            Assert.Equal(new Vector3(6, 1, 0), u.VoxelLevel.voxels[4].transform.position);
            Assert.Equal(VoxelType.blockBlue, u.VoxelLevel.voxels[10].voxelType);
            Assert.Same(u.VoxelLevel.voxels[4], DestructionGameStateManager.GetVoxelData(4));

            // one bit per voxel, a destroyed block reads 0
            Assert.Equal(new byte[] { 0xFE, 0x07 }, DestructionGameStateManager.GetVoxelStatuses());
            u.VoxelLevel.voxels[2].gameObject.SetActive(false);
            // Deactivating voxel 2 clears bit 2, turning 0xFE into 0xFA.
            Assert.Equal(new byte[] { 0xFA, 0x07 }, DestructionGameStateManager.GetVoxelStatuses());
            // a joining client applies the host's statuses; a mask for another level is dropped
            u.VoxelLevel.voxels[2].gameObject.SetActive(true);
            // In 0xFA, 0x03 bits 2 and 10 are clear, so voxels 2 and 10 are switched off.
            DestructionGameStateManager.UpdateVoxelStatusesOnClient(new byte[] { 0xFA, 0x03 });
            Assert.False(u.VoxelLevel.voxels[2].gameObject.activeSelf);
            Assert.False(u.VoxelLevel.voxels[10].gameObject.activeSelf);
            // A single byte cannot cover eleven slots, so it is dropped and voxel 3 stays active.
            DestructionGameStateManager.UpdateVoxelStatusesOnClient(new byte[] { 0 });
            Assert.True(u.VoxelLevel.voxels[3].gameObject.activeSelf);

            DestructionGameStateManager.GameStateChanged(GameState.destruction, GameState.lobby);
            Assert.Same(level, DestructionGameStateManager.level); // lobby shares the clone
            // Returning to construction drops the clone, which is destroyed by the next frame, and
            // the construction level is shown again.
            DestructionGameStateManager.GameStateChanged(GameState.lobby, GameState.construction);
            Assert.Null(DestructionGameStateManager.level);
            EngineHost.Step(1);
            Assert.True(level == null);
            Assert.True(cons.activeSelf);
            ConstructionGameStateManager.level = null;
        }

        // A 2-unit cube: six faces of four vertices, normals outward.
        static Mesh Cube()
        {
            var v = new System.Collections.Generic.List<Vector3>(); var n = new System.Collections.Generic.List<Vector3>(); var t = new System.Collections.Generic.List<int>();
            foreach (var d in new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back })
            {
                // For each axis direction d, a = (d.y, d.z, d.x) is a perpendicular unit axis and
                // b = d × a the third; the corners d ± a ± b lie on the face one unit out, and the
                // face's two triangles share its first corner.
                Vector3 a = new Vector3(d.y, d.z, d.x), b = Vector3.Cross(d, a);
                int k = v.Count;
                foreach (var (x, y) in new[] { (-1, -1), (1, -1), (1, 1), (-1, 1) }) { v.Add(d + a * x + b * y); n.Add(d); }
                t.AddRange(new[] { k, k + 1, k + 2, k, k + 2, k + 3 });
            }
            // uv gets 24 zero entries to match the 24 vertices.
            var m = new Mesh { name = "cube", vertices = v.ToArray(), normals = n.ToArray(), uv = new Vector2[24] };
            m.triangles = t.ToArray();
            return m;
        }

        [Fact]
        public void G10_DestructionMergesARowOfOccluderBlocksIntoOneMesh()
        {
            // Red is marked as an occluder with a 100-unit draw distance; blue is left unmarked.
            var meta = Meta(VoxelType.blockRed, 5); meta.isOccluder = true; meta.maxDrawDistance = 100;
            Meta(VoxelType.blockBlue, 3);
            ScoreManager.gameMode = GameMode.destruction;
            var prefabs = new GameObject[VoxelMetadata.all.Length];
            foreach (var t in new[] { VoxelType.blockRed, VoxelType.blockBlue })
            {
                // Every prefab carries a filter, a renderer and a collider, but only the red one
                // gets the cube mesh.
                var p = prefabs[(int)t] = EngineHost.CreatePrefab(t.ToString(), typeof(VoxelData), typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider));
                p.GetComponent<VoxelData>().voxelType = t;
                if (t == VoxelType.blockRed) p.GetComponent<MeshFilter>().sharedMesh = Cube();
            }
            SaveLoadManager.SetBlockPrefabs(prefabs);
            var cons = new GameObject("construction");
            for (int i = 0; i < 5; i++) Block(VoxelType.blockRed, cons.transform, new Vector3(2 * i, 1, 0)); // a wall, touching faces
            Block(VoxelType.blockRed, cons.transform, new Vector3(40, 1, 0)); // too far away for the same batch: split off
            Block(VoxelType.blockBlue, cons.transform, new Vector3(0, 3, 0)); // no mesh: left as it is
            ConstructionGameStateManager.level = cons;
            EngineHost.Step(1);

            DestructionGameStateManager.GameStateChanged(GameState.construction, GameState.destruction);
            var level = DestructionGameStateManager.level;
            // Filters without a mesh, such as the blue block's, are left out before counting.
            var renderers = level.GetComponentsInChildren<MeshFilter>().Where(f => f.sharedMesh != null).ToArray();
            var merged = Assert.Single(renderers, f => f.sharedMesh.name == "Combined cube").sharedMesh;
            // Five cubes have 30 faces, and each of the four contacts hides two, leaving 22 faces:
            // 132 triangle indices and 88 vertices.
            Assert.Equal((5 * 6 - 2 * 4) * 6, merged.triangles.Length); // five cubes, the eight faces they share dropped
            Assert.Equal((5 * 6 - 2 * 4) * 4, merged.vertexCount);
            // The cubes sit at x = 0 to 8 with a half-width of 1, spanning -1 to 9, a size of 10.
            Assert.Equal(10, merged.bounds.size.x, 3); // all five in the first block's frame
            Assert.Contains(renderers, f => f.sharedMesh.name == "cube" && f.transform.position.x == 40);
            Assert.NotEmpty(u.LodManager.fadeoutStatic); // faded out by distance as one batch
            // Id 7 is the blue block, the seventh child of the construction level.
            Assert.NotNull(u.VoxelLevel.voxels[7]); // the blue block keeps its own object
            DestructionGameStateManager.GameStateChanged(GameState.destruction, GameState.construction);
            ConstructionGameStateManager.level = null;
        }
    }
}
