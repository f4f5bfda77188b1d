/*
 * Runs the shared bullet update every frame. Once its lifetime has elapsed on the client with
 * authority, it requests an explosion at the body's position along its travel direction, using the
 * serialized damage, radius and force.
 */
using Photon.Pun;
using UnityEngine;

public class Grenade : Bullet
{
    [SerializeField]
    private float explosionDamage = 80f;
    [SerializeField]
    private float explosionRadius = 3f;
    [SerializeField]
    private float explosionForce = 50f;

    protected void Update()
    {
        BaseUpdate(true, false, false);
        if (Time.time - GetStartTime() >= lifeTime && hasAuthority)
        {
            CmdDoExplosion(rb.position, rb.velocity.normalized, explosionRadius,
                explosionForce, explosionDamage, 0f, 0f, 0f, 0f);
        }
    }
}
