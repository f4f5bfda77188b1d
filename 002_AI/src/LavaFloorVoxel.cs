/*
 * Resizes the floor's solid box collider when the game mode changes: a thick slab in construction
 * mode and a thinner, lower slab in every other mode.
 */
using UnityEngine;

public class LavaFloorVoxel : FloorVoxel {

    public override void ModeChanged(GameState priorState) {
        base.ModeChanged(priorState);

        BoxCollider targetCollider = null;
        // Picks the first non-trigger BoxCollider. If every BoxCollider is a trigger, the last one
        // found is used instead.
        foreach (BoxCollider c in GetComponents<BoxCollider>()) {
            targetCollider = c;
            if (!c.isTrigger) {
                break;
            }
        }

        if (targetCollider == null) return;

        if (GameStateManager.isStateConstruction) {
            targetCollider.center = new Vector3(0, -2, 0);
            targetCollider.size = new Vector3(200, 2, 200);
        } else {
            // Construction gives a slab centred at -2 with height 2, so its top is at -1. Here it
            // is centred at -2.4 with height 0.5, so its top drops to -2.15.
            var center3 = Vector3.zero;
            var size3 = new Vector3(200, 2, 200);

            center3.y = -2.4f;
            size3.y = 0.5f;
            
            targetCollider.center = center3;
            targetCollider.size = size3;
        }
    }
}
