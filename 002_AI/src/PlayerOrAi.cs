/*
 * Holds the state and behaviour shared by human-controlled and AI characters in a networked match:
 * team, hit points, buffs, weapons, jetpack, gizmo seat, hit and death records, and the score and
 * rank derived from them. Instances are kept in the static list all, and player ids fall into
 * separate ranges, zero and up for players and -100 and below for AI, so GetFromPlayerId can
 * resolve an id back to a character. Most state changes are sent as Photon RPCs to all clients,
 * and the matching Rpc methods apply them on every machine, so a weapon, jetpack, heal or seat
 * change is applied the same way on each client. Kills and deaths are appended to hits and deaths
 * with server times, and RegisterDeath, AddHit and the domination helpers read those lists back to
 * award assists, track repeated kills and feed GetScore and Rank. Subclasses supply identity,
 * appearance, death handling and mesh updates through the abstract members.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using u;
using Unity.Mathematics;
using UnityEngine;
using MiniGame;
using PhotonNetwork = Photon.Pun.PhotonNetwork;
using PhotonPlayer = Photon.Realtime.Player;
using MasterAudio = DarkTonic.MasterAudio.MasterAudio;
using PhotonMessageInfo = Photon.Pun.PhotonMessageInfo;
using PunRpcAttribute = Photon.Pun.PunRPC;
using RpcSendTarget = Photon.Pun.RpcTarget;
using PhotonView = Photon.Pun.PhotonView;
using PhotonRpcAttribute = Photon.Pun.PunRPC;
using MatchTeam = Team;

public abstract partial class PlayerOrAi : PhotonMonoBehaviour {
    /// <summary>
    /// Ids from 0 up are human players, matched against their Photon owner id in GetFromPlayerId,
    /// and ids of -100 and below are AI. -1 marks no player, as lastHitBy starts out, and -3 lies
    /// in neither range, so IsPlayerIdPlayer and IsPlayerIdAi both return false for it.
    /// </summary>
    public const int playerIdInvalid = -1, playerIdAI = -100, playerIdLava = -3;
    public const int playerIdAIStart = -100, playerIdPlayerStart = 0;
    /// <summary>
    /// Shared registry scanned by the count properties, RefreshNameplates, CheckAssists,
    /// GetRankFromComparison and IgnoreCollisionsWithOtherGizmos; the two count properties skip
    /// null entries.
    /// </summary>
    public static List<PlayerOrAi> all = new List<PlayerOrAi>();

    /// <summary>
    /// Ids of characters that have repeatedly killed this one (dominatedBy) and that this one has
    /// repeatedly killed (isDominating). They are filled only for the local player, in
    /// RegisterDeath, AddHit and UpgadeHitToKill.
    /// </summary>
    [NonSerialized] public HashSet<int> dominatedBy = new HashSet<int>();
    [NonSerialized] public HashSet<int> isDominating = new HashSet<int>();

    /// <summary>
    /// Every hit this character lands, in order of registration. Code that marks a kill or an
    /// assist edits a local copy of the entry and writes it back by index.
    /// </summary>
    [NonSerialized]
    public List<HitRecord> hits = new List<HitRecord>();
    /// <summary>
    /// One DeathRecord per death, holding the killer id and the server time that GetLastDeathTime
    /// and GetNthToLastDeathTime compare.
    /// </summary>
    [NonSerialized]
    public List<DeathRecord> deaths = new List<DeathRecord>();

    /// <summary>
    /// Per-match counters read by comboCount, GetScore and SortByTimeMax, and written by AddScore
    /// and DoFire.
    /// </summary>
    internal PlayerMatchStats stats = new PlayerMatchStats();

#region struct Statistics

    // keep these for quick reset
    internal WeaponId weaponId = WeaponFamily.none;
    /// <summary>
    /// Weapon instances spawned for the current weaponId: one when carried, or one per gun mount
    /// block when driving a gizmo that has mounts. Index 0 is CurrentWeapon.
    /// </summary>
    internal List<Weapon> weaponList = new List<Weapon>();

    internal Action onInfected;
    /// <summary>
    /// Raised after SetHP and AddHP; SubscribeOnHPChanged keeps a handler from being registered
    /// twice.
    /// </summary>
    protected Action onHPChanged;
    internal static PhysicMaterial deadMaterial;
    internal static PhysicMaterial defaultMaterial;

    /// <summary>
    /// Prefab spawned eight units above the character by DisplayAlert; when it is null,
    /// DisplayAlert does nothing.
    /// </summary>
    [SerializeField] protected GameObject alertEffect;
    /// <summary>
    /// Paired with the mesh's own material by ShowDamageMaterial for half a second.
    /// </summary>
    [SerializeField] protected Material _damageMaterial;

    /// <summary>
    /// Animator parameter hashes computed once, so SetBool and SetTrigger calls avoid string
    /// lookups each time.
    /// </summary>
    protected readonly static int animIdCarryBazooka = Animator.StringToHash("carryBazooka"),
        animIdCarryJetpack = Animator.StringToHash("carryJetpack"),
        animIdDriveGizmo = Animator.StringToHash("driveGizmo"),
        animIdGizmoPassengerStand = Animator.StringToHash("passengerStand"),
        animIdCarryBoomerang = Animator.StringToHash("carryBoomerang");
    internal readonly static int animIdRespawn = Animator.StringToHash("respawn"),
        animIdDeath = Animator.StringToHash("death"),
        animIdSpeed = Animator.StringToHash("Speed"),
        animIdMoveX = Animator.StringToHash("MoveX"),
        animIdMoveZ = Animator.StringToHash("MoveZ"),
        animIdThrowBoomerang = Animator.StringToHash("throwBoomerang");
    /// <summary>
    /// Trigger broadcast through RPCWeaponAnimatorTrigger when the first weapon fires and a
    /// catapult animator is set.
    /// </summary>
    readonly static int animationFireCatapult = Animator.StringToHash("fire");
	/// <summary>
	/// Emote triggers, stored in eventAnimations at the positions named by eventAnimationIdWave and
	/// eventAnimationIdThumbsUp.
	/// </summary>
	public readonly static int
		animIdWave = Animator.StringToHash ("emoteWave"),
		animIdThumbsUp = Animator.StringToHash ("emoteThumbsUp");

    readonly static int animIdCarryFlag = Animator.StringToHash("carryFlag");

    /// <summary>
    /// nameof keeps these RPC name strings in step with the method names if they are renamed, while
    /// letting callers outside the class refer to the protected RPCs.
    /// </summary>
    public const string nameofRpcMakeFloatingText = nameof(RpcMakeFloatingText);
    public const string nameofRpcTeamPointsChanged = nameof(RpcTeamPointsChanged);

    /// <summary>
    /// Identity and appearance come from the subclass; playerId is the value that hits, deaths and
    /// GetFromPlayerId compare against.
    /// </summary>
    public abstract bool isGhost { get; }
    public abstract string GetName();
    internal abstract int playerId { get; }
    internal abstract string GetPortraitUrl();
    internal abstract int GetUGID();
    internal abstract byte[] GetAppearance();
    internal abstract bool isMasterClient { get; }

#endregion Statistics

#region Non-Persistent Variables

    /// <summary>
    /// Team index. uiTeam reports 0 instead in free-for-all, and team colors, aura colors and
    /// IsOnLocalPlayersTeam are all keyed off it.
    /// </summary>
    [NonSerialized]
    public byte team;

    /// <summary>
    /// isInvisible hides a newly equipped weapon from viewers who are not on the local player's
    /// team, in RpcWeaponIdModified.
    /// </summary>
    [NonSerialized]
    public bool hasShield, isInvisible;
    protected const float meleeSwingDurationDefault = 1.2f;
    protected float meleeSwingDuration = meleeSwingDurationDefault;
    /// <summary>
    /// Also passed as the fourth FloatingText.Create argument in RpcMakeFloatingText and
    /// RpcAINextWaveMessage.
    /// </summary>
    protected const float meleeSwingAttackTime = 0.25f;
    protected static readonly Vector3 meleeVelocityChange = new Vector3(0f, 8f, 15f), meleeAngularVelocityChange = new Vector3(-2f, 0f, 0f);
    internal const float smoothingTelePortDistance = 8f;
    internal const float smoothingMaxSpeed = 48f;

    [NonSerialized]
    public byte livesLeft;
    /// <summary>
    /// Raised in RpcTeamPointsChanged for capture the flag and worth 3800 points each in GetScore.
    /// </summary>
    [NonSerialized]
    public byte flagsCollected;
    /// <summary>
    /// Incremented per quirkball goal for human players only.
    /// </summary>
    [NonSerialized]
    public byte quirkballGoalsScored;
    /// <summary>
    /// Kill streak driving the aura, from 0 to 3. AddHit and UpgadeHitToKill add one per kill, and
    /// SetAura caps the value at 3, where the aura material switches on.
    /// </summary>
    protected byte auraCounter = 0;

    internal int lastHitBy = playerIdInvalid;

#endregion

    /// <summary>
    /// Cached in Awake so per-frame code avoids the transform property.
    /// </summary>
    [NonSerialized] public Transform tr;
    [NonSerialized] public Rigidbody rb;

    /// <summary>
    /// Filled in Awake from the Avatar_Mesh/Avatar_Animator children; left null when those children
    /// are missing.
    /// </summary>
    internal Animator animator;
    internal Transform avatarTr;
    internal Collider sphereCollider;
    public HealthbarBillboard healthbar;

    /// <summary>
    /// Current hit points; isDead holds at zero or below. SetHP and AddHP do not clamp, so callers
    /// such as RPCHealHp cap the value at maxHp themselves.
    /// </summary>
    [NonSerialized]
    internal float hp;

    [SerializeField]
    internal float maxHp;

    /// <summary>
    /// Time.time until which hasBfg holds and the damage multiplier is 1.5.
    /// </summary>
    internal float bfgEndTime;
    /// <summary>
    /// Time.time at which hasSpeedBuff turns false; 0 ends the buff at once.
    /// </summary>
    protected float speedBuffEndTime;

    /// <summary>
    /// Target pitch that RemoteUpdateWeaponRotations eases the weapons toward.
    /// </summary>
    [NonSerialized]
    public float viewPitch;
    /// <summary>
    /// Time of the last damage taken; StealHpCoroutine keeps ticking only while this is more than a
    /// second old.
    /// </summary>
    internal float lastDamageTaken;
    /// <summary>
    /// Server time of the previous death, updated in RegisterDeath after CheckAssists, so older
    /// hits stop earning assists.
    /// </summary>
    internal float lastKilledServerTime;
    const int dominationCount = 2;
    /// <summary>
    /// Seconds a human player must wait after AbandonWeapon before ProcessPickupCollision accepts
    /// another pickup.
    /// </summary>
    const float weaponPickupDelay = 2f;

    /// <summary>
    /// Counts entries of all that are PlayerCharacter. AIPlayerCount counts every other non-null
    /// entry, so the two together give the non-null total.
    /// </summary>
    internal static int HumanPlayerCount {
        get {
            var count = 0;
            for ( var i = 0; i < all.Count; i++ ) {
                if ( all[i] != null && all[i] is PlayerCharacter )
                    count++;
            }
            return count;
        }
    }

    internal static int AIPlayerCount {
        get {
            var count = 0;
            for ( var i = 0; i < all.Count; i++ ) {
                if ( all[i] != null && !(all[i] is PlayerCharacter) )
                    count++;
            }
            return count;
        }
    }

    /// <summary>
    /// Free-for-all shows every character on team 0, whatever its stored team.
    /// </summary>
    internal byte uiTeam => Team.isFreeForAll ? (byte)0 : team;

    public bool isDead => hp <= 0f;
    public bool isMaxHP => hp >= maxHp;

    /// <summary>
    /// Caches components and child transforms. Every character other than the local player gets a
    /// healthbar created here and bound to itself, unless one was already assigned in the
    /// inspector.
    /// </summary>
    protected override void Awake () {
        base.Awake();
        sphereCollider = GetComponent<Collider>();
        tr = transform;
        avatarTr = tr.Find("Avatar_Mesh");
        var animatorGo = avatarTr?.Find("Avatar_Animator")?.gameObject;
        animator = animatorGo?.GetComponent<Animator>();
        playerAvatar = GetComponent<PlayerAvatar>();
        if ( healthbar == null && this != PlayerCharacter.localInstance ) {
            healthbar = UIManager.CreateHealthbar(transform);
            healthbar.SetSource(this);
        }
    }

    /// <summary>
    /// Returns "N/A" when the id resolves to no character, for example -1 or -3.
    /// </summary>
    public static string GetNameFromPhotonPlayerId ( int id ) {
        var p = GetFromPlayerId(id);
        if ( p )
            return p.GetName();
        return "N/A";
    }

    /// <summary>
    /// Player ids are matched against the Photon owner id of each PlayerCharacter. AI ids are
    /// searched first among AIManager's agents and then among AiWander instances, so an id present
    /// in both resolves to the agent. Ids between -99 and -1 return null.
    /// </summary>
    internal static PlayerOrAi GetFromPlayerId ( int id, bool mightBeStale = false ) {
        if ( IsPlayerIdPlayer(id) ) {
            for ( var i = 0; i < PlayerCharacter.allPlayers.Count; i++ ) {
                var pc = PlayerCharacter.allPlayers[i];
                if ( pc.photonView.ownerId == id )
                    return pc;
            }
            return null;
        }
        if ( IsPlayerIdAi(id) ) {
            for ( var i = 0; i < AI.Core.AIManager.allAis.Count; i++ ) {
                var agent = AI.Core.AIManager.allAis[i];
                if ( agent.id == id )
                    return agent;
            }
            for ( var i = 0; i < AiWander.allAis.Count; i++ ) {
                var ai = AiWander.allAis[i];
                if ( ai.id == id )
                    return ai;
            }
            return null;
        }
        return null;
    }

    public bool hasBfg => Time.time < bfgEndTime;

    /// <summary>
    /// Returns 1.5 while hasBfg holds, and 1 otherwise.
    /// </summary>
    public float GetBfgDamageMultiplyer ( ) {
        if ( !hasBfg ) {
            return 1;
        }
        return 1.5f;
    }

    /// <summary>
    /// Refreshes each character's healthbar; characters without one are skipped.
    /// </summary>
    public static void RefreshNameplates ( ) {
        foreach ( var p in all ) {
            if ( p.healthbar != null )
                p.healthbar.Refresh();
        }
    }

    public bool hasSpeedBuff => Time.time < speedBuffEndTime;

    protected void EndSpeedBuff ( ) {
        speedBuffEndTime = 0f;
    }

    // Time needs to be relative, since remote epoch time != local epoch time
    protected void SetSpeedBuff (float duration) {
        // The previous state is captured before extending, so the visual coroutine starts only on
        // the change from off to on, and a second pickup only moves the end time.
        var active = hasSpeedBuff;
        // The later end time wins. For example, a buff ending at 20 with Time.time 12 and duration
        // 5 keeps 20, while a duration of 10 moves the end to 22.
        speedBuffEndTime = Mathf.Max(speedBuffEndTime, Time.time + duration);
        if ( !active && hasAuthority && RecordingTools.showPlayerInvulnerability )
            StartCoroutine(ShowSpeedBuffCoroutine());
    }

    /// <summary>
    /// Turns the effect on for all clients, then checks once a second until speedBuffEndTime
    /// passes, and turns it off again. An extension keeps it running because the end time is read
    /// again on each pass, and EndSpeedBuff stops it at the next check.
    /// </summary>
    IEnumerator ShowSpeedBuffCoroutine ( ) {
        photonView.RPC("RPCShowSpeedBuff", RpcSendTarget.All, false, true);
        var wait = UGen.waitFor1Second;
        while ( Time.time < speedBuffEndTime )
            yield return wait;
        photonView.RPC("RPCShowSpeedBuff", RpcSendTarget.All, false, false);
    }

    [PhotonRpcAttribute]
    protected void RPCShowSpeedBuff (bool show) {
        if ( CameraManager.isVROrFirstPerson )
            tr.Find("BuffSpinner/SpeedBuffFX_VR")?.gameObject.SetActive(show);
    }

    /// <summary>
    /// Sets the value without clamping and notifies subscribers.
    /// </summary>
    public void SetHP (float _hp) {
        hp = _hp;
        onHPChanged?.Invoke();
    }

    /// <summary>
    /// Adds without clamping, so a negative amount acts as damage and can take hp below zero.
    /// </summary>
    public void AddHP (float _hp) {
        hp += _hp;
        onHPChanged?.Invoke();
    }

    public void SubscribeOnHPChanged ( Action addedAction ) {
        // Removing first makes this idempotent: subscribing the same delegate twice leaves a
        // single registration.
        onHPChanged -= addedAction;
        onHPChanged += addedAction;
    }

    [PhotonRpcAttribute]
    public void RpcPlaySound ( string sound, Vector3 position ) {
        // Plays a one-shot sound at the given world position on each client that receives the RPC.
        MasterAudio.PlaySound3DAtVector3AndForget(sound, position);
    }

    public bool HasFlag ( ) {
        // The five carry checks all require FlagHandler.instance to exist and to have captured
        // this character. They differ only in which mode flag must also hold, and
        // HasFlagOrQuirkballOrKeepAway accepts any mode.
        return FlagHandler.instance && FlagHandler.instance.capturedMe == this && FlagHandler.isFlag;
    }

    public bool HasQuirkball ( ) {
        return FlagHandler.instance && FlagHandler.instance.capturedMe == this && FlagHandler.isQuirkball;
    }

    public bool HasKeepAway ( ) {
        return FlagHandler.instance && FlagHandler.instance.capturedMe == this && FlagHandler.isKeepAway;
    }

    public bool HasQuirkballOrKeepAway ( ) {
        return FlagHandler.instance && FlagHandler.instance.capturedMe == this && FlagHandler.isQuirkballOrKeepAway;
    }

    public bool HasFlagOrQuirkballOrKeepAway ( ) {
        return FlagHandler.instance && FlagHandler.instance.capturedMe == this;
    }

    [PhotonRpcAttribute]
    protected void RpcMakeFloatingText ( string message, bool isBig, byte _team ) {
        var pos = UGen.GetTextSpawnPoint(this);
        // Don't show these on the other side of the screen, this is just terrible UI
        if ( isBig )
        {
            // In camera space z is depth and x is sideways.
            var localPos = CameraManager.instance.transform.InverseTransformPoint(pos);
            // A sideways offset above 1.5 times the depth is far off-centre or behind the camera.
            // For example, x 4 and z 2 gives 4 > 3, and any negative z always passes, so the text
            // moves to the local player's spawn point instead.
            if ( Mathf.Abs(localPos.x) > localPos.z * 1.5f && PlayerCharacter.localInstance )
                pos = UGen.GetTextSpawnPoint(PlayerCharacter.localInstance);
        }

        // Big popups use scale 1 and small ones 0.75; both are given the same lifetime argument of
        // 3.
        FloatingText.Create(message, Team.GetTeamColor(_team).primary, pos, meleeSwingAttackTime, isBig ? 1f : 0.75f, 3);
        if ( isBig )
            MasterAudio.PlaySoundAndForget("pointScored");
    }
    
    [PhotonRpcAttribute]
    protected void RpcTeamPointsChanged ( Vector3 scoredAt, byte _team ) {
        if ( IsLocalPlayer() )
            ScoreManager.pointsScored++;
        var pc = this as PlayerCharacter;
        // Only human players record captured flags and a hit feed entry; the kill feed entry below
        // covers AI as well.
        if ( pc && ScoreManager.isCaptureTheFlag ) {
            pc.flagsCollected++;
            HitFeed.instance?.RegisterHit(HitType.Capture);
        }

        if ( ScoreManager.isCaptureTheFlagOrAiOrTutorial ) {
            // In these modes, non-player scorers must be AiWander, because the cast reads their
            // id.
            var playerId = pc != null ? pc.playerId : ((AiWander)this).id;
            KillFeed.instance?.RegisterCTFPoint(playerId, team);
        }

        if ( ScoreManager.isDaldatecBall ) {
            if ( pc ) {
                pc.quirkballGoalsScored++;
                HitFeed.instance?.RegisterHit(HitType.Capture);
            }
            // AI quirkball goals are reported under the shared playerIdAI rather than an
            // individual id.
            var playerId = pc != null ? pc.playerId : playerIdAI;
            KillFeed.instance?.RegisterQuirkballGoal(playerId, team);
        }

        Destroy(Instantiate(ScoreManager.instance.daldatecBallScoreEffects, scoredAt, Quaternion.identity), 2);
    }

#region Avatar
    /// <summary>
    /// True once UpdateAvatarParts has stored the atlased material. Until then, infection waits and
    /// aura and team-color updates are skipped.
    /// </summary>
    protected bool atlasingIsComplete => atlasedMeshMaterial != null;
    protected SkinnedMeshRenderer atlasedMesh;
    protected Material atlasedMeshMaterial;
    /// <summary>
    /// Destroys the stored material and nulls it, which also makes atlasingIsComplete false again.
    /// </summary>
    public void ClearAtlasedMeshMaterial ()
    {
        if ( atlasedMeshMaterial != null )
            Destroy(atlasedMeshMaterial);
        atlasedMeshMaterial = null;
    }
    [PunRpcAttribute]
    internal void SetInfectionMaterial ( bool on ) {
        if ( atlasingIsComplete ) {
            atlasedMesh.material = on ? GameStateManager.instance.infectionMaterial : atlasedMeshMaterial;
        } else {
            Debug.LogError("Infected before atlasing?");
            if ( on )
                StartCoroutine(ShowInfectionMaterialWhenReady());
        }
        tr.Find("InfectionFX")?.gameObject.SetActive(on);
    }

    /// <summary>
    /// Polls each frame until atlasing completes, then applies the infection material.
    /// </summary>
    IEnumerator ShowInfectionMaterialWhenReady ( ) {
        while ( !atlasingIsComplete )
            yield return null;
        atlasedMesh.material = GameStateManager.instance.infectionMaterial;
    }

    private static bool IsAuraReached ( byte aura ) {
        // A full aura needs exactly 3 kills; SetAura never stores more than 3.
        return aura == 3;
    }

    /// <summary>
    /// Skipped in the pre-lobby and before atlasing.
    /// </summary>
    public void UpdateAuraMaterial() {
        if ( NetworkManager.isPreLobby )
            return;
        if ( !atlasingIsComplete )
            return;

        // The aura material replaces the atlased one at a full streak or while this character is
        // it in Tag; otherwise the atlased material is restored.
        if ( IsAuraReached(auraCounter) || MiniGame.Tag.IsIt(this) ) {
            var mat = GameStateManager.instance.auraMaterial;
            atlasedMesh.material = mat;
            // Tag always uses aura color row 1, and other modes use the team's color id. Column 0
            // feeds Color and column 1 feeds GlowColor.
            var teamIdx = ScoreManager.isTag ? 1 : Team.GetTeamColorId(team);
            atlasedMesh.material.SetColor(MaterialProp.Color, Team.auraColors[teamIdx, 0].HexToColor());
            atlasedMesh.material.SetColor(MaterialProp.GlowColor, Team.auraColors[teamIdx, 1].HexToColor());
        } else {
            atlasedMesh.material = atlasedMeshMaterial;
        }
    }

    /// <summary>
    /// Ignored in playground and race modes.
    /// </summary>
    protected void SetAura ( byte _auraCount ) {
        if (ScoreManager.isPlayground || ScoreManager.isRace)
            return;
        var wasAura = IsAuraReached(auraCounter);
        // Capped at 3. For example, a counter at 3 plus one kill passes 4, which stays 3, so the
        // sound does not replay and the material is not rebuilt.
        auraCounter = (byte) Mathf.Min(3, _auraCount);
        var isAura = IsAuraReached(auraCounter);
        // Only entering the full aura plays the sound, while crossing 3 in either direction
        // refreshes the material.
        if (!wasAura && isAura)
            MasterAudio.PlaySoundAndForget("lifeBuffPickup");
        if ( wasAura != isAura )
            UpdateAuraMaterial();
        // At most one of the three aura children is active, for counts 1 to 3; none is active at
        // 0.
        aura1?.SetActive(auraCounter == 1);
        aura2?.SetActive(auraCounter == 2);
        aura3?.SetActive(auraCounter == 3);
    }

    internal void IgnoreCollisionsWith ( Collider collider, bool ignore ) {
        // While seated, the character's own sphere collider is disabled by SetDrivingLocal, so the
        // gizmo's colliders are the ones told to ignore.
        if (isInGizmo) {
            GetGizmo().IgnoreCollisionsWith(collider, ignore);
        } else {
            Physics.IgnoreCollision(sphereCollider, collider, ignore);
        }
    }

    /// <summary>
    /// Looked up on every access; missing children yield null, which SetAura's null-conditional
    /// calls skip.
    /// </summary>
    GameObject aura1 => tr.Find("Auras/Aura1")?.gameObject;
    GameObject aura2 => tr.Find("Auras/Aura2")?.gameObject;
    GameObject aura3 => tr.Find("Auras/Aura3")?.gameObject;

    protected void CreateAvatarMesh () {
        // The last SkinnedMeshRenderer found becomes the atlas target. Every renderer, including
        // that one, is disabled here, and UpdateAvatarParts ends by calling UpdateMeshRenderer.
        var allMeshes = GetComponentsInChildren<SkinnedMeshRenderer>();
        atlasedMesh = allMeshes.GetLast();
        foreach ( var mesh in allMeshes )
            mesh.enabled = false;
		StartCoroutine ( UpdateAvatarParts ());
    }

    public PlayerAvatar playerAvatar;
    public bool usesAvatar => UGen.IsNotNull(playerAvatar);

    /// <summary>
    /// The steps run in order: avatar parts first, then the texture atlas, tinted with the team
    /// color when teams show colors or with the outfit's torso color otherwise. The resulting
    /// material is then stored as the one restored after aura, infection and damage swaps.
    /// </summary>
    IEnumerator UpdateAvatarParts () {
        yield return playerAvatar.UpdateAvatar(this);
        var c = Team.WantTeamColors() ? Team.GetTeamColor(team).primary : AvatarOutfitData.GetTorsoTeamColor(playerAvatar.appearance);
        yield return StartCoroutine(GetComponentInChildren<AtlasAvatarTextures>().AtlasSkinMeshTextures(c, playerAvatar));
        atlasedMeshMaterial = atlasedMesh.material;
        UpdateMeshRenderer();
    }

    abstract internal void UpdateMeshRenderer();

    protected void ToggleAvatarVisibility (bool meshesVisible) {
        atlasedMesh.enabled = meshesVisible;
    }

    /// <summary>
    /// Does nothing in modes without team colors. The mesh is tinted only after atlasing, but the
    /// jetpack tint is attempted in either case.
    /// </summary>
    public void SetTeamColor () {
        if ( !Team.WantTeamColors() )
            return;

        var teamColor = Team.GetTeamColor(team).primary;
        if ( atlasingIsComplete )
            atlasedMesh.material.SetColor(MaterialProp.TeamColor, teamColor);
        SetJetpackColor();
    }
#endregion
    /// <summary>
    /// Kills dealt with the melee family.
    /// </summary>
    internal int hammerKills => hits.Count(h => h.wasKill && h.weapon == WeaponFamily.melee);

    /// <summary>
    /// Walks every other character's hits from newest to oldest, looking for the latest hit on this
    /// character. That hit becomes an assist unless it is no newer than this character's previous
    /// death, or, in Backyard Brawl, older than the attacker's own previous death; in either case
    /// the search for that attacker stops. At most one hit per attacker is marked, and the killer
    /// is skipped.
    /// </summary>
    internal bool CheckAssists ( int hitByPhotonPlayerId ) {
        var targetId = playerId;
        var hadAssist = false;
        foreach ( var attacker in all ) {
            // Neither myself nor the player that killed me could have an assist
            if ( attacker == this || attacker.playerId == hitByPhotonPlayerId )
                continue;

            // Decrementing in the condition visits indices from Count - 1 down to 0.
            for ( var j = attacker.hits.Count; --j >= 0; ) {
                var hit = attacker.hits[j];
                if ( hit.targetId != targetId )
                    continue;
                // && binds tighter than ||. For example, with a previous death at 100 and a hit at
                // 95, the hit belongs to an earlier life and the search stops.
                if ( hit.serverTime <= lastKilledServerTime || hit.serverTime < attacker.lastKilledServerTime && ScoreManager.isBackyardBrawl )
                    break;

                hit.wasAssist = true;
                attacker.hits[j] = hit;
                hadAssist = true;

                // only tell the local player they gained an assist if they assisted
                if ( !attacker.IsLocalPlayer() )
                    break;

                // Only the local attacker's machine shows the assist and grants the point; remote
                // attackers still have their hit marked.
                HitFeed.instance?.RegisterHit(HitType.Assist);
                LoginManager.player.AddPoint(ServerPlayer.KillType.assist);
                break;
            }
        }

        return hadAssist;
    }

    internal bool isWinning => MatchTeam.isWinning(team);

    /// <summary>
    /// The order matters: the record is added first, so the domination check counts this death, and
    /// CheckAssists runs before lastKilledServerTime moves forward, since it compares hits against
    /// the previous death.
    /// </summary>
    internal void RegisterDeath ( int hitByPlayerId ) {
        var death = new DeathRecord(hitByPlayerId);
        deaths.Add(death);

        // Only the authority reports the team kill to ScoreManager, so it is not counted again by
        // every client.
        if ( hasAuthority )
            ScoreManager.RegisterKill(team);

        if ( IsLocalPlayer() ) {
            // The killer is added once IsBeingDominatedBySource sees enough deaths to it since
            // this character last killed it.
            if ( !dominatedBy.Contains(hitByPlayerId) && IsBeingDominatedBySource(hitByPlayerId) )
                dominatedBy.Add(hitByPlayerId);
            if ( IsDominatingTarget(hitByPlayerId) )
                isDominating.Remove(hitByPlayerId);
        }

        var hadAssist = CheckAssists(hitByPlayerId);
        lastKilledServerTime = GameStateManager.GetServerTime();
        OnDeath(hadAssist, hitByPlayerId);
    }

    /// <summary>
    /// Subclass hook, called after all death bookkeeping is done.
    /// </summary>
    protected abstract void OnDeath ( bool isAssist, int hitByPlayerId );

    public int killCount => hits.Count(h => h.wasKill);
    public int deathCount => deaths.Count;
    /// <summary>
    /// A hit counts as a kill or an assist from its flags, so one hit can appear in both counts.
    /// </summary>
    public int assistCount => hits.Count(h => h.wasAssist);

    /// <summary>
    /// Sums combos from index 1 up, leaving index 0 out; a null array gives 0.
    /// </summary>
    public int comboCount {
        get {
            var total = 0;
            if (stats.combos != null)
            {
                for (var i = 1; i < stats.combos.Length; ++i)
                    total += stats.combos[i];
            }
            return total;
        }
    }

    /// <summary>
    /// Each mode has its own formula. In Rampage, blocks, energy and kills add up. In Infection, a
    /// larger timeIt lowers the score, for example timeIt 10 gives 230400 - 640 = 229760. In
    /// playground and race, timeIt 12.5 gives 800.
    /// </summary>
    public int GetScore ( ) {
        if (ScoreManager.isRampage)
            return stats.blocksDestroyed + stats.energyCollected + killCount;

        if (ScoreManager.isInfection)
            return 230400 - FloatN.RoundToInt(stats.timeIt * 64f);

        if (ScoreManager.isPlayground || ScoreManager.isRace)
            return FloatN.RoundToInt(stats.timeIt * 64f);

        // In other modes, flags are worth 3800 each, and each hit is worth 600 or 1200 for a kill,
        // 300 for an assist and 50 otherwise. For example, a capture-the-flag match with 1 flag, 2
        // kills, 1 assist and 3 plain hits scores 3800 + 1200 + 300 + 150 = 5450.
        var hitScore = ScoreManager.isCaptureTheFlagOrAiOrTutorial ? 600 : 1200;
        var flagScore = flagsCollected * 3800;
        // A hit flagged as both kill and assist scores only as a kill.
        foreach (var hit in hits)
            flagScore += (hit.wasKill ? hitScore : hit.wasAssist ? 300 : 50);
        return flagScore;
    }
    /// <summary>
    /// Adds to stats.destruction, which GetScore does not read.
    /// </summary>
    public void AddScore ( int delta ) {
        stats.destruction += delta;
    }

    [PunRpcAttribute]
    public void RpcAINextWaveMessage ( string message, int aiWave ) {
        if ( PlayerCharacter.localInstance ) {
            ScoreManager.instance.aiWave = aiWave;
            // Visually display it
            var pos = UGen.GetTextSpawnPoint(PlayerCharacter.localInstance);
            FloatingText.Create( message, Color.green, pos, meleeSwingAttackTime, 1f, 3 );

            MasterAudio.PlaySoundAndForget("pointScored");
        }
    }

    public void CmdFinished ( FinishedSelection finishedSelection ) {
        // Broadcasts the finish choice to all clients, where RpcFinished settles the winning team.
        photonView.RPC("RpcFinished", RpcSendTarget.All, true, finishedSelection);
    }

    [PunRpcAttribute]
    protected void RpcFinished ( FinishedSelection finishedSelection, PhotonMessageInfo msgInfo ) {
        if ( NetworkManager.isPreLobby || !GameStateManager.isStateDestruction )
            return;

        // This character's team is the default and the result for iWon. everyoneWon picks the
        // receiving client's own team, so PlayerCharacter.localInstance must exist there, and both
        // losing choices give no winner.
        byte winningTeam = team;
        switch ( finishedSelection ) {
            case FinishedSelection.everyoneLost:
                winningTeam = ScoreManager.winningTeamNone;
                break;
            case FinishedSelection.everyoneWon:
                winningTeam = PlayerCharacter.localInstance.team;
                break;
            case FinishedSelection.iWon:
                winningTeam = team;
                break;
            case FinishedSelection.iLost:
                winningTeam = ScoreManager.winningTeamNone;
                break;
        }

        ScoreManager.instance.Finished(winningTeam);
    }

    internal Vector3 GetTargetPosition () {
        return Targeting.GetTargetPosition(tr);
    }

    /// <summary>
    /// The string and hash variants both broadcast to all clients, which play the attack sound at
    /// the character and fire the trigger.
    /// </summary>
    public void SetAnimatorTrigger ( string anim ) {
        photonView.RPC("RpcAISetAnimatorTrigger", RpcSendTarget.All, false, anim);
    }

    public void SetAnimatorTrigger ( int animHash ) {
        photonView.RPC("RpcAISetAnimatorTriggerHash", RpcSendTarget.All, false, animHash);
    }

    [PunRpcAttribute]
    protected void RpcAISetAnimatorTrigger ( string anim ) {
        MasterAudio.PlaySound3DAtVector3AndForget("BaddieAttack", tr.position);
        animator.SetTrigger(anim);
    }

    [PunRpcAttribute]
    protected void RpcAISetAnimatorTriggerHash ( int animHash ) {
        MasterAudio.PlaySound3DAtVector3AndForget("BaddieAttack", tr.position);
        animator.SetTrigger(animHash);
    }

    /// <summary>
    /// The last value sent to the animator, so SetBool runs only when the carry state changes.
    /// </summary>
    bool wasCarryingFlag;
    protected void UpdateFlagCarryAnimation() {
    	var order = HasFlagOrQuirkballOrKeepAway();
    	if ( order != wasCarryingFlag ) {
    		wasCarryingFlag = order;
    		animator.SetBool(animIdCarryFlag, order);
    	}
    }

    /// <summary>
    /// Returns false when there is no local player. In free-for-all, only the local player counts
    /// as its own teammate.
    /// </summary>
    public bool IsOnLocalPlayersTeam () {
        var pc = PlayerCharacter.localInstance;
        if ( !pc )
            return false;
        if ( Team.isFreeForAll )
            return pc == this;
        return team == pc.team;
    }

    /// <summary>
    /// Works only on single-material meshes. The pooled list is filled with the shared materials
    /// and returned to the pool before yielding. The mesh then shows its material plus the overlay
    /// for half a second before reverting to the main material alone. A second call during the
    /// flash sees two materials and does nothing, so flashes do not stack.
    /// </summary>
    internal virtual System.Collections.IEnumerator ShowDamageMaterial () {
        var originalMaterials = Pool<List<Material>>.Alloc();
        atlasedMesh.GetSharedMaterials(originalMaterials);
        if (originalMaterials.Count == 1) {
            var mainMat = originalMaterials[0];
            originalMaterials.Free();
            atlasedMesh.SetTwoMaterials(mainMat, _damageMaterial);
            yield return UGen.waitForHalfSecond;
            atlasedMesh.ReplaceMaterialsWith(mainMat);
        } else {
            originalMaterials.Free();
        }
    }

    /// <summary>
    /// Fires every entry in weaponList, which for a gizmo means one shot per mount. Human players
    /// have their fire timers cleared before the loop.
    /// </summary>
    internal void DoFire () {
        var pc = this as PlayerCharacter;
        if ( pc ) {
            pc.betweenFiresTimer = 0;
            pc.fireButtonTimer = 0;
        }
        bool displayedOOAmmo = false;
        var bulletsAlreadyFired = new List<int>();
        for ( var i = 0; i < weaponList.Count; i++ ) {
            var w = weaponList[i];
            // An empty weapon is skipped. For human players, the out-of-ammo sound plays at most
            // once per call, and the fire timers are cleared again.
            if ( w.shotsLeft <= 0 ) {
                if ( pc ) {
                    if ( !displayedOOAmmo ) {
                        displayedOOAmmo = true;
                        MasterAudio.PlaySoundAndForget("OutOfAmmo");
                    }
                    pc.betweenFiresTimer = 0;
                    pc.fireButtonTimer = 0;
                }
                continue;
            }
            // A weapon in cooldown is skipped without spending a shot.
            if ( w.IsInCooldown ())
                continue;

            // Non-player characters start the fire themselves; human players are not started from
            // here.
            if ( !pc )
                w.FireStart();
            // A shot is spent at once, even when the actual fire is delayed.
            if (!Weapon.bottomlessClip)
                --w.shotsLeft;
            if ( w.fireDelay > 0 ) {
                // The scheduled DoDelayedFire fires every weapon in the list, not just this one.
                Invoke("DoDelayedFire", w.fireDelay);
            } else {
                w.Fire(gameObject, hasBfg, bulletsAlreadyFired);
            }
            // Only the first weapon sends the catapult trigger, so a multi-mount gizmo sends it
            // once.
            if ( catapultAnimator != null && i == 0 )
                photonView.RPC("RPCWeaponAnimatorTrigger", RpcSendTarget.All, false, animationFireCatapult);

            ++stats.shotsFired;
        }
    }
    
    //Added for catapult shot spacing
    void DoDelayedFire () {
        // Unlike DoFire, no ammo or cooldown check is made here, because DoFire has already spent
        // the shot. Null entries are skipped, and a local catapult holder hears the draw sound
        // once per list entry.
        var bulletsAlreadyFired = new List<int>();
        for ( var i = 0; i < weaponList.Count; i++ ) {
            var w = weaponList[ i ];
            if ( w )
                w.Fire(gameObject, hasBfg, bulletsAlreadyFired);
            if ( hasCatapult && IsLocalPlayer() ) {
                MasterAudio.PlaySoundAndForget("catapultDraw");
            }
        }
    }

    protected bool IsLocalPlayer () {
        // True only for the PlayerCharacter flagged as the local instance, so AI characters never
        // match.
        return this == PlayerCharacter.localInstance;
    }

    /// <summary>
    /// Stops at the first null weapon. Local players in VR or first person use the VR prefab, and a
    /// flash spawns only while the character is in view, at each weapon's active bullet transform.
    /// </summary>
    internal void PlayerDoMuzzleFlash () {
        for ( int i = 0; i < weaponList.Count; i++ ) {
            var w = weaponList[i];
            if ( !w )
                return;
            GameObject pf = ( IsLocalPlayer() && CameraManager.isVROrFirstPerson ) ? w.muzzleFlashVRPrefab : w.muzzleFlashPrefab;
            if ( pf && CameraManager.IsInView(tr.position) ) {
                var t = w.GetActiveBulletTransform();
                MatExplosion.Add(pf, t.position, t.rotation, null);
            }
        }
    }

    /// <summary>
    /// Set when a catapult is equipped in RpcWeaponIdModified.
    /// </summary>
    internal Animator catapultAnimator;

    [PunRpcAttribute]
    internal void RPCWeaponAnimatorTrigger ( int trigger ) {
        if ( catapultAnimator ) {
            if ( hasCatapult ) {
                if ( !hasAuthority )
                    WeaponSetCatapultAmmo();
                MinigameSensor.lastCatapultShotTime = Time.time;
            }
            catapultAnimator.SetTrigger(trigger);
        }
    }

    /// <summary>
    /// Sets the ammo of every Catapult in the list; other weapon types are untouched.
    /// </summary>
    public void WeaponSetCatapultAmmo ( long ammoId = -1 ) {
        for ( var i = 0; i < weaponList.Count; i++ ) {
            var g = weaponList[i] as Catapult;
            if (g != null)
                g.ammo = VoxelId.Get(ammoId);
        }
    }

    /// <summary>
    /// True when any carried weapon hides its holder.
    /// </summary>
    public bool WeaponHidesPlayer () {
        for ( var i = 0; i < weaponList.Count; i++ )
            if ( weaponList[i].hidePlayer )
                return true;
        return false;
    }

    /// <summary>
    /// A MaterialPropertyBlock per renderer applies the team color without creating material
    /// instances; only renderers whose shared material has a TeamColor property are touched.
    /// </summary>
    public void WeaponSetTeamColor () {
        for ( var i = 0; i < weaponList.Count; i++ ) {
            var renderers = weaponList[i].GetComponentsInChildren<Renderer>();
            foreach ( var r in renderers ) {
                if (r.sharedMaterial.HasProperty(MaterialProp.TeamColor)) {
                    var propBlock = new MaterialPropertyBlock();
                    propBlock.SetColor(MaterialProp.TeamColor, Team.GetTeamColor(team).primary);
                    r.SetPropertyBlock(propBlock);
                }
            }
        }
    }

    /// <summary>
    /// Only ZapGun entries are updated: each line is re-enabled and given the received points and
    /// pitch.
    /// </summary>
    public void WeaponSetZapGunPoints ( Vector3[] points, float pitch, int visualId ) {
        for ( var i = 0; i < weaponList.Count; i++ ) {
            var z = weaponList[i] as ZapGun;
            if (z == null)
                continue;
            z.UpdateLineRenderer(visualId);
            z.line.enabled = true;
            z.line.positionCount = points.Length;
            z.line.SetPositions(points);
            z.SetPitch(pitch);
        }
    }

    /// <summary>
    /// Destroys the weapon objects from last to first, then empties the list; weaponId itself is
    /// left for the caller to reset.
    /// </summary>
    public void ClearWeapons () {
        for ( int i = weaponList.Count; --i >= 0; )
            Destroy(weaponList[i].gameObject);
        weaponList.Clear();
    }

    /// <summary>
    /// Toggles every renderer under every weapon; an empty list returns at once.
    /// </summary>
    public void SetWeaponVisible (bool visible) {
        if (weaponList.Count < 1) {
            return;
        }
        for (var i = 0; i < weaponList.Count; i++) {
            var renderers = weaponList[i].GetComponentsInChildren<Renderer>();
            foreach (var r in renderers) {
                r.enabled = visible;
            }
        }
    }

    /// <summary>
    /// Sends the raw weapon id data and the scene pickup voxel id, 0 when there is none, to
    /// RpcWeaponIdModified.
    /// </summary>
    public void CmdSetWeapon ( WeaponId _weaponId, long sceneWeaponId = 0L, PhotonPlayer target = null ) {
        photonView.RPC(nameof(RpcWeaponIdModified), target, RpcSendTarget.All, false, _weaponId.data, sceneWeaponId);
    }

 
    /// <summary>
    /// Sends the jetpack state and the scene pickup voxel id to RpcSetJetpack.
    /// </summary>
    public void CmdSetJetpack ( bool hsJetpack, long sceneWeaponId = 0L, PhotonPlayer target = null ) {
        photonView.RPC(nameof(RpcSetJetpack), target, RpcSendTarget.All, false, hsJetpack, sceneWeaponId);
    }

    /// <summary>
    /// The scene pickup hidden while this character carries its weapon. The next weapon change
    /// reactivates it, so the pickup reappears on drop or swap.
    /// </summary>
    internal GameObject sceneWeaponPickup;
    [PunRpcAttribute]
    internal void RpcWeaponIdModified ( int __weaponId, long sceneWeaponId ) {
        if ( GameStateManager.isPreviewWeaponless )
            __weaponId = (int)WeaponFamily.none;
        var _weaponId = (WeaponId)__weaponId;
        if ( sceneWeaponPickup ) {
            sceneWeaponPickup.SetActive(true);
            sceneWeaponPickup = null;
        }
        if ( weaponList.Count > 0 )
            ClearWeapons();

        // weaponId stays none until a weapon is actually added below, so an early return leaves
        // the character unarmed.
        weaponId = WeaponFamily.none;
        if ( _weaponId == WeaponFamily.none ) {
            if ( hasAuthority )
                MasterAudio.PlaySoundAndForget("drop");
            UpdateMeshRenderer();
            UpdateAnimationFlags();
            return;
        }
        // An inactive character receives no new weapon objects and stays unarmed.
        if ( !isActiveAndEnabled )
            return;

        if ( hasAuthority )
            MasterAudio.PlaySoundAndForget("pickup");

        // A positive id names the scene voxel the weapon came from; it is hidden and remembered so
        // that a later change restores it.
        if ( sceneWeaponId > 0 ) {
            var vd = DestructionGameStateManager.GetVoxelData(sceneWeaponId);
            if ( vd ) {
                vd.gameObject.SetActive(false);
                sceneWeaponPickup = vd.gameObject;
            }
        }

        var carryTransform = tr;
        var mountCount = 1;
        Gizmo gizmo = null;

        // The jetpack never mounts on a gizmo. Other weapons spawn one instance per gun mount
        // block when driving, for example three weapons for a gizmo with 3 mounts, while a gizmo
        // without mounts falls back to a single carried weapon.
        if ( _weaponId != WeaponFamily.jetpack ) {
            // use mount points if in gizmo
            if ( isDriving ) {
                var g = GetGizmo();
                if ( g.gunMountBlocks.Length > 0 ) {
                    gizmo = g;
                    mountCount = g.gunMountBlocks.Length;
                }
            }
        }

        for ( var mountIdx = 0; mountIdx < mountCount; mountIdx++ ) {

            var assetGo = Instantiate(SaveLoadManager.GetPrefab(_weaponId));
            var w = assetGo.GetComponentInChildren<Weapon>(true);
            w.weaponId = (_weaponId);
            w.owner = this;
            // Mounted hand-held weapons take their scale and handle offset from
            // GadgetMountSettings when present, or a plain 3x scale with the handle left unchanged
            // otherwise.
            if ( Weapon.IsHandHeld(_weaponId.id) ) {
                if ( gizmo ) {
                    var wpn = w as HandHeldWeapon;
                    if (wpn.GadgetMountSettings != null)
                    {
                        wpn.transform.localScale = wpn.GadgetMountSettings.Scale * Vector3.one;
                    }
                    else
                    {
                        wpn.transform.localScale = new Vector3(3, 3, 3);
                    }
                    wpn.UpdateParent(gizmo.gunMountBlocks[mountIdx].transform);
                    var t = wpn.transform.Find("Handle");
                    if (wpn.GadgetMountSettings != null)
                    {
                        t.transform.localPosition = wpn.GadgetMountSettings.PositionOffset;
                        t.transform.localEulerAngles = wpn.GadgetMountSettings.Rotation;
                    }
                    
                } else {
                    assetGo.transform.SetParent(carryTransform, false);
                }
                if ( _weaponId == WeaponFamily.grapplingHook && IsLocalPlayer() ) {
                    UGen.GALogEventByOutpostType("SpeedwayPlunger", OvermapOutpostType.Movement);
                    UGen.GALogEventByOutpostType("FindersPlunger", OvermapOutpostType.Discovery);
                }
            } else {
                // Catapult and artillery2 sit on the character at fixed heights. Any other
                // non-hand-held id logs an error but is still added to weaponList below.
                switch ( _weaponId.id ) {
                    case WeaponFamily.catapult:
                        assetGo.transform.SetParent(carryTransform, false);
                        assetGo.transform.localPosition = new Vector3(0, Grid.voxelOrigin, 0);
                        catapultAnimator = assetGo.GetComponentInChildren<Animator>(true);
                        break;
                    case WeaponFamily.artillery2:
                        assetGo.transform.SetParent(carryTransform, false);
                        assetGo.transform.localPosition = new Vector3(0, 0.5f, 0);
                        break;
                    default:
                        Debug.LogError(string.Format("Invalid weaponID {0}", _weaponId.id));
                        break;
                }
            }
            // Only the weapon on the first mount gets this flag set.
            w.isFirstWeaponInGizmo = ( mountIdx == 0 );
            weaponId = _weaponId;
            weaponList.Add(w);
            // Every collider under the weapon is turned off, inactive ones included, because of
            // the true flag.
            var colliders = assetGo.GetComponentsInChildren<Collider>(true);
            foreach (var col in colliders)
                col.enabled = false;
        }

        // The trajectory preview is built only for the local player, on CurrentWeapon at index 0.
        if ( IsLocalPlayer() && hasWeapon )
            CurrentWeapon.CreateTrajectoryRenderer();

        UpdateMeshRenderer();
        // An authority client in first person hides its own artillery2, and an invisible enemy's
        // weapon is hidden as well.
        if ( hasAuthority && CameraManager.isFirstPerson && _weaponId == WeaponFamily.artillery2 )
            SetWeaponVisible(false);
        else if ( isInvisible && !IsOnLocalPlayersTeam() )
            SetWeaponVisible(false);

        // Artillery2 is tinted with the team color after spawning.
        if ( _weaponId == WeaponFamily.artillery2 )
            WeaponSetTeamColor();

        UpdateAnimationFlags();
    }

    internal Jetpack currentJetpack;
    /// <summary>
    /// Reads currentJetpack only when hasJetpack is set; the two are set and cleared together in
    /// RpcSetJetpack.
    /// </summary>
    public bool isJetpackActive { get { return hasJetpack && currentJetpack.isOn; } }
    internal bool hasJetpack;
    /// <summary>
    /// The scene jetpack pickup hidden while carried, and reactivated on the next RpcSetJetpack
    /// call.
    /// </summary>
    protected GameObject sceneJetpackPickup;
    [PunRpcAttribute]
    internal void RpcSetJetpack ( bool active, long sceneWeaponId ) {
        if ( sceneJetpackPickup ) {
            sceneJetpackPickup.SetActive(true);
            sceneJetpackPickup = null;
        }
        if ( currentJetpack ) {
            Destroy(currentJetpack.gameObject);
            currentJetpack = null;
            hasJetpack = false;
            animator.SetBool(animIdCarryJetpack, false);
        }
        if ( active ) {
            // A new jetpack attaches under the chest offset bone, takes the team color and is
            // hidden for ghosts.
            var jp = Instantiate(SaveLoadManager.GetPrefab(WeaponFamily.jetpack));
            var root = tr.Find("Avatar_Mesh/Avatar_Animator/GR_CHEST/Jetpack_Offset");
            jp.transform.SetParent(root, false);
            var w = jp.GetComponentInChildren<Weapon>(true);
            w.owner = this;
            currentJetpack = (Jetpack)w;
            hasJetpack = true;
            animator.SetBool(animIdCarryJetpack, true);
            SetJetpackColor();
            if ( isGhost )
                HideJetpack();
            if ( hasAuthority )
                MasterAudio.PlaySoundAndForget("pickup");

            if ( sceneWeaponId > 0 ) {
                var vd = DestructionGameStateManager.GetVoxelData(sceneWeaponId);
                if ( vd ) {
                    vd.gameObject.SetActive(false);
                    sceneJetpackPickup = vd.gameObject;
                }
            }
        }
        UpdateAnimationFlags();
    }

    [PunRpcAttribute]
    public void RpcPlayTrackedSound ( string sound, Vector3 position, PhotonMessageInfo info ) {
    }

    [PunRpcAttribute]
    public void RpcStopTrackedSound ( string sound, PhotonMessageInfo info ) {
        // Sounds are tracked by name plus the sending view's id; when the manager returns none,
        // nothing is stopped.
        var viewId       = info.photonView.ViewID;
        var soundToStop  = NetworkedSoundManager.Instance.RemoveSound(sound, viewId);
        if ( soundToStop != null ) {
            soundToStop.Stop();
        }
    }

    /// <summary>
    /// On foot, the boomerang gets its own pose and other hand-held weapons use the bazooka pose.
    /// In a gizmo, drivers get the drive pose, while passengers use the bazooka pose when armed and
    /// the standing pose when unarmed.
    /// </summary>
    internal void UpdateAnimationFlags () {
        if (!isInGizmo) {
            animator.SetBool(animIdCarryBoomerang, weaponId == WeaponFamily.boomerang);
            animator.SetBool(animIdCarryBazooka, hasHandheldWeapon && weaponId != WeaponFamily.boomerang);
            animator.SetBool(animIdDriveGizmo, false);
            animator.SetBool(animIdGizmoPassengerStand, false);
        } else {
            animator.SetBool(animIdCarryBazooka, isPassenger && hasWeapon);
            animator.SetBool(animIdCarryBoomerang, false);
            animator.SetBool(animIdDriveGizmo, isDriving);
            animator.SetBool(animIdGizmoPassengerStand, isPassenger && !hasWeapon);
        }
    }

    public bool hasWeapon => weaponId != WeaponFamily.none;
    public bool hasFFWeapon => hasWeapon && weaponId.tier > 0;
    public bool hasNonFFWeapon => hasWeapon && weaponId.tier < 1;
    internal bool hasHandheldWeapon => Weapon.IsHandHeld(weaponId.id);
    public bool hasBlockGun => weaponId == WeaponFamily.blockGun;
    public bool hasPotatoGun => weaponId == WeaponFamily.potatoGun;
    internal bool hasBazooka => weaponId == WeaponFamily.bazooka;
    public bool hasBuffGun => weaponId == WeaponFamily.buffGun;
    public bool hasCatapult => weaponId == WeaponFamily.catapult;
    public bool hasArtillery2 => weaponId == WeaponFamily.artillery2;
    public bool hasGrapplingHook => weaponId == WeaponFamily.grapplingHook;

    /// <summary>
    /// In a gizmo, the rotation is built by Quat.LookRotationYZ from the gizmo rigidbody's Y axis
    /// and this rigidbody's Z axis; on foot it is this rigidbody's rotation.
    /// </summary>
    internal Quaternion GetEffectiveRotation() {
        var g = GetGizmo();
        return g
            ? (Quaternion)Quat.LookRotationYZ(Quat.Y(g.rb.rotation), Quat.Z(rb.rotation))
            : rb.rotation;
    }

    /// <summary>
    /// All seat properties read the single gizmoSeat field, which is null on foot.
    /// </summary>
    internal bool isInGizmo => gizmoSeat != null;
    internal bool isDriving => gizmoSeat != null && gizmoSeat.isDriverSeat;
    internal bool isPassenger => gizmoSeat != null && !gizmoSeat.isDriverSeat;
    internal bool isGhostOrDead => isDead || isGhost;

    /// <summary>
    /// Indexing throws on an empty list, so callers check hasWeapon first or use CurrentWeaponSafe.
    /// </summary>
    public Weapon CurrentWeapon => weaponList[0];
    //If code is attempting to access the first weapon return null if there is an issue.
    public Weapon CurrentWeaponSafe
    {
        get
        {
            if (weaponList.Count > 0)
            {
                return weaponList[0];
            }

            return null;
        }
    }

    /// <summary>
    /// Null on foot; otherwise the gizmo that owns the seat.
    /// </summary>
    internal Gizmo GetGizmo () {
        return gizmoSeat ? gizmoSeat.GetGizmo() : null;
    }

    /// <summary>
    /// Free-for-all leaves the jetpack untinted; otherwise each mesh renderer gets the team color
    /// through a property block.
    /// </summary>
    protected void SetJetpackColor () {
        if ( Team.isFreeForAll )
            return;
        
        if ( hasJetpack && currentJetpack ) {
            var teamColor = Team.GetTeamColor(team).primary;
            var meshRenderers = currentJetpack.GetComponentsInChildren<MeshRenderer>();
            foreach ( var mr in meshRenderers ) {
                var propBlock = new MaterialPropertyBlock();
                propBlock.SetColor(MaterialProp.TeamColor, teamColor);
                mr.SetPropertyBlock(propBlock);
            }
        }
    }

    /// <summary>
    /// Disables the renderers but keeps the jetpack object and hasJetpack set; the animator drops
    /// the carry pose.
    /// </summary>
    protected void HideJetpack () {
        if ( currentJetpack ) {
            var meshRenderers = currentJetpack.GetComponentsInChildren<Renderer>();
            foreach ( var mr in meshRenderers )
                mr.enabled = false;
        }
        if ( animator )
            animator.SetBool(animIdCarryJetpack, false);
    }

    [PunRpcAttribute]
    public void RPCSetZapGunPoints ( Vector3[] points, float pitch, int visualId ) {
        // Applied only while a ray weapon is equipped, so a late message after a swap is ignored.
        if ( WeaponFamilyHelpers.IsRayWeapon(weaponId.id) )
            WeaponSetZapGunPoints(points, pitch, visualId);
    }

    public void CmdPlaySound ( string sound, Vector3 at ) {
        photonView.RPC("RpcPlaySound", RpcSendTarget.All, false, sound, at);
    }

    /// <summary>
    /// Heals in ticks one second apart, and quits at once when dead or already at full health; a
    /// seated character is checked against the gizmo's health.
    /// </summary>
    public IEnumerator StealHpCoroutine ( float hpStolen, float duration ) {
        if (isDead)
            yield break;
        if (isInGizmo) {
            var g = GetGizmo();
            if (g.hp >= g.maxHp)
                yield break;
        }
        else if (hp >= maxHp)
            yield break;

        MasterAudio.PlaySoundAndForget("HealedLoop");
        // Dividing by at least 1 sets the per-tick amount: 30 hp over 3 seconds gives three ticks
        // of 10, while 30 hp over 0.5 seconds gives a single tick of 30.
        var hpPerTick = hpStolen / Mathf.Max(1, duration);
        // The vampire effect is switched on for all clients before healing and off again after the
        // loop.
        photonView.RPC("RPCSetVampireOn", RpcSendTarget.All, false, true);
        // Each tick stops on full health and counts duration down by one. After the one-second
        // wait, the loop continues only while no damage has arrived in the last second.
        do {
            if (isInGizmo) {
                var g = GetGizmo();
                if (g.hp >= g.maxHp)
                    break;
            }
            else if (hp >= maxHp)
                break;

            photonView.RPC("RPCHealHp", RpcSendTarget.All, false, Mathf.Min(hpPerTick, hpStolen));
            duration--;
            if (duration <= 0)
                break;
            yield return new WaitForSeconds(1f);
        } while (lastDamageTaken < Time.time - 1);

		MasterAudio.StopAllOfSound ( "HealedLoop" );
        photonView.RPC("RPCSetVampireOn", RpcSendTarget.All, false, false);
    }

    [PunRpcAttribute]
    internal void RPCSetVampireOn ( bool on ) {
        tr.Find("VampGainFX")?.gameObject.SetActive(on);
    }

    public void CmdHeal ( float hpHealed ) {
        photonView.RPC("RPCHealHp", RpcSendTarget.All, false, hpHealed);
    }

    /// <summary>
    /// Drivers heal their gizmo, capped at its maxHp, while passengers and characters on foot heal
    /// themselves, capped at maxHp. A driver whose gizmo cannot be found gets no heal.
    /// </summary>
    [PunRpcAttribute]
    internal void RPCHealHp ( float hpStolen ) {
        if ( isDead )
            return;
        if ( isDriving ) {
            var g = GetGizmo();
            if (g != null) {
                g.SetHP(Mathf.Min(g.hp + hpStolen, g.maxHp));
                return;
            }
        }
        else if ( hp < maxHp ) {
            SetHP(Mathf.Min(hp + hpStolen, maxHp));
        }
    }

    public void ProcessPickupCollision( GameObject other ) {
        var pc = this as PlayerCharacter;
        // Human players still inside the post-drop delay ignore all pickups.
        if ( UGen.IsNotNull(pc) && Time.time < pc.nextWeaponPickupTime )
            return;
        // Touching the pickup this character already holds does nothing.
        if (other == sceneWeaponPickup || other == sceneJetpackPickup) {
        }
        else {
            // Characters carrying a flag or ball take nothing, and a second jetpack is refused.
            if ( HasFlagOrQuirkballOrKeepAway() )
                return;
            if ( Weapon.GetId(other.GetVoxelType()) == WeaponFamily.jetpack ) {
                if (hasJetpack)
                {
                    return;
                }
            }
            // we're using all hands, no pickup spamming till we let go
            else if (IsLocalPlayer () && NewtonVR.NVRPlayer.Instance.RightHand.isHoldingAnything)
            {
                return;
            }
            SelectObject(other);
        }
    }

	public virtual void WeaponReload (bool isBuff = false) {
		for (int i = 0; i < weaponList.Count; i++)
			weaponList[i].Reload(isBuff);
	}

	/// <summary>
	/// The default never reports full ammo, so ammo pickups are always accepted unless a subclass
	/// overrides this.
	/// </summary>
	internal virtual bool HasFullAmmo () {
		return false;
	}

    /// <summary>
    /// obj must carry VoxelData. Seated characters take only ammo, and objects outside the pickup
    /// layer are ignored.
    /// </summary>
    public void SelectObject( GameObject obj ) {
        var vd = obj.GetComponent<VoxelData>();
        if ( HasFullAmmo() && vd.voxelType == VoxelType.ammoPickup )
            return;
        if (isInGizmo && vd.voxelType != VoxelType.ammoPickup)
            return;
        if (obj.IsLayerPickup()) {
            if ( NetworkManager.isPreLobby )
                BellaRenAnalytics.SendCohortEvent("ActivityInCommons");
            // Ammo refills every weapon when armed and is consumed even when unarmed; a character
            // with full ammo leaves it in place.
            if ( vd.voxelType == VoxelType.ammoPickup ) {
                if ( hasWeapon ) {
                    WeaponReload(true);
                    // Local sounds
                    if (IsLocalPlayer())
                        MasterAudio.PlaySoundAndForget("AmmoRefillPickup");
                }
                // This will destroy the pickup locally
                vd.Die(WeaponFamily.none, true);
                return;
            } else {
                var pickedUpWeapon = Weapon.GetId(vd.voxelType);
                // A jetpack is broadcast straight to RpcSetJetpack, while other weapons go through
                // CmdSetWeapon with the voxel id. In both cases the local object is hidden
                // immediately.
                if ( pickedUpWeapon == WeaponFamily.jetpack ) {
                    if (GameStateManager.IsCommonsOutpost)
                        UGen.GALogMinigameEvent("MiniJetpackEnterCommons");
                    UGen.GALogEventByOutpostType("FindersJetpack", OvermapOutpostType.Discovery);
                    // Local & remote
                    photonView.RPC("RpcSetJetpack", RpcSendTarget.All, false, true, vd.id);
                }
                else {
                    if ( GameStateManager.IsCommonsOutpost && pickedUpWeapon != weaponId ) {
                        if ( pickedUpWeapon == WeaponFamily.grapplingHook )
                            UGen.GALogMinigameEvent("MiniPlungerEnterCommons");
                        else if ( pickedUpWeapon == WeaponFamily.catapult )
                            UGen.GALogMinigameEvent("MiniCatEnterCommons");
                        else if ( pickedUpWeapon == WeaponFamily.artillery2 )
                            UGen.GALogMinigameEvent("MiniBallEnterCommons");
                    }
                    CmdSetWeapon(pickedUpWeapon, vd.id);
                    var playerControlled = this as PlayerCharacter;
                    if (playerControlled)
                        playerControlled.betweenFiresTimer = 1024f;
                }
                // This will destroy the pickup locally
                obj.SetActive(false);
            }
        }
    }

    [PunRpcAttribute]
    internal void RpcDropJetpack () {
        // Drops the jetpack with no scene pickup id, so no other voxel is hidden.
        RpcSetJetpack(false, 0);
    }

	/// <summary>
	/// Does nothing without a jetpack. In quirkball the jetpack is kept unless the
	/// disableAutoJetpack setting is set or force is true. localOnly applies the drop on this
	/// client only; otherwise it is broadcast.
	/// </summary>
	internal void AbandonJetpack (bool localOnly, bool force = false) {
        if (!hasJetpack)
            return;
        if (ScoreManager.isDaldatecBall && SettingBlockStatic.IsNotSet(SettingBlock.Setting.disableAutoJetpack) && !force)
            return;
        if (GameStateManager.IsCommonsOutpost && IsLocalPlayer() )
            UGen.GALogMinigameEvent("MiniJetpackExitCommons", "MiniJetpackEnterCommons");
        if (localOnly)
        {
            RpcDropJetpack();
        }
        else
        {
            photonView.RPC("RpcDropJetpack", RpcSendTarget.All, false);
        }
    }

    /// <summary>
    /// Only the authority drops a weapon, and only when armed.
    /// </summary>
    internal void AbandonWeapon (bool localOnly) {
        if (!hasAuthority || !hasWeapon)
            return;
		var pc = this as PlayerCharacter;
		if ( pc ) {
			// For example, dropping at Time.time 30 blocks pickups until 32.
			pc.nextWeaponPickupTime = Time.time + weaponPickupDelay;
		    pc.fireButtonTimer = 0;
		}
        if ( IsLocalPlayer() && GameStateManager.IsCommonsOutpost ) {
            if ( weaponId == WeaponFamily.grapplingHook )
                UGen.GALogMinigameEvent("MiniPlungerExitCommons", "MiniPlungerEnterCommons");
            else if ( weaponId == WeaponFamily.catapult )
                UGen.GALogMinigameEvent("MiniCatExitCommons", "MiniCatEnterCommons");
            else if ( weaponId == WeaponFamily.artillery2 )
                UGen.GALogMinigameEvent("MiniBallExitCommons", "MiniBallEnterCommons");
        }
        
        // localOnly applies the change on this client only; otherwise it is broadcast through
        // CmdSetWeapon.
        if (localOnly)
        {
            RpcWeaponIdModified(((WeaponId)WeaponFamily.none).data, 0);
        }
        else
        {
            CmdSetWeapon((WeaponId)((WeaponId)WeaponFamily.none).data);
        }
    }
    
    internal bool IsWeaponStationary ( WeaponFamily _weaponId ) {
        // Catapult and artillery2 count as stationary only on foot; in a gizmo, no weapon does.
        if (isInGizmo)
            return false;
        return _weaponId == WeaponFamily.catapult || _weaponId == WeaponFamily.artillery2;
    }

    /// <summary>
    /// Rank is one plus the number of other characters placed ahead. The comparison returns 1 when
    /// the other character is ahead and -1 when it is behind; other values are ignored.
    /// </summary>
    internal int GetRankFromComparison (System.Comparison<PlayerOrAi> comparison) {
        var rank = 1;
        for (var i = 0; i < all.Count; i++) {
            var p = all[i];
            if ( p != this ) {
                switch ( comparison(this, p) ) {
                case -1:
                    continue;
                case 1:
                    rank++;
                    continue;
                case 0:
                    break;
                default:
                    continue;
                }
                if ( playerId < p.playerId)
                    rank++;
            }
        }
        return rank;
    }

    /// <summary>
    /// Orders larger timeIt first.
    /// </summary>
    int SortByTimeMax (PlayerOrAi a, PlayerOrAi b) { 
        return b.stats.timeIt.CompareTo(a.stats.timeIt);
    }

    /// <summary>
    /// Orders higher GetScore first.
    /// </summary>
    int SortByScore (PlayerOrAi a, PlayerOrAi b) {
        return b.GetScore().CompareTo(a.GetScore());
    }

    /// <summary>
    /// Recomputes every score on each read, one comparison per other character.
    /// </summary>
    internal int Rank => GetRankFromComparison(SortByScore);

    public static bool IsPlayerIdPlayer ( int playerId ) {
        return playerId >= playerIdPlayerStart;
    }
    public bool isPlayer => this is PlayerCharacter;

    public static bool IsPlayerIdAi ( int playerId ) {
        return playerId <= playerIdAIStart;
    }
    public bool isAi => !isPlayer;

    /// <summary>
    /// Records the hit, then on a kill raises the aura streak.
    /// </summary>
    public void AddHit (int targetId, bool wasKill, bool isInGizmo, bool targetIsGizmo, WeaponFamily weapon) {
        var hit = new HitRecord(targetId, wasKill, false, isInGizmo, targetIsGizmo, weapon);
        hits.Add(hit);
        if ( ScoreManager.isRace & isInGizmo )
            UGen.GALogEvent("GizmoHitOthersRace");
 
        if ( wasKill )
            SetAura((byte)(auraCounter + 1));

        // The local killer earns a server point by target kind: player, player in a gizmo, or AI.
        // A new domination is marked the first time IsDominatingTarget holds, and the hit feed
        // flag is false only for the kill that starts it.
        if ( wasKill && IsLocalPlayer() ) {
            LoginManager.player.AddPoint( IsPlayerIdPlayer(targetId) ? (targetIsGizmo ? ServerPlayer.KillType.playerControlledGizmo : ServerPlayer.KillType.player) : ServerPlayer.KillType.AI);
            // IsLocalPlayer matched PlayerCharacter.localInstance, so this is a PlayerCharacter
            // and the cast holds.
            var player = (PlayerCharacter)this;
            var addSuccess = !player.isDominating.Contains(targetId) && player.IsDominatingTarget(targetId);
            if ( addSuccess )
                isDominating.Add(targetId);
            player.AddToHitFeed(targetId, weapon, !addSuccess);
        }
    }

    /// <summary>
    /// Promotes only the newest hit on targetId; if that hit is already a kill, nothing changes and
    /// older hits are not checked. A promotion gets the same streak, point and domination
    /// bookkeeping as a kill passed to AddHit.
    /// </summary>
    public void UpgadeHitToKill (int targetId, bool targetIsGizmo) {
        for (var i = hits.Count; --i >= 0;) {
            var hit = hits[i];
            if ( hit.targetId == targetId ) {
                if ( hit.wasKill )
                    break;
                hit.wasKill = true;
                hits[i] = hit;
                SetAura((byte)(auraCounter + 1));

                if ( IsLocalPlayer() ) {
                    LoginManager.player.AddPoint(IsPlayerIdPlayer(targetId) ? (targetIsGizmo ? ServerPlayer.KillType.playerControlledGizmo : ServerPlayer.KillType.player) : ServerPlayer.KillType.AI);
                    var player = (PlayerCharacter)this;
                    var addSuccess = !player.isDominating.Contains(targetId) && player.IsDominatingTarget(targetId);
                    if ( addSuccess )
                        isDominating.Add(targetId);
                    player.AddToHitFeed(targetId, hit.weapon, !addSuccess);
                }
                break;
            }
        }
    }

    /// <summary>
    /// True when the death to sourceId picked by GetNthToLastDeathTime with n = 2 came after this
    /// character's last kill of that source. For example, deaths at 10, 20 and 30 with a last kill
    /// at 5 give true, and a kill at 15 gives false.
    /// </summary>
    internal bool IsBeingDominatedBySource(int sourceId) {
        var lastKillTime = GetLastKillTime(sourceId);
        var nthDeathTime = 0f;
        if ( GetNthToLastDeathTime(sourceId, 2, out nthDeathTime) && nthDeathTime > lastKillTime )
            return true;
        return false;
    }

    /// <summary>
    /// Returns 0 when the target was never killed, so any qualifying death time beats it.
    /// </summary>
    float GetLastKillTime (int targetId) {
        var lastTime = 0f;
        for ( int i = 0; i < hits.Count; i++ ) {
            if ( hits[i].wasKill && hits[i].targetId == targetId && hits[i].serverTime > lastTime )
                lastTime = hits[i].serverTime;
        }
        return lastTime;
    }

    /// <summary>
    /// Returns false with fewer than n kills. idx is Count - 1 - n, so for n = 2 kills at 10, 20
    /// and 30 give idx 0 and time 10. With exactly two kills, idx -1 is clamped to 0, and the
    /// oldest time is written out but false is returned.
    /// </summary>
    bool GetNthToLastKillTime (int targetId, int n, out float nthTime) {
        var killTimes = new List<float>();
        for ( int i = 0; i < hits.Count; i++ ) {
            if ( hits[i].wasKill && hits[i].targetId == targetId )
                killTimes.Add(hits[i].serverTime);
        }
        if ( killTimes.Count < n ) {
            nthTime = 0f;
            return false;
        }
        var idx = killTimes.Count - 1 - n;
        var isSafeIdx = true;
        if ( idx < 0 || idx > killTimes.Count - 1 ) 
        {
            isSafeIdx = false;
            idx = Mathf.Clamp(idx, 0, killTimes.Count - 1);
        }
        nthTime = killTimes[idx];
        
        return isSafeIdx;
    }

    /// <summary>
    /// Returns 0 when sourceId never killed this character.
    /// </summary>
    float GetLastDeathTime (int sourceId) {
        var lastTime = 0f;
        for ( int i = 0; i < deaths.Count; i++ ) {
            if ( deaths[i].sourceId == sourceId && deaths[i].serverTime > lastTime )
                lastTime = deaths[i].serverTime;
        }
        return lastTime;
    }

    /// <summary>
    /// True when the kill picked by GetNthToLastKillTime with n = 2 came after the target last
    /// killed this character. For example, kills at 10, 20 and 30 with that death at 5 give true.
    /// </summary>
    internal bool IsDominatingTarget (int targetId) {
        var lastDeathTime = GetLastDeathTime(targetId);
        var nthKillTime = 0f;
        if ( GetNthToLastKillTime(targetId, 2, out nthKillTime) && nthKillTime > lastDeathTime )
            return true;
        return false;
    }

    /// <summary>
    /// Uses the same index rule as the kill version, but returns false early only for an empty
    /// list. With n = 2, one or two deaths clamp to index 0 and return false.
    /// </summary>
    bool GetNthToLastDeathTime (int sourceId, int n, out float nth) {
        var deathTimes = new List<float>();
        for ( int i = 0; i < deaths.Count; i++ ) {
            if ( deaths[i].sourceId == sourceId)
                deathTimes.Add(deaths[i].serverTime);
        }
        if ( deathTimes.Count < 1 ) {
            nth = 0f;
            return false;
        }
        var idx = deathTimes.Count - 1 - n;
        var isSafeIdx = true;
        if ( idx < 0 || idx > deathTimes.Count - 1 ) {
            isSafeIdx = false;
            idx = Mathf.Clamp(idx, 0, deathTimes.Count-1);
        }
        nth = deathTimes[idx];

        return isSafeIdx;
    }

    /// <summary>
    /// Subclass hook, run after every seat change with the seat that was left, which is null when
    /// coming from foot.
    /// </summary>
    internal virtual void GizmoSeatChanged ( GizmoSeat prior ) { }
    
    internal GizmoSeat gizmoSeat;
    /// <summary>
    /// Static, but written and read only for the local player, to time the GizmoPlay event.
    /// </summary>
    static float driveStartTime = 0f;

    /// <summary>
    /// On this client only, moves the character from its current seat to _gizmoSeat, or out of any
    /// gizmo when it is null. The same seat returns early.
    /// </summary>
    internal void SetDrivingLocal ( GizmoSeat _gizmoSeat ) {
        if ( UGen.RefEquals(gizmoSeat, _gizmoSeat) )
            return;
        
        var wasDriving = isDriving;
        // True whenever this call takes the character out of a seat, driver seats included.
        var wasPassenger = gizmoSeat != null && _gizmoSeat == null;
        if ( IsLocalPlayer() ) {
            if ( wasPassenger ) {
                // Analytics
                var wasAtCommons = GameStateManager.IsCommonsOutpost | UGen.GetEventTime("GizmoDeployedCommons", true) > 0;
                if ( wasAtCommons )
                    UGen.GALogTimedEvent("GizmoExitCommons","GizmoDeployedCommons");

                wasAtCommons = GameStateManager.IsCommonsOutpost | UGen.GetEventTime("RideCommonsGizmo", true) > 0;
                if ( wasAtCommons )
                    UGen.GALogTimedEvent("ExitCommonsDemoGizmo", "RideCommonsGizmo");
            }
            else if (GameStateManager.IsCommonsOutpost)
                BellaRenAnalytics.SendCohortEvent("GizmoDeployedCommons");
        }

        // Clearing this character from the old gizmo's seats lets UpdateDriverSeat choose again.
        // The sphere collider comes back on, and the avatar's seated rotation is reset.
        var priorSeat = gizmoSeat;
        if (gizmoSeat) {
            var priorGizmo = gizmoSeat.GetGizmo();
            if ( priorGizmo ) {
                priorGizmo.ResetThrottle();
                foreach ( var s in priorGizmo.seats) {
                    if (s.sitter == this)
                        s.sitter = null;
                }
                sphereCollider.enabled = true;
                priorGizmo.UpdateDriverSeat();
                priorGizmo.StopSounds();
            }
            avatarTr.localRotation = Quaternion.identity;
        }

        this.gizmoSeat = _gizmoSeat;
        // Any seat change cancels a pending deploy.
        pendingGizmoDeploy = false;

        if ( gizmoSeat ) {
            var newGizmo = gizmoSeat.GetGizmo();
            if ( newGizmo == null )
                return;

            // A different occupant is evicted first through a recursive call with null, which runs
            // that character's own exit logic.
            if (gizmoSeat.sitter && gizmoSeat.sitter != this)
                gizmoSeat.sitter.SetDrivingLocal(null);

            gizmoSeat.sitter = this;
            newGizmo.UpdateDriverSeat();
            // Gravity and the sphere collider are off while seated; IgnoreCollisionsWith and
            // GetEffectiveRigidbody route to the gizmo instead.
            rb.useGravity = false;
            sphereCollider.enabled = false;

            if (MiniGame.OutpostRace.SessionIsActive)
                IgnoreCollisionsWithOtherGizmos();

            // Taking the driver seat drops the jetpack locally, then re-equips through the loadout
            // tray for the local player or DeployWeapon for AiWander, so RpcWeaponIdModified can
            // use the mounts.
            if ( gizmoSeat.isDriverSeat) {
                AbandonJetpack(true, false);
                // Weapon Mount changes
                if (isActiveAndEnabled) {
                    if (IsLocalPlayer())
                        SingleMonoBehaviourAuto<GadgetLoadoutTray>.instance.EquipCurrentWeapon();
                    else if (this is AiWander ai)
                        ai.DeployWeapon();
                }
                if ( IsLocalPlayer() )
                    Gizmo.localInstance = newGizmo;
            }
            if ( IsLocalPlayer() )
                driveStartTime = Time.time;
        } else {
            // A driver leaving re-equips on foot, the local player only when gadgets are allowed,
            // and gets an upward push of 4 added to its velocity.
            rb.useGravity = true;
            if ( wasPassenger ) {
                if (wasDriving) {
                    if (isActiveAndEnabled) {
                        if (IsLocalPlayer()) {
                            if (GameStateManager.canUseGadgets)
                                SingleMonoBehaviourAuto<GadgetLoadoutTray>.instance.EquipCurrentWeapon();
                        } else if (this is AiWander ai) {
                            ai.DeployWeapon();
                        }
                    }
                    rb.velocity += Vector3.up * 4f;
                }
                // The local player returns to the third-person camera and logs the time since
                // driveStartTime.
                if ( IsLocalPlayer() ) {
                    CameraManager.instance?.SetCameraType(CameraManager.CameraType.thirdPerson);
                    UGen.GALogEvent("GizmoPlay", Time.time - driveStartTime);
                    if ( priorSeat != null ) {
                        var g = priorSeat.GetGizmo();
                        if ( g?.GizmoRecord != null && g.GizmoRecord.IsDemoGizmo && LoginManager.IsD0 )
                            UGen.GALogTutEvent("tut_DemoGizmoExit");
                    }
                }
            }
        }

        // Runs on every seat change, leaving included, once the seat state is settled.
        GizmoSeatChanged(priorSeat);
        UpdateAnimationFlags();
        if ( isActiveAndEnabled )
            GameStateManager.instance?.RefreshHealthbars();
    }

    /// <summary>
    /// Used during outpost race sessions, so this character stops colliding with every character
    /// currently in a gizmo.
    /// </summary>
    internal void IgnoreCollisionsWithOtherGizmos () {
        for ( int i = 0; i < all.Count; i++ ) {
            var p = all[i];
            if (UGen.RefEquals(p, this))
                continue;
            if (p.GetGizmo() == null)
                continue;
            DisableCollisionsBetween(this, p);
        }
    }

    internal virtual void ProcessBuffOrCoinCollision( GameObject other ) { }

    /// <summary>
    /// Picks each side's active collision shape, the sphere collider on foot or the gizmo when
    /// seated, and turns off collisions between them for all four combinations.
    /// </summary>
    static void DisableCollisionsBetween (PlayerOrAi a, PlayerOrAi b) {
        var aIsGizmo = a.isInGizmo;
        var bIsGizmo = b.isInGizmo;
        if (!aIsGizmo) {
            if (bIsGizmo) {
                b.GetGizmo().IgnoreCollisionsWith(a.sphereCollider, true);
            } else {
                Physics.IgnoreCollision(a.sphereCollider, b.sphereCollider);
            }
        } else {
            if (!bIsGizmo) {
                a.GetGizmo().IgnoreCollisionsWith(b.sphereCollider, true);
            } else {
                a.GetGizmo().IgnoreCollisionsWith(b.GetGizmo(), true);
            }
        }
    }

    /// <summary>
    /// The gizmo's PhotonView may not exist yet on this client, so the coroutine polls once per
    /// frame for up to 3840 frames and then gives up silently.
    /// </summary>
    internal System.Collections.IEnumerator SetDrivingWhenGizmoReadyCoroutine ( int gizmoViewId, int seatId ) {
        var waitCounter = 120 * 32;
        PhotonView gizmoView;
        while (true) {
            gizmoView = PhotonView.Find(gizmoViewId);
            if (gizmoView != null && gizmoView.isActiveAndEnabled)
                break;
            if (--waitCounter <= 0)
                yield break;
            yield return null;
        }

        GizmoSeat seat = null;
        var gizmo = gizmoView ? gizmoView.GetComponent<Gizmo>() : null;
        if ( gizmo ) {
            // An unknown seat id, such as -1, falls back to the steering wheel. With no seat at
            // all, the local player still records the gizmo as its local instance but ends up on
            // foot.
            seat = gizmo.GetSeat(seatId);
            if ( seat == null )
                seat = gizmo.GetSteeringWheel();

            if ( seat == null && IsLocalPlayer() )
                Gizmo.localInstance = gizmo;
        }
        SetDrivingLocal(seat);
    }

    [PunRpcAttribute]
    internal void RPCSetDrivingWhenGizmoReady ( int gizmoViewId, int seatId ) {
        // View id 0 means leave the gizmo at once. Any other id resets the gizmo meter and waits
        // for the view.
        if ( gizmoViewId == 0 ) {
            SetDrivingLocal(null);
            return;
        }
        ResetGizmoTimer();
        StartCoroutine(SetDrivingWhenGizmoReadyCoroutine(gizmoViewId, seatId));
    }

    /// <summary>
    /// Ownership moves to this character's owner first, then all clients seat it in seat 0.
    /// </summary>
    internal void TakeControlOfGizmo( Gizmo g ) {
        if ( g.photonView.ownerId != photonView.ownerId )
            g.photonView.TransferOwnership(photonView.ownerId);
        photonView.RPC("RPCSetDrivingWhenGizmoReady", RpcSendTarget.All, true, g.photonView.ViewID, 0);
    }

    /// <summary>
    /// A null seat sends view id 0, so receivers take the character out. The call is skipped when
    /// already in that seat unless it targets a single player, and nothing is sent while
    /// disconnected.
    /// </summary>
    internal void CmdSetDriving( GizmoSeat _steeringWheel, PhotonPlayer limitTo = null ) {
        if (_steeringWheel == gizmoSeat && limitTo == null)
            return;
        var id = 0;
        var seatPos = -1;
        if (_steeringWheel) {
            var gizmo = _steeringWheel.GetGizmo();
            if ( gizmo ) {
                id = gizmo.photonView.ViewID;
                seatPos = gizmo.GetSeatId(_steeringWheel);
            }
        }
        if ( limitTo != null ) {
            if ( PhotonNetwork.IsConnected )
                photonView.RPC("RPCSetDrivingWhenGizmoReady", limitTo, true, id, seatPos);
        }
        else {
            if ( PhotonNetwork.IsConnected )
                photonView.RPC("RPCSetDrivingWhenGizmoReady", RpcSendTarget.All, true, id, seatPos);
        }
    }

    /// <summary>
    /// Cleared by every SetDrivingLocal call.
    /// </summary>
    internal bool pendingGizmoDeploy;

    [PunRpcAttribute]
    internal void RpcSpottedByEnemy(int spotterID)
    {
        // Only the authority client reacts; subclasses decide what being spotted does.
        if (!hasAuthority) return;

        SpottedByEnemy(spotterID);
    }

    protected virtual void SpottedByEnemy(int spotterID) { }

    public virtual void DisplayAlert()
    {
        if (alertEffect == null)
            return;
        // Spawns the alert effect eight units above the character.
        MatExplosion.Add(alertEffect, tr.position + 8 * Vector3.up, Unity.Mathematics.quaternion.identity, null);
    }

    /// <summary>
    /// Rotation saved before TackToBoss parents the character to the boss, and restored by
    /// UntackFromBossPhase1.
    /// </summary>
    Quaternion preTackRotation;
    [PunRpcAttribute]
    internal void TackToBoss( int bossID )
    {
        // Only the authority applies it, and unknown view ids are ignored. Kinematic mode lets the
        // character follow the boss transform without the physics simulation moving it.
        if (!hasAuthority) return;
        var boss = PhotonView.Find(bossID)?.gameObject;
        if (boss == null) return;
        preTackRotation = tr.rotation;
        tr.SetParent(boss.transform);
        rb.isKinematic = true;
        BossHitCameraShake();
    }

    [PunRpcAttribute]
    internal void UntackFromBossPhase1()
    {
        // Restores physics and the saved rotation; the push away comes separately in phase 2.
        if (!hasAuthority) return;
        rb.isKinematic = false;
        tr.SetParent(null);
        tr.rotation = preTackRotation;
    }

    [PunRpcAttribute]
    internal void UntackFromBossPhase2()
    {
        // Impulse backward along the facing at 40 with a fixed upward 15; for example, facing +Z
        // gives (0, 15, -40).
        if (!hasAuthority) return;
        var v = -tr.forward * 40;
        v.y = 15;
        rb.AddForce(v, ForceMode.Impulse);
    }

    [PunRpcAttribute]
    internal void RpcBossSlamDamage( int attackedBy )
    {
        // attackedBy is a PhotonView id, resolved here to the attacker's playerId for damage
        // credit. Only PlayerCharacters take the 50 damage, but every character gets the 4500
        // explosion force from one unit above the attacker, with radius 0 and upward modifier 2.
        if (!hasAuthority) return;
        var player = PhotonView.Find(attackedBy)?.gameObject?.GetComponent<PlayerOrAi>();
        if (player == null)
            return;
        var sourceId = player.playerId;

        if (this is PlayerCharacter)
            (this as PlayerCharacter).TakeDamage(50, sourceId, WeaponFamily.none, !NetworkManager.isPreLobby, Damage.Type.physical);
        var explosionPos = player.transform.position + Vector3.up;
        rb.AddExplosionForce(4500, explosionPos, 0, 2);
        BossHitCameraShake();
    }

    protected virtual void BossHitCameraShake() { }

    internal virtual void OnCollisionWithOneWaySphere () { }

    /// <summary>
    /// The gizmo's rigidbody while seated, otherwise this character's own.
    /// </summary>
    internal Rigidbody GetEffectiveRigidbody () { return isInGizmo ? GetGizmo().rb : rb; }

    /// <summary>
    /// On foot, every weapon gets the pitch directly. In a gizmo, the character's rotation relative
    /// to the gizmo, tilted by pitch, is reduced to x and y angles: x becomes each weapon's pitch,
    /// and y turns the mount parent of any weapon not parented to this character.
    /// </summary>
    public void SetWeaponRotations ( float pitch ) {
        if ( gizmoSeat != null ) {
            var g = GetGizmo();
            if ( g ) {
                var relativeRot = ((quaternion)g.rb.rotation.TDot(rb.rotation))
                  .RotatedLX(pitch * Mathf.Deg2Rad).Z().ToEulerXY();

                for ( var i = 0; i < weaponList.Count; i++ ) {
                    var w = weaponList[i];
                    w.SetPitch(relativeRot.x * Mathf.Rad2Deg);
                    if (w.transform.parent != tr)
                        w.transform.parent.localRotation = Quat.YRotation(relativeRot.y);
                }
            }
        }
        else {
            for ( var i = 0; i < weaponList.Count; i++ )
                weaponList[i].SetPitch(pitch);
        }
    }

    /// <summary>
    /// Skips when there is no first weapon.
    /// </summary>
    public void RemoteUpdateWeaponRotations () {
        if (weaponList.Count == 0 || weaponList[0] == null)
            return;

        // Moves the first weapon's current pitch toward viewPitch by at most 2 * Time.deltaTime
        // per frame, then applies it to all weapons.
        var displayPitch = Mathf.MoveTowards(weaponList[0].transform.localRotation.GetPurePitch(), viewPitch, 2 * Time.deltaTime);
        SetWeaponRotations ( displayPitch );
    }

    float disableFootSpringEndTime, disableFootPullEndTime;
    //call this to stop the foot spring from pulling your feet toward your body when you aren't moving your legs
    public void DisableFootSpring (float duration) {
        disableFootSpringEndTime = Time.time + duration;
    }

    /// <summary>
    /// Overwrites the end rather than extending it, so a shorter later call can cut an earlier
    /// window short.
    /// </summary>
    public void DisableFootPull(float duration) {
        disableFootPullEndTime = Time.time + duration;
    }

    public bool IsFootSpringDisabled() {
        return Time.time < disableFootSpringEndTime;
    }

    public bool IsFootPullDisabled() {
        return Time.time < disableFootPullEndTime;
    }

    #region Event Animations

    const int animationBits = 4;
    /// <summary>
    /// Ids index eventAnimations; 255 means no event animation is pending.
    /// </summary>
    internal const byte eventAnimationIdWave = 0, eventAnimationIdThumbsUp = 1, eventAnimationIdNone = 255;
    internal readonly static int[] eventAnimations = new[]{ animIdWave, animIdThumbsUp };
    protected byte eventAnimationIdPending = eventAnimationIdNone;

    #endregion

    enum EventCode { end, animation, sound, action }

    protected const float gizmoMeterRate = 2f;
    internal const int gizmoMeterMax = 100;
    internal static bool skipGizmoCharge = false;

    /// <summary>
    /// Drivers charge 2 per tick and everyone else 3.
    /// </summary>
    protected int gizmoMeterAmt => isDriving ? 2 : 3;

    protected byte gizmoMeter = 0;
    public byte GizmoMeter => gizmoMeter;

    public void ResetGizmoTimer() {
        SetGizmoMeter(0);
    }

    /// <summary>
    /// The byte cast wraps values above 255, for example 300 becomes 44; AddToGizmoMeter clamps
    /// first.
    /// </summary>
    public void SetGizmoMeter ( int m ) {
        gizmoMeter = (byte)m;
    }

    /// <summary>
    /// Drivers do not charge outside race. skipGizmoCharge fills the meter first, and the clamp
    /// then keeps it at 100. Results stay within 0 to 100, so a meter at 99 plus 3 gives 100.
    /// </summary>
    public void AddToGizmoMeter ( int val ) {
        if (isDriving && !NetworkManager.isRace)
            return;

        if (skipGizmoCharge)
            SetGizmoMeter(gizmoMeterMax);

        gizmoMeter = (byte) math.clamp(gizmoMeter + val, 0, gizmoMeterMax);
    }

	/// <summary>
	/// Ticks at half-second boundaries: the rounded value of time times 2 changes between the
	/// previous frame and now, for example Time.time going from 1.2 to 1.3 moves from 2 to 3. On a
	/// tick during a match or brawl, drivers reset to 0 and others charge while a match is active;
	/// elsewhere the meter is set full.
	/// </summary>
	protected void UpdateGizmoMeter() {
		var playing = BackyardBrawlMiniGame.SessionIsActive || GameStateManager.gameStarted;
		if ( playing ) {
            var t0 = FloatN.RoundToInt(Time.time * 2f);
            var t1 = FloatN.RoundToInt((Time.time - Time.deltaTime) * 2f);
			if ( t0 != t1 ) {
				if ( NetworkManager.isMatch || BackyardBrawlMiniGame.SessionIsActive ) {
					if ( isDriving ) {
						SetGizmoMeter(0);
					} else if ( ScoreManager.IsActiveMatch ) {
						AddToGizmoMeter(gizmoMeterAmt);
					}
				} else {
					SetGizmoMeter(gizmoMeterMax);
				}
			}
		}
	}
}
