/*
 * On entering destruction, moves the child CatapultHelper under the level transform and keeps its
 * world position, so it no longer follows the catapult.
 */
using UnityEngine;

public class CatapultVoxel : PickupVoxel
{
    public override void ModeChanged(GameState priorGameState)
    {
        base.ModeChanged(priorGameState);
        if (GameStateManager.isStateDestruction) {
            var helper = transform.Find("CatapultHelper");
            if (helper) helper.SetParent(DestructionGameStateManager.levelTransform, true);
        }
    }
}
