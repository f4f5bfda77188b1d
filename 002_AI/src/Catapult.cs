/*
 * Picks a nearby object as catapult ammo when firing starts, holds it on the catapult spoon while
 * the shot is charged, and launches it when the weapon fires. FireStart scans a box beside the
 * local player's weapon pickup for the nearest allowed voxel, gizmo or other player and stores it
 * in the ammo field. Update pins that object to the spoon each frame, and Fire gives it velocity
 * and clears the field. The choice and the launch reach other clients through Photon RPCs and
 * voxel sync calls. Fire only launches something after a FireStart has chosen ammo.
 */
using System;
using Photon.Pun;
using u;
using UnityEngine;
using Random = System.Random;

public class Catapult : Weapon
{
    private enum AmmoType
    {
        voxel,
        gizmo,
        player,
        invalid,
    }

    /// <summary>
    /// Centre of the ammo search box in the pickup's local space, 2 units along its negative z
    /// axis.
    /// </summary>
    private static readonly Vector3 ammoPos = new Vector3(0f, 0f, -2f);

    /// <summary>
    /// Object currently held for launch. FireStart sets it, Fire and OnDestroy clear it, and it is
    /// null when nothing qualifies.
    /// </summary>
    internal GameObject ammo;

    public override void OnVelocityForceChanged(float force)
    {
        // The catapult launches with 2.5 times the force passed in, so 10 becomes 25.
        base.OnVelocityForceChanged(force * 2.5f);
    }

    public override void Update()
    {
        base.Update();

        if (ammo)
        {
            var bipodB = transform.Find("CatapultA/CR_SPOON");
            var rb = GetAmmoRb();
            if (rb)
            {
                // Waking the body each frame keeps the physics engine from letting it sleep while
                // it is moved by hand.
                rb.WakeUp();
                // The hold point is a fixed offset in the spoon's local space, so the ammo rides
                // along as the spoon turns.
                rb.position = bipodB.TransformPoint(-1f, 1.25f, 0f);
                // Players keep their own rotation, while voxels and gizmos get their Y axis turned
                // to the spoon's up.
                if (GetAmmoType() == AmmoType.player) return;
                rb.rotation = Quat.AlignYAxis(rb.rotation.Cast(), bipodB.rotation.Up());
            }
        }
    }

    private bool IsAmmoVoxel()
    {
        return GetAmmoType() == AmmoType.voxel;
    }

    private Rigidbody GetAmmoRb()
    {
        if (!ammo) return null;
        return ammo.GetComponent<Rigidbody>();
    }

    /// <summary>
    /// Callers check ammo first, since this reads its layer directly. Cube layers split into gizmo
    /// or voxel by whether a Gizmo component is present. Anything else goes to UGen.Exception and
    /// yields invalid, which no case in Fire matches.
    /// </summary>
    private AmmoType GetAmmoType()
    {
        var ammoLayer = ammo.layer;
        if (ammoLayer == Layer.dynamicCube || ammoLayer == Layer.kinematicCube ||
            ammoLayer == Layer.noPathCube)
            return ammo.GetComponent<Gizmo>() != null ? AmmoType.gizmo : AmmoType.voxel;
        if (ammoLayer == Layer.player) return AmmoType.player;

        UGen.Exception("invalidCatapultAmmo:" + ammo + ToString(), null);
        return AmmoType.invalid;
    }

    public override void FireStart()
    {
        base.FireStart();

        // Cleared first so a scan that finds nothing leaves no ammo from an earlier shot.
        ammo = null;

        var player = PlayerCharacter.localInstance;
        var gizmo = player.GetGizmo();

        var sceneWeaponPickup = player.sceneWeaponPickup;
        var pickupTr = sceneWeaponPickup.transform;
        var ammoPos = pickupTr.TransformPoint(Catapult.ammoPos);
        var ammoRot = pickupTr.rotation;

        var ammoMinDistSqrd = float.MaxValue;

        // The box extents are half-sizes, so the search covers 10.5 by 6 by 8 units, rotated with
        // the pickup. Only cube and player layers are hit, and the count is at most the shared
        // buffer's length.
        var count = Physics.OverlapBoxNonAlloc(
            ammoPos,
            new Vector3(5.25f, 3f, 4f),
            Geometry.physicsOverlapBuffer,
            ammoRot,
            (1 << Layer.dynamicCube) | (1 << Layer.kinematicCube) | (1 << Layer.player) |
            (1 << Layer.noPathCube)
        );

        for (var i = 0; i < count; i++)
        {
            // Lower multipliers make a candidate look closer: players use 0.375, gizmos 0.5 and
            // voxels 1. A player at local x 4 scores (4 × 0.375)² = 2.25 and beats a voxel at x 2,
            // which scores 4.
            var multiplier = 1f;
            var other = Geometry.physicsOverlapBuffer[i].gameObject;

            if (Layer.IsLayerPlayer(other))
            {
                // The firing player and the gizmo they are in are never chosen.
                if (player.gameObject == other) continue;
                multiplier = 0.375f;
            }
            else
            {
                var otherGizmo = GizoStaticHelper.GetGizmo(other);
                if (otherGizmo)
                {
                    if (otherGizmo == gizmo) continue;
                    multiplier = 0.5f;
                }
                else
                {
                    var vd = other.GetComponent<VoxelData>();
                    // Cube-layer objects count only if they carry VoxelData that is not kinematic.
                    if (!vd || vd.isKinematic) continue;
                }
            }

            // Only the offset along the pickup's x axis is measured, and squaring removes its
            // sign, so left and right rank the same.
            var ammoDis = pickupTr.InverseTransformPoint(other.transform.position).x * multiplier;
            ammoDis *= ammoDis;
            if (ammoDis < ammoMinDistSqrd)
            {
                ammoMinDistSqrd = ammoDis;
                ammo = other;
            }
        }

        // Stays 0 when no ammo is found, and the RPC below is still sent.
        var voxelId = 0L;
        if (ammo != null)
        {
            if (IsAmmoVoxel())
            {
                var vd = ammo.GetComponent<VoxelData>();
                // A voxel without a rigidbody is freed first so it can be moved. Its collider
                // stays off while held and is turned back on in Fire or OnDestroy.
                if (vd.rb == null) vd.SetFree(true, false);
                ammo.GetComponent<Collider>().enabled = false;
                voxelId = ammo.GetComponent<VoxelData>().id;
            }
            else
            {
                // Gizmos and players are identified by their PhotonView, and without one the id
                // stays 0.
                var pv = ammo.GetComponent<PhotonView>();
                if (pv) voxelId = VoxelId.Get(pv);
            }
        }

        player.photonView.RPC("RPCCatapultFireStart", RpcTarget.All, false, voxelId);
    }

    public override Bullet Fire(
        GameObject ignoreCollisions,
        bool hasBfg,
        System.Collections.Generic.List<int> otherbullets,
        bool isReentry
    )
    {
        if (ammo)
        {
            ProgressionDataManager.SyncMetricWithServer(ProgressionMetric.AnythingLaunchedCatapult);

            var catapultRotation = bulletTransform.rotation;
            // Launch speed is fireForce scaled by one plus the modifier, so 20 with a 0.25
            // modifier gives 25, directed along catapultRotation.Z().
            var force = fireForce * (1f + _fireForceModifier);
            var velocity = catapultRotation.Z() * force;
            var ammoPos = bulletTransform.position;

            var ammoType = GetAmmoType();
            switch (ammoType)
            {
                case AmmoType.voxel:
                {
                    // The collider turned off in FireStart comes back before the voxel leaves the
                    // spoon.
                    ammo.GetComponent<Collider>().enabled = true;
                    var vd = ammo.GetComponent<VoxelData>();
                    ammo.transform.position = ammoPos;
                    // When GetRb gives no body, the voxel is only moved to the launch point, not
                    // launched.
                    var ammoRb = vd.GetRb(true, false);
                    if (ammoRb)
                    {
                        ammoRb.velocity = velocity;
                        ammoRb.angularVelocity = catapultRotation.X() * 2.5f;
                        ammoRb.WakeUp();

                        var characterInstance = PlayerCharacter.localInstance;
                        // The shooter is recorded on the voxel before its body state is synced to
                        // other clients.
                        vd.lastHitBy = characterInstance.photonView.OwnerActorNr;

                        ConstructionManager.CmdSyncVoxelRigidBody(vd);

                        (vd as CatapultAmmoVoxel)?.FiredFromCatapult();
                    }
                }
                    break;
                case AmmoType.gizmo:
                {
                    var gizmo = ammo.GetGizmo();
                    if (gizmo)
                    {
                        // Velocities are set locally and sent to the other clients, and traction
                        // is disabled for 0.5.
                        var rb = gizmo.rb;
                        rb.velocity = velocity;
                        rb.angularVelocity = catapultRotation.X() * 2.5f;
                        gizmo.DisableTraction(0.5f);
                        gizmo.photonView.RPC("RPCSetGizmoVelocity", RpcTarget.Others, false, rb.velocity,
                            rb.angularVelocity);
                    }
                }
                    break;
                case AmmoType.player:
                {
                    ProgressionDataManager.SyncAggregateMetricWithServer(ProgressionMetric.PlayerLaunchedCatapult, 1);

                    var playerCharacter = ammo.GetComponent<PlayerCharacter>();
                    // Only the launched player's owner gets the RPC. Position and velocity are
                    // also set here so the local copy moves at once.
                    playerCharacter.photonView.RPC("RPCFiredByCatapult", playerCharacter.photonView.Owner, false,
                        ammoPos, velocity);
                    var playerRb = playerCharacter.GetEffectiveRigidbody();
                    playerRb.position = ammoPos;
                    playerRb.velocity = velocity;
                }
                    break;
            }

            // Pre-lobby launches are reported to analytics, labelled with the player's name or the
            // object's string.
            if (NetworkManager.isPreLobby)
            {
                string ammoName = null;
                if (Layer.IsLayerPlayer(ammo))
                    ammoName = ammo.GetComponent<PlayerCharacter>().GetName();
                else
                    ammoName = ammo.ToString();

                BellaRenAnalytics.Dispatch(BellaRenAnalytics.Trigger.CatapultUse, ammoName);

                BellaRenAnalytics.SendCohortEvent("ActivityInCommons");
            }

            // Cleared so a second Fire without a new FireStart launches nothing.
            ammo = null;
        }

        return null;
    }

    private void OnDestroy()
    {
        // If the weapon is destroyed while holding a voxel, the voxel's collider is turned back
        // on.
        if (ammo)
        {
            if (IsAmmoVoxel())
                ammo.GetComponent<Collider>().enabled = true;

            ammo = null;
        }
    }
}
