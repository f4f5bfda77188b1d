/*
 * Enables the magnet's trigger sphere colliders, on this object and its children, only in
 * destruction mode.
 */
using UnityEngine;

public class MagnetVoxelData : VoxelData {
    public override void ModeChanged(GameState priorState) {
        base.ModeChanged(priorState);

        foreach (var collider in GetComponentsInChildren<SphereCollider>()) {
            if (collider.isTrigger) {
                collider.enabled = GameStateManager.isStateDestruction;
            }
        }
    }
}
