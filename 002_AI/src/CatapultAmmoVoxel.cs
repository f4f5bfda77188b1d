/*
 * An ammo voxel that, when destroyed after being fired from a catapult, spawns an explosion effect
 * and an area explosion. It then schedules a respawn one second later, whether or not it was
 * fired.
 */
using UnityEngine;

public class CatapultAmmoVoxel : VoxelData 
{
    [System.NonSerialized]
    public bool firedFromCatapult = false;

    const float damagePerShot = 0f;
    const float explosionRadius = 3f;
    const float explosionForce = 500f;

    const float fireDamagePerSecond = 25f;

    public void FiredFromCatapult()
    {
        // Reports the launch to the construction manager by voxel id; firedFromCatapult is not set
        // here.
        ConstructionManager.CmdCatapultAmmoFired(id);
    }

    public override void DoDestructionOnClient(WeaponFamily weaponId)
    {
        base.DoDestructionOnClient(weaponId);

        if (firedFromCatapult)
        {
            bool isFire = voxelType == VoxelType.ammoIce;
            // Cleared at once, so one firing triggers the explosion only once.
            firedFromCatapult = false;
            var pos = transform.position;

            u.MatExplosion.Create(WeaponId.bazooka, pos, Vector3.up, true);

            UGen.DoExplosion(pos, explosionRadius, explosionForce, 
              damagePerShot, lastHitBy, WeaponId.bazooka, 
              12f, 
              isFire?0.75f:0f, 
              isFire?0:fireDamagePerSecond, 0f
            );
        }

        // DoRespawn is looked up by name and runs after one second.
        Invoke("DoRespawn", 1);
    }
}
