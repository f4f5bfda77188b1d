/*
 * Builds three shared physics materials in Init. Each field stays null until Init runs, and every
 * call to Init replaces all three with new instances.
 */
namespace u {

using UnityEngine;

/// <summary>Shared physics materials, created once at start-up by Init.</summary>
public static class Dynamics {
	public static PhysicMaterial frictionlessMaterial;
	public static PhysicMaterial frictionlessBounce;
	public static PhysicMaterial gizmoMaterial;

	public static void Init () {
		frictionlessMaterial = new PhysicMaterial("Frictionless") {
			dynamicFriction = 0f, staticFriction = 0f, bounciness = 0f,
			frictionCombine = PhysicMaterialCombine.Minimum, bounceCombine = PhysicMaterialCombine.Minimum,
		};
		// Like the frictionless material, it has zero friction, but its bounciness is 0.5 with a
		// Maximum bounce combine, so a contact keeps at least that bounce wherever this combine
		// mode applies.
		frictionlessBounce = new PhysicMaterial("FrictionlessBounce") {
			dynamicFriction = 0f, staticFriction = 0f, bounciness = 0.5f,
			frictionCombine = PhysicMaterialCombine.Minimum, bounceCombine = PhysicMaterialCombine.Maximum,
		};
		gizmoMaterial = new PhysicMaterial("Gizmo") {
			dynamicFriction = 0.4f, staticFriction = 0.4f, bounciness = 0f,
			frictionCombine = PhysicMaterialCombine.Average, bounceCombine = PhysicMaterialCombine.Average,
		};
	}
}

}
