/*
 * Musical note voxel that plays the sound "Note" plus its index on each collision, at most once
 * every half second. It also flashes its material bright for 0.125 seconds.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class NoteVoxel : VoxelData {
    /// <summary>
    /// The index starts at 1 for invisibleNote, so the next voxel type gives 2.
    /// </summary>
    int noteId => (int) voxelType - (int) VoxelType.invisibleNote + 1;

    float nextPlayTime;

    public void Trigger() {
        if(Time.time < nextPlayTime)
            return;
        nextPlayTime = Time.time + 0.5f;
        MasterAudio.PlaySound3DAtVector3AndForget("Note" + noteId, transform.position);

        // emissive
        var rend = GetComponent<Renderer>();
        rend.material.color = new Color(4, 4, 4);
        // Instancing stays off while the colour differs from the shared one; EndEmissive restores
        // both the colour and instancing.
        rend.material.enableInstancing = false;
        Invoke("EndEmissive", 0.125f);
    }

    public override void OnCollisionEnter(Collision collision) {
        base.OnCollisionEnter(collision);
        Trigger();
    }

    void EndEmissive() {
        var rend = GetComponent<Renderer>();
        rend.material.color = Color.white;
        rend.material.enableInstancing = true;
    }
}
