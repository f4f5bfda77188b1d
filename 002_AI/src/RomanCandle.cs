/*
 * Steers a projectile that re-picks the best enemy of its owner at most once a second within a
 * wide cone. It turns its angular velocity toward that target with damping and pulls its velocity
 * toward forward times speed. A collision forces an immediate retarget and realigns the body with
 * its velocity.
 */
using UnityEngine;

public class RomanCandle : Bullet
{
    private PlayerOrAi target;
    internal float nextTargetCheckTime;
    private const float checkDeltaTime = 1f;
    [SerializeField] 
    public float speed = 30f;
    private const float kdLin = 12f;
    private const float kdAng = 12f;

    private void FixedUpdate()
    {
        Vector3 forward = tr.forward;
        Vector3 position = tr.position;

        // Refresh target acquisition
        if (Time.time > nextTargetCheckTime)
        {
            PlayerOrAi fromPlayerId = PlayerOrAi.GetFromPlayerId(ownerId, false);
            if (fromPlayerId)
            {
                // Searches a 60-degree half-angle cone (cosine 0.5), from 0.5 to 128 units ahead
                // of its own position, and skips no one.
                target = Targeting.FindBestTarget(position, forward, 0f, 0.5f, 128f, 0.5f, fromPlayerId.team, null);
            }
            // The next check is scheduled even when the owner is not found, so the old target is
            // kept until then.
            nextTargetCheckTime = Time.time + checkDeltaTime;
        }

        if (target && target.isActiveAndEnabled)
        {
            Vector3 deltaPos = target.GetTargetPosition() - position;
            Vector3 rotationAs = u.Geometry.GetRotationAs3(forward, deltaPos);
            // Spin is pulled toward the rotation needed to face the target and damped by six times
            // the current angular velocity per second.
            rb.angularVelocity += (UGen.CritDampingKs(kdLin) * rotationAs - rb.angularVelocity * 6f) * PlayerLoopManager.fixedDeltaTime;
        }

        // Closes 12 per second of the gap to forward * speed, so the velocity settles at 30 along
        // the nose.
        rb.velocity += (forward * speed - rb.velocity) * kdLin * PlayerLoopManager.fixedDeltaTime;
    }

    // When colliding with an object, look in the direction of the velocity and recheck the target.
    protected override void OnCollisionEnter(Collision collision)
    {
        base.OnCollisionEnter(collision);
        // Zero puts the next check in the past, so the next physics step retargets.
        nextTargetCheckTime = 0f;
        this.tr.rotation = Quaternion.LookRotation(this.rb.velocity);
        this.rb.angularVelocity = Vector3.zero;
    }

    protected override void OnDisable()
    {
        target = null;
        base.OnDisable();
    }

    protected override void OnEnable()
    {
        // Delays the first search by 0.0625 s after enabling.
        nextTargetCheckTime = Time.time + 0.0625f;
        base.OnEnable();
    }
}
