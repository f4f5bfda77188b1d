/*
 * Turns the game state manager's shared flock object on when a mode change enters destruction, and
 * off again when this voxel is disabled.
 */
using UnityEngine;

public class BirdSpawnerVoxel : VoxelData
{
    public override void ModeChanged(GameState priorState)
    {
        base.ModeChanged(priorState);
        if (GameStateManager.isStateDestruction)
            SingleMonoBehaviour<GameStateManager>.instance.flock.SetActive(true);
    }

    void OnDisable()
    {
        // Guards against the manager or its flock already being gone when OnDisable runs.
        if (SingleMonoBehaviour<GameStateManager>.instance != null && SingleMonoBehaviour<GameStateManager>.instance.flock != null)
            SingleMonoBehaviour<GameStateManager>.instance.flock.SetActive(false);
    }
}
