/*
 * Snaps a loose voxel that hits this object into the nearest free one of three slots. It asks
 * ConstructionManager to freeze the voxel there with a cardinal-aligned rotation, and it acts only
 * in the destruction game state.
 */
using UnityEngine;
using u;

public class CatapultHelper : MonoBehaviour
{
    /// <summary>
    /// Slot positions in local space, spaced 2 units apart along x at height 1.125.
    /// </summary>
    private static Vector3[] points = new[]
    {
        new Vector3(-2f, 1.125f, 0f),
        new Vector3(0f, 1.125f, 0f),
        new Vector3(2f, 1.125f, 0f),
    };

    private void OnCollisionEnter(Collision collision)
    {
        if (!GameStateManager.isStateDestruction) return;

        var otherGo = collision.gameObject;
        if (!otherGo.IsLayerDynamicCube()) return;
        if (Gizmo.Is(gameObject)) return;

        var vd = otherGo.GetComponent<VoxelData>();
        if (vd == null) return;

        // A voxel with no rigidbody counts as kinematic and is ignored.
        if ((vd.rb?.isKinematic ?? true) || vd.isAlwaysDynamic) return;

        var vdPos = vd.transform.position;

        var best = Vector3.zero;
        var bestDis = float.MaxValue;

        for (int p = 0, pLen = points.Length; p < pLen; p++)
        {
            var point = transform.TransformPoint(points[p]);
            var dis = UGen.DistanceSquared(point, vdPos);
            if (dis > bestDis) continue;

            var clip = false;
            // A slot is blocked if any other cube lies within 0.5 of it.
            foreach (var c in Physics.OverlapSphere(point, 0.5f,
                         (1 << Layer.dynamicCube) | (1 << Layer.kinematicCube) | (1 << Layer.noPathCube)))
            {
                if (c.gameObject != otherGo)
                {
                    clip = true;
                    break;
                }
            }

            if (!clip)
            {
                bestDis = dis;
                best = point;
            }
        }

        // Every slot was blocked, so nothing is frozen.
        if (bestDis == float.MaxValue) return;

        ConstructionManager.CmdFreezeVoxel(vd, best, vd.transform.localRotation.AlignToCardinal());
    }
}
