/*
 * Pairs moving-platform voxels and drives the first of each pair kinematically back and forth
 * between its own local position and its partner's. When rotate is set, the platform instead spins
 * about its local Y axis. Pairing happens either at placement, where the first placed platform
 * waits in ConstructionManager.firstPlacedMovingPlatform until a second is placed, or through
 * SetOtherPlatform. ModeChanged hides non-driving platforms outside construction and, on entering
 * destruction, records the start pose and phase rate. FixedUpdate then derives pose and velocity
 * from server time, composed with a parent rigidbody's motion when one exists.
 */
using Unity.Mathematics;
using UnityEngine;
using quaternion = Unity.Mathematics.quaternion;

public class MovingPlatformVoxel : VoxelData {
    /// <summary>
    /// Id of the partner platform; 0 means unpaired.
    /// </summary>
    internal long otherPlatformId;

    private quaternion initialRotation;
    private float3 initialLc;
    /// <summary>
    /// Partner position expressed in this platform's parent space.
    /// </summary>
    internal float3 otherPlatformLc;
    /// <summary>
    /// Rotation from this platform to the partner, stored as an axis vector whose length is the
    /// angle.
    /// </summary>
    internal float3 otherPlatformDW;

    public bool recursiveStick, rotate;
    /// <summary>
    /// Only a platform with isFirst set drives motion. hasRotation says whether the partner's
    /// rotation differs enough to be interpolated.
    /// </summary>
    bool isFirst, hasRotation;

    private Vector3 positiveVelocity;

    /// <summary>
    /// Phase rate: server time multiplied by this value gives the phase T.
    /// </summary>
    private float dTdTime;

    const float speed = 2;

    static public Color colorSecondPlatform = new Color(1, 0.5f, 0, 1);
    static public Color colorFirstPlatform = new Color(1, 1, 1, 1);

    public void ColorPlatform() {
        var rend = GetComponent<Renderer>();
        if(rend) {
            rend.material.color = isFirst ? colorFirstPlatform : colorSecondPlatform;
        }
    }

    public override void OnPlaced() {
        base.OnPlaced();

        if (!rotate) {
            var firstPlatform = ConstructionManager.firstPlacedMovingPlatform;
            // No platform is pending, so this one waits to be paired and is coloured as a second
            // platform until then.
            if(firstPlatform == null) {
                isFirst = false;
                ColorPlatform();
                ConstructionManager.firstPlacedMovingPlatform = this;               
            }
            else {
                // Second placement: each platform stores the other's id and local position, the
                // earlier one becomes the driver, and the pending slot is cleared.
                otherPlatformId = firstPlatform.id;
                otherPlatformLc = transform.parent.InverseTransformPoint(firstPlatform.transform.position);
                firstPlatform.otherPlatformId = id;
                firstPlatform.otherPlatformLc =  firstPlatform.transform.parent.InverseTransformPoint(transform.position);
                firstPlatform.isFirst = true;
                ConstructionManager.firstPlacedMovingPlatform = null;
                isFirst = false;
                firstPlatform.ColorPlatform();
                ColorPlatform();
            }            
        }
        else {
            // A rotating platform needs no partner and always drives itself.
            isFirst = true;
        }
    }

    public void SetOtherPlatform(int id) {
        if(rb == null)
            MakeRb();
        otherPlatformId = id;
        ref var sibling = ref u.VoxelStruct.level[id];
        var parent = transform.parent;
        otherPlatformLc = parent.InverseTransformPoint(sibling.position);
        otherPlatformDW = u.Quat.GetRotationAsAxis(transform.rotation, sibling._rotation);
        // The rotation is only interpolated when the axis vector's squared length exceeds a small
        // threshold.
        hasRotation = u.Geometry.LengthSquared(otherPlatformDW) > 0.0009765625f;
        isFirst = true;
    }

    public override void ModeChanged(GameState priorState) {
        base.ModeChanged(priorState);

        // Non-drivers, and unpaired platforms that don't rotate, exist only in construction mode.
        if ((!isFirst || (otherPlatformId == 0 && !rotate))) {
            gameObject.SetActive(GameStateManager.isStateConstruction);
            return;
        }

        if (rb == null) {
            MakeRb();
        }

        if (rb) {
            rb.useGravity = false;
            // Kinematic, because FixedUpdate sets the pose directly each physics step.
            rb.isKinematic = true;
            rb.centerOfMass = Vector3.zero;
        }

        if (GameStateManager.isStateDestruction) {
            initialRotation = transform.localRotation;
            initialLc = transform.localPosition;

            if(otherPlatformId != 0) {
                float3 dl = otherPlatformLc - initialLc;
                float length = u.Geometry.Length(dl);
                if (length > 0) {
                    // Example: a path of length 4 at speed 2 gives dTdTime 0.5, and
                    // positiveVelocity is dl times 0.5, a vector of length 2.
                    dTdTime = speed / length;
                    positiveVelocity = dl * dTdTime;
                }
            }
            else {
                // Rotating platforms use rate 1, so T equals server time.
                dTdTime = 1f;
            }
            
            if(transform.childCount > 0 && !rotate) {
                // A non-rotating platform with children hides its own mesh.
                GetComponent<Renderer>().enabled = false;
            }
        }
    }

    public override void OnCollisionEnter(Collision collision) {
        // Contacts on child colliders are forwarded to that child's VoxelData, so each piece
        // handles its own hits.
        var go = collision.contacts[0].thisCollider.gameObject;
        if(go == this.gameObject) {
            base.OnCollisionEnter(collision);
        }
        else if(go.TryGetComponent(out VoxelData v)) {
            v.OnCollisionEnter(collision);
        }
    }

    void FixedUpdate() {
        if (isFirst && GameStateManager.isStateDestruction) {
            // Deriving the phase from server time, not accumulated frames, lets the position be
            // computed fresh each step.
            var T = GameStateManager.GetServerTimeForFixedUpdate() * dTdTime;
            var platformRb = transform.parent.GetComponent<Rigidbody>();

            if (rotate) {
                // Yaw advances by T times 0.5 from the recorded initial rotation.
                quaternion targetRotation = u.Quat.RotatedLY(initialRotation, T * 0.5);

                if(platformRb != null) {
                    var pRot = platformRb.rotation;

                    // With a parent body, the rotation and offset are taken into the parent's
                    // frame. Velocity adds the parent's linear velocity and the cross product of
                    // its angular velocity with the offset.
                    targetRotation = pRot * (Quaternion)targetRotation;
                    Vector3 rw = pRot * (Vector3)initialLc;

                    rb.position = platformRb.position + rw;
                    rb.angularVelocity = platformRb.angularVelocity + (Vector3)(u.Quat.Y(targetRotation) * 0.5f);
                    rb.velocity = platformRb.velocity + UGen.Cross(platformRb.angularVelocity, rw);
                } else {
                    rb.angularVelocity = (Vector3)(u.Quat.Y(targetRotation) * 0.5f);
                }

                rb.rotation = targetRotation;
                return;
            }

            // Smooth function
            var sin = (float)math.sin(T * math.PI) * 0.5f + 0.5f;
            // The phase s = 0.5 + 0.5 sin(πT) swings between 0 and 1, for example 0.5 at T = 0 and
            // 1 at T = 0.5. vCos is ds/dT taken one fixed step ahead; multiplied by
            // positiveVelocity (dl times dTdTime), it gives the lerp's velocity per second.
            var vCos = (float)math.cos((T + PlayerLoopManager.fixedDeltaTime * dTdTime) * math.PI) * math.PI * 0.5f;

            float3 lerpedRelativeLc = u.FloatN.Lerp(sin, initialLc, otherPlatformLc);

            Vector3 lerpedAbsoluteVelocity = vCos * positiveVelocity;
            if (platformRb != null) {
                var pRot = platformRb.rotation;

                rb.rotation = hasRotation ? pRot * (Quaternion)u.Quat.Rotate(initialRotation, sin * otherPlatformDW) : pRot * (Quaternion)initialRotation;
                rb.angularVelocity = hasRotation ? pRot * (Vector3)(vCos * dTdTime * otherPlatformDW) + platformRb.angularVelocity : platformRb.angularVelocity;

                Vector3 lerpedAbsoluteOffset = pRot * (Vector3)lerpedRelativeLc;
                // From here on, the variable holds a world position rather than a local one.
                lerpedRelativeLc = platformRb.position + lerpedAbsoluteOffset;

                lerpedAbsoluteVelocity = pRot * lerpedAbsoluteVelocity + platformRb.velocity + UGen.Cross(platformRb.angularVelocity, lerpedAbsoluteOffset);
            } else if (hasRotation) {
                // Without a parent body, the rotation and velocity are applied without any parent
                // transform.
                rb.rotation = u.Quat.Rotate(initialRotation, sin * otherPlatformDW);
                rb.angularVelocity = vCos * dTdTime * otherPlatformDW;
            }
            rb.position = lerpedRelativeLc;
            rb.velocity = lerpedAbsoluteVelocity;
        }
    }
}
