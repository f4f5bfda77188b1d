/*
 * Sensor voxel whose mesh is hidden in destruction mode. It sends a catapult minigame analytics
 * event when a non-trigger collider enters shortly after a catapult shot.
 */
using UnityEngine;

public class MinigameSensor : VoxelData {

    public static float lastCatapultShotTime = 0;

    public override void ModeChanged(GameState priorState) {
        base.ModeChanged(priorState);

        if (GameStateManager.isStateDestruction) {
            GetComponent<MeshRenderer>().enabled = false;
        }
    }
    
    private void OnTriggerEnter(Collider other) {
        if (other.isTrigger) return;
        
        // Dispatches only within 16 seconds of the last shot. For example, a shot at 100 s counts
        // for entries up to 116 s.
        if (Time.time > lastCatapultShotTime + 16) {
            return;
        }

        BellaRenAnalytics.Dispatch(BellaRenAnalytics.Trigger.CatapultMinigame);
    }
}
