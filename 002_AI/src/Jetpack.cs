/*
 * Lifts its owner while switched on. FireStart turns it on with sound and particles, and FireEnd
 * turns it off and stops them. FixedUpdate, on the client with authority, applies upward
 * acceleration to the owner's effective rigidbody, while Update shakes the local player's camera
 * every frame. Ghost owners get no sounds and, while the jetpack is off, a partial lift against
 * gravity.
 */
using System;
using DarkTonic.MasterAudio;
using UnityEngine;

public class Jetpack : Weapon
{
    [NonSerialized]
    public bool isOn;

    private const float kd = 4f;
    private PlaySoundResult sound;
    
    public override void FireStart()
    {
        isOn = true;
        PlayerOrAi playerOrAi = owner;
        playerOrAi.DisableFootSpring(0.25f);

        if (!playerOrAi.isGhost)
        {
            MasterAudio.PlaySound3DAtVector3AndForget("jetpackActivate", transform.position);
            // The looping thruster is kept so FireEnd can stop it; for ghosts it stays null, so
            // FireEnd skips the stop.
            sound = MasterAudio.PlaySound3DFollowTransform("thruster", transform);
        }

        if (PlayerHelpers.IsLocalPlayer(playerOrAi) && GameStateManager.IsCommonsOutpost)
        {
            ProgressionDataManager.SyncMetricWithServer(ProgressionMetric.JetpackUsedCommons, null);
        }

        foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>())
        {
            particles.Play();
        }
    }

    // If the jetpack is on, apply force to keep moving the player upward
    public void FixedUpdate()
    {
        if (!ownerHasAuthority)
        {
            return; 
        }

        PlayerOrAi playerOrAi = owner; 
        Rigidbody effectiveRigidbody = owner.GetEffectiveRigidbody();

        if (isOn)
        {
            const float speed = 6f;

            // A vertical speed controller applied at the centre of mass, so it adds no torque. The
            // acceleration is (6 - vy) * 4 plus the cancelled gravity. With gravity at -9.81,
            // rising at 6 gives 9.81, a steady climb; at rest it gives 33.81, a net 24 upward.
            effectiveRigidbody.AddForceAtPosition(
                ((speed - effectiveRigidbody.GetPointVelocity(playerOrAi.rb.worldCenterOfMass).y) * 4f - Physics.gravity.y) * Vector3.up,
                playerOrAi.rb.worldCenterOfMass, 
                ForceMode.Acceleration
            );

            if (playerOrAi.isInGizmo)
            {
                // While in a gizmo, spin is damped by half its angular velocity per second.
                effectiveRigidbody.AddTorque(-effectiveRigidbody.angularVelocity * 0.5f, ForceMode.Acceleration);
            }

            // This is called on every physics step while the jetpack is on, so the pause keeps
            // being renewed until FireEnd.
            playerOrAi.DisableFootPull(0.125f);
        }
        else
        {
            if (playerOrAi.isGhost)
            {
                // Cancels 37.5% of gravity; for example, -9.81 becomes a net -6.13.
                effectiveRigidbody.AddForce(Physics.gravity * -0.375f, ForceMode.Acceleration);
            }
        }
    }

    public override void Update()
    {
        base.Update();
        if (isOn && PlayerHelpers.IsLocalPlayer(owner))
        {
            SingleMonoBehaviour<CameraManager>.instance.AddShake(_cameraShake, 1f);
        }
    }
    
    public void FireEnd()
    {
        isOn = false;
        if (sound != null)
        {
            sound.ActingVariation.Stop();
            sound = null;
        }
        foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>())
        {
            particles.Stop();
        }
    }

}
