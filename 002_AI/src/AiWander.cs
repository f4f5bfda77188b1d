/*
 * Drives a networked computer-controlled combatant. Photon instantiation data sets its team, name,
 * lifetime, health and speed scaling. Only the client holding authority runs the decision state
 * machine, pathing and attacks, while other clients follow the streamed pitch, position and yaw.
 * Update moves through paused, prepare-to-walk and walking or chasing states, choosing bait, score
 * pads, defence bases, enemies or random points, and the path agent's TargetReached event feeds
 * back into the same state. Damage, fire, stun, buffs and death arrive as RPCs that every client
 * runs, so end times such as invulnerability and stun stay in step. Static lists register live
 * instances for targeting, unique ids and baddie counts, and OnDestroy removes them again.
 */
using UnityEngine;
using EvviNex.TRoutines;
using UnityEngine.Playables;
using System.Linq;
using u;
using static UGen;
using MiniGame;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using System;
using DarkTonic.MasterAudio;
using Photon.Pun;
using Daldatec;
using DataOld = Daldatec.DataOld;
using Unity.Mathematics;


/// <summary>
/// Combines a network-observed body, a grabbable object and an instantiate callback, so that setup
/// happens from the spawn data on each client.
/// </summary>
public sealed class AiWander : PlayerOrAi, IPunObservable, IHandInteractable, IPunInstantiateMagicCallback
{
    /// <summary>
    /// Every live instance on this client, added in OnPhotonInstantiate and removed in OnDestroy;
    /// Spawn scans it to keep ids unique, and the target search scans it for enemy AIs.
    /// </summary>
    public static List<AiWander> allAis = new List<AiWander>();

    /// <summary>
    /// Display names picked by nameId modulo the array length (20 entries, matching nameCount);
    /// GetName appends an entry from descendantPostfix.
    /// </summary>
    static readonly string[] names =
    {
        "DauntlessRoad18",
        "FabulousWheel42",
        "BlissfulCrown95",
        "DiamondWren64",
        "DandyGround84",
        "EagerToe71",
        "DeservingTrouble48",
        "PerfectHydrant96",
        "WisePancake19",
        "SilicaWhistle18",
        "FearlessTent17",
        "ChipperPie35",
        "EasygoingPotato53",
        "DistinctIronWorm64",
        "EffectualIcicle51",
        "FancyTree76",
        "LargeJelly23",
        "BalancedBadge94",
        "SoaringRail10",
        "DesirableNotebook73"
    };

    /// <summary>
    /// One postfix per generation; decendant values past the last entry reuse the last one.
    /// </summary>
    static readonly string[] descendantPostfix =
    {
        "",
        " JR",
        " the Third"
    };

    internal static float gizmoSpawnProbability;

    private const float meleeExplosionForce = 80f;
    public const float scanRange = 20f;
    /// <summary>
    /// NPCs hit wider, and wider still from a gizmo: 8.5 in a gizmo, 6.5 on foot, and 5 for every
    /// other type.
    /// </summary>
    private float meleeExplosionRadius => isNPC ? (isInGizmo ? 8.5f : 6.5f) : 5f;
    /// <summary>
    /// Reach for starting a melee is 1.5 less than the blast radius, giving 7, 5 or 3.5, so the
    /// blast covers any target found at this range.
    /// </summary>
    private float meleeRange => meleeExplosionRadius - 1.5f;

    /// <summary>
    /// Last object chosen by the chase search; it drives the view pitch in Update and the passenger
    /// facing in FixedUpdate.
    /// </summary>
    GameObject currentTarget;

    public const int nameCount = 20;
    /// <summary>
    /// MaxValue means no lifetime; only then does the periodic check in Update run the idle
    /// teleport instead of the expiry.
    /// </summary>
    float expiresAt = float.MaxValue;

    /// <summary>
    /// Player-style id taken from the instantiation data; Spawn draws it below
    /// PlayerOrAi.playerIdAIStart so it can be used wherever a player id is expected, such as
    /// damage credit. It is -100 until instantiation.
    /// </summary>
    [NonSerialized]
    public int id = -100;
    
    [NonSerialized]
    public int spawnedBy = -100;
    const float waitTimeForTransferOwnershipOnSpawn = 6f;

    public static int speedTagHash = Animator.StringToHash("speed");
    /// <summary>
    /// Shared by every instance: a shot cooldown that spaces shots across all AIs, unless the
    /// target player's skill lets an AI rely on its own nextShotT alone.
    /// </summary>
    static float globalNextShotT;
    public const float globalAiShotRate = .5f;
    /// <summary>
    /// Per-instance time before which this AI will not shoot; it starts 1 to 2 seconds after spawn.
    /// </summary>
    float nextShotT;

    [NonSerialized]
    public byte nameId;

    [NonSerialized]
    public byte decendant;

    const float speedMin = 2.5f;
    const float speedMax = 8f;

    const float burrowDuration = 6f;

    /// <summary>
    /// Exclusive upper bound for the idle action drawn in Pause, so the default gives actions 1 to
    /// 26.
    /// </summary>
    public int idleCount = 27;

    /// <summary>
    /// One loadout per AI, picked by nameId modulo 8 in DeployWeapon, so AIs that share a name
    /// index also share a weapon.
    /// </summary>
    static WeaponId[] aiWeapons =
    {
        new WeaponId(WeaponFamily.potatoGun, 1, 3),
        new WeaponId(WeaponFamily.potatoGun, 1, 7),
        new WeaponId(WeaponFamily.potatoGun, 1, 5),
        new WeaponId(WeaponFamily.gatlingGun, 1, 6),
        new WeaponId(WeaponFamily.gatlingGun, 2, 3),
        new WeaponId(WeaponFamily.gatlingGun, 2, 6),
        new WeaponId(WeaponFamily.potatoGun, 3, 6),
        new WeaponId(WeaponFamily.gatlingGun, 3, 7)
    };
    
    /// <summary>
    /// Time after which a non-moving AI without a lifetime is teleported to a spawn point;
    /// movement, shooting and stun all push it forward.
    /// </summary>
    float idleTimeout;
    const float idleTimeoutDuration = 14f;
    Vector3 lastPosition;
    
    /// <summary>
    /// Chosen by the prefab; it selects melee animation, throw pattern, splitting on death, scoring
    /// and damage credit.
    /// </summary>
    public Type type;
    /// <summary>
    /// States for the owner's loop in Update and for TargetReached.
    /// </summary>
    enum State
    {
        walking,
        facePlayer,
        gotoPlayer,
        paused,
        prepareToWalk,
        damaged,
        doingAttack,
    }
    /// <summary>
    /// What the chase search picked; none leads to wandering to a random point.
    /// </summary>
    enum ClosestType
    {
        none ,
        player ,
        ai,
        buff,
        pickup,
    }
    /// <summary>
    /// Why the current walk was started; TargetReached and the attack check in Update read it.
    /// </summary>
    enum WalkTarget
    {
        none,
        homeBase,
        bait,
        flagGoal,
    }

    public enum Type : byte
    {
        small,
        medium,
        large,
        target,
        tutorial,
        npc,
        baddieGun,
    }

    /// <summary>
    /// Aim assist level pushed to every weapon: -1, 0 or 1, chosen from the target's skill or from
    /// whether this side is winning.
    /// </summary>
    sbyte aimAssistOn;
    void SetAimAssist(sbyte aimAssist)
    {
        // Skips the loop over weapons when the level is unchanged, which is why DeployWeapon sets
        // the field to -1 first.
        if(aimAssist == aimAssistOn)
        {
            return;
        }
        aimAssistOn = aimAssist;
        foreach (var w in weaponList)
        {
            w.aimAssist = aimAssistOn;
        }
    }

    const float initialInvulnerabilityDuration = 6f;
    float invulnerableEndTime;
    /// <summary>
    /// RPCAIWanderSetInvulnerable only ever moves the end time later, and
    /// RPCAIWanderClearInvulnerable sets it to 0.
    /// </summary>
    bool isInvulnerable => Time.time < invulnerableEndTime;

    const byte maxLives = 1;
    const int maxBulletCount = 25;

    /// <summary>
    /// Reference count for SetOutline and ClearOutline, so nested callers share one outline.
    /// </summary>
    byte outlineCounter;
    /// <summary>
    /// Authority as seen on the last frame; Update compares it with the current value to detect
    /// ownership moving to or from this client.
    /// </summary>
    bool hadAuthority;

    /// <summary>
    /// Damage from a baddieGun is credited to the player who spawned it rather than to the AI's own
    /// id.
    /// </summary>
    int damagerId => (this.type == Type.baddieGun) ? spawnedBy : id;


    /// <summary>
    /// Counts consecutive chase decisions that picked a buff; at 6 or more, buffs are ignored until
    /// one is collected.
    /// </summary>
    byte buffTargetCounter = 0;

    [SerializeField]
    GameObject hitEffect;
    [SerializeField]
    GameObject hitBaseEffect;

    [SerializeField]
    float scoreValue = 100f;

    /// <summary>
    /// Delay before ownership is checked again after it changes; the regular checks use a random
    /// delay between the min and max below.
    /// </summary>
    const float transferOwnershipDelayChanged = 6f;
    const float transferOwnershipDelayMin = 4f;
    const float transferOwnershipDelayMax = 8f;

    float stunEndTime;

    float onFireEndTime;
    bool fireCoroutineRunning;
    float nextTransferownershipTest;
    /// <summary>
    /// GotoWayPoint skips defence bases until this time.
    /// </summary>
    float ignoreBaseEndTime;

    State state;
    WalkTarget walkTarget = WalkTarget.none;
    internal BotAI agent;


    /// <summary>
    /// Used both as the height of random destinations and as the 4-metre radius for hitting a
    /// defence base.
    /// </summary>
    const float originY = 4f;

    /// <summary>
    /// Next time the chase state recomputes its target; setting it to 0 forces a recompute on the
    /// next Update.
    /// </summary>
    float gotoPlayerNextPathUpdate;
    float stateEndTime;

    const float maxWidth = 5f;

    internal override int playerId => id;
    public override string GetName()
    {
        // Example: nameId 23 and decendant 5 give names[3] followed by the last postfix, since 23
        // % 20 is 3 and Min(5, 2) is 2.
        return names[nameId % names.Length] + descendantPostfix[Math.Min((int)decendant, descendantPostfix.Length - 1)];
    }
    
    internal bool isNPC => type == Type.npc;

    internal bool isTraditionalBaddie => this.type != Type.npc && this.type != Type.baddieGun;

    public bool CanInteract(bool _hasWeapon, IHandInteractable currentlyHolding)
    {
        // Only a player holding neither a weapon nor another object can grab this body.
        return !_hasWeapon && currentlyHolding == null;
    }

    public void Dropped(bool thrown)
    {

    }
    
    internal override void UpdateMeshRenderer()
    {
        ToggleAvatarVisibility(true);
    }

    public GameObject Grabbed()
    {
        // Grabbing credits the local player as last hitter, so later collision damage or a death
        // counts toward them.
        lastHitBy = PhotonNetwork.LocalPlayer.ActorNumber;
        return gameObject;
    }

    bool ShouldIIgnoreBuffs()
    {
        // After six straight buff choices, FindClosestPlayerCharacterOrBuff stops considering
        // buffs until collecting one resets the counter in ProcessBuffOrCoinCollision.
        return buffTargetCounter >= 6;
    }
    
    public bool isStunned => Time.time < stunEndTime;

    /// <summary>
    /// A negative end time marks a fire with no set end; a running burn coroutine also counts as
    /// burning until it clears itself.
    /// </summary>
    bool isOnFire => Time.time < onFireEndTime || onFireEndTime < 0 || fireCoroutineRunning;

    /// <summary>
    /// Called by the path agent's TargetReached event. Only the authority acts, because other
    /// clients do not run the state machine.
    /// </summary>
    public void TargetReached()
    {
        if (!hasAuthority)
        {
            return;
        }

        switch (state)
        {
            case State.walking:
                if (walkTarget == WalkTarget.homeBase)
                {
                    SetStateDoingAttack();
                }
                else if(walkTarget == WalkTarget.bait)
                {
                    // Only bait within 3.5 metres is consumed, so a path that ends short of the
                    // bait just pauses.
                    var bait = BaitGunBullet.bait.SelectClosest(tr.position);
                    if(bait && bait.transform.position.Distance(tr.position)<3.5f)
                    {
                        bait.CmdDestroy();
                    }
                    Pause(meleeSwingAttackTime);
                }
                else if (walkTarget == WalkTarget.flagGoal)
                {
                    // Pauses for 80 * 0.025 = 2 seconds at a score pad.
                    Pause(meleeExplosionForce * .025f);
                }
                else
                {
                    Pause(meleeSwingAttackTime);
                }
                break;

            case State.facePlayer:
                Pause(0.5f);
                break;

            case State.gotoPlayer:
                // Arriving near a target attacks only if an enemy is really inside meleeRange;
                // otherwise the next Update recomputes the chase target and path.
                if(AreAnyPlayerOrAisInRange(tr.position, meleeRange).IsNotNull())
                {
                    SetStateDoingAttack();
                }
                else
                {
                    gotoPlayerNextPathUpdate = 0;
                }
                break;

            default:
                return;
        }
    }

    bool isPaused => state == State.paused;
    bool isWalking => state == State.walking;
    bool isDamaged => state == State.damaged;

    /// <summary>
    /// Remote copies are moved by the streamed velocity in OnPhotonSerializeView, so gravity and
    /// the path agent are turned off to keep them from acting on the body too.
    /// </summary>
    void SetRemote()
    {
        rb.useGravity = false;
        agent.enabled = false;
    }

    /// <summary>
    /// The authority simulates physics and pathing itself.
    /// </summary>
    void SetLocal()
    {
        rb.useGravity = true;
        agent.enabled = true;
    }

    public override bool isGhost => false;

    internal void DeployWeapon()
    {
        // Every client picks the same weapon, because nameId comes from the instantiation data.
        WeaponId w = aiWeapons[nameId % aiWeapons.Length];
        RpcWeaponIdModified(w.data, 0);

        aimAssistOn = -1;
        SetAimAssist(0);
    }

    /// <summary>
    /// Runs on every client when the object is created. The objs indices must match the array built
    /// in Spawn (team, nameId, descendant, spawnedBy, expiresAt, hpGain, speedGain, id), and each
    /// cast must match the type stored there.
    /// </summary>
    public void OnPhotonInstantiate(PhotonMessageInfo info)
    {

        object[] objs = photonView.InstantiationData;
        team = (byte)objs[0];
        nameId = (byte)objs[1];
        decendant = (byte)objs[2];
        spawnedBy = (int)objs[3];
        expiresAt = (float)objs[4];

        float hpGain = (float)objs[5];
        float speedGain = (float)objs[6];

        id = (int)objs[7];
        name = GetName();


        gizmoMeter = gizmoMeterMax;

        PathUpdateManager.TouchPaths();

        rb = GetComponent<Rigidbody>();
        rb.maxDepenetrationVelocity = 16;//slow down bounce out of collisions.

        agent = GetComponent<BotAI>();

        // Avatar-based AIs get a generated mesh and a weapon. Other AIs tint their skinned mesh
        // with the team colour through a property block, which leaves the shared material
        // unchanged, and show their name on a child text.
        if (usesAvatar)
        {
            CreateAvatarMesh();
            DeployWeapon();
        }
        else
        {
            atlasedMesh = GetComponentInChildren<SkinnedMeshRenderer>();
            atlasedMeshMaterial = atlasedMesh.sharedMaterial;
            animator = GetComponent<Animator>();
            Color c = Team.GetTeamColor(team).primary;
            MaterialPropertyBlock block = new MaterialPropertyBlock();
            block.SetColor(MaterialProp.TeamColor, c);
            atlasedMesh.SetPropertyBlock(block);

            var _canvasText = tr.Find("canvas/text");
            if (_canvasText)
            {
                _canvasText.GetComponent<TextMeshProUGUI>().text = name;
            }
        }

        livesLeft = maxLives;
        // Delays the first shot by 1 to 2 seconds.
        nextShotT = Time.time + UnityEngine.Random.Range(1, 2f);
        // Hooks arrival events on every client; the handler checks authority itself, so non-owners
        // ignore them.
        agent.TargetReached += TargetReached;

        // Called directly rather than as an RPC, because every client runs this setup.
        RPCAIWanderSetInvulnerable(initialInvulnerabilityDuration);

        if (!hasAuthority)
        {
            SetRemote();
        }
        else
        {
            SetLocal();
        }

        // Recording authority now keeps Update from treating the first frame as an ownership
        // change.
        hadAuthority = hasAuthority;

        // speedGain scales the speed together with the acceleration, deceleration and vertical
        // gains; for example, 1.5 makes all of them 50% larger. Agents made faster also stop
        // closer, at 1.25.
        agent.speed *= speedGain;
        agent.accelerationKd *= speedGain;
        agent.decelerationKd *= speedGain;
        agent.accelerationKdY *= speedGain;

        if(speedGain > 1)
        {
            agent.endReachedDistance = 1.25f;
        }

        // NPCs also join the shared all list, which the melee range checks and the respawn counts
        // use; other types join only allAis.
        allAis.Add(this);

        if (isNPC)
        {
            all.Add(this);
        }

        maxHp = Config.hpBase * hpGain; // nothing else sets a baddie's max HP: a player's base HP, scaled

        // Baddie counts cover only types other than npc and baddieGun, matching the update in
        // OnDestroy.
        if(isTraditionalBaddie)
        {
            ScoreManager.UpdateBaddieCounts();
        }

        ResetIdleTimeout();
        // PrepForSpawn ends in a short Pause, so the state machine starts paused, then prepares to
        // walk and picks a waypoint.
        PrepForSpawn();
        if (healthbar)
        {
            healthbar.SetSource(this);
            healthbar.Refresh();
        }
        Team.TeamChanged();

        ScoreManager.ScoreOrLivesChanged();
    }

    void GotoPlayer()
    {
        // A zero next-update time makes the next Update search for a target at once.
        state = State.gotoPlayer;

        gotoPlayerNextPathUpdate = 0;
    }

    void SetStateDoingAttack()
    {
        // The attack resolves in Update once stateEndTime passes: 0.5 seconds for avatars and
        // large types, 0.75 seconds for the spin attack.
        state = State.doingAttack;

        string trigger;
        if (usesAvatar)
        {
            stateEndTime = Time.time + .5f;
            trigger = "meleeAttack";
        }
        else if (this.type == Type.large)
        {
            stateEndTime = Time.time + .5f;
            trigger = "strongAttack";
        }
        else
        {
            stateEndTime = Time.time + .75f;
            trigger = "spinAttack";
        }

        
        // The animation trigger and sound play on every client through the RPC.
        photonView.RPC(nameof(RpcAiSetAnimatorTrigger), RpcTarget.All, false, trigger);
    }

    [PunRPC]
    void RpcAiSetAnimatorTrigger(string s)
    {
        MasterAudio.PlaySound3DAtVector3AndForget("BaddieAttack", tr.position, 1f);

        animator.SetTrigger(s);
    }

    /// <summary>
    /// Picks a wander point. Without a local player it is within 16 metres of this AI in x and z.
    /// With one, it is within 32 metres of the player, clamped inside the grid and snapped to the
    /// navmesh.
    /// </summary>
    Vector3 GetRandomDestination()
    {
        const float range = 32;
        PlayerCharacter closestPlayer = PlayerCharacter.localInstance;
        if (!closestPlayer)
        {
            return GetClosestPointOnNavmesh(tr.position + new Vector3(
                     UnityEngine.Random.Range(-range * .5f, range * .5f),
                    0,
                     UnityEngine.Random.Range(-range * .5f, range * .5f)));
        }
        else
        {
            Vector3 belowThePlayer = closestPlayer.tr.position;

            const float frontDist = 5;
            if (closestPlayer.hasWeapon)
            {//likely holding something 
                belowThePlayer += closestPlayer.tr.forward * frontDist;
            }
            else if(GameStateManager.isStateDestruction)
            {
                // In destruction mode the area is also centred 5 metres ahead of the player.
                belowThePlayer += closestPlayer.tr.forward * frontDist;
            }
                
            Vector3 destination = new Vector3(
                UnityEngine.Random.Range(-(range),range) + belowThePlayer.x,
                originY,
                UnityEngine.Random.Range(-(range), range) + belowThePlayer.z);

            // Keeps destinations originY (4) metres inside the grid edge; for example, a 100-metre
            // span gives a half-width of 46.
            float halfWidth = Grid.gridSpanInMetersX * .5f - originY;
            float halfLength = Grid.gridSpanInMetersZ * .5f - originY;

            destination.x = u.uMath.ClampMag(destination.x, halfWidth);
            destination.z = u.uMath.ClampMag(destination.z, halfLength);

            return GetClosestPointOnNavmesh(destination, true, isInGizmo);
        }

    }

    /// <summary>
    /// Chooses where to go when a pause ends, in priority order: the nearest bait, the nearest
    /// score pad in flag-style modes, a defence base in tower defence, a chase while the game runs,
    /// and otherwise a random point.
    /// </summary>
    void GotoWayPoint()
    {
        state = State.walking;
        walkTarget = WalkTarget.none;
        SetAction(0);

        Vector3 currentPosition = tr.position;
        Vector3 destination;

        if(BaitGunBullet.bait.Count > 0)
        {
            destination = BaitGunBullet.bait.SelectClosest(currentPosition).transform.position;
            walkTarget = WalkTarget.bait;
        }
        else if(HasFlagOrQuirkballOrKeepAway() && !ScoreManager.hasGameEnded)
        {
            //closest flag thing
            GameObject[] playerPads = ScoreManager.GetScorePads();
            GameObject closestPad = null;
            float closestPadDist = float.MaxValue;
            foreach(var b in playerPads)
            {
                // Squared distances are enough to find the nearest pad.
                float padDist = base.transform.position.DistanceSquared(b.transform.position);
                if(padDist < closestPadDist)
                {
                    closestPadDist = padDist;
                    closestPad = b;
                }
            }

            // Returns early, so the shared SetDestination at the end is not reached for pads.
            SetDestination(closestPad.transform.position);
            walkTarget = WalkTarget.flagGoal;
            return;
        }
        else if (ScoreManager.isTowerDefence && Time.time > ignoreBaseEndTime)
        {
            var bases = FindDefenceBases();
            if (bases.Length > 0)
            {
                GameObject closestBase = null;
                float closestBaseDist = float.MaxValue;
                foreach (var b in bases)
                {
                    
                    // Each base's squared distance is multiplied by a random factor between
                    // meleeSwingAttackTime and 1, so AIs do not all pick the same nearest base;
                    // because of <=, a later equal score wins.
                    float baseD = b.transform.position.DistanceSquared(currentPosition) * UnityEngine.Random.Range(meleeSwingAttackTime, 1f);
                    if (baseD <= closestBaseDist)
                    {
                        closestBaseDist = baseD;
                        closestBase = b;
                    }
                }

                destination = closestBase.transform.position;
                walkTarget = WalkTarget.homeBase;
            }
            else if (!ScoreManager.hasGameEnded)
            {
                // With no bases left while the game runs, the AI chases enemies instead.
                GotoPlayer();
                return;
            }
            else
            {
                destination = GetRandomDestination();
            }
        }
        else if (!ScoreManager.hasGameEnded)
        {
            GotoPlayer();
            return;
        }
        else
        {
            destination = GetRandomDestination();
        }

        SetDestination(destination);
    }
    /// <summary>
    /// Falls back to the markers of active and alive teams when the mode has no defence bases.
    /// </summary>
    static GameObject[] FindDefenceBases()
    {
        var bases = ScoreManager.GetDefenceBases();
        if (bases.Length == 0)
        {
            bases = Team.GetMarkersForActiveAndAlive();
        }

        return bases;
    }

    /// <summary>
    /// The owner writes one packed buffer: pitch, a flag, the position only when the flag is false,
    /// then yaw. The reader must consume the fields in that same order.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {

        if (stream.IsWriting)
        {
            BitStreamWriter writer = default;
            writer.WriteFraction(viewPitch, 7, -2);

            // While the AI sits in a gizmo the flag is true and no position is sent.
            bool urgentSend = isInGizmo;
            writer.WriteBool(urgentSend);
            if (!urgentSend)
            {
                writer.WritePosition(rb.position);
            }

            writer.WriteEulerAngle(rb.rotation.eulerAngles.y);

            stream.SendNext(writer.GetBuffer());
        }
        else if (!photonView.IsMine)
        {

            BitStreamReader reader = new BitStreamReader((byte[])stream.ReceiveNext());

            viewPitch = reader.ReadFraction(7, -2);

            // An incoming position means the sender is not in a gizmo, so any local gizmo seat is
            // released before moving.
            if (!reader.ReadBool())
            {
                if (isInGizmo)
                {
                    SetDrivingLocal(null);
                }

                Vector3 otherPosition = reader.ReadPosition();
                Vector3 difference = otherPosition - rb.position;
                // A gap over 8 metres (squared 64) snaps into place. Closer gaps are closed by a
                // velocity of ten times the gap, capped at 48; for example, 2 metres off gives 20
                // m/s.
                if (difference.sqrMagnitude > 64)
                {
                    rb.position = otherPosition;
                    rb.velocity = Vector3.zero;
                }
                else
                {
                    rb.velocity = (difference * 10).ClampMag(48);
                }
            }
            else
            {
                // In a gizmo no position is streamed, so the body's own velocity is zeroed.
                rb.velocity = default;

            }


            float yAngle = rb.rotation.eulerAngles.y;
            // Yaw turns with an angular velocity proportional to the gap; for example, a 30-degree
            // gap gives 30 * 10 * 0.75 degrees per second, about 3.9 rad/s.
            float targetY = reader.ReadEulerAngle() - yAngle;
            rb.angularVelocity = new Vector3(0, targetY * 10 * Mathf.Deg2Rad * 0.75f, 0);

            RemoteUpdateWeaponRotations();
        }
    }

    void SetDestination(Vector3 c)
    {
        // Passengers do not steer, so their path target is left alone.
        if(!isPassenger)
            agent.SetTarget(c);
    }

    void SetAction(int action)
    {
    }

    /// <summary>
    /// Used by arrivals, collisions, stuns and shooting. The agent path is cleared only on entering
    /// the pause; an active pause is only lengthened.
    /// </summary>
    public void Pause(float duration = 0.5f)
    {
        //optimization - if are already paused, then extend our pause, instead of resetting
        if (state == State.paused)
        {
            stateEndTime = Mathf.Max(stateEndTime, Time.time + duration);
        }
        else
        {
            state = State.paused;
            agent.ClearPath();
            stateEndTime = Time.time + duration;
        }

        int idle = UnityEngine.Random.Range(1, idleCount);
        SetAction(idle);
    }

    /// <summary>
    /// Intermediate state, so that the next Update calls GotoWayPoint.
    /// </summary>
    void PrepareToWalk()
    {
        state = State.prepareToWalk;
        SetAction(0);
    }

    void Update()
    {
        // Nothing runs until the navigation graphs exist, animation included.
        if (!PathUpdateManager.graphsReady)
        {
            return;
        }

        // Animation runs on every client from the body's velocity. Avatars use speed in the body's
        // local frame; while in a gizmo these parameters stay where GizmoSeatChanged zeroed them.
        if (usesAvatar)
        {
            if (!isInGizmo)
            {//no drivers
                Vector3 localVelocity = tr.rotation.Inverse() * rb.velocity;
                float localFlatSpeed = localVelocity.xz().magnitude;
                animator.SetFloat(animIdSpeed, localFlatSpeed);
                animator.SetFloat(animIdMoveX, localVelocity.x);
                animator.SetFloat(animIdMoveZ, localVelocity.z);
            }
        }
        else
        {
            animator.SetFloat(speedTagHash, rb.velocity.magnitude);
        }

        // Dead AIs keep animating but make no decisions.
        if (isDead)
        {
            return;
        }

        // On an ownership change the new owner turns physics and pathing on and, unless it is
        // mid-pause, picks a new waypoint, while the old owner turns them off. Either way, the
        // next ownership check is put off by 6 seconds.
        if (hasAuthority != hadAuthority)
        {
            hadAuthority = hasAuthority;
            if (hasAuthority)
            {
                SetLocal();

                if (!isPaused || Time.time > stateEndTime)
                {
                    GotoWayPoint();
                }
            }
            else
            {
                SetRemote();
            }

            nextTransferownershipTest = Time.time + transferOwnershipDelayChanged;
        }

        // Non-owners only turn their weapons to the streamed pitch.
        if (!hasAuthority)
        {
            RemoteUpdateWeaponRotations();
            return;
        }

        UpdateGizmoMeter();

        switch (state)
        {
            case State.paused:
                // After a pause, one Update in prepareToWalk comes before GotoWayPoint.
                if (Time.time > stateEndTime)
                {
                    PrepareToWalk();
                }
                break;

            case State.prepareToWalk:
                GotoWayPoint();
                break;

            case State.damaged:
                if (Time.time > stateEndTime)
                {
                    PrepareToWalk();
                }
                break;

            // Resolves a started attack once its wind-up ends; the pause that follows is the
            // recovery.
            case State.doingAttack:
                if (Time.time > stateEndTime)
                {
                    bool willHit = false;
                    float delay = 1f;
                    if (!ScoreManager.hasGameEnded)
                    {
                        if (walkTarget == WalkTarget.homeBase)
                        {
                            var bases = FindDefenceBases();

                            foreach (var b in bases)
                            {
                                // A base within 4 metres counts as hit.
                                if (Vector3.Distance(b.transform.position, tr.position) < originY)
                                {
                                    willHit = true;
                                    break;
                                }
                            }
                            
                        }
                        else
                        {
                            var currentPosition = tr.position;
                            PlayerOrAi target = AreAnyPlayerOrAisInRange(currentPosition, meleeRange);
                            if (target.IsNotNull())
                            {
                                willHit = true;

                                if (target is PlayerCharacter playerCharacter)
                                {
                                    float skill = playerCharacter.GetSkill();
                                    // Better players get a shorter recovery: skill 4 gives 4 / 4 =
                                    // 1 second, skill 1 gives the cap of 2, and the floor is
                                    // meleeSwingAttackTime.
                                    delay = u.uMath.Clamp(4 / skill, meleeSwingAttackTime, 2);
                                }
                                // A losing side recovers 25% faster.
                                if (!isWinning)
                                {
                                    delay *= .75f;
                                }
                                
                            }
                        }

                        // Stunned AIs still finish the attack state but land no blow.
                        if (willHit && !isStunned)
                        {
                            // Broadcast, so the explosion runs on every client.
                            photonView.RPC(nameof(RpcBaddieMelee), RpcTarget.All, false);
                        }
                    }

                    // Pauses even when the game has ended or nothing was hit, so the state always
                    // goes back to walking.
                    Pause(delay);
                }
                break;

            case State.walking:
                // The per-frame chance is deltaTime / 64, which gives on average one random pause
                // per 64 seconds of walking.
                if(UnityEngine.Random.value < .015625f * Time.deltaTime)//1/64
                {
                    Pause();
                }
                break;

            case State.gotoPlayer:
                // Retargets only when the timer runs out or is zeroed by damage, a new attacker or
                // an arrival.
                if (Time.time >= gotoPlayerNextPathUpdate)
                {
                    float bestDist;
                    Vector3 bestPosition;
                    MonoBehaviour closest;
                    ClosestType closestType;
                    // With an empty current weapon the AI goes for the nearest pickup instead of
                    // enemies.
                    if (hasWeapon && CurrentWeapon.shotsLeft == 0)
                    {
                        closestType = FindClosestAmmo(out bestDist, out bestPosition, out closest);
                    }
                    else
                    {
                        closestType = FindClosestPlayerCharacterOrBuff(out bestDist, out bestPosition, out closest);
                    }
                    GameObject bestGo = closest.IsNotNull() ? closest.gameObject : null;
                    currentTarget = bestGo;

                    // Non-buff choices reset the count only while buffs are still considered, so
                    // once it reaches 6 it stays until a buff is collected.
                    if (closestType == ClosestType.buff)
                    {
                        buffTargetCounter++;
                    }
                    else if(!ShouldIIgnoreBuffs())
                    {
                        buffTargetCounter = 0;
                    }

                    switch (closestType)
                    {
                        case ClosestType.none:
                            // When nothing is found, the AI wanders to a random point and looks
                            // again in 8 seconds.
                            gotoPlayerNextPathUpdate = Time.time + 8f;
                            SetDestination(GetRandomDestination());
                            break;
                        case ClosestType.player:
                        case ClosestType.ai:
                        case ClosestType.buff:
                        case ClosestType.pickup:
                            switch (closestType)
                            {
                                case ClosestType.player:
                                case ClosestType.ai:
                                    // Stops just inside meleeRange, so an arrival passes the range
                                    // test in TargetReached; for example, 3.375 metres for a
                                    // non-NPC baddie.
                                    agent.endReachedDistance = meleeRange - .125f;
                                    break;
                                case ClosestType.buff:
                                case ClosestType.pickup:
                                    agent.endReachedDistance = 1;
                                    break;
                            }

                            // isWinning is read once here; when true, it slows this AI's shooting,
                            // pathing and retargeting below.
                            bool hadWitness = isWinning;
                            float newPathSpeed = 4;
                            float nextPathBaseTime = 4;
                            float rewardSpeed = 1f;
                            bool speedBasedOnSkill = false;
                            float maxShootingDistance = 36;
                            float noShootBelow = 6;
                            float pathPadding = .5f;
                            if (closestType == ClosestType.player)
                            {//it's a player! Adapt...
                                var player = (PlayerCharacter)closest;
                                float skill = player.GetSkill();
                                speedBasedOnSkill = skill >= 12;
                                //we re-calculate our hard to calculate factors
                                newPathSpeed = Mathf.Lerp(6, 24, skill / 32);
                                nextPathBaseTime = u.uMath.Clamp(16 / skill, 1, 4);
                                rewardSpeed = u.uMath.Clamp(12 / skill, meleeSwingAttackTime, 1);
                                maxShootingDistance = Mathf.Lerp(24, 64, skill / 24);
                                noShootBelow = Mathf.Lerp(5, 0, skill / 24);
                                agent.speed = agent.baseSpeed * Mathf.Lerp(1, 2, skill / 32);
                                // Aim assist is 1 above skill 4, -1 at skill 0.5 or below, and 0
                                // in between.
                                SetAimAssist(skill > 4 ? (sbyte) 1 : skill <= .5f ? (sbyte)-1 : (sbyte)0);

                            }
                            else if (closestType == ClosestType.ai)
                            {
                                // Against other AIs, aim assist is on only while this side is not
                                // winning.
                                SetAimAssist(hadWitness ? (sbyte)0 : (sbyte)1);
                                agent.speed = agent.baseSpeed;
                                //nerf agreess to make game more fun for casual people
                                if (hadWitness)
                                {
                                    rewardSpeed *= 1.5f;

                                    nextPathBaseTime *= 1.5f;

                                    rewardSpeed *= 1.5f;
                                }
                            }
                            // Gap before this AI's next shot: 2 to 4 seconds when winning, 1.5 to
                            // 2 otherwise, times rewardSpeed.
                            float nextShootDuration = UnityEngine.Random.Range(2f, hadWitness ? 4f : 1.5f) * rewardSpeed;
                            // A losing side may shoot from both closer and farther away.
                            if (!hadWitness)
                            {
                                noShootBelow *= .5f;
                                maxShootingDistance *= 1.5f;
                            }

                            // A held weapon caps the range at its own range and makes the pause
                            // after a shot at least its fire interval; the shot gap then becomes
                            // at least 90% of that interval.
                            if (hasWeapon)
                            {
                                maxShootingDistance = math.min(maxShootingDistance, CurrentWeapon.GetRange());
                                pathPadding = CurrentWeapon.timeBetweenFire;

                                nextShootDuration = math.max(nextShootDuration, pathPadding*.9f);
                            }

                            // The retarget delay comes from FloatN.LerpSat of the distance beyond
                            // newPathSpeed, in 32-metre units, with nextPathBaseTime and 6 as end
                            // values, then is scaled by 1.375 when winning or 0.75 otherwise.
                            gotoPlayerNextPathUpdate = Time.time + FloatN.LerpSat((bestDist - newPathSpeed) * (1f / 32), nextPathBaseTime, 6) *
                                ((hadWitness) ? ( 1.375f ) : .75f);//dont get tunnel vision

                            bool weShootingThough = false;
                            bool withinCloseRange = false;
                            if (closestType == ClosestType.player || closestType == ClosestType.ai)
                            {
                                // Shooting is allowed only strictly between noShootBelow and
                                // maxShootingDistance.
                                withinCloseRange = (bestDist > (noShootBelow)) && (maxShootingDistance > bestDist);

                                if (withinCloseRange)
                                {
                                    Vector3 fromPosition = tr.position;
                                    Vector3 toTarget = bestPosition - fromPosition;
                                    float toTargetDist = toTarget.magnitude;
                                    // A ray from one metre up that hits a no-path or kinematic
                                    // cube before the target means the line is blocked, so the AI
                                    // walks on instead of shooting; targets within 2 metres skip
                                    // the test.
                                    if (toTargetDist > 2 &&
                                        Physics.Raycast(fromPosition + Vector3.up, toTarget, toTargetDist, Layer.noPathCubeMask | Layer.kinematicCubeMask, QueryTriggerInteraction.Ignore))
                                    {//we need to move closer
                                        withinCloseRange = false;
                                    }
                                }

                                // Players of skill 12 or more face only this AI's own cooldown,
                                // while weaker players also wait on the shared global one.
                                // Out-of-control agents and target types never shoot.
                                if (withinCloseRange &&
                                    Time.time > (speedBasedOnSkill ? nextShotT : Mathf.Max(nextShotT, globalNextShotT)) && !agent.isOutOfControl && this.type != Type.target
                                    )
                                {
                                    // Stun guns fire without starting either cooldown.
                                    if (this.weaponId.id != WeaponFamily.stunGun)
                                    {
                                        if (type == Type.baddieGun)
                                        {
                                            this.nextShotT = Time.time + Config.baddieGunBaddieReloadTime;
                                        } else
                                        {
                                            nextShotT = Time.time + nextShootDuration;
                                        }
                                        // The global gap is 0.25 to 0.5 seconds times rewardSpeed.
                                        globalNextShotT = Time.time + UnityEngine.Random.Range(.5f, 1f) * globalAiShotRate * rewardSpeed;
                                    }
                                    StartCoroutine(ShootAt(bestGo, false));
                                    Gizmo g = GetGizmo();
                                    // On foot or in a grounded gizmo the AI stops chasing after a
                                    // shot; a flying gizmo keeps moving.
                                    if (g.IsNull() || !g.isFlying)
                                    {
                                        weShootingThough = true;
                                        withinCloseRange = false;
                                        //resolves abuse to shoot and get so close thay havent got time to hit you, and exploit aimbot.
                                        agent.speed = math.min(agent.speed, 4);//these seem to ping them away from the player with the damn collision still for some reason
                                    }
                                }
                            }

                            // In range but not firing this frame, the AI creeps in slowly: 2 m/s
                            // on foot or 3.5 in a gizmo.
                            if (withinCloseRange && !weShootingThough)
                            {
                                agent.speed = math.min(agent.speed, (isInGizmo) ? (2.5f*1.4f) : 2);
                            }



                            if (weShootingThough)
                            {
                                ResetIdleTimeout();
                                // Pause runs first, so any path clearing it does on entering the
                                // pause happens before the aim point is set.
                                Pause(math.max(pathPadding, (hadWitness ? 1.5f : .75f) * rewardSpeed));
                                agent.SetTargetNoPath(bestPosition);
                            }
                            else
                            {
                                SetDestination(bestPosition);
                            }

                            break;
                    }
                }

                break;
        }

        float viewTargetPitch = 0;
        if (currentTarget)
        {
            Vector3 diff = currentTarget.transform.position - tr.position;
            // Pitch toward the target is the negated arcsine of height over distance; for example,
            // a target 5 metres up at 10 metres gives about -30 degrees.
            viewTargetPitch = Mathf.Asin(diff.y / (diff.magnitude  + 0.015625f/*div by zero protection*/)) * Mathf.Rad2Deg * -1;
        }
        // Each frame closes a deltaTime fraction of the remaining gap, easing rather than
        // snapping.
        viewPitch += (viewTargetPitch - viewPitch) * Time.deltaTime;
        SetWeaponRotations(viewPitch);

        // Runs once every 64 frames, offset by id so AIs spread this work across different frames.
        if((Time.frameCount + id)%64 == 0)
        {
            if(expiresAt == float.MaxValue)
            {
                var pos = tr.position;
                // Moving more than 1 metre (5 in a gizmo) since the last check counts as active:
                // the idle timer restarts, and a full gizmo meter deploys a gizmo.
                if (pos.DistanceSquared(lastPosition) > (isInGizmo ? 5 * 5 : 1 ))
                {
                    ResetIdleTimeout();
                    lastPosition = pos;

                    if(gizmoMeter == gizmoMeterMax && !isInGizmo && !pendingGizmoDeploy)
                    {
                        DeployGizmo();
                    }
                }
                else if (Time.time > idleTimeout)
                {
                    Vector3 v = GetSpawnPoint(true);
                    rb.position = v;
                    Gizmo g = GetGizmo();
                    if (g)
                    {
                        g.rb.position = v;
                    }
                }
            }
            else if(Time.time >= expiresAt)
            {
                CmdDie(WeaponFamily.none);
                return;
            }
        }

        // Hands authority to the ideal owner from time to time, but not mid-attack, while dead,
        // while held by the local VR player, or with one player; the gizmo follows, so driver and
        // vehicle share an owner.
        if (Time.time > nextTransferownershipTest && state != State.doingAttack 
            && !isDead && !NewtonVR.NVRPlayer.Instance.IsHolding(gameObject)
            && PlayerCharacter.allPlayers.Count > 1)
        {
            nextTransferownershipTest = Time.time + UnityEngine.Random.Range(transferOwnershipDelayMin, transferOwnershipDelayMax);
            var idealOwner = GetIdealOwner();
            if (!idealOwner.RefEquals(PlayerCharacter.localInstance))
            {
                photonView.TransferOwnership(idealOwner.photonView.ownerId);
                Gizmo g = GetGizmo();
                if (g)
                {
                    g.photonView.TransferOwnership(idealOwner.photonView.ownerId);
                }
            }
        }
    }

    internal void SetLastHitBy(int hitByPhotonPlayerId)
    {
        // Only a change of attacker forces the chase to retarget, so repeated hits from one player
        // do not.
        if(lastHitBy != hitByPhotonPlayerId)
        {
            lastHitBy = hitByPhotonPlayerId;
            gotoPlayerNextPathUpdate = 0; // we need to update on  our next pass
        }
    }

    /// <summary>
    /// Returns the nearest enemy in the shared all list within bestDistance, shrinking the radius
    /// as closer ones are found; it returns null when none is in range.
    /// </summary>
    PlayerOrAi AreAnyPlayerOrAisInRange(Vector3 c, float bestDistance)
    {
        PlayerOrAi p = null;
        for(int i=0; i<all.Count; ++i)
        {
            PlayerOrAi pc = all[i];
            if (!Team.IsSameTeam(pc.team, this.team) && pc != this)
            {
                float dist = Vector3.Distance(pc.transform.position, c);
                if (dist < bestDistance)
                {
                    bestDistance = dist;
                    p = pc;
                }
            }
        }
        return p;
    }

    /// <summary>
    /// Nearest pickup by straight distance; with no pickups it returns none, a zero position and a
    /// MaxValue distance.
    /// </summary>
    ClosestType FindClosestAmmo(out float _bestDist, out Vector3 bestPosition, out MonoBehaviour closest)
    {
        Vector3 currentPosition = tr.position;

        ClosestType closestType = ClosestType.none;//none, player, buff, pickup

        closest = null;
        float closestDist = float.MaxValue;
        bestPosition = Vector3.zero;

        for (int i = 0; i < PickupVoxel.all.Count; i++)
        {

            PickupVoxel pv = PickupVoxel.all[i];

            Vector3 otherPosition = pv.transform.position;
            float d = Vector3.Distance(otherPosition, currentPosition);
            if (d < closestDist)
            {
                closestDist = d;
                bestPosition = otherPosition;
                closestType = ClosestType.pickup;
                closest = pv;
            }
        }

        _bestDist = closestDist;
        return closestType;
    }

    /// <summary>
    /// Ranks enemy players by distance divided by a weight, so skilled players and the last
    /// attacker seem closer. AIs of other teams (outside free-for-all) and buffs within 12 metres
    /// then compete by raw distance.
    /// </summary>
    ClosestType FindClosestPlayerCharacterOrBuff(out float _bestDist, out Vector3 bestPosition, out MonoBehaviour closest)
    {
        Vector3 currentPosition = tr.position;

        ClosestType closestType = ClosestType.none;//none, player, buff, pickup

        // Outside time trial or AI modes, a player must score under scanRange (20) to be chosen.
        float closestDist = NetworkManager.isTimeTrialOrAi ? float.MaxValue : scanRange;

        closest = null;
        bestPosition = Vector3.zero;

        for (int i = 0; i < PlayerCharacter.allPlayers.Count; i++)
        {
            PlayerCharacter pc = PlayerCharacter.allPlayers[i];
            if (!pc.isGhost && !Team.IsSameTeam(pc.team, this.team) && !pc.isInvisible)
            {
                Vector3 otherPosition = pc.tr.position;
                // Example: a player 20 metres away with skill 16 who was the last attacker scores
                // 20 / (4 + 32), about 0.56. A skill override adds 128 to every weight.
                float d = Vector3.Distance(otherPosition, currentPosition)* 1/(math.sqrt(pc.GetSkill()) + (((lastHitBy == pc.photonView.ownerId)) ? 32f : meleeSwingAttackTime) + (LoginManager.skillOverride != 0 ? 128 : 0));
                //we pretend daddy players are actually closer, now they are easier to find...
                if (d < closestDist)
                {
                    closestDist = d;
                    bestPosition = otherPosition;
                    closestType = ClosestType.player;
                    closest = pc;
                }
            }
        }

        if (!Team.isFreeForAll)
        {

            for (int i = 0; i < allAis.Count; ++i)
            {
                AiWander ai = allAis[i];
                // AIs are compared by plain team inequality, while players use Team.IsSameTeam.
                if (ai.team != team)
                {
                    Vector3 otherPosition = ai.transform.position;
                    float d = Vector3.Distance(otherPosition, currentPosition);
                    if (d < closestDist)
                    {
                        closestDist = d;
                        bestPosition = otherPosition;
                        closestType = ClosestType.ai;
                        closest = ai;
                    }
                }
            }
        }

        if (!ShouldIIgnoreBuffs())
        {
            // A buff must be closer than both the current best score and 12 metres.
            float buffMaximum = Mathf.Min(closestDist, 12f);
            for (int i = 0; i < Buff.all.Count; i++)
            {
                Buff b = Buff.all[i];
                Vector3 otherPosition = b.transform.position;
                float d = Vector3.Distance(otherPosition, currentPosition);
                if (d < buffMaximum)
                {
                    buffMaximum = d;
                    closestDist = d;
                    bestPosition = otherPosition;
                    closestType = ClosestType.buff;
                    closest = b;
                }
            }
        }
        _bestDist = Vector3.Distance(bestPosition, currentPosition);// we cant use closestdist, becuse probably it closed to biggest player visible, and then got overwritted by smaller player.
        return closestType;
    }

    /// <summary>
    /// Weapon holders fire their weapon at once. Others play a throw animation, wait 0.33 seconds
    /// and lob projectiles, stopping if the target is gone.
    /// </summary>
    IEnumerator ShootAt(GameObject bestGo, bool superProjectile)
    {
        if (!hasWeapon)
        {


            photonView.RPC(nameof(RpcAiSetAnimatorTrigger), RpcTarget.All, false, usesAvatar ? "meleeAttack" : "fire");
        }

        if (hasWeapon)
        {
            DoFire();
        }
        else
        {
            yield return new WaitForSeconds(0.33f);
            if (!bestGo)
            {
                yield break;
            }
            Vector3 go = bestGo.transform.position - tr.position;
            // Aim spread is one eighth of the distance, for example up to ±2 metres at 16 metres;
            // tutorial types double it.
            float devi = go.magnitude * 0.125f;//dist

            Vector3[] targets;
            switch (type)
            {
                case Type.small:
                case Type.target:
                case Type.npc:
                case Type.baddieGun:
                default:
                    go.x += UnityEngine.Random.Range(-devi, devi);
                    go.z += UnityEngine.Random.Range(-devi, devi);
                    targets = new Vector3[1] { go };
                    break;
                case Type.tutorial:
                    go.x += UnityEngine.Random.Range(-devi * 2, devi * 2);
                    go.z += UnityEngine.Random.Range(-devi * 2, devi * 2);
                    targets = new Vector3[1] { go };
                    break;
                case Type.medium:
                case Type.large:
                    go.x += UnityEngine.Random.Range(-1f, 1f);
                    go.z += UnityEngine.Random.Range(-1f, 1f);
                    // Medium and large types throw three balls, the two extra ones turned 20
                    // degrees (scanRange) left and right about the vertical.
                    Quaternion aOff = Quaternion.AngleAxis(scanRange, Vector3.up);
                    targets = new Vector3[3] { go, aOff * go, Quat.Inverse(aOff) * go };
                    //count 3
                    break;
            }


            foreach (Vector3 target in targets)
            {
                float projectileVelocity = superProjectile ? 16 * 2 : 16;
                float projectileDistance = target.magnitude;
                // Speed is 16 (32 for a super projectile) along the offset, plus half the flight
                // time times gravity upward so the arc lands on target. For 16 metres the flight
                // time is 1 s, which adds about 4.9 m/s upward under standard gravity.
                Vector3 projectileVel = target * (projectileVelocity / projectileDistance);
                projectileVel -= (projectileDistance / projectileVelocity) * 0.5f * Physics.gravity;
                // Spawned 1.25 metres out along the throw and one metre up, carrying damagerId and
                // the initial velocity.
                PhotonNetwork.Instantiate(
                    superProjectile ? "BowlingBallBig" : "BowlingBallAI",
                    tr.position + Vector3.up + target.normalized * 1.25f,
                    Quaternion.LookRotation(target),
                    0,
                    new object[] { damagerId, projectileVel, null });
            }
        }
    }

    void CmdDie(WeaponFamily weaponId)
    {
        // Death is broadcast, so every client runs RpcDie with the same attacker and weapon.
        photonView.RPC(nameof(RpcDie), RpcTarget.All, true, lastHitBy, (byte)weaponId);
    }

    [PunRPC]
    void RPCAIWanderSetInvulnerable(float duration)
    {
        // Extends the end time with Max and starts the effect coroutine only when not already
        // invulnerable, so no more than one such coroutine runs at a time.
        bool wasInvulnerable = isInvulnerable;
        invulnerableEndTime = Mathf.Max(invulnerableEndTime, Time.time + duration);
        if (!wasInvulnerable)
        {
            StartCoroutine(InvulnerableOutlineCoroutine());
        }
    }

    [PunRPC]
    void RPCAIWanderClearInvulnerable()
    {
        invulnerableEndTime = 0;
    }

    /// <summary>
    /// Shows the child effect until the end time passes, checked every frame; clearing sets the end
    /// time to 0, which hides the effect on the next frame.
    /// </summary>
    IEnumerator InvulnerableOutlineCoroutine()
    {
        Transform invulnFxTransform = tr.Find("InvulnBuffFX");

        invulnFxTransform.gameObject.SetActive(true);
        while (true)
        {
            if (Time.time >= invulnerableEndTime)
            {
                invulnFxTransform.gameObject.SetActive(false);
                yield break;
            }
            yield return null;
        }
    }





    [PunRPC]
    void RpcBaddieMelee()
    {
        // A winning side deals 0.1875 times the base melee damage; otherwise the multiplier is
        // meleeSwingAttackTime.
        float damage = isWinning ? Config.baddieMeleeDamage * 0.1875f : Config.baddieMeleeDamage * meleeSwingAttackTime;
        if (isNPC)
        {
            //NPC's get slightly better AOE, because there are so few of them and they help round out team strength
            Vector3 p = tr.position;
            // The blast uses half the radius and is centred half the radius ahead and one metre
            // up; for an NPC on foot that is a radius of 3.25 centred 3.25 ahead.
            float r = meleeExplosionRadius;
            Vector3 off = tr.rotation.Z();
            UGen.DoExplosion(p + off * (r * .5f) + Vector3.up, r * .5f, meleeExplosionForce, damage, damagerId, WeaponFamily.terminusGun);
        }
        else
        {
            // Other types blast around themselves at full radius.
            UGen.DoExplosion(tr.position + Vector3.up, meleeExplosionRadius, meleeExplosionForce, damage, damagerId, WeaponFamily.meleeGun);
        }
    }

    /// <summary>
    /// Invoked a few seconds after an avatar death. When the flag below ends true the body respawns
    /// at the team spawn; only the owner can leave it false, which destroys the network object. In
    /// time trial the owner keeps the body when its team has four or fewer members in the all list.
    /// </summary>
    void DelayedDestroyOrRespawn()
    {
        bool destroy = false;
        if (!hasAuthority)
        {
            destroy = true;
        }
        else
        {
            if (ScoreManager.isTimeTrial)
            {
                int players = 0;
                foreach (PlayerOrAi p in all)
                {
                    if (p.team == team)
                    {
                        players++;
                    }
                }
                if (players <= 4)
                {
                    destroy = true;
                }
            }
            if (!destroy)
            {
                PhotonNetwork.Destroy(gameObject);
            }
        }

        if (destroy)
        {
            tr.position = GetTeamSpawnPoint();
            if (isDriving)
            {
                GetGizmo().rb.position = tr.position;
            }
            PrepForRespawn();
        }
    }

    /// <summary>
    /// Counts toward the mini game on the client whose player got the assist or the kill.
    /// </summary>
    protected override void OnDeath(bool isAssist, int hitByPlayerId)
    {
        if(isAssist)
        {
            MiniGameS<BackyardBrawlMiniGame>.instance?.RegisterAssist(BackyardBrawlTarget.Baddie);
        }else if(PlayerCharacter.localInstance && PlayerCharacter.localInstance.playerId == hitByPlayerId)
        {
            MiniGameS<BackyardBrawlMiniGame>.instance?.RegisterKill(BackyardBrawlTarget.Baddie);
        }
    }

    /// <summary>
    /// Runs on every client. It zeroes health, records the death and handles a gizmo, destroying it
    /// if this AI controls it and otherwise leaving the seat. It then plays feedback, reports the
    /// kill and spends a life.
    /// </summary>
    [PunRPC]
    void RpcDie(int _lastHitBy, byte weaponId)
    {
        lastHitBy = _lastHitBy;
        SetHP(0);
        SetAura(0);

        RegisterDeath(_lastHitBy);

        var seat = gizmoSeat;
        if (seat)
        {
            Gizmo gizmo = seat.GetGizmo();

            if (gizmo)
            {
                if(gizmo.controller == this)
                {
                    gizmo.RPCGizmoDie(lastHitBy);
                }
                else
                {
                    SetDrivingLocal(null);
                }
            }
        }

        var localPlayer = PlayerCharacter.localInstance;
        if(GameStateManager.IsPvPOutpost && localPlayer &&  localPlayer.playerId == _lastHitBy)   {
            UGen.GALogEventByOutpostType("BackyardBaddiesKilled", BackyardBrawlUtils.GetBackyardBrawlOutpostType(localPlayer), AnalyticsEventFlags.None);
        }

        if (CameraManager.IsInAudioRange(tr.position, 48))
        {
            MasterAudio.PlaySound3DAtVector3AndForget("BaddieDeath", tr.position, 1f);
        }
        
        // baddieGun kills are not reported to the score manager.
        if(type != Type.baddieGun) ScoreManager.AIDestroyed(_lastHitBy, id, (WeaponFamily)weaponId);
        
        // Within its lifetime the AI spends a life; with maxLives of 1, one death reaches zero.
        if (Time.time < expiresAt)
        {
            if (livesLeft > 0)
            {
                livesLeft -= 1;
            }
            
            if (livesLeft == 0)
            {
                // Avatars play the death animation with movement stopped and a different collider
                // material; non-owners wait half a second longer before DelayedDestroyOrRespawn.
                if (usesAvatar)
                {
                    agent.ClearPath();
                    agent.enabled = false;
                    animator.SetTrigger(animIdDeath);
                    rb.angularVelocity = default;
                    sphereCollider.sharedMaterial = deadMaterial;

                    Invoke(nameof(DelayedDestroyOrRespawn), hasAuthority ? 3 : 3.5f);
                }
                else
                {
                    if (hasAuthority)
                    {
                        // Outside the tutorial intro, medium and large types split into two
                        // smaller creeps. The creeps are stacked 2 metres apart, one generation
                        // further along the name postfix, and keep the parent's lifetime.
                        if (type == Type.large || type == Type.medium)
                        {

                            if (!ScoreManager.isTutorialIntro)
                            {
                                for (int i = 0; i < 2; i++)
                                {
                                    Spawn(this.type == Type.large ? "Creep1" : "Creep0", tr.position + (i * 2f) * Vector3.up,
                                        Quaternion.identity,
                                        team,
                                        nameId,
                                        (byte)(decendant + 1),
                                        spawnedBy,
                                        expiresAt,
                                        1f,
                                        1f);
                                }
                            }
                        }
                        PhotonNetwork.Destroy(gameObject);
                    }
                }
            }
            else
            {
                // With lives left, the owner moves the AI to a spawn point and every client resets
                // it.
                if (hasAuthority)
                {
                    tr.position = GetSpawnPoint(true);
                    MasterAudio.PlaySound3DAtVector3AndForget("BaddieSpawn", tr.position, 1f);
                }
                PrepForRespawn();
            }
        }
        else
        {
            // Past its lifetime the owner removes it for good.
            if (hasAuthority)
            {
                PhotonNetwork.Destroy(gameObject);
            }
        }
    }

    /// <summary>
    /// Zeroes the locomotion parameters on seat changes, since Update skips them while in a gizmo.
    /// </summary>
    internal override void GizmoSeatChanged(GizmoSeat prior)
    {
        if (isInGizmo)
        {
            pendingGizmoDeploy = false;
        }
        
        animator.SetFloat(animIdSpeed, 0);
        animator.SetFloat(animIdMoveX, 0);
        animator.SetFloat(animIdMoveZ, 0);
        nextTransferownershipTest = Time.time + 1; // wait a second. I dont want the drivers transferring it away immediantly,
                                                    //but if the driver stops.... the ownership likely wont recalculate.
    }

    /// <summary>
    /// Restores full health and gravity, then pauses for half a second so the state machine
    /// restarts from paused.
    /// </summary>
    void PrepForSpawn()
    {
        SetHP(maxHp);
        rb.useGravity = true;

        Pause(0.5f);
    }

    /// <summary>
    /// Flags a pending deploy so the periodic check in Update does not request another until
    /// GizmoSeatChanged clears the flag; the slot argument ranges from -1 to -4 by nameId.
    /// </summary>
    void DeployGizmo()
    {
        pendingGizmoDeploy = true;
        SaveLoadManager.DeployGizmo(-1 - (nameId % 4), true, null, this, null, true);
        nextTransferownershipTest = Time.time + 16f;//this spawn pattern give up authority and takes it back to host pretty loudly
    }

    /// <summary>
    /// Restores the collider material changed on death, the large-type speed to speedMin, the lives
    /// and the movement locks, then reloads, stops the body and grants spawn invulnerability.
    /// </summary>
    void PrepForRespawn()
    {
        sphereCollider.sharedMaterial = defaultMaterial;
        if (type == Type.large)
        {
            agent.speed = speedMin;
        }

        if (livesLeft == 0)
        {
            livesLeft = maxLives;
        }

        agent.activeMovementDisabledUntilTime = 0;
        agent.movementDisabledUntilTouchingGround = false;
        agent.enabled = true;

        if (usesAvatar)
        {
            animator.SetTrigger(animIdRespawn);
        }

        WeaponReload(false);
        rb.velocity = Vector3.zero;
        PrepForSpawn();
        RPCAIWanderSetInvulnerable(initialInvulnerabilityDuration);
    }

    //for convenience.
    internal void DisableActiveMovement(float duration)
    {
        if (isInGizmo)
        {
            GetGizmo().DisableTraction(duration);
        }
        else
        {
            agent.DisableActiveMovement(duration);
        }

    }

    /// <summary>
    /// Every client applies damage, but only the owner can kill. Hits are ignored when dead, after
    /// the game ends or while invulnerable, and a shield absorbs one whole hit.
    /// </summary>
    public void TakeDamage(float damage, WeaponId weaponId)
    {
        // The retarget timer resets before the guards, so even an ignored hit makes the chase
        // reconsider.
        gotoPlayerNextPathUpdate = 0;

        if (isDead) { return; }

        if(ScoreManager.hasGameEnded)
        {
            return;
        }

        if (isInvulnerable)
        {
            return;
        }

        if (hasShield)
        {
            if (hasAuthority)
            {
                CmdSetHasShield(false);
                // Breaking the shield grants a short invulnerability of meleeSwingAttackTime
                // seconds.
                photonView.RPC(nameof(RPCAIWanderSetInvulnerable), RpcTarget.All, false, meleeSwingAttackTime);
            }
            return;
        }

        lastDamageTaken = Time.time;
        
        if(Damage.IsPlayer(lastHitBy)) {
            Photon.Realtime.Player player = PhotonNetwork.CurrentRoom.GetPlayer(lastHitBy);
            if (player != null)
            {
                float skill = PhotonProps.GetSkill(player);
                // Hits from skilled players are reduced to damage / sqrt(max(skill, 2) / 2); for
                // example, skill 8 halves the damage, and skill 2 or less leaves it whole.
                damage *= math.rsqrt(math.max(skill, 2) * .5f);
            }
        }

        // A losing side takes 25% less damage.
        if(!isWinning)
        {
            damage *= .75f;
        }

        AddHP(-damage);

        // Large types change speed with the health fraction between speedMax and speedMin;
        // PrepForRespawn puts speedMin back at full health.
        if (type == Type.large)
        {
            float t = hp / maxHp;
            agent.speed = FloatN.Lerp(t, speedMax, speedMin);
        }

        // Hits that round to zero show no number and no damage material.
        if (Mathf.RoundToInt(damage) > 0)
        {
            FloatingText.Create(string.Format("-{0}", Mathf.RoundToInt(damage)),
                Color.red,
                tr.position,
                1f,
                1,
                1.215f);

            if (_damageMaterial)
            {
                TRoutine.Start(this, ShowDamageMaterial(), true);
            }
        }

        if (weaponId.id != WeaponFamily.none)
        {
            MatExplosion.Create(weaponId, tr.position + Vector3.up, Vector3.up, true);
        }
        // Avatars anchor the hit effect to themselves.
        Transform isAnchored = !usesAvatar ? null : tr;
        if (hitEffect)
        {
            MatExplosion.Add(hitEffect, tr.position, Quat.RandomYRotation(), isAnchored);
        }
        if (CameraManager.IsInAudioRange(tr.position, 32))
        {
            MasterAudio.PlaySound3DAtVector3AndForget("avatarHit", tr.position, 1f);
        }

        if (hasAuthority)
        {
            DisableActiveMovement(.5f);
            if (hp <= 0)
            {
                CmdDie((WeaponFamily)weaponId);
            }
        }
        else
        {
            // Non-owners keep health above zero, so the death decision stays with the owner's
            // CmdDie.
            SetHP(Mathf.Max(1/1024f, hp));
        }
    }

    /// <summary>
    /// A new fire starts one burn coroutine and is open-ended when its duration is not positive. A
    /// fire already burning gets the new duration added, or becomes open-ended when the new
    /// duration is negative.
    /// </summary>
    [PunRPC]
    public void SetOnFire(int attackerPlayerId, float damagePerSecond, float effectDuration)
    {
        if (attackerPlayerId != PlayerOrAi.playerIdInvalid)
        {
            lastHitBy = attackerPlayerId;
        }

        if (isOnFire)
        {
            if (effectDuration >= 0)
            {
                onFireEndTime += effectDuration;
            }
            else
            {
                onFireEndTime = -1;
            }
        }
        else
        {
            onFireEndTime = (effectDuration > 0) ? Time.time + effectDuration : -1;
            StartCoroutine(BurnCoroutine(damagePerSecond));
        }
    }

    /// <summary>
    /// Ticks once a second, dealing damagePerSecond each tick. It ends when a positive end time
    /// passes, the AI dies or the game leaves the destruction state, and the effect is toggled by
    /// RPC on all clients.
    /// </summary>
    IEnumerator BurnCoroutine(float damagePerSecond)
    {
        this.photonView.RPC(nameof(ShowOnFireEffect), RpcTarget.All, false, true);

        fireCoroutineRunning = true;
        WaitForSeconds wait = new WaitForSeconds(1);
        while (true)
        {
            yield return wait;
            if ((onFireEndTime > 0 && Time.time >= onFireEndTime) || isDead || !GameStateManager.isStateDestruction)
            {
                onFireEndTime = 0;
                fireCoroutineRunning = false;
                this.photonView.RPC(nameof(ShowOnFireEffect), RpcTarget.All, false, false);
                yield break;
            }

            TakeDamage(damagePerSecond * 1, WeaponFamily.fireGun);
        }
    }

    [PunRPC]
    public void SetNotOnFire(float timeToExtinguish)
    {
        if(isDead)
        {
            return;
        }

        if (!isOnFire)
        {
            return;
        }

        onFireEndTime = Time.time + timeToExtinguish;
    }

    [PunRPC]
    void ShowOnFireEffect(bool onFire)
    {
        Transform onFireFxTransform = tr.Find("OnFireFX");
        onFireFxTransform.gameObject.SetActive(onFire);
    }

    /// <summary>
    /// An out-of-control agent counts as landed on a contact whose normal is within 60 degrees of
    /// straight up.
    /// </summary>
    public void OnCollisionStay(Collision collision)
    {
        if(agent.isOutOfControl && collision.contacts[0].normal.y  > .5f)
        {
            agent.TouchedGround();
        }
    }

    /// <summary>
    /// A destructible voxel hit head-on, with its normal within about 45 degrees of the reverse
    /// facing, starts an attack; any other voxel gets SetFree(false).
    /// </summary>
    public void ProcessCollisionWithVoxel(Collision collision, VoxelData vd)
    {
        Vector3 normal = collision.contacts[0].normal;
        if (!vd.GetMeta().isIndestructible && Vector3.Dot(normal, tr.rotation.Z()) < -.7f)
        {
            SetStateDoingAttack();
        }
        else
        {
            vd.SetFree(false);
        }
    }

    /// <summary>
    /// Handles contacts outside a gizmo. Buffs are collected, players and bots may cause a pause,
    /// and attacker credit is tracked through players, voxels, other AIs and bullets. Damage comes
    /// either from the collision impact or from a bullet RPC.
    /// </summary>
    public void OnCollisionEnter(Collision collision)
    {
        if (isInGizmo)
        {
            return;// we can assume our parent already gave our details	it doesnt know.
        }
        GameObject otherObj = collision.gameObject;
        // While this stays true no damage is applied below; it starts false for an out-of-control
        // agent and is set false for super-mass players, fast bodies and enemy bullets.
        bool couldCollisionDamageUs = !agent.isOutOfControl;
        float dmgMargin = 1;

        if (Layer.IsLayerBuff(otherObj))
        {
            ProcessBuffOrCoinCollision(otherObj);
            return;
        }

        PlayerCharacter p = collision.GetPlayer();
        if (p)
        {
            SetLastHitBy(p.photonView.ownerId);
            if (p.hasSuperMass)
            {
                couldCollisionDamageUs = false;
                // Super-mass players force the damage path with six times the impact margin.
                dmgMargin = 6;
            }
        }

        if (Layer.IsLayerBot(otherObj) || p || Layer.IsLayerWeapon(otherObj))
        {
            // Each contact while walking or chasing has a one-in-eight chance of a half-second
            // pause.
            if (state == State.walking)
            {
                if (UnityEngine.Random.value <= .125f)//wade through multiple impacts for probablistic colideus packet
                {
                    Pause(0.5f);
                }
            }
            else if (state == State.gotoPlayer)
            {
                if (UnityEngine.Random.value <= .125f)//wade through multiple impacts for probablistic colideus packet
                {
                    Pause(0.5f);
                }
            }


        }


        Rigidbody otherRigidbody = collision.rigidbody;
        if (otherRigidbody)
        {
            if (otherRigidbody.velocity.sqrMagnitude > 36 || Layer.IsLayerBullet(otherObj))//6 is a lot, fast moving things take lots of damage, even the giant folks
            {
                couldCollisionDamageUs = false;//recoil from projectile should do damage
            }
        }

        VoxelData vd = otherObj.GetComponent<VoxelData>();
        if (vd)
        {
            // Voxel responses run only on the owner, but attacker credit from the voxel is taken
            // on every client.
            if (hasAuthority)
            {
                ProcessCollisionWithVoxel(collision, vd);
            }
            if (vd.lastHitBy != PlayerOrAi.playerIdInvalid)
            {
                SetLastHitBy(vd.lastHitBy);
            }
        }

        AiWander otherAi = otherObj.GetComponent<AiWander>();
        // Contact with another AI credits that AI's last player attacker if it has one, and
        // otherwise the AI itself.
        if (otherAi)
        {
            if (Damage.IsPlayer(otherAi.lastHitBy))
            {
                SetLastHitBy(otherAi.lastHitBy);
            }
            else
            {
                SetLastHitBy(otherAi.playerId);
            }
        }

        if (!couldCollisionDamageUs)
        {
            Bullet bullet = otherObj.GetComponent<Bullet>();
            WeaponFamily bulletWeaponId = WeaponFamily.none;
            if (bullet)
            {
                bulletWeaponId = bullet.weaponId.id;
                int bulletOwnerId = bullet.GetOwnerId();

                // Friendly bullets outside free-for-all deal nothing; enemy bullets credit their
                // owner.
                if (!Team.isFreeForAll && Team.GetTeamFromId(bulletOwnerId) == team)
                {
                    couldCollisionDamageUs = true;
                }
                else
                {
                    SetLastHitBy(bulletOwnerId);
                    couldCollisionDamageUs = false;
                }
            }
            if (!couldCollisionDamageUs)
            {
                // Impacts from anything but bullets deal collision damage scaled by the margin and
                // by the attacker's BFG multiplier; target types take none.
                if (!bullet && this.type != Type.target)
                {
                    UGen.ApplyCollisionDamage(this, collision, dmgMargin * Damage.GetBfgMultiplier(lastHitBy), 30, bulletWeaponId);
                }

                //this is owned and remote callsable
                if (!isDead && bullet && bullet.hasAuthority && bullet.CheckSetCanDamage(this))
                {
                    // Only the client owning the bullet sends the damage RPC, so the damage is
                    // sent once and every client applies it.
                    float damage = bullet.CalculateDamage();
                    photonView.RPC(nameof(RpcAIBulletDamage), RpcTarget.All, true, damage, bullet.photonView.ViewID);

                    // Bullets with hpSteal return that fraction of the damage to their spawner
                    // over effectDuration.
                    if(bullet.hpSteal > 0)
                    {
                        var spawner = bullet.spawner;
                        if (spawner)
                        {
                            spawner.StartCoroutine(spawner.StealHpCoroutine(damage * bullet.hpSteal, bullet.effectDuration));
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Buff effects apply only on the owner. The speed buff is held as agent.speed 12, which
    /// GetAndRemoveBuffs reads back, and collecting any buff resets the buff-chasing counter.
    /// </summary>
    internal override void ProcessBuffOrCoinCollision(GameObject other)
    {
        if (hasAuthority)
        {
            Buff b = other.GetComponent<Buff>();
            if (b)
            {
                switch (b.type)
                {
                    case DataOld.BuffType.invulnerability:
                        photonView.RPC(nameof(RPCAIWanderSetInvulnerable), RpcTarget.All, false, 10f);
                        break;
                    case DataOld.BuffType.extraLife:
                        SetHP(maxHp);
                        break;
                    case DataOld.BuffType.bfg:
                        photonView.RPC(nameof(RpcAiWanderBFGStarted), RpcTarget.All, false);
                        break;
                    case DataOld.BuffType.shield:
                        CmdSetHasShield(true);
                        break;
                    case DataOld.BuffType.speed:
                        agent.speed = 12f;
                        break;
                    case DataOld.BuffType.reload:
                        // Reload refills every weapon and clears both shot cooldowns, including
                        // the one shared by all AIs.
                        for(int weaponLoop=0; weaponLoop<weaponList.Count; ++weaponLoop)
                        {
                            weaponList[weaponLoop].Reload();
                        }
                        nextShotT = 0;
                        globalNextShotT = 0;
                        break;
                }

                b.CmdCollected();
                buffTargetCounter = 0;
            }
        }
    }

    /// <summary>
    /// Strips every active buff but returns only the last one found, in the order invulnerability,
    /// BFG, speed, shield; it returns invalid when none is active.
    /// </summary>
    public DataOld.BuffType GetAndRemoveBuffs()
    {
        DataOld.BuffType buffType = DataOld.BuffType.invalid;

        if (isInvulnerable)
        {
            buffType = DataOld.BuffType.invulnerability;
            photonView.RPC(nameof(RPCAIWanderClearInvulnerable), RpcTarget.All, false);
        }

        if (hasBfg)
        {
            buffType = DataOld.BuffType.bfg;
            photonView.RPC(nameof(RpcAIClearBFG), RpcTarget.All, false);
        }

        if (agent.speed >= 12f)
        {
            buffType = DataOld.BuffType.speed;
            // Speed drops to 4, not to the agent's base speed.
            agent.speed = 4f;
        }

        if (hasShield)
        {
            buffType = DataOld.BuffType.shield;
            CmdSetHasShield(false);
        }

        return buffType;
    }

    /// <summary>
    /// Removes this AI's buffs and hands one of them to the receiving player through that player's
    /// own RPC.
    /// </summary>
    [PunRPC]
    void RPCAIStealBuffsOnRemote(int reciever)
    {
        DataOld.BuffType buffType = GetAndRemoveBuffs();

        if (buffType == DataOld.BuffType.invalid)
        {
            return;
        }



        PlayerCharacter player = PlayerCharacter.GetPlayerFromPhotonPlayerId(reciever);

        if (player)
        {
            player.photonView.RPC(nameof(PlayerCharacter.RPCAssignBuffGunBuff), RpcTarget.All, false, buffType);
        }
        else
        {
            Debug.LogError("Missing reciever for Buff");
        }
    }

    /// <summary>
    /// Broadcasts the current position, so every client freezes the AI at the same spot.
    /// </summary>
    public void SetStunned(float duration)
    {
        photonView.RPC(nameof(RpcAIFreezeInPlace), RpcTarget.All, false, tr.position, duration);
    }

    /// <summary>
    /// Allows 14 seconds before the idle teleport in Update.
    /// </summary>
    void ResetIdleTimeout()
    {
        idleTimeout = Time.time + idleTimeoutDuration;
    }



    [PunRPC]
    internal void RpcAIMeleeDamageDamage(float damage, int playerViewOwner)
    {
        // Credits the melee attacker before taking damage, so a kill goes to them.
        SetLastHitBy(playerViewOwner);
        TakeDamage(damage, WeaponId.melee);
    }

    /// <summary>
    /// If the bullet's view is already gone the hit is dropped; otherwise its owner, weapon, fire
    /// damage and duration are read on this client.
    /// </summary>
    [PunRPC]
    internal void RpcAIBulletDamage(float damage, int viewId)
    {
        PhotonView photonView = PhotonView.Find(viewId);

        if (photonView == null)
        {
            return;
        }

        Bullet bullet = photonView.GetComponent<Bullet>();

        RPCAITakeDamage(damage, bullet.ownerId,
            bullet.weaponId.data,
            bullet.fireDamagePerSecond,
            bullet.effectDuration);
    }

    [PunRPC]
    internal void RPCAITakeDamage(float damage, int ownerId, int _weaponId, float fireDamagePerSecond, float effectDuration)
    {
        WeaponId wid = (WeaponId)_weaponId;

        SetLastHitBy(ownerId);
        TakeDamage(damage, wid);

        // Fire starts only when its damage per second is positive and the object is active,
        // because it starts a coroutine.
        if (fireDamagePerSecond > 0 && isActiveAndEnabled)
        {
            SetOnFire(ownerId, fireDamagePerSecond, effectDuration);
        }
    }

    /// <summary>
    /// Owner-only physics step. Passengers only turn toward the target, while drivers take
    /// authority over their gizmo if needed before the agent moves the body or the gizmo.
    /// </summary>
    void FixedUpdate()
    {
        if (!hasAuthority) return;

        if (!PathUpdateManager.graphsReady)
        {
            return;
        }

        if (agent.enabled)
        {
            if (isPassenger)
            {
                if (currentTarget && currentTarget.activeInHierarchy)
                {//some targets are instantiated with a callback RPC, so they have to remain active on their local client
                    Vector3 driverTarget = currentTarget.transform.position - tr.position;
                    driverTarget.y = 0;
                    BotAI.RotateTowards(rb, driverTarget);
                }
                return;
            }

            Gizmo gizmo = null;
            if (isDriving)
            {
                gizmo = GetGizmo();
                if (gizmo == null)
                {
                    // A driver whose gizmo no longer exists drops its seat.
                    gizmoSeat = null;
                }
                else if (!gizmo.hasAuthority)
                {
                    TakeControlOfGizmo(gizmo);
                }
            }

            agent.DoFixedUpdate(gizmo, currentTarget);
        }
    }



    /// <summary>
    /// Extends the stun, snaps to the sender's position and starts the freeze coroutine only if not
    /// already stunned. Pausing and disabling movement for the same duration keep both the state
    /// machine and the agent still.
    /// </summary>
    [PunRPC]
    void RpcAIFreezeInPlace(Vector3 position, float duration)
    {
        bool wasStunned = isStunned;
        stunEndTime = Mathf.Max(stunEndTime, Time.time + duration);
        tr.position = position;
        if (!wasStunned)
        {
            StartCoroutine(FreezeInPlaceCoroutine());
        }

        Pause(duration);
        DisableActiveMovement(duration);
    }

    void ShowStunEffect(bool show)
    {
        tr.Find("Animated Mesh/CRR_SKULL/StunFX")?.gameObject.SetActive(show);
        animator.SetBool("stunned", show);
    }

    /// <summary>
    /// Each physics step zeroes the velocities and resets the idle timer, so a long stun does not
    /// trigger the idle teleport.
    /// </summary>
    IEnumerator FreezeInPlaceCoroutine()
    {
        ShowStunEffect(true);
        WaitForFixedUpdate wait = new WaitForFixedUpdate();

        while (true)
        {
            if (Time.time >= stunEndTime)
            {
                ShowStunEffect(false);
                yield break;
            }

            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            ResetIdleTimeout();

            yield return wait;
        }
    }


    /// <summary>
    /// Only the first caller applies the outline, and each SetOutline needs a matching
    /// ClearOutline.
    /// </summary>
    void SetOutline(float thickness, Color color)
    {
        if (outlineCounter == 0)
        {
            UGen.SetOutline(gameObject, thickness, color);
        }
        outlineCounter++;
    }

    void ClearOutline()
    {
        outlineCounter--;
        if (outlineCounter == 0)
        {
            UGen.ClearOutline(gameObject);
        }
    }




    /// <summary>
    /// Picks a random id below PlayerOrAi.playerIdAIStart that no AI on this client uses, then
    /// instantiates over the network with the data in the order OnPhotonInstantiate reads it.
    /// </summary>
    public static GameObject Spawn(string prefabName, Vector3 position, Quaternion q, byte _team, byte _nameId, byte _descendant = 0, int _spawnedBy = -100, float _expiresAt = float.MaxValue, float hpGain = 1, float speedGain = 1)
    {
        int id;
        do
        {
            // Random.Range with int arguments excludes the upper bound, so offsets run from 1 to
            // 268435454.
            id = PlayerOrAi.playerIdAIStart - UnityEngine.Random.Range(1, 268435455);
        }
        while (allAis.Find(ai => ai.id == id));
        return PhotonNetwork.Instantiate(prefabName, position, q, 0, new object[]
        {
                        _team,
                        _nameId,
                        _descendant,
                        _spawnedBy,
                        _expiresAt,
                        hpGain,
                        speedGain,
                        id
        });
    }

    /// <summary>
    /// BFG lasts 30 seconds from the latest pickup; the effect and its watcher start only on the
    /// first.
    /// </summary>
    [PunRPC]
    void RpcAiWanderBFGStarted()
    {
        bool hadBfg = hasBfg;
        bfgEndTime = Time.time + 30f;
        if (!hadBfg)
        {
            tr.Find("BuffSpinner/StrengthBuffFX").gameObject.SetActive(true);
            StartCoroutine(HideBFGWhenDone());
        }
    }

    [PunRPC]
    void RpcAIClearBFG()
    {
        bfgEndTime = 0;
    }

    /// <summary>
    /// Polls every 2 seconds, so the effect can stay up to 2 seconds past the end.
    /// </summary>
    IEnumerator HideBFGWhenDone()
    {
        WaitForSeconds wait = new WaitForSeconds(2f);

        do
        {
            yield return wait;
        }
        while (Time.time <= bfgEndTime);

        tr.Find("BuffSpinner/StrengthBuffFX").gameObject.SetActive(false);
    }

    void CmdSetHasShield(bool _hasShield)
    {
        photonView.RPC(nameof(RpcAiWanderSetHasShield), RpcTarget.All, false, _hasShield);
    }

    [PunRPC]
    void RpcAiWanderSetHasShield(bool _hasShield)
    {
        // Repeats are ignored, so the effect toggles only on real changes.
        if (hasShield == _hasShield)
        {
            return;
        }
        hasShield = _hasShield;
        tr.Find("BuffSpinner/ShieldBuffFX").gameObject.SetActive(hasShield);
    }

    /// <summary>
    /// Mirrors the registrations in OnPhotonInstantiate; NPCs also leave any gizmo seat.
    /// </summary>
    void OnDestroy()
    {
        allAis.Remove(this);
        if (isNPC)
        {
            SetDrivingLocal(null);
            all.Remove(this);
        }
        else if(isTraditionalBaddie)
        {
            ScoreManager.UpdateBaddieCounts();
        }
        Team.TeamChanged();
    }

    /// <summary>
    /// Uses the marker at the team index when one exists, a random marker when teams outnumber
    /// markers, and a random ground point when there are no markers.
    /// </summary>
    internal Vector3 GetTeamSpawnPoint()
    {
        Vector3[] markers = Team.GetMarkers();
        if (markers.Length == 0)
        {
            return GetRandomSpawnPoint();
        }
        else if (markers.Length > team)
        {
            return markers[team];
        }
        return markers.SelectRandom();
    }

    /// <summary>
    /// Respawns prefer baddie spawners and NPCs use their team marker. Others try up to 17 random
    /// markers for a team with no players and fall back to the last one tried.
    /// </summary>
    internal Vector3 GetSpawnPoint(bool isRespawn)
    {
        Vector3[] markers;

        if(isRespawn)
        {
            var baddieSpawns = ScoreManager.GetBaddieSpawners();
            if(baddieSpawns.Length > 0)
            {
                return baddieSpawns.SelectRandom().transform.position;
            }
        }

        markers = Team.GetMarkers();
        if (markers.Length == 0)
        {
            return GetRandomSpawnPoint();
        }
        else if (isNPC && markers.Length > team)
        {
            return markers[team];
        }

        int attempts = 0;
        int teamRandom;
        do
        {
            teamRandom = UnityEngine.Random.Range(0, markers.Length);
            if (!PlayerCharacter.allPlayers.Exists( u => u.team == teamRandom))
            {
                return markers[teamRandom];
            }
        }
        while (++attempts <= 16);
        return markers[teamRandom];
    }
    /// <summary>
    /// A random point within 43.75% of the grid span from the centre, found by sphere-casting down
    /// from three quarters of the grid height onto construction layers; a miss gives a height of 2.
    /// </summary>
    internal static Vector3 GetRandomSpawnPoint()
    {

        float maxX = Grid.gridSpanInMetersX * .4375f;
        float maxZ = Grid.gridSpanInMetersZ * .4375f;
        float maxH = Grid.gridHeightInMeters * .75f;

        Vector3 suggestion = new Vector3(UnityEngine.Random.Range(-maxX, maxX), maxH, UnityEngine.Random.Range(-maxZ, maxZ));
        if (Physics.SphereCast(suggestion, 0.5f, Vector3.down, out RaycastHit info, maxH, Layer.constructionLayersMask))
        {
            suggestion = info.point;
        }
        else
        {
            suggestion.y = 2;
        }
        return suggestion;
    }

    /// <summary>
    /// Portrait and appearance come from presets indexed by nameId, so every client shows the same
    /// ones.
    /// </summary>
    internal override string GetPortraitUrl()
    {
        var appearances = AvatarCustomizationController.presetPortraits;
        return appearances[ nameId % appearances.Length];
    }
    internal override int GetUGID()
    {
        return id;
    }
    internal override byte[] GetAppearance()
    {
        AvatarCustomizationController.TouchPresets();
        var appearances = AvatarCustomizationController.presetsByteData;
        return appearances[nameId % appearances.Length];
    }

    internal override bool isMasterClient => false;
}
