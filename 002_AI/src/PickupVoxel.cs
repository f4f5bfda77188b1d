/*
 * Pickup blocks are kept in a static registry while enabled, and they hand trigger contacts to the
 * player or AI that touched them. When a collider enters, the code walks from it to its
 * rigidbody's object. A player or AI body is handled directly. For a gizmo root, each seated
 * occupant that has authority and is alive is handled instead. When the game leaves construction,
 * most pickups swap their solid collider for a larger trigger sphere, so they are collected by
 * overlap rather than bumped into.
 */
using System.Collections.Generic;
using u;
using UnityEngine;

public class PickupVoxel : VoxelData
{
    /// <summary>
    /// Static registry of the pickups that are currently enabled, shared by every instance.
    /// </summary>
    internal static List<PickupVoxel> all = new List<PickupVoxel>();

    void OnEnable()
    {
        all.Add(this);
    }

    void OnDisable()
    {
        all.Remove(this);
    }


    public void OnTriggerEnter(Collider other)
    {
        ProcessCollision(other);
    }


    /// <summary>
    /// Contacts without an attached rigidbody are ignored. For a gizmo, every qualifying sitter
    /// gets the pickup, but then playerGo stays null, so the method returns at the next check.
    /// </summary>
    void ProcessCollision(Collider c)
    {
        Rigidbody rb = c.attachedRigidbody;
        if (rb == null)
        {
            return;
        }

        GameObject go = rb.gameObject;
        GameObject playerGo = null;

        if (Layer.IsLayerPlayerOrAi(go))
        {
            playerGo = go;
        }
        else if (GizoStaticHelper.IsGizmoRoot(go))
        {
            foreach (GizmoSeat gizmoSeat in go.GetComponent<Gizmo>().seats)
            {
                PlayerOrAi playerOrAi = gizmoSeat.sitter;
                if (playerOrAi == null || !playerOrAi.hasAuthority || playerOrAi.isDead)
                {
                    continue;
                }
                playerOrAi.ProcessPickupCollision(gameObject);
            }
        }

        if (playerGo == null)
        {
            return;
        }

        PlayerOrAi player = playerGo.GetComponent<PlayerOrAi>();
        if (player == null || !player.hasAuthority || player.isDead)
        {
            return;
        }

        player.ProcessPickupCollision(gameObject);
    }

    /// <summary>
    /// Catapult and artillery2 blocks keep their original collider in every mode.
    /// </summary>
    override public void ModeChanged(GameState priorState)
    {
        base.ModeChanged(priorState);

        if (voxelType == VoxelType.catapult || voxelType == VoxelType.artillery2)
        {
            return;
        }

        if (!GameStateManager.isStateConstruction)
        {
            // remove dangerous non-trigger colliders
            Collider c = GetComponent<Collider>();
            if (c)
            {
                DestroyImmediate(c);
            }

            // add friendlier trigger colliders
            SphereCollider sc = gameObject.AddComponent<SphereCollider>();
            sc.isTrigger = true;
            // Dividing by localScale.x gives a world radius of 1.5 under uniform scale; for
            // example, a scale of 3 gives a local radius of 0.5, which is 1.5 in world units.
            sc.radius = 1.5f / transform.localScale.x;
        }
    }
}
