/*
 * On a left mouse press whose raycast hits this object's own transform, spawns a gizmo gun mount
 * construction one unit up with no rotation, tagged with the local player's id.
 */
using UnityEngine;

public class NUXSelectableBlock : SingleMonoBehaviour<NUXSelectableBlock> {
    public bool DoSpawn;

    public void Update() {
        if (Input.GetMouseButtonDown(0) == false) {
            return;
        }

        if (Physics.Raycast(CameraManager.camera.ScreenPointToRay(Input.mousePosition), out RaycastHit outHit) == false) {
            return;
        }

        if (outHit.transform != transform) {
            return;
        }

        ConstructionManager.SpawnConstructionPrefab(Vector3.up, Quaternion.identity,
            VoxelType.gizmoGunMount, PlayerCharacter.localInstance.GetUgid());
    }
}
