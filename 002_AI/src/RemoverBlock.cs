/*
 * A remover block erases the voxels directly below it when play begins, then hides itself, and it
 * reappears in construction mode.
 */
using u;
using UnityEngine;

public class RemoverBlock : VoxelData
{
    override public void ModeChanged(GameState priorState)
    {
        base.ModeChanged(priorState);

        if (GameStateManager.isStateConstruction)
        {
            gameObject.SetActive(true);
        }
        else
        {
            // This casts 2 units downward against the cube layers and hides every hit that
            // resolves to a valid voxel type.
            RaycastHit[] hits = Physics.RaycastAll(transform.position, Vector3.down, 2f, Layer.cubeMask);
            foreach (RaycastHit h in hits)
            {
                GameObject hit_go = h.collider.gameObject;
                if (hit_go.GetVoxelType() != VoxelType.invalid)
                {
                    hit_go.SetActive(false);
                }
            }
            gameObject.SetActive(false);
        }
    }
}
