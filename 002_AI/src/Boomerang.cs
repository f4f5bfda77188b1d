/*
 * A boomerang projectile that flies out spinning, turns back to its thrower and refunds ammo when
 * caught. The authority starts the return through RPCBoomerangHitTarget, either when lifetime is
 * nearly up or on a near head-on hit against a static or kinematic surface. That RPC switches
 * every client into returning mode and restarts a half-second stun ramp. While returning,
 * FixedUpdate steers velocity and spin toward the spawner, and touching the spawner adds one ammo
 * and destroys the boomerang.
 */
using System.Linq;
using UnityEngine;
using Photon.Pun;
using u;
using DarkTonic.MasterAudio;
using static Unity.Mathematics.math;
using d = UnityEngine.Debug;
using Unity.Mathematics;

public class Boomerang : Bullet
{
    /// <summary>
    /// Applied at spawn, replacing the heavier mass and inertia set in Awake; returnMass takes over
    /// within 6 units of the thrower.
    /// </summary>
    const float flightMass = 16;
    const float flightInertia = 128;

    const float returnMass = 1;
    bool isReturning;

    /// <summary>
    /// Seconds after each return RPC during which steering and speed correction fade in from zero.
    /// </summary>
    public const float stunCounterMax = 0.50f;
    int failCounter;

    protected override void Awake()
    {
        base.Awake();
        rb.maxDepenetrationVelocity = 12f;
        rb.mass = 256;
        rb.maxAngularVelocity = 32;
        rb.inertiaTensor = (rb.mass * 2f).xxx();
        rb.inertiaTensorRotation = Quaternion.identity;
    }

    const float returnBiasY = 1.25f;
    const float spinRate = 8;
    const float returnSpeed = 28;
    const float returnSpeedNear = 10;
    const float returnSpeedKd = 3;
    const string returnSound = "boomerangCatch";
    const float turnKd = 8;
    const float turnKs = 1;
    const float drAngKs = 10;
    const float drAngKd = 11;
    const float headingKs = 2;

    public override void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        base.OnPhotonInstantiate(info);
        isReturning = false;
        failCounter = 0;
        stunEndTime = 0;
        rb.mass = flightMass;
        rb.inertiaTensor = flightInertia * 1f.xxx();
        rb.rotation = Quaternion.LookRotation(rb.velocity);
        rb.angularVelocity = Quat.Y(rb.rotation) * spinRate;
        velocityRotateRate = 0;

        // A lifetime under one second is treated as unset and becomes 20 seconds.
        if (lifeTime < 1)
        {
            lifeTime = 20;
        }
    }

    float spinPosition;
    float stunEndTime;


    protected void Update()
    {
        // The age check in BaseUpdate runs only while returning, so an outbound boomerang is
        // turned around below instead of dying.
        BaseUpdate(true, false, isReturning);
        if (isReturning || !hasAuthority)
        {
            return;
        }



        // Starts the return an eighth of a second before lifeTime by reversing the velocity; once
        // isReturning is set, this branch no longer runs.
        if (Time.time - GetStartTime() >= lifeTime - 0.125f)
        {
            Vector3 v = -rb.velocity;
            object[] data = new object[] { rb.position, v, true };
            photonView.RPC("RPCBoomerangHitTarget", RpcTarget.All, false, data);
            return;
        }
    }

    Unity.Mathematics.float3 velocityRotateRate;

    /// <summary>
    /// Steer the boomerang back by apply yaw to its angular velocity
    /// </summary>
    protected void FixedUpdate()
    {
        if (!isReturning)
        {
            return;
        }
        // Ramps from 0 right after a return RPC to 1 after stunCounterMax; for example, 0.25 s
        // after the RPC it is 0.5.
        float stun = math.saturate(1f - (stunEndTime - Time.time) / stunCounterMax);
        // --------- return to master
        var ownerRef = spawner != null ? spawner.gameObject : null;

        // Without a live, active spawner, no steering is applied and the boomerang keeps its
        // current motion.
        if (ownerRef && ownerRef.activeInHierarchy)
        {
            float3 me = new float3((float3)rb.position);
            float3 it = new float3((float3)(ownerRef.transform.position));
            it.y += returnBiasY;
            float3 n = it - me;
            float dist = Geometry.Length(n);
            // Normalised distance: 0 at the target point, 1 at 12 units or more; 6 units gives
            // 0.5.
            float distN = saturate(dist / 12);
            float3 velocity = rb.velocity;
            float speed = Geometry.Length(velocity);
            var v = Geometry.GetRotationAs3(velocity, n);
            float kd = FloatN.Lerp(distN, 12, turnKd) * stun;
            float ks = 1;
            // Integrates a damped turn rate driven by v, the rotation taking the velocity onto the
            // target direction. The cross product below turns this rate into a sideways push that
            // bends the heading.
            velocityRotateRate = velocityRotateRate + (v * UGen.CritDampingKs(kd) * ks - velocityRotateRate * kd) * PlayerLoopManager.fixedDeltaTime;
            var axis = Geometry.Cross(velocityRotateRate, velocity);
            velocity += axis * headingKs * PlayerLoopManager.fixedDeltaTime;

            float3 calibratedHeading = new float3((float3)Quat.Y(rb.rotation));
            float3 v2 = calibratedHeading * spinRate;
            // A large sideways push (squared length above 0.125) tilts the spin axis toward it;
            // otherwise the target is plain spin about the boomerang's up axis.
            if (Geometry.LengthSquared(axis) > 0.5f * 0.5f * 0.5f)
            {
                v2 = Geometry.GetRotationAs3(calibratedHeading, axis) * drAngKs + Quat.normalized(axis) * spinRate;
            }
            rb.angularVelocity += ((Vector3)v2 - rb.angularVelocity) * (drAngKd * PlayerLoopManager.fixedDeltaTime * stun);
            if (distN <= 0.5f && rb.mass != returnMass)
            {
                rb.mass = returnMass;
            }

            // Speed eases toward a blend of returnSpeedNear and returnSpeed chosen by distN, and
            // is then reapplied along the steered direction.
            float targetSpeed = FloatN.Lerp(distN, returnSpeedNear, returnSpeed);
            speed += (targetSpeed - speed) * returnSpeedKd * stun * PlayerLoopManager.fixedDeltaTime;
            rb.velocity = speed * Quat.normalized(velocity);
        }
    }

    /// <summary>
    /// Runs on every client. It moves the start time lifeTime*4 ahead, so a returning boomerang
    /// dies by age only after 5 × lifeTime; with lifeTime 20, that is 100 s.
    /// </summary>
    [PunRPC]
    void RPCBoomerangHitTarget(Vector3 at, Vector3 velocity, bool pleaseReturn)
    {
        if (pleaseReturn)
        {
            isReturning = true;
        }
        rb.position = at;
        rb.velocity = velocity;
        stunEndTime = Time.time + stunCounterMax;
        _startTimeInSeconds = Time.time + lifeTime * 4;
    }

    protected override void OnCollisionEnter(Collision collision)
    {
        base.OnCollisionEnter(collision);
        var rigidbody = collision.rigidbody;
        var isNullOrKinematic = rigidbody == null || rigidbody.isKinematic;
        if (!isNullOrKinematic)
        { 
            // Runs on every client before the authority check, adding the impulse divided by its
            // own mass when the other body is dynamic.
            rb.velocity += collision.impulse * rcp(rb.mass);
        }
        if (!this.hasAuthority)
        {
            return;
        }
        GameObject hitGo = collision.gameObject;
        if (isReturning)
        {
            // While returning, only contact with the spawner or an object sharing its gizmo
            // counts, and every other hit is ignored.
            if (spawner)
            {
                var gizmo = spawner.GetGizmo();
                if (hitGo == spawner.gameObject || (gizmo && gizmo == GizoStaticHelper.GetGizmo(hitGo)))
                {
                    var hhws = gizmo ? gizmo.GetComponentsInChildren<HandHeldWeapon>(true) : spawner.GetComponentsInChildren<HandHeldWeapon>(true);
                    Weapon minWeapon = null;
                    int min = int.MaxValue;
                    foreach (var t in hhws)
                    {
                        // The strict comparison keeps the first weapon among those tied for the
                        // fewest shots; with no weapons found, no ammo is added.
                        if (t.shotsLeft < min)
                        {
                            min = t.shotsLeft;
                            minWeapon = t;
                        }
                    }
                    if (minWeapon != null)
                    {
                        minWeapon.AddAmmo(1);
                    }

                    MasterAudio.PlaySoundAndForget(returnSound);
                    isReturning = false;
                    Die();
                }
            }
            return;
        }
        ContactPoint contact = collision.contacts[0];
        // Reverse the velocity
        Vector3 reflect = collision.relativeVelocity;
        // Bounces back only off static or kinematic colliders, and only when the relative velocity
        // lies within 60 degrees of the normal (dot at least half its magnitude).
        if (isNullOrKinematic && UGen.Dot(contact.normal, reflect) >= 0.5f * reflect.magnitude)
        { 
            var velocity = contact.normal * returnSpeed;
            photonView.RPC("RPCBoomerangHitTarget", RpcTarget.All, false, new object[] { rb.position, velocity, true });
        }
    }
}
