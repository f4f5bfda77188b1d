/*
 * Spreads queued dynamite explosions over frames: Update detonates at most one entry on each even
 * frame. It discards the whole queue instead once the game leaves the destruction state.
 */
using System.Collections.Generic;
using UnityEngine;

public class DynamiteDestructionQueue : SingleMonoBehaviour<DynamiteDestructionQueue>
{
    [System.NonSerialized]
    public Queue<DynamiteVoxelData> explosionQueue = new Queue<DynamiteVoxelData>();

    void Update() {
        if (explosionQueue.Count == 0){
            return;
        }

        if ((Time.frameCount & 1) == 0)
        {
            if (!GameStateManager.isStateDestruction)
            {
                explosionQueue.Clear();
                return;
            }

            DynamiteVoxelData data = explosionQueue.Dequeue();
            // Unity's bool check skips entries whose object was destroyed.
            if (data) data.DoExplosion();
        }
    }
}
