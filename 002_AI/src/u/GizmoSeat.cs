/*
 * A gizmo block that a player or AI can occupy, with a mount point one unit below its local
 * origin. Grabbing it grabs the whole gizmo when occupied or when another steering wheel is free;
 * otherwise it seats the local player.
 */
using Sirenix.OdinInspector;
using UnityEngine;

namespace u
{
    public class GizmoSeat : VoxelData {
		internal bool isDriverSeat = false;
		internal PlayerOrAi sitter;
		
		internal bool isSteeringWheel => this is SteeringWheel;
		
		internal Vector3 GetMountPoint() {
			return transform.TransformPoint(0, -1, 0);
		}

		public override GameObject Grabbed() {
			Gizmo gizmo = GetGizmo();
			if (gizmo == null) {
				return base.Grabbed();
			}
			if (sitter != null) {
				return gizmo.Grabbed();
			}
			// A plain seat gives way to a free steering wheel on the same gizmo.
			if (!(this is SteeringWheel)) {
				foreach (GizmoSeat seat in gizmo.seats) {
					if (seat is SteeringWheel && seat.sitter == null) {
						return gizmo.Grabbed();
					}
				}
			}
			PlayerCharacter.localInstance.CmdSetDriving(this, null);
			UIManager.onRefresh?.Invoke();
			InteractButton.Set(null);
			return null;
		}
	}
}
