/*
 * Renders short-lived dissolving copies of voxel blocks directly with Graphics.DrawMesh, without
 * keeping game objects. DissolveBlock filters the block by view, shader and blend mode, gets or
 * builds a cached dissolve variant of its material, and appends a Block record. Draw must run
 * every frame to render each record, advancing its fade and, for moving blocks, a ballistic path.
 * Records are dropped once fade reaches 9/8. The record list, material cache and property block
 * are static state shared by both methods.
 */
using System.Collections.Generic;
using Vec4 = UnityEngine.Vector4;
using Quat = UnityEngine.Quaternion;
using Vec3 = UnityEngine.Vector3;
using Vector3 = UnityEngine.Vector3;
using Physics = UnityEngine.Physics;
using Mathf = UnityEngine.Mathf;
using U = UnityEngine.Object;
using GaussianMaterial = UnityEngine.Material;
using Time = UnityEngine.Time;
using Mesh = UnityEngine.Mesh;
using Shader = UnityEngine.Shader;
using RenderQueue = UnityEngine.Rendering.RenderQueue;
using Graphics = UnityEngine.Graphics;
using MaterialPropertyBlock = UnityEngine.MaterialPropertyBlock;
using MeshRenderer = UnityEngine.MeshRenderer;
using MeshFilter = UnityEngine.MeshFilter;

public static class DissolvingBlocks {
	/// <summary>
	/// Keyed by the block's original shared material, so every block using the same source material
	/// reuses one dissolve copy.
	/// </summary>
	static readonly Dictionary<GaussianMaterial, GaussianMaterial> dissolveMaterials = new Dictionary<GaussianMaterial, GaussianMaterial>();
	struct Block : System.IEquatable<Block> {
        public Vec3 c;
        public Quat r;
        public Mesh mesh;
        public GaussianMaterial mat;
        public Vector3 velocity, angularVelocity;
        public float startTime, fadeRate;

        /// <summary>
        /// Compares every field; Unity's == on Vector3 and Quaternion is an approximate comparison.
        /// </summary>
        public bool Equals(Block other) {
            return c == other.c && r == other.r && mesh == other.mesh && mat == other.mat
                && velocity == other.velocity && angularVelocity == other.angularVelocity
                && startTime == other.startTime && fadeRate == other.fadeRate;
        }
    }
	static readonly List<Block> blocks = new List<Block>();
	static readonly int cutoffPropertyID = Shader.PropertyToID("_cutoff");
	static readonly MaterialPropertyBlock props = new MaterialPropertyBlock();

	internal static void DissolveBlock(VoxelData vd, float duration, Vector3 velocity, Vector3 angularVelocity) {
        var go = vd.gameObject;
		var position = go.transform.position;
		// Blocks that fail the camera view check are not queued at all.
		if (!CameraManager.IsInView(position, 64)) return;
		var r = go.GetComponent<MeshRenderer>();
		if (r == null) return;
		var mat = r.sharedMaterial;
		// Only opaque blocks drawn with the PrefabLoader simple shader are queued; other blocks
		// return here without a record.
		if (mat.shader != SingleMonoBehaviour<PrefabLoader>.instance.simpleShader) return;
		if (mat.IsKeywordEnabled("_ALPHABLEND_ON")) return;
		var mesh = go.GetComponent<MeshFilter>().sharedMesh;
		// On first use of a source material, the cached copy gets culling off (0), the dissolve
		// keyword with the 3D dissolve texture, and no specular, occlusion or normal map. It is
		// also moved to the alpha-test render queue.
		if (!dissolveMaterials.TryGetValue(mat, out var m)) {
			m = new GaussianMaterial(mat);
			m.SetInt("_Cull", 0);
			m.EnableKeyword("_EMISSION");
			m.EnableKeyword("_DISSOLVE");
			m.DisableKeyword("_SPECULAR");
			m.DisableKeyword("_OCCLUSION");
			m.DisableKeyword("_NORMALMAP");
			m.SetTexture("_Dissolve", SingleMonoBehaviour<PrefabLoader>.instance.dissolveTexture3d);
			m.renderQueue = (int)RenderQueue.AlphaTest;
			dissolveMaterials.Add(mat, m);
		}
		// fadeRate is 1/duration, so fade reaches 1 after duration seconds. For example, duration
		// 2 gives fadeRate 0.5; at dt = 2.25, fade is 1.125 = 9/8 and Draw removes the record.
		blocks.Add(new Block { c = position, r = go.transform.rotation, mesh = mesh, mat = m, startTime = Time.timeSinceLevelLoad, velocity = velocity, angularVelocity = angularVelocity, fadeRate = 1 / duration});
    }
    internal static void Draw() {
		var t = Time.timeSinceLevelLoad;
		var i = blocks.Count;
		// Iterates backwards so RemoveAt does not shift entries that are still to be visited.
		while (--i >= 0) {
			var block = blocks[i];
			var dt = t - block.startTime;
			var fade = dt * block.fadeRate;
			if (fade >= 9/8f) {
				blocks.RemoveAt(i);
				continue;
			}
			// Passes the block's starting centre in xyz and the current fade in w of the _cutoff
			// vector.
			props.SetVector(cutoffPropertyID, new Vec4(block.c.x, block.c.y, block.c.z, fade));
			Vec3 p;
			Quat r;
			if (block.velocity.IsZero()) {
				p = block.c;
				r = block.r;
            } else {
				// Projectile motion: p = c + v·t + ½·g·t². For example, v = (0,5,0), g =
				// (0,−9.81,0) and t = 1 give a y offset of 5 − 4.905 = 0.095.
				p = block.c + dt * block.velocity + .5f * dt * dt * Physics.gravity;
				// The rotation is derived from the stored rotation and the angular velocity scaled
				// by elapsed time.
				r = u.Quat.RotateApprox(block.r, dt * block.angularVelocity);
            }
			// Draws on layer 0 for CameraManager.camera only, submesh 0, with the shared property
			// block.
			Graphics.DrawMesh(block.mesh, p, r, block.mat, 0, CameraManager.camera, 0, props);
		}
	}
}
