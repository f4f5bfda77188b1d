/*
 * Per-family settings matched by WeaponFamily in the gadget collection: collider type, physics
 * material and mount placement, with data saved under the old name GizmoMountSettings kept through
 * FormerlySerializedAs.
 */
using UnityEngine;
using UnityEngine.Serialization;
using Sirenix.OdinInspector;
using PhysicMaterial = UnityEngine.PhysicMaterial;

[System.Serializable]
public class WeaponFamilyPresets
{
	public WeaponFamily WeaponFamily = WeaponFamily.none;
	
	public GadgetColliderType ColliderType;
	
	public PhysicMaterial PhysicsMaterial;

	[ListDrawerSettings(Expanded = true)]
	[FormerlySerializedAs("GizmoMountSettings")]
	public GadgetMountSettings GadgetMountSettings;
}
