/*
 * Keeps up to three grappling hooks in flight or attached, with the newest in firstShot and the
 * oldest in thirdShot, and retires the oldest when a fourth is fired. LateUpdate pins the gun to
 * the owner's hand offset. On the owning client it also plays the reel sound while any hook has
 * collided. It measures how far the local player travels from leaving the ground while hooked
 * until landing, and reports that distance to progression on landing. DetachPlunger kills one hook
 * per call, and disabling the gun kills all three.
 */
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using Photon.Pun;
using UnityEngine;

public class GrapplingHookGun : Weapon
{
    [NonSerialized]
    private GrapplingHook firstShot;
    [NonSerialized]
    private GrapplingHook secondShot;
    [NonSerialized]
    public GrapplingHook thirdShot;
    private AudioSource reelSound;
    private bool reelSoundPlaying;
    private bool wantHapticPulse;
    private bool trackingFlightDistance;
    private float distanceTraveled;
    private Vector3 previousPosition;
    private bool wasPlayerInFlight;

    protected override void Awake()
    {
        base.Awake();
        reelSound = GetComponent<AudioSource>();
        // The volume is scaled once here by the global sound volume; the multiplication compounds,
        // so it must not run again on the same source. GetComponent returns null when this object
        // has no AudioSource, and this line would then throw.
        reelSound.volume *= SoundManager.volume;
    }

    /// <summary>
    /// Kills the oldest hook still present (third, then second, then first) and returns true, or
    /// returns false when no slot holds a hook. The slot itself is not cleared here.
    /// </summary>
    public bool DetachPlunger()
    {
        if (thirdShot)
        {
            thirdShot.Die();
            return true;
        }
        if (secondShot)
        {
            secondShot.Die();
            return true;
        }
        if (firstShot)
        {
            firstShot.Die();
            return true;
        }
        return false;
    }

    public override Bullet Fire(GameObject ignoreCollisions, bool hasBfg,
        List<int> a, bool isReentry)
    {
        // The as cast yields null when base.Fire returns nothing or another bullet type. That null
        // still shifts into firstShot below, pushing the older hooks down.
        GrapplingHook bullet = base.Fire(ignoreCollisions, hasBfg, a, isReentry) as GrapplingHook;
        if (bullet)
        {
            bullet.weapon = this;
        }

        // Only a live oldest hook is killed; an inactive one is simply dropped from tracking when
        // the slots shift.
        if (thirdShot && thirdShot.isActiveAndEnabled)
        {
            thirdShot.Die();
        }
        // Shifting from oldest to newest copies each reference before it is overwritten; reversing
        // the order would copy firstShot into every slot.
        thirdShot = secondShot;
        secondShot = firstShot;
        firstShot = bullet;
        wantHapticPulse = true;
        return bullet;
    }

    /// <summary>
    /// Clearing the slots means a re-enabled gun starts with no tracked hooks, so IsGrappled and
    /// the reel sound start from an empty state.
    /// </summary>
    public void OnDisable()
    {
        if (firstShot)
        {
            firstShot.Die();
            firstShot = null;
        }
        if (secondShot)
        {
            secondShot.Die();
            secondShot = null;
        }
        if (thirdShot)
        {
            thirdShot.Die();
            thirdShot = null;
        }
    }

    private void CheckFlightStatus()
    {
        PlayerCharacter player = PlayerCharacter.localInstance;

        if (player != null)
        {
            if (player.inFlight)
            {
                // Accumulation runs before the start check, and tracking is off on the take-off
                // frame, so a previousPosition from before the flight is not summed.
                if (trackingFlightDistance)
                {
                    // Update the distance covered during flight, if actively tracking it.
                    Vector3 newPosition = player.tr.position;
                    distanceTraveled += (newPosition - previousPosition).magnitude;
                }
                if (!wasPlayerInFlight && IsGrappled())
                {
                    // Start tracking the distance IF the player jumped off the plunger and ONLY if the 
                    // player is still attached to a plunger (e.g. player jumped off plunger without removing it from the wall)
                    trackingFlightDistance = true;
                    distanceTraveled = 0f;
                }
                // This is updated on every airborne frame, tracked or not, so the first tracked
                // step measures from the take-off frame.
                previousPosition = player.tr.position;
            }
            else if (wasPlayerInFlight && trackingFlightDistance)
            {
                // Record the distance travelled and stop tracking.
                trackingFlightDistance = false;

                // Mathf.RoundToInt rounds halves to even: 0.4 m gives 0 and is not sent, 2.5 gives
                // 2, and 2.6 gives 3.
                int roundedDistance = Mathf.RoundToInt(distanceTraveled);

                if (roundedDistance >= 1)
                {
                    ProgressionDataManager
                        .SyncAggregateMetricWithServer(ProgressionMetric.PlungerGunNoLandingTravel1mile,
                            roundedDistance, null);
                }
            }

            // It is stored last so the next call can detect take-off and landing edges; it only
            // changes while a local player exists.
            wasPlayerInFlight = player.inFlight;
        }
    }

    /// <summary>
    /// True when any tracked hook reports IsStuck; empty slots are skipped.
    /// </summary>
    private bool IsGrappled()
    {
        bool isGrappled = false;
        if (firstShot != null)
        {
            isGrappled |= firstShot.IsStuck;
        }
        if (secondShot != null)
        {
            isGrappled |= secondShot.IsStuck;
        }
        if (thirdShot != null)
        {
            isGrappled |= thirdShot.IsStuck;
        }

        return isGrappled;
    }

    private void LateUpdate()
    {
        // A gun with no parent hides itself, which also runs OnDisable and kills its hooks.
        if (this.transform.parent == null)
        {
            gameObject.SetActive(false);
            return;
        }

        // The hand offset is searched by path every frame. Only its position is copied, and the
        // gun stays where it was if the offset is absent.
        Transform transform = this.transform.parent.Find("Avatar_Mesh/Avatar_Animator/GR_R_HAND/Bazooka_Offset");

        if (transform)
        {
            this.transform.position = transform.position;
        }

        if (ownerHasAuthority)
        {
            CheckFlightStatus();

            // The pulse request raised by Fire is dropped once no hook is tracked.
            if (wantHapticPulse && firstShot == null && secondShot == null && thirdShot == null)
            {
                wantHapticPulse = false;
            }

            // reelSoundPlaying makes Play and Stop fire only on changes, so the clip is not
            // restarted every frame while hooks stay attached.
            if ((firstShot && firstShot.hasCollided) || (secondShot && secondShot.hasCollided) || (thirdShot && thirdShot.hasCollided))
            {
                if (!reelSoundPlaying)
                {
                    reelSoundPlaying = true;
                    reelSound.Play();
                }
            }
            else if (reelSoundPlaying)
            {
                reelSoundPlaying = false;
                reelSound.Stop();
            }
        }
    }
}
