/*
 * Drives a networked bomb that homes in on a target player and explodes. The authority reads the
 * owner, target and a random factor from the instantiation data, predicts where the target will be
 * and asks the Seeker for a path. OnPathReady then switches to Seeking, and FixedUpdate steers
 * along the path with horizontal forces. It lights a 3-second fuse once within 1 unit of the
 * predicted point, then explodes on every client and despawns. Other clients keep gravity off and
 * follow the positions the authority streams.
 */
using Photon.Pun;
using Pathfinding;
using UnityEngine;
using u;
using Unity.Mathematics;

public class ExplodingTop : PhotonMonoBehaviour, IPunObservable, IPunInstantiateMagicCallback
{
    private enum State
    {
        RequestingPath,
        Seeking,
        Exploding,
        None,
    }

    /// <summary>
    /// Squared distances: the fuse lights within 1 unit and a waypoint counts as passed within 2
    /// units, both measured horizontally.
    /// </summary>
    private const float MinRangeSq = 1f;
    private const float PickNextWaypointDistSq = 4f;
    /// <summary>
    /// Non-authority copies more than 4 units from the streamed position jump to it, and nearer
    /// ones are moved by a velocity capped at 64.
    /// </summary>
    private const float MaxSmoothingDistSq = 16f;
    private const float MaxSmoothingSpeed = 64f;
    private const float FuseDuration = 3f;
    private const float MaxLifetime = 15f;
    private const float ExplosionRadius = 10f;
    private const float MinPulseRate = 1f;
    private const float MaxPulseRate = 0.25f;
    
    private static Color32 BaseColor = new Color32(255, 255, 255, 255);
    private static Color32 PulseColor = new Color32(255, 45, 45, 255);

    public float forwardLook = 1;
    public GameObject explosionEffect;
    public float baseSpeed = 3;
    public float baseAccelerationKd = 2;
    public float baseDecelerationKd = 2;
    public float spinRate = 5;

    private State state = State.None;
    private float speed;
    private float accelerationKd;
    private float decelerationKd;
    private Quaternion spinRot;
    private int ownerId;
    private int team;
    private Transform tr;
    private Rigidbody rb;
    private Seeker seeker;
    private PlayerOrAi target;
    private MeshRenderer meshRenderer;
    private Vector3 targetEndPoint;
    private float startTime;
    private float explodeTime;
    private float timeoutTime;
    private float lifetime;
    private Path path;
    private int currentWaypointIndex;

    public int GetOwnerId()
    {
        return ownerId;
    }

    protected override void Awake()
    {
        base.Awake();
        tr = transform;
        rb = GetComponent<Rigidbody>();
        seeker = GetComponent<Seeker>();
        meshRenderer = GetComponent<MeshRenderer>();
        // With X and Y rotation frozen, the body can only turn about its z axis, which the spin
        // below uses.
        rb.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY;
        // Rotation applied each fixed step; with spinRate 5 it amounts to 5 full turns per second.
        spinRot = Quaternion.AngleAxis(360f * spinRate * PlayerLoopManager.fixedDeltaTime, Vector3.forward);
    }

    public virtual void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        // The data must be ordered owner id, target player id, random factor, with those exact
        // boxed types, or the casts throw.
        var instantiationData = photonView.InstantiationData;
        ownerId = (int) instantiationData[0];
        var targetPlayerId = (int) instantiationData[1];
        var rand = (float) instantiationData[2];

        target = PlayerOrAi.GetFromPlayerId(targetPlayerId, false);

        // Only the authority destroys a bomb with no target; other clients go on without an aim
        // point.
        if (hasAuthority && target == null)
        {
            HandleError();
            return;
        }

        // The random factor scales speed and both steering gains alike, so 0.8 gives speed 2.4
        // from the default 3.
        speed = baseSpeed * rand;
        accelerationKd = baseAccelerationKd * rand;
        decelerationKd = baseDecelerationKd * rand;

        team = Team.GetTeamFromId(ownerId);

        startTime = Time.time;
        timeoutTime = startTime + MaxLifetime;

        if (target != null)
        {
            // Aims ahead of the target. Its vertical speed is scaled by MaxPulseRate (0.25), and
            // predictDist divides the distance by 40% of speed. At 12 units with speed 3,
            // predictDist is 10, so the end point is the target's position plus ten times its
            // velocity.
            var targetPos = target.tr.position;
            var targetVelocity = target.rb.velocity;
            targetVelocity.y *= MaxPulseRate;
            var predictDist = (targetPos - tr.position).magnitude / (speed * 0.4f);
            targetEndPoint = targetPos + (predictDist * targetVelocity);
        }

        if (hasAuthority)
        {
            // Only the authority requests a path and runs with gravity; other copies are moved by
            // the stream, so their gravity is off.
            rb.useGravity = true;
            state = State.RequestingPath;
            seeker.StartPath(tr.position, targetEndPoint, OnPathReady);
        }
        else
        {
            rb.useGravity = false;
        }
    }

    public virtual void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {
            // Only the position is sent, packed by BitStreamWriter.
            var writer = new BitStreamWriter();
            writer.WritePosition(tr.position);
            stream.SendNext(writer.GetBuffer());
            return;
        }

        if (!hasAuthority)
        {
            var reader = new BitStreamReader((byte[]) stream.ReceiveNext());
            var networkPosition = reader.ReadPosition();
            var diff = networkPosition - tr.position;
            var sqrMag = diff.sqrMagnitude;
            
            if (sqrMag > MaxSmoothingDistSq)
            {
                rb.position = networkPosition;
                rb.velocity = Vector3.zero;
                return;
            }
            
            // Velocity is the offset times 10, capped at 64, so a gap closes in about a tenth of a
            // second; a 2-unit lag gives 20 units per second.
            rb.velocity = UGen.ClampMag(diff * ExplosionRadius, MaxSmoothingSpeed);
        }
    }

    private void FixedUpdate()
    {
        if (hasAuthority)
        {
            // The authority ends the bomb after 15 seconds, whatever its state.
            lifetime += Time.deltaTime;
            if (lifetime >= MaxLifetime)
            {
                Die();
            }
        }

        if ((state == State.Seeking || state == State.Exploding) && hasAuthority)
        {
            // Steering works only on x and z: the gap between desired and current velocity becomes
            // an acceleration scaled by a gain. If the gap points along the current motion the
            // acceleration gain is used, otherwise the deceleration gain. Moving at 1 toward a
            // desired 3 gives a gap of 2 and, with gain 2, an acceleration of 4.
            var velocity = rb.velocity;
            var desiredVelocity = CalculateVelocity();
            var dvx = desiredVelocity.x - velocity.x;
            var dvz = desiredVelocity.z - velocity.z;
            var dot = dvx * velocity.x + dvz * velocity.z;
            var kd = dot > 0f ? accelerationKd : decelerationKd;
            
            var fx = dvx * kd;
            var fz = dvz * kd;

            rb.AddForce(fx, 0f, fz, ForceMode.Acceleration);
        }

        if (state == State.Seeking)
        {
            if (IsInRange())
            {
                explodeTime = Time.time + FuseDuration;
                state = State.Exploding;
            }
        }
        else if (state == State.Exploding && Time.time >= explodeTime)
        {
            // State is cleared first so the explosion runs only once.
            state = State.None;
            // Only the authority gets here; it sends the explosion to the other clients before
            // despawning the object, so each shows it and applies the blast to its own player.
            DoExplosion(true);
            if (hasAuthority)
            {
                photonView.RPC(nameof(DoExplosion), RpcTarget.Others, false, true);
                Die();
            }
        }
        
        // The pulse timing follows the fuse end while exploding and the lifetime end otherwise,
        // both measured from spawn. Color.Lerp clamps the blend to the range 0 to 1.
        var bombTimeoutTime = (state == State.Exploding ? explodeTime : timeoutTime) - startTime;
        var pulseRate = FloatN.Lerp(FloatN.InverseLerp(lifetime, 0f, bombTimeoutTime), 1f, MaxPulseRate);
        var pulse = Mathf.PingPong(lifetime, 1f) / pulseRate;
        var color = Color.Lerp(BaseColor, PulseColor, pulse);
        meshRenderer.material.color = color;
        
        // Applied every fixed step on every client, so each copy spins locally.
        rb.rotation *= spinRot;
    }

    private void OnDestroy()
    {
        Cleanup();
    }
    
    public void Die()
    {
        photonView.RPC("RpcDie", RpcTarget.All, true);
    }

    [PunRPC]
    private void RpcDie()
    {
        // Every client runs Cleanup. Only the authority network-destroys the object; the other
        // clients just deactivate their copy.
        Cleanup();

        if (hasAuthority)
        {
            PhotonNetwork.Destroy(gameObject);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    [PunRPC]
    public void DoExplosion(bool dealDamage)
    {
        var pos = tr.position;
        if (explosionEffect != null)
        {
            MatExplosion.Add(explosionEffect, pos, quaternion.identity, null, 1f);
        }

        if (dealDamage)
        {
            // A blast of radius 10 and force 350 using the baddie melee damage, credited to the
            // owner id.
            UGen.DoExplosion(
                pos,
                ExplosionRadius,
                350f,
                Config.baddieMeleeDamage,
                ownerId,
                WeaponId.ExplodingTop,
                0f,
                0f,
                0f,
                0f
            );
        }
    }

    private Vector3 CalculateVelocity()
    {
        // Returns zero without a usable path, so the steering then pushes the bomb toward rest.
        var tempPath = path;
        if (tempPath?.vectorPath == null || tempPath.vectorPath.Count == 0)
        {
            return Vector3.zero;
        }
    
        var nextHeadPosition = tr.position;

        var vectorPath = tempPath.vectorPath;
        if (vectorPath.Count == 1)
        {
            // A single-point path gets the current position added in front so there is always a
            // segment; this changes the path's own list.
            vectorPath.Insert(0, nextHeadPosition);
        }
        
        // The index is kept between 1 and the last point so both ends of the segment exist.
        // OnPathReady sets it to 0, which this raises to 1.
        if (currentWaypointIndex >= vectorPath.Count)
        {
            currentWaypointIndex = vectorPath.Count - 1;
        }
        
        if (currentWaypointIndex < 1)
        {
            currentWaypointIndex = 1;
        }
    
        // Skips waypoints already within 2 units horizontally, but never goes past the last one.
        while (currentWaypointIndex < vectorPath.Count - 1)
        {
            var distSquared = UGen.DistanceSquaredXZ(vectorPath[currentWaypointIndex], nextHeadPosition);

            if (distSquared >= PickNextWaypointDistSq)
            {
                break;
            }
            
            currentWaypointIndex++;
        }

        var point = CalculateTargetPoint(
            nextHeadPosition,
            vectorPath[currentWaypointIndex - 1],
            vectorPath[currentWaypointIndex]
        );

        var direction = (point - nextHeadPosition);

        // The result has length speed, except when the aim point equals the position, where
        // Normalize leaves zero.
        direction.Normalize();
        direction *= speed;

        return direction;
    }

    private void OnPathReady(Path p)
    {
        // The path is claimed first so it is not pooled while held. A failed path is released and
        // the bomb destroyed.
        p.Claim(this);

        if (p.error)
        {
            p.Release(this);
            HandleError();
            return;
        }

        // Any earlier path is released only after the new one is known to be good.
        path?.Release(this);
        path = p;
        currentWaypointIndex = 0;

        state = State.Seeking;
    }

    private bool IsInRange()
    {
        var deltaPos = targetEndPoint - tr.position;
        deltaPos.y = 0f;
        return deltaPos.sqrMagnitude <= MinRangeSq;
    }

    /// <summary>
    /// Finds the aim point on segment a to b. It projects p onto the segment in p's height plane,
    /// then looks forwardLook ahead, less p's distance from the line. With forwardLook 1, a 4-unit
    /// segment and p 0.25 off it at factor 0.5, the look-ahead is 0.75, adding 0.1875 for a factor
    /// of 0.6875. The result lies on the original segment, so it keeps the path's height.
    /// </summary>
    protected Vector3 CalculateTargetPoint(Vector3 p, Vector3 _a, Vector3 _b)
    {
        // Clamp the a and b points to the positions they would be at if they were on the same
        // y-plane as the agent, so that VectorMath.ClosestPointOnLineFactor works in that plane.

        var a = new Vector3(_a.x, p.y, _a.z);
        var b = new Vector3(_b.x, p.y, _b.z);

        var dir = a - b;
        var dirMag = dir.magnitude;

        // A segment that flattens to zero length has no direction, so its start is returned.
        if (dirMag == 0f)
            return a;

        var factor = Mathf.Clamp01(VectorMath.ClosestPointOnLineFactor(a, b, p));
        var pointOnLine = ((b - a) * factor) + a;
        var dist = (pointOnLine - p).magnitude;

        var ff = forwardLook - dist;
        ff = Mathf.Clamp(ff, 0, forwardLook);
        var traceFactor = ff / dirMag;
        traceFactor = Mathf.Clamp(traceFactor + factor, 0f, 1f);

        return ((_b - _a) * traceFactor) + _a;
    }

    private void Cleanup()
    {
        path?.Release(this);
        path = null;
        state = State.None;
        lifetime = 0f;
    }

    /// <summary>
    /// Removes the bomb for every client through the network.
    /// </summary>
    private void HandleError()
    {
        PhotonNetwork.Destroy(gameObject);
    }
}
