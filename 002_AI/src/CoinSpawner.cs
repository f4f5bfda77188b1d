/*
 * Spawns a coin one unit above this voxel each time a mode change enters the destruction state.
 */
using UnityEngine;

public class CoinSpawner : VoxelData
{
    public override void ModeChanged(GameState priorState)
    {
        base.ModeChanged(priorState);
        if (GameStateManager.isStateDestruction)
            Coin.Create(this.transform.position + Vector3.up, new Vector3(0, 4, 0));
    }
}
