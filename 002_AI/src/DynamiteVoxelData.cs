/*
 * Dynamite whose destruction is queued rather than done at once. DoDestructionOnClient adds it
 * once to the shared DynamiteDestructionQueue, and DoExplosion performs the base destruction, the
 * effect and the area damage. In the tutorial intro it also sets a flag when dynamite beyond x 46
 * is destroyed.
 */
using UnityEngine;

public class DynamiteVoxelData : VoxelData
{

	[SerializeField] public float damagePerShot = 50f;
	[SerializeField] public float explosionRadius = 5f;
	[SerializeField] public float explosionForce = 500f;

	public static bool tutorialDynamiteDestroyed = false;

	public void DoExplosion()
	{
		// Calls the base destruction directly, bypassing this class's queuing override.
		base.DoDestructionOnClient(WeaponFamily.none);
		u.MatExplosion.Create(WeaponId.bazooka, transform.position, Vector3.up, true);
		
		UGen.DoExplosion(transform.position, explosionRadius, explosionForce, damagePerShot, lastHitBy, WeaponId.bazooka);
	}

	public override void DoDestructionOnClient(WeaponFamily weaponId)
	{
		// The Contains check stops repeated destruction calls from queuing the same dynamite
		// twice.
		if (!SingleMonoBehaviour<DynamiteDestructionQueue>.instance.explosionQueue.Contains(this)) {
			SingleMonoBehaviour<DynamiteDestructionQueue>.instance.explosionQueue.Enqueue(this);
		}
		
		if(!ScoreManager.isTutorialIntro) return;
		
		if( transform.position.x > 46f ){
			tutorialDynamiteDestroyed = true;
		}

	}
}
