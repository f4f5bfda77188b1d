/*
 * Runs a grappling hook bullet that flies until it hits something, sticks there and pulls the
 * local player toward it. On its first hit the authority pins the hook in the hit body's local
 * space, or in world space if there is none, and disables its collider. Each physics step it holds
 * the hook there, pulls the player or their gizmo, and pushes the hit body the other way. The hook
 * ends on terrain or bounds, after 20 seconds, when its anchor deactivates, without a local
 * player, or near an ordinary anchor. A rope is drawn from the gun to the hook.
 */
using u;
using Unity.Mathematics;
using UnityEngine;
using Random = UnityEngine.Random;

public class GrapplingHook : Bullet
{
    #region Constants

    private const float grapplingHookLifeTime = 20f;

    #endregion

    #region Fields

    [SerializeField] private float pullForce = 20f;
    [SerializeField] private float coilKd = 2f;

    /// <summary>
    /// Set on first collision. A hook that has collided but did not stick dies on the next
    /// authority step.
    /// </summary>
    [System.NonSerialized] public bool hasCollided;
    private bool isStuck;
    private Rigidbody stuckTo;
    /// <summary>
    /// Offset in stuckTo's local space when there is a body, otherwise a world position.
    /// </summary>
    private Vector3 stuckPosition;
    private bool stuckToIsBuff;

    private LineRenderer line;

    [System.NonSerialized]
    public GrapplingHookGun weapon = null;

    #endregion

    #region Properties

    public bool IsStuck => isStuck;

    public override bool SynchronizeInFlight()
    {
        return true;
    }

    #endregion

    #region Events

    /// <summary>
    /// Hook expiry: spawn time plus 20 seconds.
    /// </summary>
    private float endTime => _startTimeInSeconds + grapplingHookLifeTime;

    protected override void Awake()
    {
        base.Awake();
        line = UGen.CreateLineRenderer(gameObject, Color.white, GameStateManager.instance.lineMaterialGrapplingHook);
    }

    public override void OnPhotonInstantiate(Photon.Pun.PhotonMessageInfo info)
    {
        base.OnPhotonInstantiate(info);
        stuckTo = null;
        isStuck = false;
        stuckToIsBuff = false;
        hasCollided = false;
    }

    private void FixedUpdate()
    {
        if (hasAuthority)
        {
            if (isStuck)
            {
                var player = PlayerCharacter.localInstance;
                if (!player)
                {
                    Die();
                    return;
                }
                else if (stuckTo &&
                         !stuckTo.gameObject.activeInHierarchy) // buff destroys itself, so need to die if stuck to me.
                {
                    Die();
                    return;
                }
                else
                {
                    // Pins the hook to its anchor each step and matches the anchor's motion at
                    // that point.
                    var target = stuckTo ? stuckTo.transform.TransformPoint(stuckPosition) : stuckPosition;
                    transform.position = target;

                    rb.velocity = stuckTo ? stuckTo.GetPointVelocity(target) : Vector3.zero;
                    rb.angularVelocity = stuckTo ? stuckTo.angularVelocity : Vector3.zero;
                    rb.useGravity = false;
                    if (!player.isInGizmo)
                    {
                        // Foot pull is disabled for 0.125 on every step, so it stays off while the
                        // player is being pulled on foot.
                        player.DisableFootPull(.125f);
                    }

                    var deltaPos = target - player.tr.position;
                    var distance = deltaPos.magnitude;
                    // Arrival rule: within 2 units of a fixed point, or of a body that is not a
                    // player, gizmo or buff, the hook is released. Hooks on players, gizmos and
                    // buffs keep pulling.
                    if (!stuckToIsBuff && (stuckTo == null || (!stuckTo.GetComponent<PlayerCharacter>() &&
                                                               !stuckTo.GetComponent<Gizmo>())))
                    {
                        if (distance < 2f)
                        {
                            Die();
                            if (Time.time > endTime)
                            {
                                Die();
                            }

                            return;
                        }
                    }

                    // The pull has constant size pullForce toward the hook from 0.5 away: distance
                    // 10 with pullForce 20 gives 20. Closer than 0.5 it shrinks in proportion to
                    // distance.
                    var force = deltaPos * (pullForce / Mathf.Max(.5f, distance));

                    if (!stuckToIsBuff)
                    {
                        if (player.isInGizmo)
                        {
                            // A gizmo is pulled at a point 2 ahead and 0.5 up in its own frame,
                            // with the hook's velocity relative to that point damped by coilKd.
                            // Multiplying by mass makes the force act like an acceleration.
                            var ammoRb = player.GetGizmo().rb;
                            var point = Quat.Mul( (quaternion)ammoRb.rotation, new float3(0, 0.5f, 2f));
                            ammoRb.AddForceAtDR(((float3)force + ((Geometry.VLin(rb) - Geometry.GetRelativeVelocity(ammoRb, point))*coilKd)) * ammoRb.mass, point, ForceMode.Force);
                        }
                        else
                        {
                            var playerRb = player.rb;
                            // On foot, the pull and the velocity damping are applied as
                            // acceleration, and subtracting gravity cancels it.
                            playerRb.AddForce(force + (rb.velocity - playerRb.velocity) * coilKd - Physics.gravity,
                                ForceMode.Acceleration);
                        }
                    }

                    if (stuckTo && !stuckTo.isKinematic)
                    {
                        // The anchor body gets the opposite pull, damping of its own point
                        // velocity and cancelled gravity. A buff also gets an upward lift of up to
                        // half gravity, reached at about 5.33 units; at 4 units the lift is 0.375
                        // of gravity.
                        var pos = -force - stuckTo.GetPointVelocity(rb.worldCenterOfMass) * coilKd - Physics.gravity;
                        if (stuckToIsBuff)
                        {
                            pos -= Mathf.Clamp01(distance * .1875f) * .5f * Physics.gravity;
                        }

                        stuckTo.AddForceAtPosition(pos, (rb.worldCenterOfMass), ForceMode.Acceleration);
                    }
                }
            }
            else if (hasCollided)
            {
                Die();
                return;
            }

            if (Time.time > endTime)
            {
                Die();
            }
        }
    }

    public void OnCollisionEnter(Collision collision)
    {
        if (hasAuthority)
        {
            // Terrain and playspace bounds end the hook instead of anchoring it.
            var go = collision.gameObject;
            if (go.IsLayerTerrain() || go.IsLayerPlaypaceBounds())
            {
                Die();
                return;
            }

            if (!hasCollided)
            {
                hasCollided = true;
                if (weapon)
                {
                    // The first hit of this hook ends the gun's other thirdShot hook, if there is
                    // one.
                    var gun = weapon;
                    if (gun.thirdShot && gun.thirdShot != this)
                    {
                        var thirdShot = gun.thirdShot;
                        gun.thirdShot = null;
                        thirdShot.Die();
                    }
                }
            }

            if (isStuck)
            {
                return;
            }

            ProgressionDataManager.SyncMetricWithServer(ProgressionMetric.PlungerGunUsedCommons);
            // Faces into the surface at the first contact and backs off 1.125 along that facing.
            transform.rotation = Quaternion.LookRotation(-collision.contacts[0].normal);
            transform.position = (collision.contacts[0].point) - transform.forward * 1.125f;
            isStuck = true;

            stuckTo = GizoStaticHelper.GetEffectiveRigidBody(collision);
            stuckPosition = stuckTo ? stuckTo.transform.InverseTransformPoint(transform.position) : transform.position;
            // The collider is turned off once stuck so later contacts do not move the hook.
            GetComponent<Collider>().enabled = false;

            // Buff anchors get friction lowered to 0.0625 with Minimum combining, so they slide
            // easily while dragged.
            if (go.GetComponent<Buff>() != null)
            {
                stuckToIsBuff = true;
                var cld = go.GetComponent<Collider>();
                cld.material.dynamicFriction = 0.0625f;
                cld.material.staticFriction = 0.0625f;
                cld.material.frictionCombine = PhysicMaterialCombine.Minimum;
            }
        }
    }

    #endregion
    
    private void LateUpdate()
    {
        // The rope is drawn only while a gun is set, from its bullet transform to the hook.
        if (weapon)
        {
            line.enabled = true;
            line.SetPositions(new[] {weapon.bulletTransform.position, transform.position});
        }
    }
}
