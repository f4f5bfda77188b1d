/*
 * Lava-like blocks kill whatever collides with them, attributing the kill to the lava player id.
 * The checks run in order: a player on the player layer, then any object whose effective rigidbody
 * carries a gizmo, then a bot. Each branch returns after handling, so one collision applies at
 * most one kind of damage. The player also triggers a lava death sound at their position.
 */
using u;
using UnityEngine;

public class PoisonVoxel : VoxelData
{
    override public void OnCollisionEnter(Collision collision)
    {
        base.OnCollisionEnter(collision); // yeah yeah bad practice to have a abstract base handle non-serialized fields like this

        GameObject go = collision.gameObject;
        if (Layer.IsLayerPlayer(go))
        {
            PlayerCharacter player = go.GetComponent<PlayerCharacter>();
            // Kill-level physical damage is attributed to the lava id with no weapon family.
            player.TakeDamage(Damage.killDamage, PlayerOrAi.playerIdLava, WeaponFamily.none, true, Damage.Type.physical);
            player.CmdPlaySound("lavaDeath", player.tr.position);
            return;
        }

        Rigidbody effectiveRigidbody = GizoStaticHelper.GetEffectiveRigidBody(go);
        if (effectiveRigidbody != null && effectiveRigidbody.GetComponent<Gizmo>())
        {
            // Gizmos take the same kill-level damage, but typed as fire.
            go.GetComponent<Gizmo>().TakeDamage(Damage.killDamage, PlayerOrAi.playerIdLava, WeaponFamily.none, true, Damage.Type.fire);
            return;
        }

        if (Layer.IsLayerBot(go))
        {
            go.GetComponent<AiWander>().TakeDamage(Damage.killDamage, WeaponId.bazooka);
        }
    }
}
