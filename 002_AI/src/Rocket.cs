/*
 * Flies a homing rocket. At network instantiation it picks one enemy of the spawner inside a
 * narrow cone ahead. Each physics step it turns toward that target at a capped rate and eases its
 * velocity toward a speed-scaled vector taken from its rotation. The client with authority
 * explodes it when its lifetime runs out or when it hits a surface that is not bouncy; bouncy
 * surfaces reflect its heading instead.
 */
using System;
using JetBrains.Annotations;
using PhotonHashtable = ExitGames.Client.Photon.Hashtable;
using UnityEngine;
using Random = UnityEngine.Random;
using Photon.Pun;

public class Rocket : Bullet
{
    [SerializeField]
    public float speed = 32f;
    [SerializeField]
    public float explosionDamage = 80f;
    [SerializeField]
    public float explosionRadius = 5f;
    [SerializeField]
    public float explosionForce = 100f;

    private bool hasExploded;
    private PlayerOrAi target;
    /// <summary>
    /// Cosine of the cone's half-angle, about 15 degrees.
    /// </summary>
    private const float targetingCosine = 0.965f;
    /// <summary>
    /// Multiplied by speed this gives the turn rate: 32 * 0.01015625 = 0.325 radians, about 18.6
    /// degrees, per second.
    /// </summary>
    private const float steeringSpeed = 0.01015625f;
    private const bool hasTargeting = true;
    
    public override void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        base.OnPhotonInstantiate(info);
        // Reset on each instantiation so the collision guard starts open.
        hasExploded = false;

        if (spawner)
        {
            Vector3 forward = tr.forward;
            Vector3 position = tr.position;
            // The search is measured from one unit behind the rocket, taking targets 2 to 48 units
            // ahead of it, and excludes the spawner. The target is chosen only here.
            target = Targeting.FindBestTarget(position, forward, 1f, 2f, 48f, targetingCosine, spawner.team, spawner);
        }
    }

    private void FixedUpdate()
    {
        if (target)
        {
            Vector3 position = tr.position;
            Vector3 toTarget = (target.GetTargetPosition() - position).normalized;
            // RotateTowards caps the turn per step at rate times step length; the zero magnitude
            // delta keeps the heading at unit length.
            Vector3 heading = Vector3.RotateTowards(tr.forward, toTarget, speed * steeringSpeed * PlayerLoopManager.fixedDeltaTime, 0);
            rb.rotation = Quaternion.LookRotation(heading);
        }
        // Velocity moves 6 * step of the way toward the target each step (12% with a 0.02 s step),
        // so turns bend the path instead of snapping it.
        rb.velocity = Vector3.Lerp(rb.velocity, u.Quat.Z(rb.rotation) * speed, 6f * PlayerLoopManager.fixedDeltaTime);
        if (hasAuthority && Time.time - GetStartTime() >= lifeTime)
        {
            DoExplosion(tr.position, tr.forward, true);
        }
    }

    protected override void OnCollisionEnter(Collision collision)
    {
        if (hasAuthority)
        {
            // Guards against several contacts each triggering an explosion.
            if (hasExploded)
            {
                return;
            }
            ContactPoint contactPoint = collision.contacts[0];
            if (Damage.IsBouncy(collision.collider))
            {
                // The heading is reflected only when the rocket moves into the surface. A bouncy
                // contact while moving away leaves the heading alone and still does not explode.
                if (Vector3.Dot(tr.forward, contactPoint.normal) < 0f)
                {
                    Vector3 forward = Vector3.Reflect(tr.forward, contactPoint.normal);
                    tr.forward = forward;
                }
                return;
            }
            // The blast is placed half a unit off the surface along its normal.
            DoExplosion(contactPoint.point + contactPoint.normal * 0.5f, contactPoint.normal, false);
        }
    }

    private void DoExplosion(Vector3 c, Vector3 normal, bool airborne)
    {
        CmdDoExplosion(c, normal, explosionRadius, explosionForce, explosionDamage, effectDuration,
            0f, fireDamagePerSecond, hpSteal);
        hasExploded = true;
    }

    protected override void OnDisable()
    {
        target = null;
        base.OnDisable();
    }
}
