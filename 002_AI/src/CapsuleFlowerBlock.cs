/*
 * A collectible voxel whose idle particles play only while it is visible. It vanishes with an
 * explosion effect and an analytics event when the local player touches it or lands the last hit
 * on it. When a mode change enters destruction, it resets its key index, registers in the static
 * instances array and hides itself. OnDestroy removes it from that array.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Photon.Pun;
using static UGen;

public class CapsuleFlowerBlock : VoxelData
{
    static internal CapsuleFlowerBlock[] instances = { };
    public int TreasureHuntKeyIndex = -1;
    ParticleSystem particleSystem;
    
    protected override void Awake()
    {
        base.Awake();
        // Needs a child named IdleFX that has a ParticleSystem; otherwise Awake throws.
        particleSystem = transform.Find("IdleFX").GetComponent<ParticleSystem>();
        particleSystem.Stop();
    }
    
    void OnBecameVisible() 
    {
        particleSystem.Play();
    }
    
    void OnBecameInvisible()
    {
        particleSystem.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
    }

    public override void OnCollisionEnter(Collision collision)
    {
        base.OnCollisionEnter(collision);
        var go = collision.gameObject;
        PlayerCharacter player = u.GizoStaticHelper.GetPlayer(collision);
        if (player)
        {
            // Only the client with authority over the touching player claims it.
            if (player.hasAuthority)
            {
                TryToClaimTreasureHuntKey();
            }
        }
    }

    public override void TakeDamage(float damage, WeaponFamily weaponId, Vector3 position, bool syncDeath)
    {
        // Claims before the base damage runs, and only when the local player's actor number made
        // the last hit.
        if (lastHitBy == PhotonNetwork.LocalPlayer.ActorNumber)
            TryToClaimTreasureHuntKey();
        
        base.TakeDamage(damage, weaponId, position, syncDeath);
    }

    internal void TryToClaimTreasureHuntKey()
    {
        // Already deactivated blocks return here, so a second touch or hit does nothing.
        if (!this.isActiveAndEnabled) {
            return;
        }
        
        u.MatExplosion.Create(WeaponId.bazooka, transform.position, Vector3.up, true);
        BellaRenAnalytics.SendCohortEvent("ActivityInCommons");
        gameObject.SetActive(false);
    }
    public override void ModeChanged(GameState priorState)
    {
        base.ModeChanged(priorState);
        if (GameStateManager.isStateDestruction)
        {
            TreasureHuntKeyIndex = -1;
            Add(ref instances, this);
            gameObject.SetActive(false);
        }
    }

    void OnDestroy() 
    {
        RemoveObject(ref instances, this);
    }
}
