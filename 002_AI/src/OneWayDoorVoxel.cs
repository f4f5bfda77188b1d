/*
 * One-way door voxel. On entering destruction mode, it checks whether the space two units in front
 * is free and, if so, adds a path link through the door. While unblocked, a non-kinematic body
 * that touches it with a contact normal pointing mostly along the door's forward axis is moved to
 * the front position, and the local player's carried objects move with it. Any other collision
 * goes to the base handler.
 */
using UnityEngine;

public class OneWayDoorVoxel : VoxelData {
    /// <summary>
    /// Recomputed each time destruction mode starts; it is not serialized.
    /// </summary>
    [System.NonSerialized]
    public bool isBlocked;

    public override void ModeChanged(GameState priorState) {
        base.ModeChanged(priorState);

        if(GameStateManager.isStateDestruction) {
            // determine if one-way has space in front
            isBlocked = false;
            var p = transform.position + transform.forward * 2;
            if(!Grid.IsInBuildBounds(p)) {
                isBlocked = true;
            }
            else {
                // Lava, water, and moving, rotating or sticky platforms don't block the door. Any
                // other cube overlapping the 0.5 radius sphere does.
                var colliders = Physics.OverlapSphere(p, 0.5f, Layer.dynamicCubeMask | Layer.noPathCubeMask | Layer.kinematicCubeMask);
                foreach (var c in colliders) {
                    var type = c.gameObject.GetVoxelType();
                    if (type == VoxelType.movingPlatform)
                        continue;
                    if (type == VoxelType.lava || type == VoxelType.water) continue;
                    if (type == VoxelType.rotatingPlatform || type == VoxelType.stickyMovingPlatform) continue;
                    isBlocked = true;
                    break;
                }
            }

            if(!isBlocked) {
                var s = new PathUpdateManager.NodeLinkData {
                    // not one way since first check does not exist
                    oneWay = false,
                    c0 = transform.position - transform.forward * 2 - Vector3.up * Grid.voxelOrigin,
                    c1 = transform.position + transform.forward * 2 - Vector3.up * Grid.voxelOrigin,
                };
                PathUpdateManager.nodeLinks.Add(s);
            }
        }
    }

    public override void OnCollisionEnter(Collision collision) {
        // The contact normal in door space. Its local z part must be at least 0.75, which is
        // within about 41 degrees of the forward axis.
        var localDir = transform.InverseTransformVector(collision.contacts[0].normal);
        if (!isBlocked && collision.rigidbody && !collision.rigidbody.isKinematic && localDir[2] >= 0.75f) {
            var effectiveRb = u.GizoStaticHelper.GetEffectiveRigidBody(collision);
            var tr = effectiveRb.transform;
            var position1 = transform.position + transform.forward * 2;

            // if we are carrying something, have to deal with translation offset
            var player = u.GizoStaticHelper.GetPlayerOrAi(collision);
            if(player) {
                // Players and AI are placed lower by the grid voxel origin, matching the height of
                // the path link points.
                position1.y -= Grid.voxelOrigin;

                // move carried nvr player
                if(PlayerHelpers.IsLocalPlayer(player)) {
                    // The carried offset is computed before the transform moves, so it is the full
                    // displacement of the teleport.
                    NewtonVR.NVRPlayer.Instance.TranslateCarrying(position1 - tr.position);
                }
            }

            // Both the rigidbody and the transform are set so the move takes effect at once.
            effectiveRb.position = position1;
            tr.position = position1;
        }
        else {
            base.OnCollisionEnter(collision);
        }
    }
}
