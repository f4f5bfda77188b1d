/*
 * Turns a thrown block into a placed voxel. On its first hit against terrain or another block, it
 * picks the grid cell one unit out from the contact point along the dominant axis of the hit
 * normal. If that cell is occupied and the cell two units further out is free, it moves to that
 * further cell. It then asks ConstructionManager to plant the voxel there with a cardinal-aligned
 * rotation and savedMass, and removes itself.
 */
using UnityEngine;
using u;
using Photon.Pun;

/*
 * It's the block that sticks on impact.
 */
public class BlockSticker : MonoBehaviour
{
    /// <summary>
    /// Set on the first qualifying hit so that later collision callbacks, arriving before the
    /// deferred Destroy(this) runs, do nothing.
    /// </summary>
    bool       finished;
    [System.NonSerialized]
    public float       savedMass;

    /// <summary>
    /// Keeps only the signed axis of the largest component, with ties going to x, then y. For
    /// example, (0.6, -0.7, 0.1) gives (0, -1, 0).
    /// </summary>
    static Vector3 GetAlignedNormal(Vector3 source)
    {

        var xx = source.x * source.x;
        var yy = source.y * source.y;
        var zz = source.z * source.z;

        if (xx >= yy && xx >= zz)
        {
            return new Vector3(Mathf.Sign(source.x), 0, 0);
        }

        if (yy >= zz)
        {
            return new Vector3(0, Mathf.Sign(source.y), 0);
        }

        return new Vector3(0, 0, Mathf.Sign(source.z));

    }

    private static bool CheckForOverlaps(Vector3 pos)
    {
        // Only static colliders and kinematic bodies within 0.75 units count, so moving dynamic
        // cubes never block a cell.
        var hits = Physics.OverlapSphere(pos, 0.75f, Layer.dynamicCubeMask | Layer.kinematicCubeMask, QueryTriggerInteraction.Ignore);
        foreach(var hit in hits)
        {
            if (!hit.attachedRigidbody || hit.attachedRigidbody.isKinematic)
            {
                return true;
            }
        };

        return false;
    }

    void OnCollisionEnter(Collision collision)
    {
        var hitGo = collision.gameObject;
        if (finished)
        {
            return;
        }
         
        if (Layer.IsLayerTerrain(hitGo) || Layer.IsLayerBlock(hitGo))
        {
            finished = true;
            VoxelData voxelData = GetComponent<VoxelData>();
            ContactPoint contact = collision.contacts[0];
            var alignedNormal = GetAlignedNormal(contact.normal);
            var position = Grid.GetWorldPosAlignedToGrid(contact.point + alignedNormal);
            // if there's a cube near under us then it means we're hitting the corner of a block or two blocks of the same rank.
            if (CheckForOverlaps(position))
            {
                // so lift it up some more and check again
                var position2 = position + alignedNormal * 2;
                // If the further cell is also occupied, the first cell is kept.
                if (!CheckForOverlaps(position2))
                {
                    position = position2;
                }
            }
            NewtonVR.NVRPlayer.lastHeld = null;
            ConstructionManager.CmdPlantBlockGunVoxel(voxelData, position, Quat.AlignToCardinal(transform.localRotation), savedMass);
            Destroy(this);
        }
    }
}
