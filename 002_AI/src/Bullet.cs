/*
 * Base networked projectile. Each instance is created through Photon with instantiation data of
 * owner id, initial velocity and an optional list of view ids to ignore. OnPhotonInstantiate
 * applies these, finds the spawner and, for a fresh shot, plays launch effects. Update runs
 * BaseUpdate for movement sound, slow death and lifetime, and position is streamed only when a
 * subclass enables SynchronizeInFlight. Die removes the bullet across the network when this client
 * has authority and otherwise only deactivates it, while bulletCount tracks enabled instances.
 */
using System.Linq;
using System;
using UnityEngine;
using Photon.Pun;
using DarkTonic.MasterAudio;
using u;
using d = UnityEngine.Debug;
using static Unity.Mathematics.math;
using EvviNex;

public class Bullet : PhotonMonoBehaviour, IPunObservable, IPunInstantiateMagicCallback
{
    [NonSerialized] public Rigidbody rb;
    internal PlayerOrAi spawner;
    internal Transform tr;
    [SerializeField]
    string spawnSound;
    [SerializeField]
    bool syncRotation;
    [SerializeField]
    bool dieIfSlow;
    [SerializeField]
    public float damagePerShot;
    [SerializeField]
    public float lifeTime;
    public float effectDuration;
    public float hpSteal;
    public float fireDamagePerSecond;
    public WeaponId weaponId;
    new AudioSource audio;
    protected float _startTimeInSeconds;
    internal float nextDamageT;
    internal new Collider collider;
    /// <summary>
    /// Cooldown in seconds per target; see CheckSetCanDamage.
    /// </summary>
    const float minTimeBetweenDamageToSameTarget = 1;
    internal object lastDamaged;
    /// <summary>
    /// a backup counter for people who may not have properly decremented
    /// </summary>
    internal static int bulletCount = 0;
    [NonSerialized]
    public int ownerId;

    /// <summary>
    /// Returns false only for the same object as the last one damaged within the last second;
    /// otherwise it records go and restarts the timer. Only one target is remembered, so hits on A
    /// at 0 s, B at 0.2 s and A at 0.4 s are all allowed.
    /// </summary>
    internal bool CheckSetCanDamage(object go)
    {
        if (go.RefEquals(lastDamaged) && Time.time < nextDamageT)
        {
            return false;
        }
        nextDamageT = Time.time + minTimeBetweenDamageToSameTarget;
        lastDamaged = go;
        return true;
    }

    /// <summary>
    /// Subclasses return true to have Awake turn on unreliable streaming through
    /// OnPhotonSerializeView.
    /// </summary>
    public virtual bool SynchronizeInFlight()
    {
        return false;
    }

    public int GetOwnerId()
    {
        return ownerId;
    }

    protected override void Awake()
    {
        base.Awake();
        rb = GetComponent<Rigidbody>();
        collider = GetComponent<Collider>();
        rb.maxDepenetrationVelocity = 16;
        tr = transform;
        audio = GetComponent<AudioSource>();
        if (audio)
        {
            if (SettingsManager.isSoundMuted)
            {
                audio.enabled = false;
            }
            else
            {
                // Volume is scaled once here, so later changes to SoundManager.volume do not reach
                // existing bullets.
                audio.volume *= SoundManager.volume;
            }
        }
        photonView.Synchronization = SynchronizeInFlight() ? ViewSynchronization.Unreliable : ViewSynchronization.Off;
    }


    /// <summary>
    /// Expects InstantiationData to hold an int owner id, a Vector3 velocity and an int[] (or null)
    /// of view ids, in that order; a wrong type or a shorter array throws at the cast.
    /// </summary>
    public virtual void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        object[] instantiationData = photonView.InstantiationData;
        ownerId = (int)instantiationData[0];
        Vector3 velocity = (Vector3)instantiationData[1];
        int[] ignoreList = (int[])instantiationData[2];
        if (rb)
        {
            rb.velocity = velocity;
            rb.angularVelocity = Vector3.zero;
        }
        // spawner is null when no player or AI matches ownerId, and then spawner collision
        // handling and launch effects are skipped.
        spawner = PlayerOrAi.GetFromPlayerId(ownerId, false);
        if (spawner)
        {
            DisableCollisionsWithSpawner();
        }
        if (ignoreList != null)
        {
            foreach (int otherViewId in ignoreList)
            {
                var otherView = PhotonView.Find(otherViewId);
                if (otherView)
                {
                    var otherCollider = otherView.GetComponent<Collider>();
                    if (otherCollider)
                    {
                        Physics.IgnoreCollision(otherCollider, collider, true);
                    }
                }
            }
        }

        // Age for lifetime checks counts from this moment.
        _startTimeInSeconds = Time.time;
        // A null ignore list marks a fresh shot, so only then are the muzzle flash, throw
        // animation and spawn sound played.
        if (ignoreList == null)
        {
            if (spawner)
            {
                spawner.PlayerDoMuzzleFlash();
                if (weaponId.id == WeaponFamily.boomerang && weaponId == WeaponId.boomerang)
                {
                    spawner.animator.SetTrigger(PlayerOrAi.animIdThrowBoomerang);
                }
            }

            if (spawnSound.IsNullOrEmpty() == false)
            {
                MasterAudio.PlaySound3DAtVector3AndForget(spawnSound, tr.position);
            }
        }
    }

    /// <summary>
    /// For example, damagePerShot 10 with a multiplier of 2 gives 20.
    /// </summary>
    public float CalculateDamage()
    {
        float mul = Damage.GetBfgMultiplier(GetOwnerId());
        return damagePerShot * mul;

    }



    /// <summary>
    /// Every client, including this one, receives the RPC and applies the area damage and effect
    /// locally.
    /// </summary>
    protected void CmdDoExplosion(Vector3 c, Vector3 n, float explosionRadius, float explosionForce, float explosionDamage, float effectDuration = 0, float freezeSpeed = 0, float fireDamagePerSecond = 0, float hpSteal = 0)
    {
        object[] argArray = { c, n, explosionRadius, explosionForce, explosionDamage, effectDuration, freezeSpeed, fireDamagePerSecond, hpSteal };
        photonView.RPC(nameof(RpcBulletExplosion), RpcTarget.All, false, argArray);
        return;
    }


    [PunRPC]
    public void RpcBulletExplosion(Vector3 c, Vector3 normal, float explosionRadius, float explosionForce, float explosionDamage, float effectDuration, float freezeSpeed, float fireDamagePerSecond, float hpSteal)
    {
        // Damage is credited to the bullet's current ownerId and weaponId; ShowExplosion then
        // plays the effect and calls Die.
        UGen.DoExplosion(c, explosionRadius, explosionForce, explosionDamage, ownerId, weaponId, effectDuration, freezeSpeed, fireDamagePerSecond: fireDamagePerSecond, hpSteal:hpSteal);
        this.ShowExplosion(c, normal, true);
    }

    /// <summary>
    /// Writer and reader must agree on order and content: position first, then rotation only when
    /// syncRotation is set, with the same setting on both ends.
    /// </summary>
    public virtual void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {
            BitStreamWriter writer = new BitStreamWriter();
            writer.WritePosition(rb.position);
            if (syncRotation)
            {
                writer.WriteRotation(rb.rotation);
            }
            var buffer = writer.GetBuffer();
            stream.SendNext(buffer);
        }
        else
        {
            // The owner ignores incoming updates for its own bullet.
            if (!photonView.IsMine)
            {
                BitStreamReader reader = new BitStreamReader((byte[])stream.ReceiveNext());
                Vector3 syncPosition = reader.ReadPosition();
                Vector3 velocity = syncPosition - rb.position;
                // SqrMagnitude() below which objects won't try to interpolate for smoothing but will simply snap to their new position.
                var dist = velocity.sqrMagnitude;
                // A gap over 8 units (squared 64) snaps into place. A smaller gap sets velocity to
                // ten times the gap, closing it in about 0.1 s if nothing else acts; being 2 units
                // behind gives 20 units per second.
                if (dist > 64)
                {
                    rb.position = syncPosition;
                }
                else
                {
                    rb.velocity = velocity * 10;
                }
                if (syncRotation)
                {
                    rb.rotation = reader.ReadRotation();
                    rb.angularVelocity = Vector3.zero;
                }
            }
        }
    }
    
    /// <summary>
    /// Each flag enables one check so subclasses can choose; Update passes all three.
    /// </summary>
    protected void BaseUpdate(bool processAudio, bool processDieIfSlow, bool processLifetime)
    {
        if (processAudio && audio || processDieIfSlow && dieIfSlow)
        {
            // Calculating whether the movement should have a sound or not
            bool ableToMove = rb.velocity.sqrMagnitude > (6f * 6);
            // Making it so if they don't move, their sound doesn't play ((If i didn't do this it'd sound wierd))
            if (processAudio && audio)
            {
                audio.enabled = ableToMove;
            }
            if (processDieIfSlow && !ableToMove)
            {
                if (this.dieIfSlow && hasAuthority)
                {
                    this.Die();
                }
            }
        }
        if (processLifetime)
        {
            // Only the authority kills by age, and other clients wait for the network destroy.
            if (hasAuthority)
            {
                float age = Time.time - this.GetStartTime();
                if (age >= (double)this.lifeTime)
                {
                    this.Die();
                }
            }
        }
    }

    void Update()
    {
        BaseUpdate(true, true, true);
    }

    [PunRPC]
    public void RpcBulletShowExplosion2(Vector3 c, Vector3 normal, bool airborne)
    {
        DoHitEffect(weaponId, c, normal, airborne);
    }

    public static void DoHitEffect(WeaponId weaponId, Vector3 c, Vector3 normal, bool airborne = false)
    {
        MatExplosion.Create(weaponId, c, normal, airborne);
        MasterAudio.PlaySound3DAtVector3AndForget(SoundManager.Id(SoundEvent.bulletExplosion), c);

    }


    public void ShowExplosion(Vector3 c, Vector3 n, bool airborne)
    {
        DoHitEffect(weaponId, c, n, airborne);
        Die();
    }

    /// <summary>
    /// With authority, an already inactive object is left as it is; without authority, only the
    /// local copy is deactivated.
    /// </summary>
    public void Die()
    {
        if (this.hasAuthority)
        {
            if (this.gameObject && gameObject.activeInHierarchy)
            {
                PhotonNetwork.Destroy(gameObject);
                return;
            }
        }
        else
        {
            gameObject.SetActive(false);
        }

    }

    /// <summary>
    /// A size of 0 or less keeps the current scale, and otherwise each axis becomes twice the size.
    /// RomanCandle instances also take the shot speed and a doubled lifetime.
    /// </summary>
    public void SetStats(GadgetStats config)
    {
        if (config.size > 0)
        {
            this.transform.localScale = (config.size * 2).xxx();
        }
        effectDuration = config.effectDuration;
        // Napalmzooka uses the config's poison damage as its damage over time, while other weapons
        // use fire damage.
        fireDamagePerSecond = weaponId == WeaponId.napalmzooka ? config.poisonDamage : config.fireDamage;
        hpSteal = config.hpSteal;
        lifeTime = config.shotDuration;

        if (this is RomanCandle rc)
        {
            rc.speed = config.shotSpeed;
            lifeTime *= 2;
        }

        // Rocket launcher bullets must be Rocket instances for this cast. They take damage only
        // when it is positive, plus force, speed and radius, while other bullets take damage as
        // given, even 0.
        if (weaponId == WeaponId.rocketLauncher)
        {
            var rl = (Rocket)(object)this;
            if (config.damage > 0)
            {
                rl.explosionDamage = config.damage;
            }
            rl.explosionForce = config.explosionForce;
            rl.speed = config.shotSpeed;
            rl.explosionRadius = config.area;
        }
        else
        {
            damagePerShot = config.damage;
        }
    }



    void DisableCollisionsWithSpawner()
    {
        PlayerOrAi p = spawner;
        if (p != null && collider != null)
        {
            p.IgnoreCollisionsWith(collider, true);
            // Boomerangs keep ignoring the spawner; other bullets get collisions with it back one
            // second after spawn through ReenableCollisions.
            if (weaponId != WeaponId.boomerang)
            {
                Invoke("ReenableCollisions", 1);
            }
        }
    }

    void ReenableCollisions()
    {
        PlayerOrAi p = spawner;
        if (p != null && collider != null)
        {
            p.IgnoreCollisionsWith(collider, false);
        }
    }

    protected virtual void OnCollisionEnter(Collision collision)
    {

        ContactPoint contact = collision.contacts[0];

        // Only impacts faster than 3 units per second along the contact normal produce a sound and
        // collision effect.
        if (Mathf.Abs(Vector3.Dot(contact.normal,collision.relativeVelocity)) > 3)
        {
            var go = collision.gameObject;
            // Terrain takes priority over a bouncy collider, and anything else counts as concrete.
            var soundId = Layer.IsLayerTerrain(go) ? "bulletCollisionGrass" :
                Damage.IsBouncy(collision.collider)? "bulletCollisionRubber" :
                "bulletCollisionConcrete";
            MasterAudio.PlaySound3DAtVector3AndForget(soundId, collision.contacts[0].point);
            if (spawner)
            {
                Weapon w = spawner.CurrentWeaponSafe;
                if (w && w.gadgetItemData)
                {
                    MatExplosion.Add(w.gadgetItemData.CollisionEffectPrefab, contact.point, Quat.LookRotationWithRandomRoll(contact.normal), null);
                }
            }
        }
    }

    /// <summary>
    /// Reverses the bullet and hands it to the hitter, so later damage and explosions are credited
    /// to newOwnerId.
    /// </summary>
    [PunRPC]
    internal void RPCBulletHitByMelee(int newOwnerId, int _weaponId, Vector3 c, Vector3 n)
    {
        DoHitEffect((WeaponId)_weaponId, c, n, true);
        var velocity =  -rb.velocity;
        rb.velocity = velocity;
        rb.rotation = Quaternion.LookRotation(velocity);
        ownerId = newOwnerId;
        if (this is RomanCandle rf)
        {
            rf.nextTargetCheckTime = 0;
        }
        spawner = PlayerOrAi.GetFromPlayerId(newOwnerId, false);
    }


    public float GetStartTime()
    {
        return _startTimeInSeconds;
    }
    /// <summary>
    /// bulletCount rises on enable and falls on disable, so it counts enabled bullets; clearing
    /// lastDamaged means a re-enabled bullet starts with no remembered target.
    /// </summary>
    protected virtual void OnDisable()
    {
        --bulletCount;
        lastDamaged = null;
    }
    protected virtual void OnEnable()
    {
        ++bulletCount;
    }
}
