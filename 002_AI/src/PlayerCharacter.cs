/*
 * Runs one networked player avatar, from Photon instantiation to destruction. The owning client
 * reads input in Update and keeps the feet on the ground in FixedUpdate. It packs position, flags,
 * pitch and any held block into a bit stream each serialization, and remote copies read that
 * stream to chase the owner's state. Damage, buffs, stun, fire, poison, shield and invulnerability
 * are applied only on the owning client and mirrored to everyone through RPCs. Most timed states
 * are stored as end times compared against Time.time. Match-flow RPCs, ghost and lives handling,
 * gizmo deployment and analytics also go through this object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using Daldatec.DataOld;
using Unity.Mathematics;
using EvviNex;
using EvviNex.TRoutines;
using DarkTonic.MasterAudio;
using NewtonVR;
using UnityStandardAssets.CrossPlatformInput;
using UI.Systems.Social.Profile;
using Sirenix.OdinInspector;
using u;
using MiniGame;

#pragma warning disable CS0618


/// <summary>
/// IPunObservable supplies OnPhotonSerializeView, IPunInstantiateMagicCallback supplies
/// OnPhotonInstantiate, and IHandInteractable supplies CanInteract, Grabbed and Dropped, which let
/// the local player tap other avatars.
/// </summary>
public sealed class PlayerCharacter : PlayerOrAi, IPunObservable, IHandInteractable, IPunInstantiateMagicCallback
{
    /// <summary>
    /// Set in OnPhotonInstantiate on the client that has authority, and cleared in OnDestroy only
    /// while it still points at the destroyed object. Static helpers such as isInVendingAnimation
    /// and GetCurrentWeaponList return false or null when it is null.
    /// </summary>
    public static PlayerCharacter localInstance;

    /// <summary>
    /// These three are written together in OnDestroy, and only when the local instance is destroyed
    /// while Photon is no longer connected. They keep that player's last pose after the object is
    /// gone.
    /// </summary>
    internal static PlayerCharacter cachedPlayer;
    internal static Vector3 cachedLastPosition;
    internal static Quaternion cachedLastRotation;

    [SerializeField] private CameraShakeData _boostCameraShake;
    [SerializeField] private CameraShakeData _meleeCameraShake;
    [SerializeField] private CameraShakeData _bounceCameraShake;
    [SerializeField] private GameObject hitEffectPrefab;
    [SerializeField] private Renderer capsule;

    private const float probeDownThreshForPull = -1.5f;

    /// <summary>
    /// On the owner this is recomputed every Update from the fire input while a weapon is held. On
    /// remote copies it comes from the triggerPressed stream flag. Each change is forwarded to
    /// TriggerChange on every weapon.
    /// </summary>
    internal bool triggerPressed;

    [NonSerialized] public bool hasTeleportedSinceLastSerialized;

    /// <summary>
    /// Recomputed every FixedUpdate from the rigidbody under the feet, and zero when there is none.
    /// Update subtracts it before driving the animator, so standing on a moving platform does not
    /// play a run animation.
    /// </summary>
    private Vector3 groundVelocity;
    private GameObject meleeWeapon;
    /// <summary>
    /// Time the local hammer swing began. The hit test runs meleeSwingAttackTime after this, and
    /// the state returns to ready after meleeSwingDuration.
    /// </summary>
    private float meleeSwingStart;

    /// <summary>
    /// Update sets this to true only when a freezing menu window is open in pre-lobby. In that case
    /// horizontal movement is frozen while vertical movement stays free.
    /// </summary>
    [NonSerialized] public bool inMenus;

    /// <summary>
    /// True everywhere outside pre-lobby. Inside pre-lobby it is true only on outposts the
    /// backyard-brawl helper reports as PvP. RpcPlayerHitByMelee refuses hits when it is false.
    /// </summary>
    public static bool canPVP =>
        !NetworkManager.isPreLobby || BackyardBrawlUtils.IsPvP(NetworkManager.currentOutpostType);

    public Renderer Capsule => capsule;

    /// <summary>
    /// The Photon owner actor number. Hit and kill RPCs pass this same number as their attacker id,
    /// so lookups such as GetPlayerFromPhotonPlayerId match on it.
    /// </summary>
    internal override int playerId => photonView.ownerId;

    #region Boilerplate

    [NonSerialized] public bool inVendingAnimation;

    /// <summary>
    /// Grabbed returns null, so no object is ever held for a player avatar and there is nothing to
    /// release here.
    /// </summary>
    public void Dropped(bool thrown) { }


    /// <summary>
    /// Another avatar can be tapped only in pre-lobby, never your own, and only with no weapon and
    /// nothing already in hand.
    /// </summary>
    public bool CanInteract(bool _hasWeapon, IHandInteractable currentlyHolding) =>
        NetworkManager.isPreLobby && !IsLocalPlayer() && !_hasWeapon && currentlyHolding == null;


    /// <summary>
    /// Grabbing another avatar opens that player's profile instead of picking it up. The null
    /// return means no GameObject is handed back to be held.
    /// </summary>
    public GameObject Grabbed()
    {
        ShowProfile();

        return null;
    }

    #endregion

    internal float nextWeaponPickupTime;

    public static void PlacePlayerAtSpawnPoint(float yOffset = 0f)
    {
        GameStateManager.PlacePlayerNearFlag(yOffset);
    }

    /// <summary>
    /// Reads the skill value from the owner's Photon player properties, so every client sees the
    /// same value for this player.
    /// </summary>
    public float GetSkill() => PhotonProps.GetSkill(photonView.Owner);


    /// <summary>
    /// Written only by RpcSetInQuickMatchQueue, so every client that receives the RPC holds the
    /// same value.
    /// </summary>
    public bool isInQuickPlayQueue { get; private set; }

    /// <summary>
    /// Linear scan over allPlayers that returns the first player whose ugid matches, or null. Each
    /// call reads the Photon property of every player until it finds a match.
    /// </summary>
    public static PlayerCharacter GetByUgid(int ugid)
    {
        var n = allPlayers.Count;
        for (int i = 0; i < n; i++)
        {
            var pc = allPlayers[i];
            if (pc.GetUgid() == ugid)
                return pc;
        }

        return null;
    }

    /// <summary>
    /// Returns null when there is no local player, because of the null-conditional access.
    /// Otherwise it returns the ugid formatted as a decimal string.
    /// </summary>
    public static string GetLocalInstanceUgidString() => localInstance?.GetUgid().ToString();

    /// <summary>
    /// Every tenth coin collected in an active, non-rampage match sends a random buff to each
    /// teammate. The check is energyCollected modulo this value, so the 10th, 20th and 30th coins
    /// all trigger it.
    /// </summary>
    public const int teamBuffTriggerQuantity = 10;

    /// <summary>
    /// The early return avoids sending an RPC when nothing changed. The RPC goes to All, including
    /// this client, so the shield effect is toggled the same way everywhere.
    /// </summary>
    private void SetHasShield(bool _hasShield)
    {
        if (hasShield == _hasShield)
            return;

        hasShield = _hasShield;
        photonView.RPC(nameof(RpcShowPlayerShield), RpcTarget.All, false, _hasShield);
    }

    /// <summary>
    /// Clears both directions of the domination bookkeeping. GameStateChangedNotify calls it when a
    /// destruction round ends.
    /// </summary>
    private void ClearDominations()
    {
        isDominating.Clear();
        dominatedBy.Clear();
    }

    #region Placement

    /// <summary>
    /// Moves the local player to a fixed pose at (5, 1, 5) with a yaw of 225°. Position and
    /// rotation are written to localInstance, while viewPitch is written to the instance this
    /// method is called on.
    /// </summary>
    internal void PlaceForGizmoLevel()
    {
        localInstance.transform.position = new(5f, 1f, 5f);
        localInstance.transform.rotation = Quaternion.Euler(0, 225f, 0);
        viewPitch = 20f;
    }

    #endregion

    [PunRPC]
    public void RpcSetInQuickMatchQueue(bool inQueue)
    {
        isInQuickPlayQueue = inQueue;
        // UpdatePlayerText only refreshes the health bar, so the queue state presumably appears
        // there.
        UpdatePlayerText();
    }

    [PunRPC]
    void RpcOpenMatchStart() =>
        SingleMonoBehaviour<GameStateManager>.instance.StartMatchIntroScreen();

    /// <summary>
    /// Closes whichever pregame window applies. If the playground start flow is open it is popped;
    /// otherwise the multiplayer pregame window is popped without checking whether it is open.
    /// </summary>
    [PunRPC]

    void RpcCloseMatchStart()
    {
        if (SingleWindow<PlaygroundFlowStart>.instance.IsOpen)
            SingleWindow<PlaygroundFlowStart>.instance.Pop();
        else
            SingleWindow<PregameMultiplayer>.instance.Pop();
    }

    /// <summary>
    /// Targets All, so the caller opens its own intro screen through the same RPC path as everyone
    /// else.
    /// </summary>
    public void OpenMatchStart() =>
        photonView.RPC(nameof(RpcOpenMatchStart), RpcTarget.All, true);

    public void CloseMatchStart() =>
        photonView.RPC(nameof(RpcCloseMatchStart), RpcTarget.All, true);

    /// <summary>
    /// Every client, including the caller, runs ExitToPreLobby.
    /// </summary>
    public void ReloadPrelobbyForAll() =>
        photonView.RPC(nameof(RPC_ReloadPrelobby), RpcTarget.All, true);

    [PunRPC]
    void RPC_ReloadPrelobby() => SingleMonoBehaviour<GameStateManager>.instance.ExitToPreLobby();

    /// <summary>
    /// One flag per player. It is set locally and mirrored to other clients by RpcPlayerReady.
    /// </summary>
    [NonSerialized] public bool isReadyToBeginMatch;

    /// <summary>
    /// The RPC arrives on the sender's PhotonView but carries an actor number, so the receiver
    /// looks the player up by id. If no player matches, the flag is skipped but the open pregame
    /// window still rechecks readiness.
    /// </summary>
    [PunRPC]
    void RpcPlayerReady(int playerID, bool isReady)
    {
        var match = GetPlayerFromPhotonPlayerId(playerID);
        if (match != null)
            match.isReadyToBeginMatch = isReady;

        if (SingleWindow<PregameMultiplayer>.instance && SingleWindow<PregameMultiplayer>.instance.IsOpen)
            SingleWindow<PregameMultiplayer>.instance.CheckReady();
        else if (SingleWindow<PlaygroundFlowStart>.instance && SingleWindow<PlaygroundFlowStart>.instance.IsOpen)
            SingleWindow<PlaygroundFlowStart>.instance.CheckReady();
    }

    /// <summary>
    /// The id sent is the local client's actor number, not this view's owner. On every receiver the
    /// flag therefore lands on the local sender's avatar.
    /// </summary>
    public void SetIsReadyToBeginMatch(bool isReady)
    {
        isReadyToBeginMatch = isReady;
        photonView.RPC(nameof(RpcPlayerReady), RpcTarget.All, true, PhotonNetwork.LocalPlayer.ActorNumber,
            isReadyToBeginMatch);
    }

    /// <summary>
    /// Converts remaining seconds into each receiver's own clock, which avoids comparing clocks
    /// across clients. For example, timeLeft 10 received at Time.time 100 gives endTime 110.
    /// </summary>
    [PunRPC]
    void RpcUpdateTimeLeftForIntro(float timeLeft)
    {
        if (SingleWindow<PregameMultiplayer>.instance && SingleWindow<PregameMultiplayer>.instance.IsOpen)
            SingleWindow<PregameMultiplayer>.instance.endTime = Time.time + timeLeft;
        else if (SingleWindow<PlaygroundFlowStart>.instance && SingleWindow<PlaygroundFlowStart>.instance.IsOpen)
            SingleWindow<PlaygroundFlowStart>.instance.endTime = Time.time + timeLeft;
    }

    public void CmdUpdateTimeLeftForIntro(float timeLeft)
    {
        photonView.RPC(nameof(RpcUpdateTimeLeftForIntro), RpcTarget.All, false, timeLeft);
    }

    /// <summary>
    /// Reopens the intro on other clients only if it is showing here. The PregameMultiplayer branch
    /// checks its GameObject's activeSelf rather than IsOpen.
    /// </summary>
    public void BroadcastMatchFlowStartStatus()
    {
        if ((SingleWindow<PlaygroundFlowStart>.instance && SingleWindow<PlaygroundFlowStart>.instance.IsOpen) ||
            SingleWindow<PregameMultiplayer>.instance.gameObject.activeSelf)
            photonView.RPC(nameof(RpcOpenMatchStart), RpcTarget.Others, true);
    }

    [PunRPC]
    void RpcCheckMatchFlowStart() => BroadcastMatchFlowStartStatus();

    /// <summary>
    /// The master answers through RpcCheckMatchFlowStart, which calls BroadcastMatchFlowStartStatus
    /// on the master. That sends RpcOpenMatchStart to Others, a set that includes the client that
    /// asked.
    /// </summary>
    public void CheckMatchFlowStart() => photonView.RPC(nameof(RpcCheckMatchFlowStart), RpcTarget.MasterClient, true);

    /// <summary>
    /// Each receiver leaves to pre-lobby and, if an overmap view exists, hides its home-base
    /// visitor node.
    /// </summary>
    [PunRPC]
    void RpcKickVisitorsFromPQ()
    {
        SingleMonoBehaviour<GameStateManager>.instance.ExitToPreLobby();

        var ov = SingleMonoBehaviour<OvermapView>.instance;
        if (ov != null) ov.EnableHomeBaseVisitorNode(false);
    }

    /// <summary>
    /// Targets Others, so the caller stays where it is while everyone else is sent out.
    /// </summary>
    public void KickVistorsFromPQ() => photonView.RPC(nameof(RpcKickVisitorsFromPQ), RpcTarget.Others, true);


    [PunRPC]
    void RpcKickFromGame() => StatisticsManager.Quit();

    /// <summary>
    /// Does nothing unless the local login is an admin. It also returns quietly when no player has
    /// that ugid or that player has no Photon player. The RPC is sent only to the target player,
    /// whose client then runs StatisticsManager.Quit.
    /// </summary>
    public void KickFromGame(int ugid)
    {
        if (!LoginManager.isAdmin)
            return;

        var playerCharacter = GetByUgid(ugid);

        if (!playerCharacter || playerCharacter.GetPhotonPlayer() == null)
            return;

        photonView.RPC(nameof(RpcKickFromGame), playerCharacter.GetPhotonPlayer(), true);
    }

    #region Tranform extensions

    /// <summary>
    /// Transforms a local offset into world space. Inside a gizmo it uses (0, 1, 4) instead of the
    /// on-foot (0, 1.625, 2), which puts the hand further forward.
    /// </summary>
    internal Vector3 handPosition =>
        tr.TransformPoint(isInGizmo ? handRelativePositionDrivingSensor : handRelativePosition);

    /// <summary>
    /// Built from rb.position and the effective rotation instead of the transform, so the result
    /// matches the physics state during FixedUpdate. lc is an extra local offset added before
    /// rotating. With identity rotation and a zero lc the result is rb.position + (0, 1.625, 2).
    /// </summary>
    internal Vector3 GetHeldPositionInFixedUpdate(Vector3 lc) =>
        GetEffectiveRotation() * (handRelativePosition + lc) + rb.position;

    #endregion

    public static bool isInVendingAnimation => localInstance != null && localInstance.inVendingAnimation;

    /// <summary>
    /// For both fire and poison, a positive end time means the effect ends then, -1 means it has no
    /// end, and 0 means it is off. The coroutine flags keep the status true between ticks until the
    /// coroutine itself clears them.
    /// </summary>
    private float onFireEndTime;
    private bool fireCoroutineRunning;
    private float poisonedEndTime;
    private bool poisonCoroutineRunning;
    /// <summary>
    /// Local melee state machine: ready, then swingstart (hit test pending), then swingEnd (hit
    /// done, waiting for the swing to finish), then back to ready.
    /// </summary>
    private MeleeState meleeState = MeleeState.ready;


    /// <summary>
    /// The grab radius is 2.5 inside a gizmo and 1.5 on foot.
    /// </summary>
    internal float grabRadius => isInGizmo ? 2.5f : 1.5f;

    /// <summary>
    /// The numeric values are written directly to the animator's flyingState integer: 0 on ground,
    /// 1 rising, -1 falling.
    /// </summary>
    enum FlightState : sbyte
    {
        onGround = 0,
        rising = 1,
        falling = -1
    }

    enum MeleeState
    {
        ready = 0,
        swingstart = 1,
        swingEnd = 2
    }

    /// <summary>
    /// Written as an 8-bit field in OnPhotonSerializeView, so all eight flags use the field fully.
    /// Several of the flags decide which optional fields follow in the stream.
    /// </summary>
    [Flags]
    enum PhotonStateFlags : uint
    {
        isInGizmo = 1 << 0,
        holdingBlock = 1 << 1,
        inFlight = 1 << 2,
        inFlightRising = 1 << 3,
        triggerPressed = 1 << 4,
        hasWeapon = 1 << 5,
        sentRotation = 1 << 6,
        tba = 1 << 7
    }

    /// <summary>
    /// Every avatar this client has instantiated, in arrival order. Entries are added in
    /// OnPhotonInstantiate and removed in OnDestroy, and all lookup helpers scan this list.
    /// </summary>
    public static List<PlayerCharacter> allPlayers = new List<PlayerCharacter>();

    /// <summary>
    /// A unit vector: 0.447213² + 0.894427² ≈ 0.2 + 0.8 = 1, which is (0, 1, -2) divided by √5.
    /// </summary>
    public static readonly Vector3 rampDirection = new Vector3(0f, 0.447213f, -0.894427f);
    internal static Vector3 handRelativePosition = new Vector3(0f, 1.625f, 2f);
    internal static Vector3 handRelativePositionDrivingSensor = new Vector3(0f, 1f, 4f);
    internal static Vector3 handRelativePositionDriving = new Vector3(0f, 1.5f, 1f);
    internal static float globalScale = 1f;

    #region Invulnerability

    /// <summary>
    /// Stays true while Time.time is before the end time, while the end time is -1, or while the
    /// fire coroutine is still running.
    /// </summary>
    private bool isOnFire => Time.time < onFireEndTime || onFireEndTime < 0 || fireCoroutineRunning;

    private bool isPoisoned => Time.time < poisonedEndTime || poisonedEndTime < 0 || poisonCoroutineRunning;


    /// <summary>
    /// Zero means not invulnerable. SetInulvnerableForeverNoFX stores float.MaxValue here, and
    /// EndInvulnerability resets it to 0.
    /// </summary>
    [NonSerialized] private float invulnerableEndTime;

    public bool isInvulnerable => Time.time < invulnerableEndTime;

    /// <summary>
    /// Spawn protection ends early when the player fires or lands a hammer hit on another player.
    /// Invulnerability from a buff is not cut short this way.
    /// </summary>
    [NonSerialized] public bool isInvulnerabilityFromSpawn = false;

    /// <summary>
    /// Used for both the respawn window and the invulnerability buff, so both last 10 seconds.
    /// </summary>
    private const float respawnInvulnerableDuration = 10f;

    public void EndInvulnerability()
    {
        invulnerableEndTime = 0;
        isInvulnerabilityFromSpawn = false;
    }

    #endregion

    #region Ghost

    private const float deathAnimationDuration = 3f;

    /// <summary>
    /// The layer also serves as the ghost marker. SetGhost and UnsetGhost read it first and return
    /// when the layer already matches, so repeated calls change nothing.
    /// </summary>
    private const int ghostLayer = 21;
    private const int playerLayer = 12;

    private float lastTouchPadPress;
    private float autoStepCooldown;
    internal RoleplaySetData roleplaySetData;
    private GameObject lastEmoji;
    internal byte inAirJumpCount;
    /// <summary>
    /// A reference count, so nested SetOutline and ClearOutline pairs draw the outline on the first
    /// call and remove it on the last.
    /// </summary>
    private byte outlineCounter;
    /// <summary>
    /// Stored so UnsetGhost can stop the ghost sound that SetGhost started for the local player.
    /// </summary>
    private PlaySoundResult ghostSoundResult;

    /// <summary>
    /// A player is a ghost when out of lives, when using a free camera on the owning client, or
    /// when the owner has reported dev-camera mode to remote copies.
    /// </summary>
    public override bool isGhost =>
        livesLeft <= 0 || (CameraManager.isFree && hasAuthority) || remoteIsInDevCameraMode;

    internal bool isGhostOrDead => isGhost || isDead;

    public Player GetPhotonPlayer() => photonView.Owner;

    /// <summary>
    /// Decides whether the avatar mesh is drawn. The owner hides its own avatar in first-person, in
    /// free camera or when the camera is too close. Remote copies are hidden in dev-camera mode,
    /// when they are invisible enemies, or in build mode if the config says so. Both cases require
    /// atlased materials, and both hide the avatar when the current weapon hides the player.
    /// </summary>
    internal override void UpdateMeshRenderer()
    {
        bool hasMatData = atlasingIsComplete;
        if (hasAuthority)
        {
            if (!hasMatData || CameraManager.isFirstPerson || CameraManager.isFree ||
                SingleMonoBehaviour<CameraManager>.instance.cameraTooCloseToPlayer)
            {
                ToggleAvatarVisibility(false);
                return;
            }
        }
        else
        {
            if (!hasMatData || remoteIsInDevCameraMode ||
                (isInvisible && !IsOnLocalPlayersTeam()) ||
                (Config.hideAvatarsInBuildMode && GameStateManager.isStateConstruction))
            {
                ToggleAvatarVisibility(false);
                return;
            }
        }

        if (hasWeapon && WeaponHidesPlayer())
        {
            ToggleAvatarVisibility(false);
            return;
        }

        ToggleAvatarVisibility(true);
    }

    /// <summary>
    /// SetGhost and UnsetGhost skip when the layer already matches, so this can be called after any
    /// change to lives or camera state.
    /// </summary>
    public void UpdateGhostState()
    {
        if (isGhost)
            SetGhost();
        else
            UnsetGhost();
    }

    #endregion


    #region Super Mass

    /// <summary>
    /// hasSuperMass becomes true only after DoDash sets the mass to 100. Because the jetpack mass
    /// is 80, hasSuperOrJetpackMass covers both a dash and a jetpack.
    /// </summary>
    private const float massDefault = 4f;
    private const float massSuper = 100f;
    private const float massJetpack = 80f;

    public bool hasSuperMass => rb.mass >= massSuper;
    public bool hasSuperOrJetpackMass => rb.mass >= massJetpack;

    #endregion

    #region Charge

    /// <summary>
    /// Set by DoDash to Time.time + 1.5. isCharging stays true until then, or until EndCharge or
    /// EndChargeAndStop zero it.
    /// </summary>
    private float chargeEndTime;
    private const float boostForce = 400f;
    internal const float chargeVelocity = 20f;
    internal const float chargeVelocityDashGizmo = 30f;
    private const float chargeDuration = 1.5f;

    /// <summary>
    /// A dash is refused with an error sound until Time.time passes this value. The 6-second
    /// duration is static, so it is shared by every instance.
    /// </summary>
    [NonSerialized] public float chargeCooldownEnd = 0;
    public static float chargeCooldownDuration = 6f;

    public bool isCharging => Time.time < chargeEndTime;

    /// <summary>
    /// Ends the charge window but leaves velocity unchanged. EndChargeAndStop also zeroes velocity,
    /// and OnCollisionEnter uses it when a charge hits an opposing player.
    /// </summary>
    private void EndCharge()
    {
        MasterAudio.PlaySoundAndForget("chargeBounce");
        chargeEndTime = 0;
    }

    private void EndChargeAndStop()
    {
        MasterAudio.PlaySoundAndForget("chargeBounce");
        chargeEndTime = 0;
        rb.velocity = Vector3.zero;
    }

    #endregion

    #region Stunned

    /// <summary>
    /// Stun lasts while Time.time is before this value. SetStunned only ever moves it later, and a
    /// death or a teammate's hammer hit resets it to 0.
    /// </summary>
    private float stunEndTime;

    public bool isStunned => Time.time < stunEndTime;

    #endregion

    #region Jetpack Force

    private const float jumpHeight = 2.5f;

    /// <summary>
    /// The factor 5 is 2 × jumpHeight, so this is v = √(2·g·h), the launch speed that rises 2.5
    /// units. With Unity's default gravity of -9.81 it is about 7.0.
    /// </summary>
    private static float jumpV => math.sqrt(-5 * Physics.gravity.y);

    #endregion

    #region Movement

    /// <summary>
    /// Footsteps play at most once every 0.375 s, and only while moving on the ground.
    /// </summary>
    private const float timeBetweenFootsteps = 0.375f;
    private float nextFootstepTime;
    private float nextCameraStepTime;
    public const float minimumPitch = -80f;
    public const float maximumPitch = 80f;
    private bool inFlightMode;
    [NonSerialized] private FlightState flightState;
    /// <summary>
    /// Seconds the trigger has been held for the current shot. A shot starts with FireStart when
    /// this is 0 and the trigger is pressed, and it fires on release or when the hold reaches
    /// maxFireButtonHold.
    /// </summary>
    [NonSerialized] public float fireButtonTimer;
    /// <summary>
    /// Grows every frame while a weapon is held. IsReloading compares it against the current
    /// weapon's timeBetweenFire.
    /// </summary>
    [NonSerialized] public float betweenFiresTimer;
    private const float constructionThrustKd = 10f;
    private const float feetPullForceMinClamp = -40f;
    internal const byte maxLives = 3;
    private const float stunGunDuration = 1.5f;
    private const float bossStunDuration = 3f;
    public const float sideStepDeadZone = 0.375f;

    private const float groundNormalKd = 0f;
    private const float probeXOffset = 0.5f;
    private const float probeXD = 2.5f;
    private const float pickupDistance = 3f;
    private const float pickupDistanceSquared = 9f;
    /// <summary>
    /// In FixedUpdate the height error times 20 becomes vertical velocity. Feet 0.1 below the
    /// surface that was hit get an upward velocity of 2 relative to the ground.
    /// </summary>
    private const float heightKd = 20f;
    private const float heightKs = 2f;
    private const float verticalInputGain = 1f;

    /// <summary>
    /// After any pitch change larger than 0.1°, automatic pitch re-centering waits this many
    /// seconds, using trackedTime.
    /// </summary>
    private float centerTimer = 2f;
    /// <summary>
    /// Used only when ApplyTurnAndPitch is called with clampTurn. It limits how far the body yaw
    /// may run ahead of the avatar mesh.
    /// </summary>
    public float MaxTurnAngle = 90f;

    /// <summary>
    /// Animator parameter hashes are computed once here instead of hashing strings on every call.
    /// </summary>
    private static readonly int animationJump = Animator.StringToHash("jump");
    private static readonly int animationTurnLeft = Animator.StringToHash("turningL");
    private static readonly int animationTurnRight = Animator.StringToHash("turningR");
    private static readonly int animIdFlyingState = Animator.StringToHash("flyingState");
    internal static readonly int animIdMeleeAttack = Animator.StringToHash("meleeAttack");
    private static readonly int animIdGetHeart = Animator.StringToHash("getHeart");

    #endregion

    #region Weapons

    /// <summary>
    /// Ammo per weapon id. A missing key means the weapon is not tracked, and GetAmmoCount reports
    /// it as -1.
    /// </summary>
    private SortedList<WeaponId, int> weaponAmmoCount = new SortedList<WeaponId, int>();

    public void SetAmmoCount(WeaponId w, int ammoCount)
    {
        if (!weaponAmmoCount.ContainsKey(w))
        {
            weaponAmmoCount.Add(w, ammoCount);
        }
        else
        {
            weaponAmmoCount[w] = ammoCount;
        }
    }

    /// <summary>
    /// -1 is a sentinel for an untracked weapon. HasFullAmmo skips negative counts.
    /// </summary>
    public int GetAmmoCount(WeaponId w)
    {
        if (!weaponAmmoCount.ContainsKey(w))
        {
            return -1;
        }
        else
        {
            return weaponAmmoCount[w];
        }
    }


    private const float maxFireButtonHold = 6f;

    internal bool isInDemoGizmo => isInGizmo && GetGizmo().GizmoRecord != null && GetGizmo().GizmoRecord.IsDemoGizmo;

    #endregion

    #region Flying Status

    /// <summary>
    /// These read flightState, which FixedUpdate does not update while seated in a gizmo.
    /// onGroundIncludeGizmo therefore asks the gizmo in that case.
    /// </summary>
    public bool inFlight => flightState != FlightState.onGround;
    public bool onGround => flightState == FlightState.onGround;

    public bool onGroundIncludeGizmo => isInGizmo ? GetGizmo().onGround : flightState == FlightState.onGround;

    #endregion

    /// <summary>
    /// Checks that the seat's gizmo exists, is active, and still lists this player as its sitter.
    /// If not, it clears driving locally and returns null, so calling it can change state.
    /// </summary>
    internal GizmoSeat GetGizmoSeatSafe()
    {
        var g = gizmoSeat;
        if (g == null) return null;
        var gizmo = g.GetGizmo();
        if (gizmo == null || !gizmo.isActiveAndEnabled || g.sitter != this)
        {
            SetDrivingLocal(null);
            return null;
        }

        return g;
    }

    /// <summary>
    /// Refills every gadget in the local InventoryManager loadout to its shotCount. Only the local
    /// instance notifies the gadget tray.
    /// </summary>
    public override void WeaponReload(bool isBuff = true)
    {
        for (int i = 0; i < InventoryManager.CurrentGadgetLoadout.Length; i++)
        {
            GadgetRecord w = InventoryManager.CurrentGadgetLoadout[i];
            GadgetStats weaponStats = w.stats;
            WeaponId wId = (WeaponId)w;
            SetAmmoCount(wId, weaponStats.shotCount);
        }

        if (this == localInstance)
            GadgetLoadoutTray.instance.WeaponReloaded();

        base.WeaponReload(isBuff);
    }

    /// <summary>
    /// Remote avatars are always reported as full, because ammo is tracked only for the local
    /// loadout. Untracked weapons (-1) are skipped. For example, shotCount 5 with 3 left returns
    /// false.
    /// </summary>
    internal override bool HasFullAmmo()
    {
        if (!IsLocalPlayer())
        {
            return true;
        }

        foreach (GadgetRecord w in InventoryManager.CurrentGadgetLoadout)
        {
            GadgetStats weaponStats = w.stats;
            WeaponId wId = (WeaponId)w;
            int ammoForWeapon = localInstance.GetAmmoCount(wId);
            bool hasFullForWeapon = ammoForWeapon == weaponStats.shotCount;
            if (ammoForWeapon >= 0 && !hasFullForWeapon)
            {
                return false;
            }
        }

        return true;
    }


    /// <summary>
    /// Sets the clip size of every held weapon to 999.
    /// </summary>
    public void WeaponArmYourself()
    {
        for (int i = 0; i < weaponList.Count; i++)
            weaponList[i].shotsPerClip = 999;
    }

    /// <summary>
    /// Walks backwards so RemoveAt never shifts an entry that has not been checked yet. The null
    /// test uses Unity's null, so destroyed weapons are removed too.
    /// </summary>
    private void CleanWeaponList()
    {
        int i = weaponList.Count;
        while (--i >= 0)
            if (weaponList[i] == null)
                weaponList.RemoveAt(i);
    }

    public void WeaponRotation(Quaternion _rotation)
    {
        for (int i = 0; i < weaponList.Count; i++)
            weaponList[i].transform.rotation = _rotation;
    }

    /// <summary>
    /// Casts each weapon to GrapplingHookGun and returns true at the first one whose DetachPlunger
    /// reports success. ProcessDropWeapon calls it only while the current weapon is the grappling
    /// gun.
    /// </summary>
    public bool WeaponDetachPlunger()
    {
        for (int i = 0; i < weaponList.Count; i++)
        {
            GrapplingHookGun hook = (GrapplingHookGun)weaponList[i];
            if (hook != null && hook.DetachPlunger())
                return true;
        }

        return false;
    }

    /// <summary>
    /// RPCAssignBuffGunBuff calls this only when hasBuffGun is true.
    /// </summary>
    public void WeaponSetBuffType(BuffType buff)
    {
        for (int i = 0; i < weaponList.Count; i++)
            ((BuffGun)weaponList[i]).SetBuffType(buff);
    }

    public void AssertBulletOwnership(WeaponId weaponId)
    {
    }

    #region Damage

    /// <summary>
    /// The main damage entry point, and it does work only on the owning client during a running
    /// game. The checks run in this order: PvP outposts ignore player attackers; invulnerable, dead
    /// or ghost players get a flash and nothing else; a shield absorbs the hit. Only after that is
    /// hp reduced and broadcast, and a result of zero or less takes the death path.
    /// </summary>
    public void TakeDamage(float damage, int hitByPhotonPlayerId, WeaponFamily weapon, bool desaturate,
        Damage.Type type = Damage.Type.physical)
    {
        if (GameStateManager.isPreviewMode)
            return;

        if (!hasAuthority || !GameStateManager.gameStarted || ScoreManager.hasGameEnded)
            return;

        // May be null, for example for a negative id or an id with no matching avatar. Later code
        // checks it before use.
        PlayerOrAi attacker = GetFromPlayerId(hitByPhotonPlayerId, false);
        if (GameStateManager.IsPvPOutpost && attacker is PlayerCharacter)
            return;

        // The tinted flash tells the player a hit was blocked. It appears only when an attacker id
        // is given and the player is not already dead.
        if (isInvulnerable || isDead || isGhost)
        {
            if (hitByPhotonPlayerId >= 0 && !isDead)
                LightManager.instance.DoFlash(new Color(0.875f, 1.25f, 0.875f), 0.125f);
            return;
        }

        MasterAudio.PlaySoundAndForget(type == Damage.Type.fire ? "fireDamage" : "avatarHit");

        // An attacker with the BFG strips the shield first, so the inner check fails and the
        // damage goes through. Any other attacker only consumes the shield and leaves a short
        // invulnerability window of meleeSwingAttackTime.
        if (hasShield)
        {
            if (attacker && attacker.hasBfg)
                SetHasShield(false);

            if (hasShield)
            {
                LightManager.instance.DoFlash(new Color(0.875f, 0.875f, 1.25f), 0.125f);
                SetHasShield(false);
                SetInvulnerable(meleeSwingAttackTime, false);
                return;
            }
        }

        // Each hit taken adds 10 to the gizmo meter and briefly disables the foot pull, which lets
        // knockback lift the player off the ground.
        lastDamageTaken = Time.time;
        DisableFootPull(meleeSwingAttackTime);
        AddToGizmoMeter(10);
        AddHP(-damage);
        if (desaturate)
            LightManager.instance.Desaturate(0.875f, meleeSwingAttackTime);

        // The hp after damage is sent, so every client sets the same value instead of subtracting
        // on its own.
        photonView.RPC(nameof(RPCPlayerHit), RpcTarget.All, false, hitByPhotonPlayerId, hp, damage, weapon);

        if (this == localInstance)
        {
            Vibration.Vibrate(43);
            SingleMonoBehaviour<HUDEdgeEffectManager>.instance.Show(
                type == Damage.Type.poison ? HUDEdgeEffect.Poison : HUDEdgeEffect.Damage);
        }

        if (hp > 0)
            return;

        MasterAudio.StopAllOfSound("LowOnHealthLoop");
        MasterAudio.PlaySoundAndForget(type == Damage.Type.fire ? "lavaDeath" : "Death");
        AbandonWeapon(false);
        AbandonJetpack(false);

        var flagHandler = SingletonPhotonMonoBehaviour<FlagHandler>.instance;
        // A flag carrier who dies tosses the flag toward the attacker at 8 units/s horizontally,
        // plus lift. With default gravity and the attacker 16 units away, flightTime is 2 s and
        // lift is min(8, 0.5 × 9.81 × 2) = 8.
        if (ScoreManager.isCaptureTheFlagOrAiOrTutorial || ScoreManager.isDaldatecBallOrKeepAway)
        {
            if (flagHandler && flagHandler.capturedMe == this)
            {
                if (flagHandler.rb.IsNotNull() && attacker)
                {
                    Vector3 toss = attacker.tr.position - flagHandler.rb.position;
                    float distance = toss.magnitude;
                    float flightTime = distance / 8f;
                    float lift = math.min(8f, -0.5f * Physics.gravity.y * flightTime);
                    toss *= 8f / distance;
                    toss.y += lift;
                    flagHandler.rb.velocity = toss;
                }

                // Keep-away modes send the uncapture to every client; the other modes send it only
                // to the master client.
                flagHandler.photonView.RPC("RpcUncapture",
                    ScoreManager.isDaldatecBallOrKeepAway ? RpcTarget.All : RpcTarget.MasterClient, true);
            }
        }

        NVRPlayer.Instance.DropEverything();

        // Respawn modes, PvP outposts and a damage of exactly 16384 broadcast the death and run
        // the death animation before respawning. Any other mode revives the player immediately at
        // the current position.
        if (ScoreManager.gameModeHasRespawn || damage == 16384f || GameStateManager.IsPvPOutpost)
        {
            photonView.RPC(nameof(RPCDeatchMatchPlayerDied), RpcTarget.All, true, hitByPhotonPlayerId);
            StartCoroutine(DoDeathAnimationAndRespawn());
            return;
        }

        photonView.RPC(nameof(RpcPlayerRespawned), RpcTarget.All, true, tr.position);
    }

    /// <summary>
    /// If already poisoned, a positive duration extends the current end time and a non-positive one
    /// makes the effect endless; no second coroutine starts. For example, 3 s left plus a new 5 s
    /// hit leaves 8 s.
    /// </summary>
    [PunRPC]
    public void SetPoisoned(int attackerPlayerId, float damagePerSecond, float effectDuration, WeaponFamily weapon)
    {
        if (isDead)
            return;

        if (isPoisoned)
        {
            if (effectDuration > 0)
                poisonedEndTime += effectDuration;
            else
                poisonedEndTime = -1;
            return;
        }

        // A fresh effect ends at now + duration, or never (-1) when the duration is not positive.
        poisonedEndTime = effectDuration > 0 ? Time.time + effectDuration : -1;
        StartCoroutine(PoisonCoroutine(attackerPlayerId, damagePerSecond, weapon));
    }

    [PunRPC]
    public void SetOnFire(int attackerPlayerId, float damagePerSecond, float effectDuration, WeaponFamily weapon)
    {
        if (isDead)
            return;

        if (isOnFire)
        {
            if (effectDuration > 0)
                onFireEndTime += effectDuration;
            else
                onFireEndTime = -1;
            return;
        }

        onFireEndTime = effectDuration > 0 ? Time.time + effectDuration : -1;
        StartCoroutine(FireCoroutine(attackerPlayerId, damagePerSecond, weapon));
    }

    /// <summary>
    /// Ticks once per second, so the first damage lands one second after the start. A 3 s burn
    /// usually deals 2 ticks, because the check at about 3 s ends it. It also ends on death or when
    /// the destruction state ends. While driving, the damage goes to the gizmo.
    /// </summary>
    private IEnumerator FireCoroutine(int attackerPlayerId, float damagePerSecond, WeaponFamily weapon)
    {
        const float tick = 1f;

        // Every client shows the fire effect, and the matching RPC on exit hides it again.
        photonView.RPC(nameof(ShowOnFireEffect), RpcTarget.All, false, true);
        fireCoroutineRunning = true;
        var wait = new WaitForSeconds(tick);
        while (true)
        {
            yield return wait;
            if ((onFireEndTime > 0 && Time.time >= onFireEndTime) || isDead || !GameStateManager.isStateDestruction)
            {
                onFireEndTime = 0;
                fireCoroutineRunning = false;
                photonView.RPC(nameof(ShowOnFireEffect), RpcTarget.All, false, false);
                yield break;
            }

            float damage = damagePerSecond * tick;
            if (isDriving)
                GetGizmo().TakeDamage(damage, attackerPlayerId, weapon, false, Damage.Type.fire, false);
            else
                TakeDamage(damage, attackerPlayerId, weapon, false, Damage.Type.fire);
        }
    }

    /// <summary>
    /// Same tick loop as FireCoroutine, but it toggles the infection material instead of the fire
    /// effect and reports poison damage.
    /// </summary>
    private IEnumerator PoisonCoroutine(int attackerPlayerId, float damagePerSecond, WeaponFamily weapon)
    {
        const float tick = 1f;

        photonView.RPC("SetInfectionMaterial", RpcTarget.All, false, true);
        poisonCoroutineRunning = true;
        var wait = new WaitForSeconds(tick);
        while (true)
        {
            yield return wait;
            if ((poisonedEndTime > 0 && Time.time >= poisonedEndTime) || isDead ||
                !GameStateManager.isStateDestruction)
            {
                poisonedEndTime = 0;
                poisonCoroutineRunning = false;
                photonView.RPC("SetInfectionMaterial", RpcTarget.All, false, false);
                yield break;
            }

            float damage = damagePerSecond * tick;
            if (isDriving)
                GetGizmo().TakeDamage(damage, attackerPlayerId, weapon, false, Damage.Type.poison, false);
            else
                TakeDamage(damage, attackerPlayerId, weapon, false, Damage.Type.poison);
        }
    }

    /// <summary>
    /// Reschedules a burning player to stop at now + timeToExtinguish. This also turns an endless
    /// burn into a timed one. The new time is used even if it is later than the current end.
    /// </summary>
    [PunRPC]
    public void SetNotOnFire(float timeToExtinguish)
    {
        if (isDead || !isOnFire)
            return;

        onFireEndTime = Time.time + timeToExtinguish;
    }

    [PunRPC]
    private void ShowOnFireEffect(bool onFire)
    {
        tr.Find("OnFireFX").gameObject.SetActive(onFire);
    }

    /// <summary>
    /// Collects kills from the end of hits backwards and counts the run whose gaps are under
    /// comboTime. Kills at 100, 90 and 70 give a combo of 2, because 90 − 70 = 20 breaks the run.
    /// The feed entry is picked in this order: a combo of 3 or more, revenge, a new domination, a
    /// combo of 2, a hammer kill, then a plain kill.
    /// </summary>
    internal void AddToHitFeed(int targetId, WeaponFamily weaponId, bool isAlreadyDominating)
    {
        var kills = new List<HitRecord>();
        for (int i = hits.Count - 1; i >= 0; i--)
        {
            if (hits[i].wasKill)
                kills.Add(hits[i]);
        }

        int combo = 1;
        for (int i = 0; i < kills.Count - 1; i++)
        {
            if (!(kills[i].serverTime - kills[i + 1].serverTime < comboTime))
                break;
            combo++;
        }

        // The index is clamped to 1 to 5, so combos needs at least six entries. Every combo of 5
        // or more is counted in the same slot.
        stats.combos[Mathf.Clamp(combo, 1, 5)]++;

        if (combo > 2)
        {
            SingleMonoBehaviour<HitFeed>.instance?.RegisterHit(HitType.Kill, combo);
            return;
        }

        // Killing someone who dominated you counts as revenge and removes them from dominatedBy.
        if (dominatedBy.Contains(targetId))
        {
            dominatedBy.Remove(targetId);
            stats.revengeKills++;
            SingleMonoBehaviour<HitFeed>.instance?.RegisterHit(HitType.Revenge, 1);
            return;
        }

        // Domination is announced only on the kill that creates it. After that, the caller passes
        // isAlreadyDominating as true.
        if (!isAlreadyDominating && isDominating.Contains(targetId))
        {
            SingleMonoBehaviour<HitFeed>.instance?.RegisterHit(HitType.Domination, 1);
            return;
        }

        if (combo > 1)
        {
            SingleMonoBehaviour<HitFeed>.instance?.RegisterHit(HitType.Kill, combo);
            return;
        }

        if (weaponId == WeaponFamily.melee)
        {
            SingleMonoBehaviour<HitFeed>.instance?.RegisterHit(HitType.Hammer, 1);
            return;
        }

        SingleMonoBehaviour<HitFeed>.instance?.RegisterHit(HitType.Kill, 1);
    }

    /// <summary>
    /// Clears dash cooldown and stun, then forces a third-person camera at 45° pitch so the death
    /// is visible. The earlier camera type is restored in DoRespawn. In an active backyard brawl,
    /// ending the mini-game gets DoRespawn as its callback, and the coroutine stops early when the
    /// brawl score is above 0.
    /// </summary>
    private IEnumerator DoDeathAnimationAndRespawn()
    {
        chargeCooldownEnd = 0;
        stunEndTime = 0;
        UntackFromBossPhase1();
        UpdateMeshRenderer();

        CameraManager.CameraType priorCameraType = SingleMonoBehaviour<CameraManager>.instance.GetCurrentCameraType();
        SingleMonoBehaviour<CameraManager>.instance.SetCameraType(CameraManager.CameraType.thirdPerson);
        viewPitch = 45f;

        if (BackyardBrawlMiniGame.SessionIsActive && IsLocalPlayer())
        {
            UGen.GALogEvent("BackyardArenaKIA");
            UGen.GALogEventWithCondition("D0BackyardArenaKIA", LoginManager.IsD0);
            MiniGame.MiniGameS<BackyardBrawlMiniGame>.instance.EndMiniGame(() => DoRespawn(priorCameraType));
            if (HUDBehaviour<HUDBackyardBrawl>.instance.GetScore() > 0)
                yield break;
        }

        yield return new WaitForSeconds(deathAnimationDuration);
        DoRespawn(priorCameraType);
    }

    /// <summary>
    /// Ends invisibility and grants 10 s of spawn invulnerability. The spawn point is picked in
    /// this order: a random respawn point, a random point on the one-way sphere on PvP outposts,
    /// the team marker, then the origin. For the marker, team 2 needs at least three markers.
    /// </summary>
    private void DoRespawn(CameraManager.CameraType priorCameraType = CameraManager.CameraType.thirdPerson)
    {
        if (isInvisible)
        {
            CancelInvoke(nameof(CmdSetVisible));
            CmdSetVisible();
        }

        SetInvulnerable(respawnInvulnerableDuration, true);

        GameObject[] respawnPoints = ScoreManager.playerRespawnPoints;
        Vector3 spawnPosition;
        if (respawnPoints.Length != 0)
            spawnPosition = UGen.SelectRandom(respawnPoints).transform.position;
        else
        {
            Vector3[] markers = Team.GetMarkers();
            if (GameStateManager.IsPvPOutpost)
                spawnPosition = SingleMonoBehaviour<OneWaySphere>.instance.GetRandomPosition();
            else if (markers.Length > team)
                spawnPosition = markers[team];
            else
                spawnPosition = Vector3.zero;
        }

        photonView.RPC(nameof(RpcPlayerRespawned), RpcTarget.All, true, spawnPosition);
        SingleMonoBehaviour<CameraManager>.instance.SetCameraType(priorCameraType);
        SingleMonoBehaviour<CameraManager>.instance.zoom = 1f;
        rb.velocity = Vector3.zero;
        UpdateMeshRenderer();
        viewPitch = 0;

        // Outside PvP outposts, or during a brawl, ammo is refilled and the current weapon
        // re-equipped. On PvP outposts the weapon is dropped instead.
        if (!GameStateManager.IsPvPOutpost || BackyardBrawlMiniGame.SessionIsActive)
        {
            WeaponReload(true);
            GadgetLoadoutTray.instance.EquipCurrentWeapon();
            return;
        }

        AbandonWeapon(false);
    }

    /// <summary>
    /// Every client plays the hit sound, but only the owner reacts. A shield is consumed in place
    /// of the stun.
    /// </summary>
    [PunRPC]
    private void RpcPlayerHitByStunGun()
    {
        MasterAudio.PlaySound3DAtVector3AndForget("stunGunHit", tr.position);
        if (hasAuthority && !isInvulnerable)
        {
            if (hasShield)
            {
                LightManager.instance.DoFlash(Color.green, meleeSwingAttackTime);
                SetHasShield(false);
                SetInvulnerable(meleeSwingAttackTime, false);
                return;
            }

            SetStunned(stunGunDuration, true);
        }
    }

    /// <summary>
    /// Looks up the top by view id and returns if it is gone. The owner takes 50 damage credited to
    /// the top's owner, and every client runs the explosion.
    /// </summary>
    [PunRPC]
    internal void RpcPlayerHitByExplodingTop(int topPhotonId)
    {
        var top = PhotonView.Find(topPhotonId)?.GetComponent<ExplodingTop>();
        if (top == null)
            return;

        if (hasAuthority && !isInvulnerable)
        {
            int ownerId = top.GetOwnerId();
            TakeDamage(50f, ownerId, WeaponFamily.none, !NetworkManager.isPreLobby);
        }

        top.DoExplosion(false);
    }

    /// <summary>
    /// Without a shield the player is stunned for 3 s and then takes 100 damage. With a shield,
    /// consuming it starts a short invulnerability window, so the TakeDamage call after it hits the
    /// invulnerable check and deals nothing.
    /// </summary>
    [PunRPC]
    public void RpcPlayerHitByBossStun(int bossID)
    {
        if (!hasAuthority || isInvulnerable)
            return;

        var boss = PhotonView.Find(bossID)?.GetComponent<PlayerOrAi>();
        if (boss == null)
            return;

        int bossPlayerId = boss.playerId;
        if (hasShield)
        {
            LightManager.instance.DoFlash(Color.green, meleeSwingAttackTime);
            SetHasShield(false);
            SetInvulnerable(meleeSwingAttackTime, false);
        }
        else
            SetStunned(bossStunDuration, true);

        TakeDamage(100f, bossPlayerId, WeaponFamily.none, !NetworkManager.isPreLobby);
    }

    /// <summary>
    /// Remote copies store the owner's dev-camera mode, which isGhost and UpdateMeshRenderer read.
    /// </summary>
    [PunRPC]
    private void RpcPlayerIsInDevCameraMode(bool isInDevCameraMode)
    {
        remoteIsInDevCameraMode = isInDevCameraMode;
        UpdateMeshRenderer();
        UpdateGhostState();
    }

    /// <summary>
    /// Runs on every client. It sets the position directly and refills hp, or half of it for an
    /// infected player (maxHp 100 gives 50).
    /// </summary>
    [PunRPC]
    private void RpcPlayerRespawned(Vector3 at)
    {
        SetAura(0);
        tr.position = at;
        animator.SetTrigger(animIdRespawn);
        SetHP(MiniGame.Infection.IsInfected(this) ? maxHp * 0.5f : maxHp);
        ScoreManager.ScoreOrLivesChanged();
        SingleMonoBehaviour<TeamOverlay>.instance?.UpdateOverlay();
    }

    /// <summary>
    /// Drops anything held, then moves the stun end to the later of the current end and now +
    /// duration, so it is never shortened. The coroutine starts only on the transition into stun,
    /// so one coroutine covers any later extensions.
    /// </summary>
    public void SetStunned(float duration, bool playAnimation)
    {
        NVRPlayer.Instance.DropEverything();
        bool wasStunned = isStunned;
        stunEndTime = math.max(stunEndTime, Time.time + duration);
        if (!wasStunned)
            StartCoroutine(FreezePlayerInPlaceCoroutine(playAnimation));
    }

    [PunRPC]
    private void RpcShowPlayerStunned(bool stunned)
    {
        tr.Find("Avatar_Mesh/Avatar_Animator/GR_SKULL/StunFX").gameObject.SetActive(stunned);
        animator.SetBool("stunned", stunned);
    }

    /// <summary>
    /// Picking up a balloon switches off the drive-gizmo animation. Letting go recomputes every
    /// animation flag.
    /// </summary>
    [PunRPC]
    public void RpcSetHoldingBaloon(bool holdingBaloon)
    {
        if (!holdingBaloon)
            UpdateAnimationFlags();
        else
            animator.SetBool(animIdDriveGizmo, false);

        animator.SetBool("carryBalloon", holdingBaloon);
    }

    [PunRPC]
    public void RpcDoTokenAnimation()
    {
        StartCoroutine(DoTokenAnimation());
    }

    /// <summary>
    /// Shows the token, waits, hides it, pauses 4 s, then does the same for the capsule prop. The
    /// waits are fixed values, so the whole sequence takes about 7.9 s.
    /// </summary>
    private IEnumerator DoTokenAnimation()
    {
        GameObject token = transform.Find("Avatar_Mesh/Avatar_Animator/GR_R_HAND/Bazooka_Offset/Token").gameObject;
        token.SetActive(true);
        animator.SetTrigger("useToken");
        yield return new WaitForSeconds(1.0666667f);
        token.SetActive(false);
        yield return new WaitForSeconds(4f);

        GameObject capsuleProp = transform.Find("Avatar_Mesh/Avatar_Animator/GR_R_HAND/Bazooka_Offset/Capsule").gameObject;
        capsuleProp.SetActive(true);
        animator.SetTrigger("getCapsule");
        yield return new WaitForSeconds(2.8333333f);
        capsuleProp.SetActive(false);
    }

    /// <summary>
    /// Only the first call draws the outline. The thickness and colour of nested calls are ignored.
    /// </summary>
    private void SetOutline(float thickness, Color color)
    {
        if (outlineCounter == 0)
            UGen.SetOutline(gameObject, thickness, color, false);
        outlineCounter++;
    }

    /// <summary>
    /// Must be paired with an earlier SetOutline. The outline is removed only when the count drops
    /// back to zero.
    /// </summary>
    private void ClearOutline()
    {
        if (--outlineCounter == 0)
            UGen.ClearOutline(gameObject);
    }

    /// <summary>
    /// Polls once per fixed step until stunEndTime passes, so later SetStunned extensions lengthen
    /// this same wait. Movement and actions are blocked elsewhere through the isStunned checks.
    /// </summary>
    private IEnumerator FreezePlayerInPlaceCoroutine(bool playAnimation)
    {
        if (playAnimation)
            photonView.RPC(nameof(RpcShowPlayerStunned), RpcTarget.All, false, true);

        while (Time.time < stunEndTime)
            yield return new WaitForFixedUpdate();

        if (playAnimation)
            photonView.RPC(nameof(RpcShowPlayerStunned), RpcTarget.All, false, false);
    }

    /// <summary>
    /// Never shortens the window. The from-spawn flag is overwritten on every call. The outline
    /// coroutine starts only on the transition into invulnerability, on the owner, and when the
    /// recording tool option is on.
    /// </summary>
    public void SetInvulnerable(float duration, bool _invulnerabilityIsFromSpawn = false)
    {
        isInvulnerabilityFromSpawn = _invulnerabilityIsFromSpawn;
        bool wasInvulnerable = isInvulnerable;
        invulnerableEndTime = math.max(invulnerableEndTime, Time.time + duration);
        if (!wasInvulnerable && hasAuthority && RecordingTools.showPlayerInvulnerability)
            StartCoroutine(InvulnerableOutlineCoroutine());
    }

    /// <summary>
    /// isInvulnerable stays true until EndInvulnerability, and no effect is shown.
    /// </summary>
    public void SetInulvnerableForeverNoFX()
    {
        invulnerableEndTime = float.MaxValue;
    }

    /// <summary>
    /// Checks once per second, so the effect can stay visible up to about a second after
    /// invulnerability ends.
    /// </summary>
    private IEnumerator InvulnerableOutlineCoroutine()
    {
        photonView.RPC(nameof(RpcShowPlayerInvulnerabilityBuff), RpcTarget.All, false, true);
        var wait = UGen.waitFor1Second;
        while (Time.time < invulnerableEndTime)
            yield return wait;

        photonView.RPC(nameof(RpcShowPlayerInvulnerabilityBuff), RpcTarget.All, false, false);
    }

    /// <summary>
    /// A show request is turned into a hide on PvP outposts.
    /// </summary>
    [PunRPC]
    private void RpcShowPlayerInvulnerabilityBuff(bool show)
    {
        if (show)
            show = !GameStateManager.IsPvPOutpost;
        tr.Find("InvulnBuffFX").gameObject.SetActive(show);
    }

    /// <summary>
    /// A 0.0625 s flash sent to other clients when a hammer hit is refused because PvP is off.
    /// </summary>
    [PunRPC]
    private void RpcFlashPlayerInvulnerabilityBuff()
    {
        tr.Find("InvulnBuffFX").gameObject.SetActive(!GameStateManager.IsPvPOutpost);
        Invoke(nameof(HideInvulnerabilityBuff), 0.0625f);
    }

    private void HideInvulnerabilityBuff()
    {
        tr.Find("InvulnBuffFX").gameObject.SetActive(false);
    }

    #endregion

    #region Ghost Materials

    /// <summary>
    /// Ghosts, remote avatars gone silent (photon limbo) and invisible teammates all get the ghost
    /// material.
    /// </summary>
    public void UpdateGhostMaterial()
    {
        if (isGhost || isInPhotonLimbo || (isInvisible && IsOnLocalPlayersTeam()))
            SetGhostMaterial();
        else
            UnsetGhostMaterial();
    }

    public void SetGhostMaterial()
    {
        // These material setters do nothing until atlasing has produced atlasedMeshMaterial.
        if (!atlasingIsComplete)
            return;

        Material mat = atlasedMeshMaterial;
        mat.SetFloat("_dyeAmount", 1f);
        mat.SetFloat("_skinColorAmount", 1f);
        mat.SetFloat("_teamColorAmount", 0f);
    }

    public void UnsetGhostMaterial()
    {
        if (!atlasingIsComplete)
            return;

        Material mat = atlasedMeshMaterial;
        mat.SetFloat("_dyeAmount", 0f);
        mat.SetFloat("_skinColorAmount", 0f);
        mat.SetFloat("_teamColorAmount", 0.98f);
        // Re-applies the team colour after restoring the team colour amount.
        SetTeamColor();
    }

    /// <summary>
    /// The invisible and visible materials both keep the team colour at 0.98 and differ only in the
    /// dye and skin amounts.
    /// </summary>
    public void SetInvisibleMaterial()
    {
        if (!atlasingIsComplete)
            return;

        Material mat = atlasedMeshMaterial;
        mat.SetFloat("_dyeAmount", 1f);
        mat.SetFloat("_skinColorAmount", 1f);
        mat.SetFloat("_teamColorAmount", 0.98f);
        SetTeamColor();
    }

    public void UnsetInvisibleMaterial()
    {
        if (!atlasingIsComplete)
            return;

        Material mat = atlasedMeshMaterial;
        mat.SetFloat("_dyeAmount", 0f);
        mat.SetFloat("_skinColorAmount", 0f);
        mat.SetFloat("_teamColorAmount", 0.98f);
        SetTeamColor();
    }

    public void UpdateInvisibleMaterial()
    {
        if (isGhost || (isInvisible && IsOnLocalPlayersTeam()))
            SetInvisibleMaterial();
        else
            UnsetInvisibleMaterial();
    }

    /// <summary>
    /// The layer check makes this a no-op for a player who is already a ghost. Desaturation applies
    /// only on the owner who is out of lives.
    /// </summary>
    public void SetGhost()
    {
        if (gameObject.layer == ghostLayer)
            return;

        animator.SetBool("ghost", true);
        gameObject.layer = ghostLayer;
        if (livesLeft <= 0 && hasAuthority)
            UGen.SetSaturation(true);

        // Remote ghosts hide their jetpack. The owner gets a jetpack and a following ghost sound
        // when it has none, during destruction, outside free camera.
        if (hasJetpack && !hasAuthority)
            HideJetpack();
        else if (!hasJetpack && GameStateManager.isStateDestruction && !CameraManager.isFree && hasAuthority)
        {
            CmdSetJetpack(true);
            if (this == localInstance)
                ghostSoundResult = MasterAudio.PlaySound3DFollowTransform("ghostFly", tr);
        }

        UpdateGhostMaterial();
    }

    /// <summary>
    /// Removes any jetpack, even one held before becoming a ghost, and stops the local ghost sound.
    /// </summary>
    public void UnsetGhost()
    {
        if (gameObject.layer == playerLayer)
            return;

        animator.SetBool("ghost", false);
        if (hasJetpack)
            AbandonJetpack(true);
        gameObject.layer = playerLayer;
        if (hasAuthority)
            UGen.SetSaturation(false);

        if (this == localInstance && ghostSoundResult != null)
        {
            ghostSoundResult.ActingVariation.Stop(false);
            ghostSoundResult = null;
        }

        UpdateGhostMaterial();
    }

    #endregion

    #region Hits And Deaths

    /// <summary>
    /// Runs on every client and is ignored outside destruction. The attacker records the hit,
    /// counting it as a kill when hp is zero or less. The floating number is rounded, so 12.6 shows
    /// "-13" and 0.4 shows nothing. The hit effect and the hp value are applied even when the
    /// attacker is not found.
    /// </summary>
    [PunRPC]
    private void RPCPlayerHit(int hitByPhotonPlayerId, float hpRemaining, float damage, WeaponFamily weapon)
    {
        if (!GameStateManager.isStateDestruction)
            return;

        PlayerOrAi attacker = GetFromPlayerId(hitByPhotonPlayerId, false);
        if (attacker != null)
        {
            attacker.AddHit(playerId, hpRemaining <= 0, attacker.isInGizmo, false, weapon);

            int shownDamage = Mathf.RoundToInt(damage);
            if (shownDamage > 0)
            {
                FloatingText.Create(string.Format("-{0}", shownDamage), Color.red, tr.position, 1f, 1f, 1.215f);
                if (_damageMaterial)
                    TRoutine.Start(this, ShowDamageMaterial(), true);
            }

            // Only the client of the attacker adds the score point and moves tag or infection
            // state.
            if (attacker == localInstance)
            {
                ScoreManager.pointsScored++;

                // In normal tag, being hit by whoever is "it" makes the victim "it". In reverse
                // tag, hitting the player who is "it" makes the attacker "it".
                if (MiniGame.MiniGameS<MiniGame.Tag>.isActive)
                {
                    if (MiniGame.MiniGameS<MiniGame.Tag>.instance.isReverseTag)
                    {
                        if (MiniGame.Tag.IsIt(this))
                            MiniGame.MiniGameS<MiniGame.Tag>.instance.SetIt(attacker);
                    }
                    else if (MiniGame.Tag.IsIt(attacker))
                        MiniGame.MiniGameS<MiniGame.Tag>.instance.SetIt(this);
                }

                if (MiniGame.MiniGameS<MiniGame.Infection>.isActive && MiniGame.Infection.IsInfected(attacker))
                {
                    MiniGame.Infection.SetInfected(attacker, this);
                    onInfected.Invoke();
                    SingleMonoBehaviour<KillFeed>.instance.RegisterInfection(hitByPhotonPlayerId, photonView.ownerId);
                }
            }
        }

        MatExplosion.Add(hitEffectPrefab, tr.position, (quaternion)tr.rotation, tr, 1f);
        SetHP(hpRemaining);
    }

    /// <summary>
    /// Runs on every client. It leaves any seat, records the death, and clears BFG, stun, fire,
    /// poison and speed. One life is lost unless lives are unlimited, and reaching zero lives turns
    /// the player into a ghost.
    /// </summary>
    [PunRPC]
    private void RPCDeatchMatchPlayerDied(int hitByPhotonPlayerId)
    {
        SetDrivingLocal(null);
        RegisterDeath(hitByPhotonPlayerId);

        if (hitByPhotonPlayerId == PhotonNetwork.LocalPlayer.ActorNumber)
        {
            UGen.GALogEvent("PlayerKilledBattle");
            if (LoginManager.player.matches < 1)
                UGen.GALogEventWithMaxLimit("FirstMatchPlayerKilled", 1);
        }

        bfgEndTime = 0;
        stunEndTime = 0;
        onFireEndTime = 0;
        poisonedEndTime = 0;
        EndSpeedBuff();

        if (animator)
        {
            animator.SetBool("stunned", false);
            animator.SetTrigger(animIdDeath);
        }

        if (livesLeft > 0 && !ScoreManager.isUnlimitedLives)
        {
            SetLivesLeft((byte)(livesLeft - 1));
            if (livesLeft == 0)
            {
                SetGhost();
                if (hasAuthority)
                    SingleModalContent<DialogBox>.instance.OpenNotification(
                        "You have on lives left. \nYou will continue as a Ghost.", null, "");
            }
        }

        SingleMonoBehaviour<KillFeed>.instance?.RegisterKill(hitByPhotonPlayerId, photonView.ownerId);
        ScoreManager.ScoreOrLivesChanged();
        // Only the master client checks the victory conditions, which keeps clients from deciding
        // the end on their own.
        if (PhotonNetwork.IsMasterClient)
            ScoreManager.CheckVictoryConditions();
    }

    /// <summary>
    /// Only the local player's own deaths are added to its login stats.
    /// </summary>
    protected override void OnDeath(bool isAssist, int hitByPlayerId)
    {
        if (IsLocalPlayer())
            LoginManager.player.AddDeath();
    }

    #endregion

    #region Lifecycle

    /// <summary>
    /// The first thing that runs on each client for a new avatar. It links the Photon player's
    /// TagObject to this object and registers it. It sets up hp, rigidbody and avatar, which is why
    /// rb is unavailable before this runs. maxHp is base plus level × per-level, with the level
    /// read from LoginManager.player, and keep-away forces it to 4.
    /// </summary>
    public void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        Player sender = info.Sender;
        sender.TagObject = this;
        if (hasAuthority)
            localInstance = this;

        allPlayers.Add(this);
        all.Add(this);

        maxHp = Config.hpBase;
        if (LoginManager.player != null)
            maxHp += LoginManager.player.level * Config.hpPerLevel;
        if (PhotonProps.GetGameMode(PhotonNetwork.CurrentRoom) == GameMode.keepAway)
            maxHp = 4f;
        SetHP(maxHp);

        rb = GetComponent<Rigidbody>();
        rb.maxDepenetrationVelocity = 12f;
        rb.mass = massDefault;

        UpdateAvatar();

        // Remote copies move only by velocity taken from serialization. Gravity is switched on for
        // them only while the owner reports flight.
        if (!hasAuthority)
            rb.useGravity = false;
        else
            LoginManager.lastInputTime = Time.time;

        livesLeft = PhotonProps.GetLives(GetPhotonPlayer());
        UpdatePlayerText();
        healthbar.SetSource(this);
        healthbar.Refresh();
        // Gives 6 s of grace before the silence checks in Update treat a remote copy as stalled or
        // in limbo.
        lastReceivedPhotonUpdate = Time.time + 6;
        gameObject.name = GetType().Name + "-" + sender.NickName;

        // In pre-lobby, except in backyard brawl, the avatar does not collide with any gizmo that
        // already exists.
        if (NetworkManager.isPreLobby && !ScoreManager.isBackyardBrawl)
        {
            foreach (Gizmo gizmo in Gizmo.all)
                gizmo.IgnoreCollisionsWith(sphereCollider, true);
        }
    }

    /// <summary>
    /// Rebuilds the mesh and outfit from the owner's appearance property. The team is chosen only
    /// when this avatar is the master's own, and is then read from Photon properties with 0 as the
    /// default. Remote animators stop updating transforms while off-screen.
    /// </summary>
    [PunRPC]
    public void UpdateAvatar()
    {
        Player player = GetPhotonPlayer();
        CreateAvatarMesh();
        var outfitData = new AvatarOutfitData(player, PhotonProps.GetAppearance(player));
        RefreshRoleplaySet(outfitData);

        if (hasAuthority)
        {
            localInstance?.SetGizmoMeter(100);
            RefreshRentals();
        }

        if (hasAuthority && PhotonNetwork.IsMasterClient)
            Team.ChooseTeamForPlayer(player);

        SetTeam(PhotonProps.GetTeam(player, 0));
        meleeWeapon = tr.Find("Avatar_Mesh/Avatar_Animator/GR_R_HAND/Bazooka_Offset/MeleeHammerA").gameObject;

        animator.cullingMode = hasAuthority
            ? AnimatorCullingMode.AlwaysAnimate
            : AnimatorCullingMode.CullUpdateTransforms;
    }

    /// <summary>
    /// For the owner, logs each role-play set's dance unlock, capped at one event per set type by
    /// GALogEventWithMaxLimit.
    /// </summary>
    private void RefreshRoleplaySet(AvatarOutfitData outfitData)
    {
        outfitData.RefreshTraitGroup();
        roleplaySetData = outfitData.RoleplaySetData;

        if (!hasAuthority || roleplaySetData == null)
            return;

        ProgressionDataManager.SyncMetricWithServer(ProgressionMetric.RoleplaySetWorn, roleplaySetData.GroupId);

        if (roleplaySetData.RoleplaySetType == RoleplaySetType.PunkRocker)
            UGen.GALogEventWithMaxLimit("PunkRockerDanceUnlocked", 1);
        else if (roleplaySetData.RoleplaySetType == RoleplaySetType.Ninja)
            UGen.GALogEventWithMaxLimit("NinjaDanceUnlocked", 1);
        else if (roleplaySetData.RoleplaySetType == RoleplaySetType.Pirate)
            UGen.GALogEventWithMaxLimit("PirateDanceUnlocked", 1);
        else if (roleplaySetData.RoleplaySetType == RoleplaySetType.Scientist)
            UGen.GALogEventWithMaxLimit("ScientistDanceUnlocked", 1);
    }

    private void RefreshRentals()
    {
    }

    public void UpdatePlayerText()
    {
        healthbar.Refresh();
    }

    public void ClearSessionStats()
    {
        hits.Clear();
        deaths.Clear();
        isDominating.Clear();
        dominatedBy.Clear();
        stats = new PlayerMatchStats();
    }

    /// <summary>
    /// Scene pickups are re-enabled only while still in a room. The pose is cached only when the
    /// local player is destroyed while disconnected. Driving is cleared before leaving the static
    /// lists.
    /// </summary>
    private void OnDestroy()
    {
        SetDancingFlag(false);

        if (PhotonNetwork.InRoom)
        {
            if (hasWeapon && sceneWeaponPickup != null)
            {
                sceneWeaponPickup.SetActive(true);
                sceneWeaponPickup = null;
            }

            if (sceneJetpackPickup != null)
            {
                sceneJetpackPickup.SetActive(true);
                sceneJetpackPickup = null;
            }
        }

        if (IsLocalPlayer())
            UGen.GALogMinigameEvent("", "");

        if (localInstance == this && !PhotonNetwork.IsConnected)
        {
            cachedPlayer = this;
            cachedLastPosition = tr.position;
            cachedLastRotation = tr.rotation;
        }

        SetDrivingLocal(null);
        if (localInstance == this)
            localInstance = null;

        allPlayers.Remove(this);
        all.Remove(this);
    }

    #endregion

    #region Serialization

    /// <summary>
    /// On write the layout is: 8-bit flags, position unless in a gizmo, yaw if sentRotation, pitch
    /// if holding a weapon, then the held voxel id and pose. The read branch must consume the same
    /// fields under the same conditions and in the same order.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {
            var writer = default(BitStreamWriter);
            PhotonStateFlags flags = 0;

            // A held voxel that belongs to a gizmo is not sent here and holdingBlock stays clear.
            var heldVoxel = NVRPlayer.heldClean as VoxelData;
            if (heldVoxel)
            {
                if (heldVoxel.isInGizmo)
                    heldVoxel = null;
                else
                    flags |= PhotonStateFlags.holdingBlock;
            }

            if (isInGizmo)
                flags |= PhotonStateFlags.isInGizmo;
            // Yaw is sent on foot, and in a gizmo only for a passenger holding a weapon. A
            // driver's facing follows the gizmo.
            if (!isInGizmo || (!isDriving && hasWeapon))
                flags |= PhotonStateFlags.sentRotation;
            if (inFlight)
                flags |= PhotonStateFlags.inFlight;
            if (flightState == FlightState.rising)
                flags |= PhotonStateFlags.inFlightRising;
            if (triggerPressed)
                flags |= PhotonStateFlags.triggerPressed;
            if (hasWeapon)
                flags |= PhotonStateFlags.hasWeapon;

            writer.WriteUInt((uint)flags, 8);

            if (!isInGizmo)
                writer.WritePosition(rb.position);

            if ((flags & PhotonStateFlags.sentRotation) != 0)
                writer.WriteEulerAngle(rb.rotation.eulerAngles.y);

            // Pitch is packed with WriteFraction(…, 7, -2), and the receiver reads it with the
            // same arguments.
            if (hasWeapon)
                writer.WriteFraction(viewPitch, 7, -2);

            if (heldVoxel.IsNotNull())
            {
                writer.WriteULong((ulong)heldVoxel.id, 64);
                Rigidbody heldRb = heldVoxel.rb;
                if (heldRb)
                {
                    writer.WritePosition(heldRb.position);
                    writer.WriteRotation(heldRb.rotation);
                }
                else
                {
                    writer.WritePosition(heldVoxel.transform.position);
                    writer.WriteRotation(heldVoxel.transform.rotation);
                }
            }

            stream.SendNext(writer.GetBuffer());
            return;
        }

        // The time since the previous packet decides below whether to snap the position.
        float now = Time.time;
        float sinceLastUpdate = now - lastReceivedPhotonUpdate;
        lastReceivedPhotonUpdate = now;

        var reader = new BitStreamReader((byte[])stream.ReceiveNext());
        var received = (PhotonStateFlags)reader.ReadUInt(8);

        // If the local copy still thinks it is seated, it leaves the seat. It snaps when the error
        // is over 8 units (64 = 8²) or the previous packet is over 2 s old. Otherwise it chases
        // with velocity equal to 10× the error, capped at 48: 1 unit behind gives 10, and 6 units
        // behind gives 60, clamped to 48.
        if (!received.HasFlag(PhotonStateFlags.isInGizmo))
        {
            if (isInGizmo)
                SetDrivingLocal(null);

            Vector3 position = reader.ReadPosition();
            Vector3 delta = position - tr.position;
            if (delta.sqrMagnitude > 64f || sinceLastUpdate > 2f)
            {
                rb.position = position;
                rb.velocity = Vector3.zero;
            }
            else
                rb.velocity = UGen.ClampMag(delta * 10f, 48f);
        }

        if ((received & PhotonStateFlags.sentRotation) != 0)
            rb.rotation = Quaternion.Euler(0, reader.ReadEulerAngle(), 0);

        // Reads the local seated state, which may just have been cleared above.
        if (!isInGizmo)
        {
            FlightState receivedFlightState;
            if ((received & PhotonStateFlags.inFlight) != 0)
            {
                receivedFlightState = (received & PhotonStateFlags.inFlightRising) != 0
                    ? FlightState.rising
                    : FlightState.falling;
                // Gravity is on only while the owner is airborne, so grounded remote copies do not
                // sink between packets.
                if (!rb.useGravity)
                    rb.useGravity = true;
            }
            else
            {
                receivedFlightState = FlightState.onGround;
                if (rb.useGravity)
                    rb.useGravity = false;
            }

            if (receivedFlightState != flightState)
            {
                flightState = receivedFlightState;
                animator.SetInteger(animIdFlyingState, (int)receivedFlightState);
            }
        }

        // Destroyed weapons are removed before the received pitch is applied to the remaining
        // weapons.
        if (received.HasFlag(PhotonStateFlags.hasWeapon))
        {
            viewPitch = reader.ReadFraction(7, -2);
            CleanWeaponList();
            SetWeaponRotations(viewPitch);
        }

        bool remoteTriggerPressed = received.HasFlag(PhotonStateFlags.triggerPressed);
        if (remoteTriggerPressed != triggerPressed)
        {
            triggerPressed = remoteTriggerPressed;
            foreach (Weapon w in weaponList)
                w.TriggerChange(triggerPressed);
        }

        // The block fields are always read when the flag is set and applied only during
        // destruction. The same snap-or-chase rule as the player moves the block's rigidbody. A
        // block without a rigidbody is placed directly.
        if (received.HasFlag(PhotonStateFlags.holdingBlock))
        {
            long voxelId = (long)reader.ReadULong(64);
            Vector3 heldPosition = reader.ReadPosition();
            Quaternion heldRotation = reader.ReadRotation();

            if (SingleMonoBehaviour<GameStateManager>.instance && GameStateManager.isStateDestruction)
            {
                VoxelData vd = DestructionGameStateManager.GetVoxelData(voxelId);
                if (vd)
                {
                    vd.SetFree(false, false);
                    if (vd.rb)
                    {
                        Vector3 delta = heldPosition - vd.rb.position;
                        if (delta.sqrMagnitude > 64f)
                        {
                            vd.rb.position = heldPosition;
                            vd.rb.rotation = heldRotation;
                            return;
                        }

                        vd.rb.velocity = UGen.ClampMag(delta * 10f, 48f);
                        NetworkManager.RotateTowardsOnSerialize(heldRotation, vd.rb);
                        return;
                    }

                    vd.transform.position = heldPosition;
                    vd.transform.rotation = heldRotation;
                }
            }
        }
    }

    #endregion

    #region Turning

    /// <summary>
    /// Stores the raw deltas, then adds the pitch delta and clamps to ±80°. A pitch change over
    /// 0.1° delays auto re-centering by 2 s. On foot, weapons follow pitch here; when seated,
    /// Update does it. Dead players still pitch but do not turn.
    /// </summary>
    public void ApplyTurnAndPitch(float turnDelta, float pitchDelta, bool clampTurn = false)
    {
        TurnDelta = turnDelta;
        PitchDelta = pitchDelta;
        viewPitch += pitchDelta;
        if (Mathf.Abs(pitchDelta) > 0.1f)
            trackedTime = Time.time + centerTimer;
        viewPitch = Mathf.Clamp(viewPitch, minimumPitch, maximumPitch);

        if (gizmoSeat == null)
            SetWeaponRotations(viewPitch);

        if (catapultAnimator)
        {
            catapultAnimator.SetBool(animationTurnLeft, turnDelta > 0);
            catapultAnimator.SetBool(animationTurnRight, turnDelta < 0);
        }

        if (isDead)
            return;

        Quaternion rotation = Quat.RotatedLY(tr.localRotation, turnDelta * Mathf.Deg2Rad);
        // Limits the body yaw to MaxTurnAngle from the avatar mesh and adds the overshoot to
        // TurnDelta. With 90 allowed and a relative angle of 100, the body stops at the limit and
        // TurnDelta gets -10 added.
        if (clampTurn)
        {
            Quaternion avatarRotation = avatarTr.rotation;
            Quaternion relative = Quat.TDot(avatarRotation, rotation);
            float angle = uMath.WrapAngleD(relative.eulerAngles.y);
            float angleMagnitude = Math.Abs(angle);
            int angleSign = Math.Sign(angle);
            Quaternion limit = Quaternion.Euler(0, MaxTurnAngle * -angleSign, 0);
            if (angleMagnitude > MaxTurnAngle)
            {
                rotation = Quat.TDot(limit, avatarRotation);
                TurnDelta += (angleMagnitude - MaxTurnAngle) * -angleSign;
            }
        }

        // The mesh's world rotation is saved and restored, so turning the body does not spin the
        // mesh at once. Update then slerps the mesh back toward the body.
        Quaternion keptAvatarRotation = avatarTr.rotation;
        tr.localRotation = rotation;
        avatarTr.rotation = keptAvatarRotation;
    }

    public void ForceOffFlight()
    {
        inFlightMode = false;
    }

    /// <summary>
    /// Airborne is split into rising and falling by the sign of vertical velocity.
    /// resetInAirJumpCount is ORed in, so 1 grants the stored air jump and 0 leaves it unchanged.
    /// The animator is written only when the state changes.
    /// </summary>
    private void SetInFlight(bool _inFlight, int resetInAirJumpCount)
    {
        FlightState state;
        if (_inFlight)
            state = rb.velocity.y >= 0 ? FlightState.rising : FlightState.falling;
        else
            state = FlightState.onGround;

        inAirJumpCount |= (byte)resetInAirJumpCount;
        if (state == flightState)
            return;

        flightState = state;
        animator.SetInteger(animIdFlyingState, (int)flightState);
    }

    #endregion

    #region Gizmos

    internal void DestroyGizmo()
    {
        if (!isInGizmo) return;
        var g = GetGizmo();
        g.CmdDie(g.lastHitPlayer);
    }

    #endregion

    #region Other

    private GameObject lastStandingOn;

    /// <summary>
    /// Runs only when the surface under the feet changes. A buff is collected and never stored as
    /// the surface. A non-voxel surface gives the grass footstep, and a voxel picks its sound by
    /// type.
    /// </summary>
    private void ProcessLastStandingOn(GameObject hitGo)
    {
        if (hitGo == lastStandingOn) return;

        if (Layer.IsLayerBuff(hitGo))
            ProcessBuffOrCoinCollision(hitGo);
        else
        {
            lastStandingOn = hitGo;

            VoxelData _vd = hitGo.GetVoxelData();
            if (_vd == null)
                footstepSound = "footstepGrass";
            else
            {
                switch (_vd.voxelType)
                {
                    case VoxelType.water:
                    case VoxelType.puddle:
                    case VoxelType.waterH3x3:
                        footstepSound = "footstepWater";
                        break;

                    case VoxelType.lava:
                        footstepSound = "footstepLava";
                        break;

                    case VoxelType.ice:
                        footstepSound = "footstepIce";
                        break;

                    case VoxelType.rubber:
                    case VoxelType.rubberFoundation:
                    case VoxelType.bouncyMushroom:
                        footstepSound = "footstepRubber";
                        break;

                    case VoxelType.respawning:
                    case VoxelType.respawningFall:
                        footstepSound = "footstepHedge";
                        break;

                    default:
                        footstepSound = "footstepConcrete";
                        break;
                }


                // Relies on the note voxel types lying between noteC0 and noteC1 in the enum.
                if (_vd.voxelType >= VoxelType.noteC0 &&
                    _vd.voxelType <= VoxelType.noteC1)
                    ((NoteVoxel)_vd).Trigger();

                // Only the owner spawns loot while the game runs and it is not a ghost, or tries
                // to claim a treasure-hunt key.
                if (hasAuthority)
                {
                    if (GameStateManager.gameStarted && !isGhost)
                    {
                        if (_vd is LootVoxelData)
                        {
                            ConstructionManager.CmdSpawnLoot(_vd.id);
                        }
                    }
                    
                    if (_vd.voxelType == VoxelType.capsuleFlower)
                        ((CapsuleFlowerBlock)_vd).TryToClaimTreasureHuntKey();
                }
            }
        }
    }

    /// <summary>
    /// Reads lastStandingOn, the last surface FixedUpdate found.
    /// </summary>
    private bool IsStandingOnLava() => lastStandingOn.GetVoxelType() == VoxelType.lava;

    #endregion

    float lastTurn;
    private bool meleeSwingSoundPlayedVR = false;

    #region Auto-Step

    private float autoStepVrRate = autoStepVrRateMin;
    private const float autoStepVrRateMax = 7f, autoStepVrRateMin = 2.7f, autoStepVrRateChange = 1.25f;

    #endregion

    #region Combo

    /// <summary>
    /// Kills closer together than this many seconds count toward one combo in AddToHitFeed.
    /// </summary>
    private const float comboTime = 15f;
    /// <summary>
    /// Update moves viewPitch back toward 0 only after this time passes.
    /// </summary>
    private float trackedTime;

    #endregion

    #region Tick stuff

    internal struct Contact
    {
        public float3 contactPoint;
        public float3 normal;
        public float d;
        public float weight;
        public bool isValid;
    }

    internal float3 groundNormal = new(0, 1, 0);

    /// <summary>
    /// The last deltas stored by ApplyTurnAndPitch. TurnDelta also includes any overshoot returned
    /// by the turn clamp.
    /// </summary>
    public float TurnDelta;
    public float PitchDelta;

    Coroutine pressHold;
    /// <summary>
    /// Waits holdTime and then calls onHold if one was given.
    /// </summary>
    IEnumerator PressHold(float holdTime, Action onHold)
    {
        yield return new WaitForSeconds(holdTime);
        if (onHold != null)
            onHold();
    }

    /// <summary>
    /// For remote copies, the time the last packet arrived. It is set 6 s ahead as a grace period,
    /// and Update moves it back by 1 so the one-time velocity stop does not repeat.
    /// </summary>
    private float lastReceivedPhotonUpdate;

    /// <summary>
    /// Set by Update when a remote copy has been silent for more than 4.5 s. It switches the ghost
    /// material on.
    /// </summary>
    [NonSerialized] public bool isInPhotonLimbo;

    internal float sightInspectDistance = 1024f;

    #region Traces

    /// <summary>
    /// Static, so all instances share one set of smoothed ray lengths, one component per entry in
    /// traceDirs.
    /// </summary>
    private static Vector4 smoothedTraceDistances;

    private Vector3[] lastHandZ = new Vector3[2];

    #endregion

    internal Transform lastUsedDemoBlock;

    #endregion

    #region Emote

    /// <summary>
    /// Empty until ProcessLastStandingOn first picks a surface sound.
    /// </summary>
    private string footstepSound = "";

    /// <summary>
    /// Queued by DoEmote and sent once by the next Update, then reset to none.
    /// </summary>
    private Emote externallyRequestedEmote = Emote.none;

    /// <summary>
    /// Four horizontal directions, -x, -z, +z and +x, used for the boundary warning rays in Update.
    /// </summary>
    private static Vector3[] traceDirs = new[]
        {new Vector3(-1, 0, 0), new Vector3(0, 0, -1), new Vector3(0, 0, 1), new Vector3(1, 0, 0)};

    #endregion

    #region Signature Moves

    /// <summary>
    /// Created on first use by BossHitCameraShake.
    /// </summary>
    private CameraShakeData bossSlamShake;
    internal string danceAnimationName = "emoteDance";

    public void DoEmote(Emote emote)
    {
        externallyRequestedEmote = emote;
        UGen.GALogEvent("EMO_USED");
        UGen.GALogEventWithCondition("D0EMO_USED", LoginManager.IsD0);
    }

    /// <summary>
    /// The null check after the wait covers objects destroyed in the meantime.
    /// </summary>
    public IEnumerator HideObject(GameObject go, float delay)
    {
        yield return new WaitForSeconds(delay);
        if (go == null)
            yield break;
        go.SetActive(false);
    }

    public IEnumerator DisableSignatureMoveBool(int sigBool, float delay)
    {
        yield return new WaitForSeconds(delay);
        if (animator == null)
            yield break;
        animator.SetBool(sigBool, false);
    }

    /// <summary>
    /// Sets the animator's role-play state and the hammer swing duration from the worn set, or to
    /// the defaults without one. A set plays danceAnimationName with its own particle effect;
    /// otherwise the plain dance plays.
    /// </summary>
    public void SignatureMove()
    {
        RoleplaySetData data = roleplaySetData;
        animator.SetInteger(animRoleplaySetState, data?.AnimId ?? 0);
        meleeSwingDuration = data != null ? roleplaySetData.HammerDuration : meleeSwingDurationDefault;

        if (data != null)
        {
            if (data.RoleplaySetType == RoleplaySetType.PunkRocker)
                UGen.GALogEvent("PunkRockerDanced");
            else if (data.RoleplaySetType == RoleplaySetType.Ninja)
                UGen.GALogEvent("NinjaDanced");
            else if (data.RoleplaySetType == RoleplaySetType.Pirate)
                UGen.GALogEvent("PirateDanced");
            else if (data.RoleplaySetType == RoleplaySetType.Scientist)
                UGen.GALogEvent("ScientistDanced");

            ProgressionDataManager.TrackSignatureMoveUsed(data.GroupId);
            ExpressEmote(danceAnimationName, data.sigMoveParticleEffectId);
        }
        else
        {
            string emoteDance = "emoteDance";
            ExpressEmote(emoteDance, 0);
            if (GameStateManager.IsCommonsOutpost) 
                ProgressionDataManager.SyncMetricWithServer(ProgressionMetric.DanceCommons);
        }
    }

    /// <summary>
    /// Returns without doing anything if a clip whose name contains animationName is already
    /// playing on layer 0, so repeated presses do not restart the dance.
    /// </summary>
    public void ExpressEmote(string animationName, EmoteData.ParticleEffectId particleEffectId)
    {
        foreach (var clip in animator.GetCurrentAnimatorClipInfo(0))
        {
            if (clip.clip.name.Contains(animationName))
                return;
        }

        var animationID = Animator.StringToHash(animationName);
        ExpressEmote(animationID, particleEffectId);
    }

    public static readonly int animIdToyCar = Animator.StringToHash("toyCar");
    public static readonly int animIdProfileThumbnail = Animator.StringToHash("profileThumbnail");

    public static readonly int animRoleplaySetState = Animator.StringToHash("roleplaySet");
    public static readonly int animEmoteDanceHash = Animator.StringToHash("emoteDance");

    /// <summary>
    /// Broadcast to All. The particle id is sent as a byte.
    /// </summary>
    public void ExpressEmote(int animationId, EmoteData.ParticleEffectId particleEffectId = EmoteData.ParticleEffectId.none)
    {
        photonView.RPC(nameof(RpcPlayerAnimation), RpcTarget.All, false, animationId, (byte)particleEffectId);
    }

    #endregion

    #region Dash

    /// <summary>
    /// Replaces velocity with the dash vector but keeps the larger vertical speed, so a dash never
    /// cancels upward motion: a vertical speed of 5 with a dash y of 0 stays 5. It also sets the
    /// 1.5 s charge window, a 6 s cooldown unless sped up, mass 100, and a short foot-pull release.
    /// </summary>
    private void DoDash(Vector3 chargeV, bool wantCooldown, bool isDashRamp = false)
    {
        var player = rb;
        if (IsLocalPlayer())
        {
            SingleMonoBehaviour<CameraManager>.instance.AddShake(_boostCameraShake,1);
        }

        Vector3 v = chargeV;
        v.y = math.max(v.y, player.velocity.y);
        player.velocity = v;
        chargeEndTime = Time.time + chargeDuration;
        if (wantCooldown && !hasSpeedBuff) chargeCooldownEnd = Time.time + chargeCooldownDuration;
        rb.mass = massSuper;

        var sfx = isDashRamp ? "DashRamp" : "dash";
        CmdPlaySound(sfx, tr.position);
        DisableFootPull(0.125f);
    }

    #endregion

    #region Low Health

    /// <summary>
    /// Only the local player plays the low-health loop. TakeDamage stops it on death.
    /// </summary>
    public void UE_PlayLowHealthSound()
    {
        if (IsLocalPlayer())
        {
            MasterAudio.PlaySoundAndForget("LowOnHealthLoop");
        }
    }

    public void UE_StopLowHealthSound()
    {
        if (IsLocalPlayer())
        {
            MasterAudio.StopAllOfSound("LowOnHealthLoop");
        }
    }

    #endregion

    #region Animation/Effect/Emote

    /// <summary>
    /// Replaces the previous emoji if it is still active. The new one is parented 3 units above the
    /// avatar and destroyed after 5 s.
    /// </summary>
    [PunRPC]
    private void RpcShowEmote(int _emote)
    {
        if (Emoji.disabled)
            return;

        if (lastEmoji && lastEmoji.activeInHierarchy)
            Destroy(lastEmoji);

        var p = Emoji.GetPrefab((Emote)_emote);

        if (p == null)
            return;

        var emote = Instantiate(p);

        lastEmoji = emote;
        emote.transform.SetParent(tr, false);
        emote.transform.localPosition = new Vector3(0f, 3f, 0f);
        emote.transform.localRotation = Quaternion.identity;


        Destroy(emote, 5f);
    }

    [PunRPC]
    private void RpcPlayerAnimation(int animation, byte particleEffectId)
    {
        // Any animation other than the dance ends the local dancing state, which records the
        // dance-exit analytics.
        if (IsLocalPlayer() && animation != animEmoteDanceHash)
            SetDancingFlag(false);

        //Play particle effect
        if (particleEffectId > 0)
        {
            // Particle id 0 means none, so id n uses prefab index n − 1. Out-of-range ids and
            // missing prefabs are skipped.
            var ps = SingleMonoBehaviour<PrefabLoader>.instance.emoteParticlePrefabs;
            var index = particleEffectId - 1;
            if (ps.Length > index)
            {
                var prefab = ps[index];
                if (prefab != null)
                {
                    var spawned = Instantiate(prefab,
                        tr.position + Vector3.up * 1.75f,
                        tr.rotation,
                        transform.Find("Avatar_Mesh").transform);
                    // The effect is parented to Avatar_Mesh and placed 1.75 up locally, then
                    // removed after 8 s.
                    spawned.transform.localPosition = new Vector3(0f, 1.75f, 0f);
                    spawned.transform.localEulerAngles = new Vector3(0, 0, 0);
                    Destroy(spawned, 8f);
                }
            }
        }

        //Play signature creation accessories
        if (animation == animEmoteDanceHash)
        {
            // Each named prop of the worn set is shown and then hidden after sigMovePropDuration.
            // Names that are not found are skipped.
            if (roleplaySetData != null && roleplaySetData.sigMovePropList != null)
            {
                for (int i = 0; i < roleplaySetData.sigMovePropList.Length; i++)
                {
                    GameObject prop = tr.Find(roleplaySetData.sigMovePropList[i])?.gameObject;
                    if (prop == null)
                        continue;

                    float propHideTime = roleplaySetData.sigMovePropDuration;
                    prop.SetActive(true);
                    TRoutine.Start(HideObject(prop, propHideTime), true);
                }
            }

            if (roleplaySetData != null && !UGen.IsNullOrEmpty(roleplaySetData.sigMoveBool))
            {
                var sigBoolID = Animator.StringToHash(roleplaySetData.sigMoveBool);
                var sigBoolDisableTime = roleplaySetData.SigMoveBoolDuration;
                animator.SetBool(sigBoolID, true);
                // A negative duration leaves the signature animator bool on.
                if (sigBoolDisableTime >= 0)
                    TRoutine.Start(this, DisableSignatureMoveBool(sigBoolID, sigBoolDisableTime), true);
            }
        }

        animator.SetInteger(animRoleplaySetState, roleplaySetData != null ? roleplaySetData.AnimId : 0);

        animator.SetTrigger(animation);
    }

    #endregion

    /// <summary>
    /// Sent to All. When PvP is off, the owner flashes the invulnerability effect to the others and
    /// ignores the hit. Every client that can see the player shows the impact effect. Only the
    /// local player applies the knockback, to the gizmo's rigidbody when seated, and the damage.
    /// </summary>
    [PunRPC]
    internal void RpcPlayerHitByMelee(Vector3 velocityChange, int hitBy, float damage, float effectDuration,
        float fireDamagePerSecond, bool ignoreShield)
    {
        if (hasAuthority && !canPVP)
        {
            photonView.RPC(nameof(RpcFlashPlayerInvulnerabilityBuff), RpcTarget.Others, false);
            return;
        }

        if (CameraManager.IsInView(tr.position))
        {
            MeleeEffectPool.CreateEffect(
                tr.position + Vector3.up,
                Quaternion.Euler(-90, UnityEngine.Random.Range(-180, 180), 0));
        }

        if (!IsLocalPlayer()) return;

        GetEffectiveRigidbody().AddForce(velocityChange, ForceMode.VelocityChange);

        var otherPlayer = GetPlayerFromPhotonPlayerId(hitBy);
        if (otherPlayer)
        {
            // Enemies take damage and, when the hammer has fire damage, start burning. A
            // teammate's hit only plays a sound and clears the stun.
            if (!Team.IsSameTeam(otherPlayer.team, team))
            {
                TakeDamage(damage, hitBy, WeaponFamily.melee, !NetworkManager.isPreLobby);
                if (fireDamagePerSecond > 0)
                    SetOnFire(hitBy, fireDamagePerSecond, effectDuration, WeaponFamily.melee);
            }
            else
            {
                MasterAudio.PlaySoundAndForget("avatarHit");
                stunEndTime = 0;
            }
        }
    }

    private void HideMeleeWeapon() => meleeWeapon.SetActive(false);

    /// <summary>
    /// The remote side of a swing, sent to Others. The hammer is shown only when no weapon is held,
    /// and hidden again after meleeSwingDuration.
    /// </summary>
    [PunRPC]
    private void RpcPlayerSwingMelee()
    {
        MasterAudio.PlaySound3DAtVector3AndForget("hammerSwing", tr.TransformPoint(0, 0, 2));

        animator.SetTrigger(animIdMeleeAttack);
        if (!hasWeapon)
            meleeWeapon.SetActive(true);

        Invoke(nameof(HideMeleeWeapon), meleeSwingDuration);
    }

    #region Analytics

    /// <summary>
    /// Update calls this for about one shot in sixteen. On the listed backyard outposts each weapon
    /// family gets its own event name.
    /// </summary>
    internal void WeaponFireAnalytics()
    {
        bool logBackyard = false;
        if (NetworkManager.isPreLobby)
        {
            switch (NetworkManager.currentOutpostType)
            {
                case OvermapOutpostType.PVP_1:
                case OvermapOutpostType.Christmas_2021:
                case OvermapOutpostType.Christmas_2022:
                    logBackyard = true;
                    string Evt;
                    switch (weaponId.id)
                    {
                        case WeaponFamily.bazooka: Evt = "BackyardRocket"; break;
                        case WeaponFamily.potatoGun: Evt = "BackyardPotato"; break;
                        case WeaponFamily.stunGun: Evt = "BackyardZap"; break;
                        case WeaponFamily.romanCandle: Evt = "BackyardBee"; break;
                        case WeaponFamily.gatlingGun: Evt = "BackyardCherry"; break;
                        case WeaponFamily.boomerang: Evt = "BackyardRang"; break;
                        default: Evt = "BackyardUnknown"; break;
                    }
                    UGen.GALogEvent(Evt);
                    break;
            }
        }

        if (isInGizmo)
        {
            UGen.GALogEvent("GizmoShotsFired");
            if (logBackyard)
                UGen.GALogEvent("BackyardGizmoShot");
            if (ScoreManager.IsActiveMatch)
                if (ScoreManager.isTimeTrialOrAi ||
                    ScoreManager.isRampage ||
                    ScoreManager.isInfection)
                    UGen.GALogEvent("MatchesGizmoShot");
        }
    }

    #endregion

    #region Player General Functionality

    public static List<Weapon> GetCurrentWeaponList()
    {
        return localInstance?.weaponList;
    }


    /// return whether plunger detached and no weapon "unequipped"
    private bool ProcessDropWeapon()
    {
        // For the grappling gun, the first drop detaches the plunger and the weapon is kept. It
        // returns true only in that case, so Update then skips DropEverything.
        if (!hasWeapon)
            return false;

        bool plungerWasDetached = false;
        if (weaponId == WeaponFamily.grapplingGun)
            plungerWasDetached = WeaponDetachPlunger();
        if (!plungerWasDetached)
            AbandonWeapon(false);

        return plungerWasDetached;
    }

    /// <summary>
    /// Every state change ends buffs, refills hp and resets lives to 3, with a 6 s grace period for
    /// the silence checks. Leaving destruction also clears the shield, dominations, ghost state,
    /// weapon and jetpack.
    /// </summary>
    public void GameStateChangedNotify(GameState previousGameState, GameState currentGameState)
    {
        bool exitToDestruction = previousGameState == GameState.destruction;
        bool enterDestruction = currentGameState == GameState.destruction;
        bool enterConstruction = currentGameState == GameState.construction;
        bool enterLobby = currentGameState == GameState.lobby;

        EndInvulnerability();

        EndSpeedBuff();
        bfgEndTime = 0;

        flagsCollected = 0;
        quirkballGoalsScored = 0;

        SetAura(0);
        SetHP(maxHp);
        lastReceivedPhotonUpdate = Time.time + 6;
        // Set directly here. It reaches the Photon properties only when leaving destruction,
        // through SetLivesLeft.
        livesLeft = 3;
        if (exitToDestruction)
        {
            SetHasShield(false);

            ClearDominations();
            UnsetGhost();
            SetLivesLeft(livesLeft);
        }

        if (exitToDestruction && hasWeapon)
            AbandonWeapon(true);
        if ((previousGameState == GameState.lobby && enterConstruction) ||
            exitToDestruction)
        {
            if (hasJetpack)
            {
                AbandonJetpack(true);
            }
        }

        if (hasAuthority)
        {
            LoginManager.lastInputTime = Time.time;
            if (enterDestruction)
            {
                // A non-master client joining a respawn match with limited lives has its lives
                // averaged from the others after 3 s.
                if (ScoreManager.gameModeHasRespawn &&
                    !ScoreManager.isUnlimitedLives &&
                    !PhotonNetwork.IsMasterClient)
                {
                    Invoke(nameof(SetLivesLeftToAverageOfOthers), 3);
                }

                UpdateGhostState();
            }

            UpdateGhostState();


            UpdateMeshRenderer();

            if (isInvisible)
            {
                CancelInvoke(nameof(CmdSetVisible));
                CmdSetVisible();
            }

            // In ball mode, entering the lobby or destruction gives a jetpack unless the setting
            // disables it.
            if ((enterLobby || enterDestruction) && ScoreManager.isDaldatecBall &&
                SettingBlockStatic.IsNotSet(SettingBlock.Setting.disableAutoJetpack) &&
                !hasJetpack)
            {
                CmdSetJetpack(true);
            }
        }
    }

    /// <summary>
    /// Only the owner with limited lives writes the Photon property, which other clients read
    /// through PhotonProps.GetLives.
    /// </summary>
    private void SetLivesLeft(byte _livesLeft)
    {
        livesLeft = _livesLeft;
        if (hasAuthority && !ScoreManager.isUnlimitedLives)
            PhotonProps.Setlives(PhotonNetwork.LocalPlayer, _livesLeft);
    }

    /// <summary>
    /// Applies only after 60 s of match time. Rejoining the same match forces 0 lives, so the
    /// player stays a ghost. Otherwise the integer average of the other players' lives is used: 3,
    /// 2 and 2 give 7 / 3 = 2. With no other players nothing changes.
    /// </summary>
    private void SetLivesLeftToAverageOfOthers()
    {
        if (GameStateManager.GetTimeSinceMatchStart() > 60f)
        {
            if (GameStateManager.isStateDestruction && PhotonNetwork.InRoom)
            {
                int peerCount = 0;
                int totalLives = 0;
                var lastPlayedMatchId = SingleMonoBehaviour<GameStateManager>.instance.lastPlayedMatch;
                var didRejoinSameMatch = false;
                if (lastPlayedMatchId != null &&
                    lastPlayedMatchId == PhotonProps.GetMatchId(PhotonNetwork.CurrentRoom))
                {
                    didRejoinSameMatch = true;
                    peerCount = 1;
                    totalLives = 0;
                }
                else
                    foreach (var peer in allPlayers)
                    {
                        if (peer == this)
                            continue;
                        peerCount++;
                        totalLives += peer.livesLeft;
                    }

                if (peerCount > 0)
                {
                    SetLivesLeft((byte)(totalLives / peerCount));
                    UpdateGhostState();
                    ScoreManager.ScoreOrLivesChanged();
                    if (livesLeft == 0 && hasAuthority)
                        GameStateManager.ShowYouAreDeadMenu(didRejoinSameMatch
                            ? "You have re-entered this match.\nYou will be a ghost until the next match."
                            : "This match is near competion\nYou will be a ghost until the next match.");
                }
            }
        }
    }

    /// <summary>
    /// A gizmo weapon or no weapon is dropped first. In matches and brawls, deploying needs a full
    /// meter of 100 unless in preview mode; without it only an error sound plays. Race mode goes
    /// through ForceDeployGizmo.
    /// </summary>
    public void DeployGizmo(int gizmoID, bool buttonPressed = false, GizmoRecord gizmoRecord = null)
    {
        if (weaponId == WeaponFamily.gizmo || weaponId == WeaponFamily.none)
        {
            AbandonWeapon(false);
        }

        SingleMonoBehaviour<CameraManager>.instance.gameObject.GetComponent<NVRHand>().EndInteraction(false);
        if (GameStateManager.isInActiveMatch || BackyardBrawlMiniGame.SessionIsActive)
        {
            if (!GameStateManager.isPreviewMode && gizmoMeter < 100)
            {
                MasterAudio.PlaySoundAndForget("Error");
                return;
            }
        }

        if (!ScoreManager.isRace)
        {
            SaveLoadManager.DeployGizmo(gizmoID, buttonPressed, gizmoRecord, this, null, true);
            PlayerPrefs.SetInt("canShowGizmoButtonKey", 1);
            TrackGizmoMetrics(gizmoID);
        }
        else
            ForceDeployGizmo(gizmoID, buttonPressed);
    }

    /// <summary>
    /// Ignores the request while the current gizmo has more than half its hp, when the id matches
    /// or is 0. With maxHp 100, hp 60 ignores the request and hp 50 redeploys.
    /// </summary>
    public void ForceDeployGizmo(int gizmoID, bool buttonPressed = false)
    {
        var g = GetGizmo();
        if (g != null && (gizmoID != 0) && gizmoID == g.GizmoId)
        {
            if (g.hp > g.maxHp / 2)
                return;
        }
        else if (g != null && (gizmoID == 0) && g.hp > g.maxHp / 2)
            return;

        SaveLoadManager.DeployGizmo(gizmoID, buttonPressed, null, this, null, true);
        TrackGizmoMetrics(gizmoID);
    }


    /// <summary>
    /// Marks the test-drive target, refreshes the UI that depends on it, then removes the deployed
    /// gizmos and puts the tray away.
    /// </summary>
    public void KillGizmoForNUX()
    {
        if (!PersistantSingletonMonobehaviour<NUXManager>.instance
                .HasCompletedTarget(NUXTarget.GizmoTestDriveAssociation))
        {
            PersistantSingletonMonobehaviour<NUXManager>.instance.SetTarget(
                NUXTarget.GizmoTestDriveAssociation);
        }

        PersistantSingletonMonobehaviour<NUXManager>.instance.TryAdvanceTarget(
            NUXTarget.GizmoTestDriveAssociation);
        UIManager.RefreshForContextChange();
        HUDBehaviour<NavigationPanel>.instance.TryShowEyeDraw();
        SingleWindow<PlayTerminal>.instance.RefreshPlayGateLocks();
        SaveLoadManager.KillDeployedGizmos(this);
        GizmoLoadoutTray.instance.PutAway();
    }

    public void ResetGizmoIdTracker() => _gizmosDeployedInLevel.Clear();

    #region Analytics Helpers

    /// <summary>
    /// The distinct gizmo ids the local player has deployed in this level. ResetGizmoIdTracker
    /// empties it.
    /// </summary>
    HashSet<int> _gizmosDeployedInLevel = new();

    /// <summary>
    /// Only the local player is tracked. In shared pre-lobby outposts, an all-driven metric is sent
    /// once the set holds the id of every demo block; the count comparison is a quick filter before
    /// the loop. In matches, the three-different metric is sent whenever the set holds exactly
    /// three ids after a deploy.
    /// </summary>
    private void TrackGizmoMetrics(int gizmoID)
    {
        if (this == localInstance)
        {
            _gizmosDeployedInLevel.Add(gizmoID);

            if (NetworkManager.isPreLobby && !NetworkManager.isPersonalDaldatec)
            {
                if (_gizmosDeployedInLevel.Count >= GizmoDemoBlock.instances.Length)
                {
                    bool deployedAllGizmos = true;
                    for (int i = 0; i < GizmoDemoBlock.instances.Length; i++)
                    {
                        if (!_gizmosDeployedInLevel.Contains(GizmoDemoBlock.instances[i].GizmoId))
                        {
                            deployedAllGizmos = false;
                            break;
                        }
                    }

                    if (deployedAllGizmos)
                    {
                        if (GameStateManager.IsCommonsOutpost)
                            ProgressionDataManager.SyncMetricWithServer(
                                ProgressionMetric.GizmosAllDrivenCommons);
                        else if (GameStateManager.IsToyboxOutpost)
                            ProgressionDataManager.SyncMetricWithServer(
                                ProgressionMetric.GizmosAllDrivenToybox);
                    }
                }

                ProgressionDataManager.SyncAggregateMetricWithServer(
                    ProgressionMetric.GizmoDeployedCommons);
            }
            else if (GameStateManager.isInActiveMatch)
            {
                ProgressionDataManager.SyncAggregateMetricWithServer(
                    ProgressionMetric.GizmoDeployedMatches);

                if (_gizmosDeployedInLevel.Count == 3)
                    ProgressionDataManager.SyncMetricWithServer(ProgressionMetric.GizmoDeployed3DifferentInMatch);
            }

            ProgressionDataManager.SyncAggregateMetricWithServer(ProgressionMetric.GizmoDeployed);
        }
    }

    #endregion
    

    #region Demo Gizmo

    /// <summary>
    /// From a block, the player is placed 10 units in front of lastUsedDemoBlock, facing its yaw,
    /// so lastUsedDemoBlock must be set in that case.
    /// </summary>
    public GizmoRecord DeployDemoGizmo(int demoID, bool isFromBlock = false)
    {
        Basis.Global(tr);
        if (isFromBlock)
        {
            tr.position = lastUsedDemoBlock.transform.position + lastUsedDemoBlock.transform.forward * 10;
            tr.eulerAngles = new Vector3(0, lastUsedDemoBlock.transform.eulerAngles.y, 0);
        }

        GizmoRecord gizmoRecord = InventoryManager.GetDemoGizmoRecordById(demoID);

        DeployGizmo(gizmoRecord.id, false, gizmoRecord);

        DoDemoAnalytics(gizmoRecord);
        return gizmoRecord;
    }

    /// <summary>
    /// PlayerPrefs counter read with a default of 1, so the first demo ride reports num 1 and
    /// stores 2.
    /// </summary>
    private readonly string numDeployedDemoGizmos = "numDeployedDemoGizmosKey";

    /// <summary>
    /// D0 logins report the time since the stored toy-box entry event, if one exists. Each gizmo
    /// id, or group of ids, has its own event.
    /// </summary>
    private void DoDemoAnalytics(GizmoRecord gizmoRecord)
    {
        int numDeployedSoFar = PlayerPrefs.GetInt(numDeployedDemoGizmos, 1);
        if (LoginManager.IsD0)
        {
            string D0Anlytic = "D0RideToyGizmo";
            float startTime = UGen.GetEventTime("D0EntryInToyBox", true);
            if (startTime >= 0)
            {
                float deltaTime = Time.realtimeSinceStartup - startTime;
                UGen.GALogEvent(D0Anlytic, AnalyticsEventFlags.None, ("value", (object)deltaTime),
                    ("num", (object)numDeployedSoFar));
            }
        }

        if (gizmoRecord.id == 1)
        {
            UGen.GALogEvent("ToyGizmoFlyerTest");
            UGen.GALogEventWithCondition("D0ToyGizmoFlyerTest", LoginManager.IsD0);
        }
        else if (gizmoRecord.id == 2 || gizmoRecord.id == 15)
        {
            UGen.GALogEvent("ToyGizmoBuggyTest");
            UGen.GALogEventWithCondition("D0ToyGizmoBuggyTest", LoginManager.IsD0);
        }
        else if (gizmoRecord.id == 3 || gizmoRecord.id == 11)
        {
            UGen.GALogEvent("ToyGizmoTruckTest");
            UGen.GALogEventWithCondition("D0ToyGizmoTruckTest", LoginManager.IsD0);
        }
        else if (gizmoRecord.id == 4)
        {
            UGen.GALogEvent("ToyGizmoHorseyTest");
            UGen.GALogEventWithCondition("D0ToyGizmoHorseyTest", LoginManager.IsD0);
        }
        else if (gizmoRecord.id == 5 || gizmoRecord.id == 16)
        {
            UGen.GALogEvent("ToyGizmoBikeTest");
            UGen.GALogEventWithCondition("D0ToyGizmoBikeTest", LoginManager.IsD0);
        }
        else if (gizmoRecord.id == 6 || gizmoRecord.id == 19)
        {
            UGen.GALogEvent("ToyGizmoCarTest");
            UGen.GALogEventWithCondition("D0ToyGizmoCarTest", LoginManager.IsD0);
        }
        else if (gizmoRecord.id == 7 || gizmoRecord.id == 12)
        {
            UGen.GALogEvent("ToyGizmoPoliceTest");
            UGen.GALogEventWithCondition("D0ToyGizmoPoliceTest", LoginManager.IsD0);
        }
        else if (gizmoRecord.id == 8)
        {
            UGen.GALogEvent("ToyGizmoBattleRacerTest");
            UGen.GALogEventWithCondition("D0ToyGizmoBattleRacerTest", LoginManager.IsD0);
        }
        else if (gizmoRecord.id == 9)
        {
            UGen.GALogEvent("ToyGizmoScooterTest");
            UGen.GALogEventWithCondition("D0ToyGizmoScooterTest", LoginManager.IsD0);
        }
        else if (gizmoRecord.id == 10 || gizmoRecord.id == 13)
        {
            UGen.GALogEvent("ToyGizmoQBotTest");
            UGen.GALogEventWithCondition("D0ToyGizmoQBotTest", LoginManager.IsD0);
        }
        else if (gizmoRecord.id == 14)
        {
            UGen.GALogEvent("ToyGizmoBattleCatTest");
            UGen.GALogEventWithCondition("D0ToyGizmoBattleCatTest", LoginManager.IsD0);
        }
        else if (gizmoRecord.id == 17)
        {
            UGen.GALogEvent("ToyGizmoMiniTankTest");
            UGen.GALogEventWithCondition("D0ToyGizmoMiniTankTest", LoginManager.IsD0);
        }
        else if (gizmoRecord.id == 18)
        {
            UGen.GALogEvent("ToyGizmoBomberTest");
            UGen.GALogEventWithCondition("D0ToyGizmoBomberTest", LoginManager.IsD0);
        }
        else if (gizmoRecord.id == 20)
        {
            UGen.GALogEvent("ToyGizmoSpeedGliderTest");
            UGen.GALogEventWithCondition("D0ToyGizmoSpeedGliderTest", LoginManager.IsD0);
        }

        UGen.GALogEvent("RideDemoGizmo");
        UGen.GALogEventWithCondition("RideToyGizmo",GameStateManager.IsToyboxOutpost);
        UGen.GALogEventWithCondition("RideCommonsGizmo",GameStateManager.IsCommonsOutpost);

        if (GameStateManager.IsToyboxOutpost)
        {
            UGen.GALogTutEvent("tut_2_RideToyGizmo");
        }
        SingleMonoBehaviour<HUDTutorial>.instance.ShowDialogue(NUXTarget.ExitTestDriveAssociation, false);
        PlayerPrefs.SetInt(numDeployedDemoGizmos, ++numDeployedSoFar);
    }

    #endregion

    private bool remoteIsInDevCameraMode;

    /// <summary>
    /// Static, so only one host-takeover attempt per 8 s is made across all avatars on this client.
    /// </summary>
    private static float lastAttemptedToTakeHost;

    /// <summary>
    /// Runs on every client for this avatar's collisions. The order is: owner camera shake, debris,
    /// buffs, a charge hitting gizmos, charge or infection hits on players, then bullets and tops
    /// unless the contact counts as a normal collision.
    /// </summary>
    public void OnCollisionEnter(Collision collision)
    {
        var hitGo = collision.gameObject;
        var shouldDoCollisionNormal = false;
        var contact = collision.contacts[0];
        var hitPoint = contact.point;
        var normal = contact.normal;
        var thisAsPlayerCharacter = collision.GetPlayer();

        if (Layer.IsLayerBot(hitGo) ||
            Layer.IsLayerWeapon(hitGo))
            shouldDoCollisionNormal = true;

        if (hasAuthority)
        {
            float impactSpeed = collision.relativeVelocity.magnitude;
            // Impacts over 15 shake the camera in proportion, capped at 25: an impact of 20 gives
            // 0.8.
            if (impactSpeed > 15f)
            {
                impactSpeed = math.min(impactSpeed, 25f);
                SingleMonoBehaviour<CameraManager>.instance.AddShake(_bounceCameraShake, impactSpeed / 25f);
                Vibration.Vibrate(75);
            }
        }

        if (Layer.IsLayerDebris(hitGo))
        {
            MasterAudio.PlaySound3DAtVector3AndForget(SoundManager.Id(SoundEvent.impact),
                hitGo.transform.position);
            DebrisHandler.Free(hitGo);
            return;
        }

        if (Layer.IsLayerBuff(hitGo))
        {
            ProcessBuffOrCoinCollision(hitGo);
            return;
        }

        var charging = isCharging;
        if (IsLocalPlayer() && charging)
        {
            var g = hitGo.GetGizmo();
            if (g && !NVRPlayer.Instance.IsHolding(hitGo) && !g.isTractionDisabled)
            {
                // Points from the centre of mass to the contact, tilted up by its length times
                // meleeSwingAttackTime, normalised, then scaled by 16.
                Vector3 dmgV = hitPoint - rb.worldCenterOfMass;
                dmgV.y += dmgV.magnitude * meleeSwingAttackTime;
                dmgV.Normalize();
                g.photonView.RPC(nameof(Gizmo.RPCGizmoHitByMelee), RpcTarget.All, false,
                    dmgV * MELEE_GIZMO_DAMAGE, hitPoint, photonView.ownerId, massSuper, this.team);
            }
        }

        // The condition is (infection mode and infected) or charging. The owner alone acts, and
        // only when the other object is a player.
        if ((ScoreManager.isInfection && MiniGame.Infection.IsInfected(this) || charging) &&
            thisAsPlayerCharacter && hasAuthority)
        {
            var dmgNormal = -normal;

            // Infection spreads only to uninfected players, except on commons outposts. A charge
            // hits in any case, unless the target is a teammate or guarded by the flag.
            if (charging || !MiniGame.Infection.IsInfected(thisAsPlayerCharacter) ||
                GameStateManager.IsCommonsOutpost)
            {
                if (!thisAsPlayerCharacter.IsOnLocalPlayersTeam() &&
                    !thisAsPlayerCharacter.IsProtectedByFlag(dmgNormal.xz(), hitPoint))
                {
                    if (charging)
                        EndChargeAndStop();

                    // The charge still stops in passive spaces and on PvP outposts, but no hit is
                    // sent there.
                    if (!GameStateManager.IsPassiveSpace && !GameStateManager.IsPvPOutpost)
                        thisAsPlayerCharacter.photonView.RPC(nameof(RpcPlayerHitByMelee), RpcTarget.All, false,
                            Quaternion.LookRotation(dmgNormal, Vector3.up) * meleeVelocityChange,
                            photonView.ownerId, massSuper, 0f, 0f, true);
                }
            }
        }

        var otherRigidbody = collision.rigidbody;
        var isBullet = Layer.IsLayerBullet(hitGo);
        var isTop = hitGo.CompareTag("Top");
        var projectileNoteCollision = isBullet || isTop;
        // Slow bodies under 6 units/s (36 = 6²) that are neither bullets nor tops count as normal
        // collisions, and so does anything blocked by the flag.
        if (!otherRigidbody || (otherRigidbody.velocity.sqrMagnitude < 36 && !projectileNoteCollision))
            shouldDoCollisionNormal = true;
        else if (IsProtectedByFlag(normal.xz(), hitPoint))
        {
            shouldDoCollisionNormal = true;
        }

        if (!shouldDoCollisionNormal)
        {
            // Just looks at representation. Does not need voxel 
            if (hitGo.CompareTag("Top"))
            {
                // Only the client with authority over the top reports a non-friendly hit and
                // removes the top.
                var t = hitGo.GetComponent<ExplodingTop>();
                var shooterId = t.GetOwnerId();
                var isNotFriendlyFire = !Team.IsPhotonPlayerIdFriendlyFire(team, shooterId);
                if (t.hasAuthority & isNotFriendlyFire)
                {
                    photonView.RPC(nameof(RpcPlayerHitByExplodingTop), RpcTarget.All, false, t.photonView.ViewID);
                    t.Die();
                }
            }
            else if (Layer.IsLayerBullet(hitGo))
            {
                var b = hitGo.GetComponent<Bullet>();
                var shooterId = b.GetOwnerId();
                if (b.hasAuthority)
                {
                    var isNotFriendlyFire = !Team.IsPhotonPlayerIdFriendlyFire(team, shooterId);
                    // Non-friendly bullets from someone else count. Buff-gun bullets count even
                    // from teammates. Each bullet also has to pass CheckSetCanDamage.
                    if ((isNotFriendlyFire && shooterId != playerId) || b is BuffGunBullet)
                    {
                        if (b.CheckSetCanDamage(this))
                        {
                            if (b is StunGunBullet)
                            {
                                photonView.RPC(nameof(RpcPlayerHitByStunGun), RpcTarget.All, false);
                                b.Die();
                            }
                            else if (b is not BuffGunBullet)
                            {
                                var t = b.CalculateDamage();
                                if (t > 0)
                                {
                                    // Broadcast so every client shows the hit effect, while only
                                    // the owner applies the damage.
                                    photonView.RPC(nameof(RpcPlayerTakeDamage), RpcTarget.All, false,
                                        t, shooterId, b.effectDuration, b.fireDamagePerSecond, b.weaponId.data, hitPoint,
                                        normal);

                                    // The shooter regains damage × hpSteal over effectDuration
                                    // through its own coroutine.
                                    if (b.hpSteal > 0)
                                    {
                                        PlayerOrAi source = b.spawner;
                                        if (source)
                                        {
                                            source.StartCoroutine(
                                                source.StealHpCoroutine(t * b.hpSteal, b.effectDuration));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    #endregion

    #region Buffs

    /// <summary>
    /// The coin count and removal run on every client that sees the collision, while sounds and
    /// team buffs are owner-only. Buffs are owner-only: ghosts take only extra lives, and nothing
    /// is taken after the game ends. A rejected buff plays the invalid sound and stays in place.
    /// </summary>
    internal override void ProcessBuffOrCoinCollision(GameObject other)
    {
        var coin = other.GetComponent<Coin>();
        if (coin)
        {
            if (!ScoreManager.isCoinAI)
            {
                stats.energyCollected++;
                MiniGame.Rampage.onEnergyCollected?.Invoke(this);
                if (hasAuthority)
                {
                    MasterAudio.PlaySoundAndForget("lootPickup");
                    SingleMonoBehaviour<TeamOverlay>.instance?.UpdateOverlay();
                    if (!ScoreManager.isRampage && GameStateManager.isInActiveMatch &&
                        stats.energyCollected % teamBuffTriggerQuantity == 0)
                    {
                        foreach (var peer in allPlayers)
                        {
                            if (peer.team == team)
                                peer.photonView.RPC(nameof(RPCAcceptRandomBuff), peer.photonView.Owner, false,
                                    photonView.ownerId);
                        }
                    }
                }

                Coin.Remove(coin);
            }
        }
        else
        {
            if (hasAuthority)
            {
                Buff b = other.GetComponent<Buff>();
                bool isGhostSurrogate = isGhost && b.type != BuffType.extraLife;

                bool hasWinner = ScoreManager.hasGameEnded;
                bool allowBuff = !isGhostSurrogate && !hasWinner;


                var buff = b.type;
                if (allowBuff)
                {
                    if (ProcessBuff(buff))
                    {
                        stats.buffsCollected++;
                        b.CmdCollected();
                    }
                    else
                        MasterAudio.PlaySoundAndForget("buffInvalid");
                }
            }
        }
    }

    /// <summary>
    /// Reads the loot list from the prefab without spawning it. It keeps drawing until ProcessBuff
    /// accepts a type, because a shield while already shielded and a reload without a weapon are
    /// rejected.
    /// </summary>
    [PunRPC]
    private void RPCAcceptRandomBuff(int initiatorID)
    {
        Destroy(Instantiate(
            SingleMonoBehaviour<SaveLoadManager>.instance.coinBuffFX, transform,false), 2.5f);

        //Any loot drop will do, so read the loot prefab without spawning it in the game
        VoxelType lootVoxelType = VoxelType.loot;
        
        LootVoxelData void_ = SaveLoadManager.GetPrefabUpdate(ref lootVoxelType).GetComponent<LootVoxelData>();
        GameObject[] lootDrops = !ScoreManager.isTimeTrialOrAi ? void_.loot : void_.lootForTimeTrial;
        
        BuffType type;
        do
            type = UGen.SelectRandom(lootDrops).GetComponent<Buff>().type;
        while (!ProcessBuff(type));

        SingleMonoBehaviour<HitFeed>.instance?.RegisterHit(HitType.TeamBuff, 1);

        StartCoroutine(PlayCoinCollectThreeTimes());
    }

    private IEnumerator PlayCoinCollectThreeTimes()
    {
        for (int i = 0; i < 3; i++)
        {
            MasterAudio.PlaySoundAndForget("lootPickup");
            yield return new WaitForSeconds(0.75f);
        }
    }

    /// <summary>
    /// Strips every active buff and returns the last one found, checked in the order
    /// invulnerability, BFG, speed, invisibility, shield. With both BFG and shield, shield is
    /// returned and both are removed. invalid means nothing was held.
    /// </summary>
    public BuffType GetAndRemoveBuffs()
    {
        var buff = BuffType.invalid;
        if (isInvulnerable)
        {
            buff = BuffType.invulnerability;
            EndInvulnerability();
        }

        if (hasBfg)
        {
            buff = BuffType.bfg;
            photonView.RPC(nameof(RpcBFGEnded), RpcTarget.All, false);
        }

        if (hasSpeedBuff)
        {
            buff = BuffType.speed;
            EndSpeedBuff();
        }

        if (isInvisible)
        {
            buff = BuffType.invisibility;
            CancelInvoke(nameof(CmdSetVisible));
            CmdSetVisible();
        }

        if (hasShield)
        {
            buff = BuffType.shield;
            SetHasShield(false);
        }

        return buff;
    }

    [PunRPC]
    private void RPCAcceptBuff(BuffType buff)
    {
        ProcessBuff(buff);
    }

    /// <summary>
    /// Returns false only for a shield already held or a reload without a weapon; every other type
    /// succeeds. An extra life adds one life and 0.15 hp up to maxHp, and a ghost revived this way
    /// respawns through the death sequence. Invisibility lasts chargeVelocityDashGizmo, 30 s, and
    /// speed also lasts 30 s.
    /// </summary>
    private bool ProcessBuff(BuffType buffType)
    {
        bool success = true;
        switch (buffType)
        {
            case BuffType.extraLife:
                bool wasGhost = isGhost;
                SetLivesLeft((byte)(livesLeft + 1));
                SetHP(math.min(hp + 0.15f, maxHp));
                if (!ScoreManager.isUnlimitedLives)
                    photonView.RPC(nameof(RpcScoreOrLivesChanged), RpcTarget.All, false);
                if (wasGhost)
                {
                    UpdateGhostState();
                    StartCoroutine(DoDeathAnimationAndRespawn());
                    animator.SetTrigger(animIdGetHeart);
                }
                else
                    LightManager.instance.Desaturate(autoStepVrRateChange, meleeSwingAttackTime);

                MasterAudio.PlaySoundAndForget("lifeBuffPickup");
                break;
            case BuffType.invulnerability:
                MasterAudio.PlaySoundAndForget("invincibilityBuffPickup");
                SetInvulnerable(respawnInvulnerableDuration, false);
                break;
            case BuffType.bfg:
                MasterAudio.PlaySoundAndForget("strengthBuffPickup");
                photonView.RPC(nameof(RpcBFGStarted), RpcTarget.All, false);
                break;
            case BuffType.shield:
                if (hasShield)
                    success = false;
                else
                {
                    MasterAudio.PlaySoundAndForget("shieldBuffPickup");
                    SetHasShield(true);
                }

                break;
            case BuffType.reload:
                if (hasWeapon)
                {
                    WeaponReload();
                    MasterAudio.PlaySoundAndForget("shieldBuffPickup");
                }
                else
                    success = false;

                break;
            case BuffType.speed:
                SetSpeedBuff(30f);
                MasterAudio.PlaySoundAndForget("shieldBuffPickup");
                break;
            case BuffType.invisibility:
                CancelInvoke(nameof(CmdSetVisible));
                photonView.RPC(nameof(RpcSetInvisible), RpcTarget.All, false, true);
                Invoke(nameof(CmdSetVisible), chargeVelocityDashGizmo);
                MasterAudio.PlaySoundAndForget("shieldBuffPickup");
                break;
            case BuffType.armYourself:
                break;
        }

        // When the buff succeeds and a buff gun is held, the listed types are also loaded into the
        // gun on every client.
        if (success && hasBuffGun)
        {
            switch (buffType)
            {
                case BuffType.shield:
                case BuffType.bfg:
                case BuffType.invulnerability:
                case BuffType.invisibility:
                case BuffType.speed:
                case BuffType.armYourself:
                    photonView.RPC(nameof(RPCAssignBuffGunBuff), RpcTarget.All, false, buffType);
                    break;
            }
        }

        return success;
    }

    /// <summary>
    /// The shield effect appears only in VR or first-person.
    /// </summary>
    [PunRPC]
    private void RpcShowPlayerShield(bool isOn)
    {
        if (CameraManager.isVROrFirstPerson)
            tr.Find("BuffSpinner/ShieldBuffFX_VR").gameObject.SetActive(isOn);
    }

    /// <summary>
    /// The int weapon id is cast back to WeaponId. Every client shows the hit effect, and the owner
    /// applies damage and the damage-over-time effect: poison for the poison gun, fire for
    /// everything else.
    /// </summary>
    [PunRPC]
    public void RpcPlayerTakeDamage(float damage, int bulletOwnerId, float effectDuration,
        float fireDamagePerSecond, int _weaponId, Vector3 point, Vector3 normal)
    {
        var weapon = (WeaponId)_weaponId;

        Bullet.DoHitEffect(weapon, point, normal);

        if (hasAuthority)
        {
            TakeDamage(damage, bulletOwnerId, (WeaponFamily)weapon, true);

            if (fireDamagePerSecond > 0)
                if (weapon == WeaponId.poisonGun)
                {
                    SetPoisoned(bulletOwnerId, fireDamagePerSecond, effectDuration, (WeaponFamily)weapon);
                }
                else
                    SetOnFire(bulletOwnerId, fireDamagePerSecond, effectDuration, (WeaponFamily)weapon);
        }
    }

    #region BFG Buff

    [PunRPC]
    void RpcScoreOrLivesChanged()
    {
        ScoreManager.ScoreOrLivesChanged();
    }

    /// <summary>
    /// The VR/first-person effect path is used only by the owner; other cases use the buff bar
    /// path.
    /// </summary>
    private string strStrengthBuff => hasAuthority && CameraManager.isVROrFirstPerson
        ? "BuffSpinner/StrengthBuffFX_VR"
        : "BuffBar/StrengthBuffFX";

    #endregion 

    private const float MELEE_GIZMO_DAMAGE = 16f;

    internal bool isFlying
    {
        get
        {
            Gizmo g = GetGizmo();
            return g && g.isFlying;
        }
    }

    /// <summary>
    /// The leading this check is Unity's destroyed-object test, which makes a destroyed avatar
    /// report false.
    /// </summary>
    internal override bool isMasterClient =>
        this && photonView != null && photonView.Owner != null && photonView.Owner.IsMasterClient;
    #endregion

    /// <summary>
    /// Each pickup resets the end to now + 20 s. The hiding coroutine starts only on the first
    /// pickup, so a re-pickup extends the buff without starting another coroutine.
    /// </summary>
    [PunRPC]
    void RpcBFGStarted()
    {
        var initialHasBfg = hasBfg;
        bfgEndTime = Time.time + 20f;
        if (!initialHasBfg)
        {
            if (CameraManager.isVROrFirstPerson)
                tr.Find(strStrengthBuff).gameObject.SetActive(true);
            StartCoroutine(HideBFGWhenDone());
        }
    }

    [PunRPC]
    void RpcBFGEnded()
    {
        bfgEndTime = 0;
    }

    /// <summary>
    /// Checks every 2 s, so the effect can stay up to 2 s past the end. RpcBFGEnded sets the end to
    /// 0, so the next check ends it.
    /// </summary>
    IEnumerator HideBFGWhenDone()
    {
        do yield return new WaitForSeconds(2);
        while (!(Time.time > bfgEndTime));

        if (CameraManager.isVROrFirstPerson)
            tr.Find(strStrengthBuff).gameObject.SetActive(false);
    }

    /// <summary>
    /// Protects a flag carrier when the hit normal and facing differ by more than 120° (dot below
    /// -0.5), which is roughly a hit from the front. The shield sound plays at soundPoint.
    /// </summary>
    public bool IsProtectedByFlag(Vector2 normal, Vector3 soundPoint)
    {
        if (HasFlag() && UGen.Dot(normal.normalized,
                tr.forward.xz()) < -0.5f)
        {
            MasterAudio.PlaySound3DAtVector3AndForget("shieldHit",
                soundPoint);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Linear scan by owner actor number, the id carried by hit and ready RPCs. Returns null when
    /// no player matches.
    /// </summary>
    public static PlayerCharacter GetPlayerFromPhotonPlayerId(int id)
    {
        var n = allPlayers.Count;
        for (int i = 0; i < n; i++)
        {
            var pc = allPlayers[i];
            if (pc.photonView.ownerId == id)
                return pc;
        }

        return null;
    }

    #region Team

    /// <summary>
    /// Recolours only on an actual change. A change on the local player recolours everyone, since
    /// colours depend on the local team. Team and score listeners are notified even without a
    /// change.
    /// </summary>
    private void SetTeam(byte _team)
    {
        if (team != _team)
        {
            team = _team;

            if (Team.WantTeamColors())
            {
                if (IsLocalPlayer())
                {
                    Team.SetTeamColorAll();
                }
                else
                    SetTeamColor();
            }
        }

        Team.TeamChanged();
        ScoreManager.ScoreOrLivesChanged();
    }

    public void SetTeamLocalOnly(byte _team)
    {
        SetTeam(_team);
    }

    /// <summary>
    /// Also writes the team to the local Photon player's properties, which UpdateAvatar reads on
    /// other clients.
    /// </summary>
    public void SetTeamAndBroadCast(byte _team)
    {
        SetTeam(_team);
        PhotonProps.SetTeam(PhotonNetwork.LocalPlayer, _team);
    }

    #endregion

    public override string GetName()
    {
        Player p = GetPhotonPlayer();
        return p != null ? p.NickName : "Error";
    }

    [PunRPC]
    public void RpcAdminTextMessage(string message, bool restrictToTeam)
    {
        var localPlayer = localInstance;
        if (!localPlayer) return;
    }

    /// <summary>
    /// Credits the voxel to the picker. A local player holding the same block drops it, so only one
    /// player holds it.
    /// </summary>
    [PunRPC]
    internal void RpcPickedUpVoxelData(long voxelId)
    {
        VoxelData vd = DestructionGameStateManager.GetVoxelData(voxelId);
        if (vd)
        {
            vd.lastHitBy = photonView.ownerId;
            NVRPlayer.Instance.DropIfHolding(vd.gameObject);
        }
    }

    /// <summary>
    /// Replaces stats from JSON and appends one trophy-stats entry per call.
    /// </summary>
    [PunRPC]
    internal void RpcSyncPlayerGameStats(string _stats)
    {
        stats = JsonUtility.FromJson<PlayerMatchStats>(_stats);
        PlayerStatsForTrophies playerTrophyStats = new PlayerStatsForTrophies();
        playerTrophyStats.SetSynchonizedValues(this);
        playerTrophyStats.shotsFired = stats.shotsFired;
        playerTrophyStats.coinsCollected = stats.energyCollected;
        playerTrophyStats.destructionPoints = stats.destruction;
        playerTrophyStats.buffsCollected = stats.buffsCollected;

        SingleMonoBehaviour<ScoreManager>.instance.playerStatsForTropies.Add(playerTrophyStats);
    }

    private void CmdSetVisible()
    {
        photonView.RPC(nameof(RpcSetInvisible), RpcTarget.All, false, false);
    }

    /// <summary>
    /// Remote copies show weapons only to teammates while invisible. The owner shows the VR
    /// invisibility effect.
    /// </summary>
    [PunRPC]
    private void RpcSetInvisible(bool invisible)
    {
        isInvisible = invisible;
        UpdateMeshRenderer();
        UpdateInvisibleMaterial();
        if (!hasAuthority)
        {
            bool visible = !invisible || IsOnLocalPlayersTeam();
            SetWeaponVisible(visible);
        }
        else if (CameraManager.isVROrFirstPerson)
            tr.Find("BuffSpinner/InvisBuffFX_VR").gameObject.SetActive(isInvisible);
    }

    /// <summary>
    /// Sets both the transform and rigidbody positions so the launch starts at the launch point,
    /// and disables the foot spring for 1.5 s so the ground spring does not cancel it.
    /// </summary>
    [PunRPC]
    public void RPCFiredByCatapult(Vector3 launchPosition, Vector3 velocity)
    {
        Rigidbody player = GetEffectiveRigidbody();

        tr.position = launchPosition;
        player.position = launchPosition;
        player.velocity = velocity;

        DisableFootSpring(1.5f);
    }

    private static readonly int animationDraw = Animator.StringToHash("draw");

    /// <summary>
    /// With a catapult, every client records the shot time, and remote copies also set the ammo id.
    /// The draw animation plays whenever a catapult animator exists.
    /// </summary>
    [PunRPC]
    internal void RPCCatapultFireStart(long ammoId)
    {
        if (catapultAnimator)
        {
            if (hasCatapult)
            {
                MinigameSensor.lastCatapultShotTime = Time.time;
                if (!hasAuthority) WeaponSetCatapultAmmo(ammoId);
            }

            catapultAnimator.SetTrigger(animationDraw);
        }
    }

    /// <summary>
    /// Replaces hits with the received records. Every array must be at least as long as targets.
    /// </summary>
    [PunRPC]
    public void RpcSetPlayerKills(int[] targets, float[] times, bool[] wasKills, bool[] wasAssists,
        bool[] sourceInGizmo, bool[] targetIsGizmo, byte[] weapons)
    {
        int count = targets.Length;

        hits.Clear();
        for (int i = 0; i < count; i++)
            hits.Add(new HitRecord(targets[i], times[i], wasKills[i], wasAssists[i], sourceInGizmo[i],
                targetIsGizmo[i], (WeaponFamily)weapons[i]));
    }

    [PunRPC]
    internal void RpcSetBlocksDestoryed(short blocks)
    {
        stats.blocksDestroyed = blocks;
    }

    #region Buff Gun

    /// <summary>
    /// The victim removes its own buffs and hands the last one it returned to the receiver through
    /// RPCAssignBuffGunBuff.
    /// </summary>
    [PunRPC]
    void RPCStealBuffsOnRemote(int reciever)
    {
        var buff = GetAndRemoveBuffs();
        if (buff == BuffType.invalid) return;

        PlayerCharacter target = GetPlayerFromPhotonPlayerId(reciever);
        if (target)
            target.photonView.RPC(nameof(RPCAssignBuffGunBuff), RpcTarget.All, false, buff);
    }


    [PunRPC]
    internal void RPCAssignBuffGunBuff(BuffType buff)
    {
        if (hasBuffGun)
            WeaponSetBuffType(buff);
    }

    #endregion

    /// <summary>
    /// Built once in code with full ±1 ranges and a constant intensity of 1, and lasts 0.5 s.
    /// </summary>
    protected override void BossHitCameraShake()
    {
        if (bossSlamShake == null)
        {
            bossSlamShake = ScriptableObject.CreateInstance<CameraShakeData>();
            bossSlamShake.scale = 1f;
            bossSlamShake.duration = 0.5f;
            bossSlamShake.xRange = new Vector2(-1, 1);
            bossSlamShake.yRange = new Vector2(-1, 1);
            bossSlamShake.zRange = new Vector2(-1, 1);
            bossSlamShake.fieldOfViewRange = new Vector2(-1, 1);
            bossSlamShake.hudXRange = new Vector2(-1, 1);
            bossSlamShake.hudYRange = new Vector2(-1, 1);
            bossSlamShake.intensityOverDuration = new AnimationCurve();
            bossSlamShake.intensityOverDuration.AddKey(0, 1);
        }

        SingleMonoBehaviour<CameraManager>.instance.AddShake(bossSlamShake, 1);
    }

    /// <summary>
    /// Shows an alert on the spotter, returning quietly if its view or PlayerOrAi component is
    /// gone.
    /// </summary>
    protected override void SpottedByEnemy(int spotterID)
    {
        var spotterView = PhotonView.Find(spotterID);
        GameObject spotterGo = spotterView?.gameObject;
        if (spotterGo == null)
            return;

        var spotter = spotterGo.GetComponent<PlayerOrAi>();
        if (spotter == null)
            return;
        spotter.DisplayAlert();
    }

    /// <summary>
    /// Formatted as "ugid~nickname".
    /// </summary>
    internal string GetUserId()
    {
        Player player = GetPhotonPlayer();
        return PhotonProps.GetUGID(player) + "~" + player.NickName;
    }

    internal int GetUgid()
    {
        return PhotonProps.GetUGID(GetPhotonPlayer());
    }

    internal ProfileData GetProfileData()
    {
        Player player = GetPhotonPlayer();
        return ProfileData.Get(PhotonProps.GetUGID(player), player.NickName);
    }

    internal void ShowProfile()
    {
        if (SingleWindow<PeerProfileView>.instance)
        {
            ProfileData profileData = GetProfileData();
            UGen.GALogEvent("OthersTap");
            if (NetworkManager.isPreLobby)
                UGen.GALogEvent("OthersTapOutposts");

            SingleWindow<PeerProfileView>.instance.Show(profileData);
        }
    }

    bool isDancing = false;

    /// <summary>
    /// The timed exit events are logged only on a change from dancing to not dancing while on a
    /// commons outpost.
    /// </summary>
    public void SetDancingFlag(bool state)
    {
        if (isDancing && !state && GameStateManager.IsCommonsOutpost)
        {
            UGen.GALogTimedEvent("SocialExitCommons", "SocialEnterCommons");
            UGen.GALogTimedEvent("DanceExitCommons", "DanceEnterCommons");
        }
        isDancing = state;
    }

    public void DoDanceAnalytics()
    {
        UGen.GALogEvent("Danced");
        isDancing = true;
        if (GameStateManager.IsCommonsOutpost)
        {
            BellaRenAnalytics.SendCohortEvent("SocialEnterCommons");
            UGen.GALogEvent("DanceEnterCommons");
        }
    }

    [SerializeField] private GameObject _testFilter;

    internal bool GetFilterState() => _testFilter.activeSelf;
    internal void SetFilterState(bool value) => _testFilter.SetActive(value);

    private TRoutine movePlayerInFrontOfVendingMachineTRoutine = TRoutine.Null;

    /// <summary>
    /// Restart replaces any run still in progress with a new one.
    /// </summary>
    public void MovePlayerInFrontOfVendingMachine(Action onComplete = null)
    {
        movePlayerInFrontOfVendingMachineTRoutine = movePlayerInFrontOfVendingMachineTRoutine.Restart(MovePlayerInFrontOfVendingMachineRoutine(onComplete));
    }

    /// <summary>
    /// Removes the gizmo, hides the HUD and takes manual control of the camera for 3 frames. It
    /// then aims the camera and player at the kiosk and moves the player onto it. Two frames after
    /// camera control returns, it keeps only the yaw, dropping the pitch left by LookAt.
    /// </summary>
    private IEnumerator MovePlayerInFrontOfVendingMachineRoutine(Action onComplete = null)
    {
        DestroyGizmo();

        CameraManager.IsManualCameraUpdate = true;

        HUDBehaviour<HUDBase>.instance?.SetVisible(false);
        yield return TRoutine.WaitFrames(3);

        var v = DestructionGameStateManager.FindVoxelOfType(VoxelType.tokenKiosk).transform.position;

        // Player Camera
        CameraManager.camera.transform.localRotation = Quaternion.identity;
        CameraManager.camera.transform.LookAt(v, Vector3.up);

        // PlayerCharacter
        localInstance.transform.LookAt(v);
        localInstance.transform.position = v;

        var yRotation = localInstance.transform.localEulerAngles.y;

        CameraManager.IsManualCameraUpdate = false;

        yield return TRoutine.WaitFrames(2);

        localInstance.transform.localRotation = Quaternion.identity;
        localInstance.transform.SetLocalEulerAngleY(yRotation);

        HUDBehaviour<HUDBase>.instance?.SetVisible(true);

        onComplete?.Invoke();
    }

    #region Wardrobe

    Vector3 _preIsolationPosition;

    /// <summary>
    /// Undoes IsolateForSelfie, so it must follow it, or the position recorded earlier is restored.
    /// </summary>
    internal void ResetSelfieIsolation()
    {
        rb.isKinematic = false;
        transform.position = _preIsolationPosition;
    }

    [Button]
    internal void IsolateForSelfie()
    {
        _preIsolationPosition = transform.position;
        rb.isKinematic = true;
        rb.velocity = Vector3.zero;
        transform.position = Vector3.up * 1024;
    }

    #endregion

    #region Mate Area

    /// <summary>
    /// These three read the owner's Photon properties, so every client gets the same values.
    /// </summary>
    internal override string GetPortraitUrl() => PhotonProps.GetPortraitUrl(photonView.Owner);

    internal override int GetUGID() => PhotonProps.GetUGID(photonView.Owner);

    internal override byte[] GetAppearance() => PhotonProps.GetAppearance(photonView.Owner);

    #endregion

    /// <summary>
    /// The local camera's oblique frustum is recalculated whenever the seat changes.
    /// </summary>
    internal override void GizmoSeatChanged(GizmoSeat prior)
    {
        if(IsLocalPlayer())
            CameraManager.UpdateObliqueFrustrum();
    }

    // The owner's physics step: a ray down finds what the feet stand on; the foot spring holds them on it
    // (gravity cancelled), else the player is in flight.
    void FixedUpdate()
    {
        if (tr == null || !hasAuthority || isInGizmo) return;
        var pos = rb.position;
        // The ray starts 0.5 above the feet and is 0.75 long, so it finds ground up to 0.25 below
        // them.
        bool grounded = Physics.Raycast(pos + Vector3.up * 0.5f, Vector3.down, out var hit, 0.75f,
            Layer.constructionLayersMask | Layer.buffMask) && !IsFootSpringDisabled();
        groundVelocity = Vector3.zero;
        if (grounded)
        {
            ProcessLastStandingOn(hit.collider.gameObject);
            if (hit.rigidbody) groundVelocity = hit.rigidbody.velocity;
            var v = rb.velocity;
            // The spring acts only when not rising relative to the ground, so a jump is not pulled
            // back down. Feet 0.2 above the hit point give a vertical velocity 4 below the
            // ground's, and gravity is cancelled while held.
            if (v.y <= groundVelocity.y)
            {
                v.y = groundVelocity.y + (hit.point.y - pos.y) * heightKd;
                rb.velocity = v;
                if (rb.useGravity) rb.AddForce(-Physics.gravity, ForceMode.Acceleration);
            }
        }
        // Touching ground grants the stored air jump through the reset value of 1.
        SetInFlight(!grounded, grounded ? 1 : 0);
    }

    void Update()
    {
        if (tr == null) return;

        // On the owner, vending animations and free camera freeze all movement. A freezing menu in
        // pre-lobby freezes only horizontal movement. Otherwise only rotation is frozen.
        if (hasAuthority)
        {
            if (Controller.GetButtonDown(ControllerButtonType.Dance))
            {
                SignatureMove();
                DoDanceAnalytics();
            }

            if (inVendingAnimation || CameraManager.isFree)
            {
                rb.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionX |
                                 RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ;
                inMenus = false;
            }
            else if (SingleMonoBehaviour<GameStateManager>.instance.menuOn && Window.FreezePlayer &&
                     NetworkManager.isPreLobby)
            {
                rb.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionX |
                                 RigidbodyConstraints.FreezePositionZ;
                inMenus = true;
            }
            else
            {
                rb.constraints = RigidbodyConstraints.FreezeRotation;
                inMenus = false;
            }

            UpdateGizmoMeter();
        }

        var myPos = tr.position;

        UpdateFlagCarryAnimation();

        // Playground stats count time spent "it", carrying the ball or infected, plus distance and
        // the highest point reached.
        if (ScoreManager.isPlayground)
        {
            if (MiniGame.MiniGameS<MiniGame.Tag>.isActive)
                if (MiniGame.Tag.IsIt(this))
                {
                    stats.timeIt += Time.deltaTime;
                }

            if (MiniGame.MiniGameS<MiniGame.KeepAway>.isActive)
                if (HasFlagOrQuirkballOrKeepAway())
                {
                    stats.timeIt += Time.deltaTime;
                }

            if (MiniGame.MiniGameS<MiniGame.Infection>.isActive && MiniGame.Infection.IsInfected(this))
                stats.timeIt += Time.deltaTime;

            stats.distance += rb.velocity.magnitude * Time.deltaTime;
            stats.maxY = Mathf.Max(stats.maxY, myPos.y);
        }

        //Rotate Avatar and push interpolation cost into Update, if clients ever start to lag.
        if (!CameraManager.isFree || !hasAuthority)
        {
            // The animator gets velocity in the avatar's frame, with ground velocity removed. On
            // ice the owner's stick input replaces it, so the animation follows intent rather than
            // the slide.
            if (!isInGizmo)
            {
                Vector3 v = Quat.Inverse(avatarTr.rotation) * (rb.velocity - groundVelocity);

                if (lastStandingOn && hasAuthority && lastStandingOn.GetVoxelType() == VoxelType.ice)
                {
                    float iceX = CrossPlatformInputManager.GetAxis("Horizontal") * Config.speed;
                    float iceZ = CrossPlatformInputManager.GetAxis("Vertical") * Config.speed;
                    if (iceX * iceX + iceZ * iceZ > 0)
                    {
                        v.x = iceX;
                        v.z = iceZ;
                    }
                }

                var xz = v.xz();
                float speed = xz.magnitude;
                animator.SetFloat(animIdSpeed, speed);
                animator.SetFloat(animIdMoveX, v.x);
                animator.SetFloat(animIdMoveZ, v.z);
                // Speeds of 1 or less count as idle, which skips footsteps and pitch re-centering.
                bool idle = speed <= 1f;

                if (!idle && onGround)
                {
                    if (Time.time > nextFootstepTime)
                    {
                        nextFootstepTime = Time.time + timeBetweenFootsteps;
                        MasterAudio.PlaySound3DAtVector3AndForget(footstepSound, myPos, hasAuthority ? 1f : 2f);
                    }

                    if (Time.time > trackedTime && !GameStateManager.isStateConstruction)
                    {
                        viewPitch = Mathf.Lerp(viewPitch, 0, Time.deltaTime * 1f);
                    }

                    SetDancingFlag(false);
                }

                // Moving, holding a weapon or item, or swinging turns the mesh back toward the
                // body, twice as fast with a weapon.
                if (!idle || hasWeapon || meleeState != MeleeState.ready ||
                    NVRPlayer.Instance.isHoldingAnything)
                {
                    float rate = hasWeapon ? 8 : 4;
                    avatarTr.localRotation = Quaternion.Slerp(avatarTr.localRotation, Quaternion.identity,
                        rate * Time.deltaTime);
                }
            }
        }

        if (!hasAuthority)
        {
            // After meleeSwingAttackTime without a packet, velocity is zeroed once. Moving the
            // timestamp back by 1 makes the second condition false afterward.
            if (!isInGizmo && Time.time > lastReceivedPhotonUpdate + meleeSwingAttackTime &&
                Time.time < lastReceivedPhotonUpdate + 1)
            {
                rb.velocity = Vector3.zero;
                lastReceivedPhotonUpdate -= 1;
            }

            // After 3.5 s of silence the remote copy is frozen in place. If the silent owner is
            // the master and has been quiet for 8 s, this client takes host when no other player
            // has a lower actor number.
            if (Time.time > lastReceivedPhotonUpdate + 3.5f)
            {
                if (photonView.Owner != null && photonView.Owner.IsMasterClient &&
                    Time.time > lastReceivedPhotonUpdate + 8f &&
                    Time.time > lastAttemptedToTakeHost + 8f && !NetworkManager.isPersonalDaldatec)
                {
                    lastAttemptedToTakeHost = Time.time;
                    var ownerId = photonView.ownerId;
                    var localId = PhotonNetwork.LocalPlayer.ActorNumber;
                    var isNotLowestActor = false;
                    foreach (var p in NetworkManager.roomPlayers)
                    {
                        var otherActorId = p.ActorNumber;

                        // Current host has the lowest actor number of any clients except our own.
                        if (otherActorId < localId && otherActorId != ownerId)
                        {
                            isNotLowestActor = true;
                            break;
                        }
                    }

                    if (!isNotLowestActor)
                        PhotonNetwork.SetMasterClient(PhotonNetwork.LocalPlayer);
                }

                if (!isInGizmo)
                    rb.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionX |
                                     RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ;
                else
                    rb.constraints = RigidbodyConstraints.FreezeRotation;
            }
            else
                rb.constraints = RigidbodyConstraints.FreezeRotation;

            // After 4.5 s of silence the avatar enters limbo and gets the ghost material. The
            // first packet afterward reverses it.
            if (Time.time > lastReceivedPhotonUpdate + 4.5f)
            {
                if (!isInPhotonLimbo)
                {
                    isInPhotonLimbo = true;
                    UpdateGhostMaterial();
                    UpdatePlayerText();
                    if (IsLocalPlayer() && GameStateManager.IsCommonsOutpost) BellaRenAnalytics.SendCohortEvent("IdleEnterCommons");
                }
            }
            else if (isInPhotonLimbo)
            {
                isInPhotonLimbo = false;
                UpdateGhostMaterial();
                UpdatePlayerText();
                if (IsLocalPlayer() && GameStateManager.IsCommonsOutpost) UGen.GALogTimedEvent("IdleExitCommons", "IdleEnterCommons");
            }

            return;
        }

        // Owner updates.
        var usingStationaryWeapon = IsWeaponStationary(weaponId.id) || UGen.IsMouseOverUI();

        // The rest of Update runs only on the owner.
        var isVR = CameraManager.isVR;

        if (NetworkManager.isPreLobby || !(GameStateManager.isStateDestruction || GameStateManager.isStateLobby))
            SingleMonoBehaviour<TeamOverlay>.instance?.gameObject.SetActive(false);

        if (!isDead && !CameraManager.isFree)
        {
            if (InputHelper.DeployGizmo())
                DeployGizmo(0);

            if (Input.GetKeyDown(KeyCode.G) && !SingleWindow<GizmoInspector>.instance.IsOpen &&
                !WindowManager.hasAnyOpenWindow)
                SingleWindow<GizmoInspector>.instance.Push(false);

            #region Jetpack

            // The jetpack starts on a jump press while airborne and stops when jump is released.
            if (hasJetpack && !onGround && InputHelper.Jump())
                currentJetpack.FireStart();
            else if (hasJetpack && currentJetpack.isOn && !InputHelper.JumpHeld())
                currentJetpack.FireEnd();

            #endregion

            #region Jump

            // A jump needs the ground, or a stored air jump unless single jump is set. A bouncy
            // surface doubles it. The velocity change sets vertical speed to exactly jumpV:
            // falling at -3 adds jumpV + 3.
            if (InputHelper.Jump() && !usingStationaryWeapon && !isStunned)
            {
                if ((currentJetpack == null || !currentJetpack.isOn))
                {
                    if (!IsFootSpringDisabled())
                    {
                        if (onGroundIncludeGizmo ||
                            (inAirJumpCount > 0 && SettingBlockStatic.IsNotSet(SettingBlock.Setting.singleJump)))
                        {
                            var bouncyMushroom = false;
                            if (lastStandingOn)
                            {
                                var collider = lastStandingOn.GetComponent<Collider>();
                                if (collider && Damage.IsBouncy(collider))
                                    bouncyMushroom = true;
                            }

                            // An air jump uses up the stored jump until the next landing.
                            if (!onGroundIncludeGizmo)
                                inAirJumpCount = 0;

                            // When seated, the gizmo jumps instead, and only if it has a jump
                            // block.
                            GizmoSeat seat =gizmoSeat;
                            
                            if (seat)
                            {
                                Gizmo g = seat.GetGizmo();
                                if (g.hasJumpBlock)
                                    g.DoJump(bouncyMushroom ? 24 : 12, math.up(), true);
                            }
                            else
                            {
                                rb.AddForce(0f, (bouncyMushroom ? jumpV * 2 : jumpV) - rb.velocity.y, 0f,
                                    ForceMode.VelocityChange);
                                DisableFootPull(0.5f);
                                if (animator)
                                    animator.SetTrigger(animationJump);
                                CmdPlaySound("jump", myPos);
                            }
                        }


                        if (lastStandingOn)
                        {
                            var noteVoxel = lastStandingOn.GetComponent<NoteVoxel>();
                            if (noteVoxel) noteVoxel.Trigger();
                        }
                    }
                }
            }

            #endregion

            #region Drop

            // Drop priority: demo gizmo, then seat or gizmo, then weapon, then deployed gizmo,
            // then jetpack. Unless a plunger detach or a jetpack drop happened, held items are
            // dropped and a held flag is reset.
            if (!isGhost && Controller.GetButtonDown(ControllerButtonType.Drop))
            {
                var didMajorOperation = false;
                if (isInDemoGizmo)
                    KillGizmoForNUX();
                else if (isInGizmo)
                {
                    if (GameStateManager.isInActiveMatch || GameStateManager.IsPvPOutpost)
                    {
                        if (!GameStateManager.isPreviewMode && isDriving)
                        {
                            SaveLoadManager.KillDeployedGizmos(this);
                        }
                        else
                            CmdSetDriving(null);
                    }
                    else
                        CmdSetDriving(null);
                }
                else if (hasWeapon)
                {
                    didMajorOperation = ProcessDropWeapon();
                }

                else if (Gizmo.localInstance != null)
                {
                    SaveLoadManager.KillDeployedGizmos(this);
                    GizmoLoadoutTray.instance.PutAway();
                }
                else
                {
                    if (hasJetpack)
                        didMajorOperation = true;
                    AbandonJetpack(false);
                }

                if (!didMajorOperation)
                {
                    NVRPlayer.Instance.DropEverything();
                    if (HasFlag())
                        SingleMonoBehaviour<ScoreManager>.instance.ResetFlag();
                }
            }

            #endregion

            #region Charge

            if (!isStunned && !usingStationaryWeapon)
            {
                // The VR path dashes forward or backward by the sign of the left touch pad. Seated
                // players dash the gizmo only if it has a boost block. A dash during cooldown
                // plays an error sound.
                if (Time.time > chargeCooldownEnd && !CameraManager.isFree && InputHelper.Dash() &&
                    SettingBlockStatic.IsNotSet(SettingBlock.Setting.disableDash))
                {
                    Vector3 chargeV;
                    if (isVR)
                    {
                        var pad = NVRPlayer.Instance.LeftHand.GetTouchPad();
                        chargeV = tr.forward * Mathf.Sign(pad.y) * chargeVelocity;
                        DoDash(chargeV, true);
                    }
                    else
                    {
                        Gizmo g = GetGizmo();
                        if (g.IsNotNull())
                        {
                            if (g.hasBoostBlock)
                            {
                                g.DoDash();
                                chargeCooldownEnd = Time.time + chargeCooldownDuration;
                                CmdPlaySound("dash", tr.position);
                            }
                        }
                        else
                        {
                            chargeV = tr.rotation.Z() * chargeVelocity;
                            DoDash(chargeV, true);
                        }
                    }
                }
                else if (Time.time <= chargeCooldownEnd && !CameraManager.isFree && InputHelper.Dash() &&
                         SettingBlockStatic.IsNotSet(SettingBlock.Setting.disableDash))
                {
                    MasterAudio.PlaySoundAndForget("Error");
                }
            }

            #endregion

            #region Fire

            // A press starts a shot when fireButtonTimer is 0, and that also ends spawn
            // protection. The shot fires on release, when the hold reaches 6 s, or every frame for
            // fire-on-hold weapons. Otherwise the charge fraction is passed on: 3 s held gives
            // 0.5.
            bool lastTriggerState = triggerPressed;

            if (hasWeapon)
            {
                triggerPressed = InputHelper.Fire() || InputHelper.FireDown();

                betweenFiresTimer += Time.deltaTime;

                // Handle triggers that take some time to fire
                if (!UGen.IsMouseOverUI() && !IsReloading())
                {
                    // Weapon is reloaded and trigger was pressed, or trigger is in mid-charge
                    if (triggerPressed)
                    {
                        LoginManager.lastInputTime = Time.time;
                        if (fireButtonTimer == 0)
                        {
                            if (CurrentWeapon.shotsLeft > 0)
                                SingleMonoBehaviour<InteractButton>.instance.OnWeaponFire();
                            CurrentWeapon.FireStart();
                            if (isInvulnerabilityFromSpawn)
                                EndInvulnerability();
                        }

                        fireButtonTimer += Time.deltaTime;
                    }

                    // Fire the weapon
                    if (((!triggerPressed || fireButtonTimer >= maxFireButtonHold) && fireButtonTimer > 0) ||
                        ((triggerPressed && CurrentWeapon.isFireOnHold)))
                    {
                        if (!UGen.IsMouseOverUI())
                        {
                            // Analytics are sampled with a one-in-sixteen chance per shot.
                            if (UGen.random.NextUInt(16) == 0)
                                WeaponFireAnalytics();
                            DoFire();
                        }
                    }
                    else if (hasWeapon)
                        CurrentWeapon.OnVelocityForceChanged(fireButtonTimer / maxFireButtonHold);

                    // A quick tap on a fire-on-hold weapon adds meleeSwingAttackTime to
                    // betweenFiresTimer.
                    if (CurrentWeapon.isFireOnHold && fireButtonTimer < meleeSwingAttackTime && InputHelper.FireUp())
                        betweenFiresTimer += meleeSwingAttackTime;
                }
            }
            else
            {
                triggerPressed = false;
            }

            if (triggerPressed != lastTriggerState)
                foreach (Weapon w in weaponList)
                    w.TriggerChange(triggerPressed);

            #endregion

            #region Melee

            // The E key is read with GetKey, so holding it keeps asking, but only ready, or
            // swingEnd in VR, starts a swing.
            if (Controller.GetButtonDown(ControllerButtonType.Melee) || Input.GetKey(KeyCode.E))
            {
                if (meleeState == MeleeState.ready ||
                    (isVR && meleeState == MeleeState.swingEnd))
                {
                    if (SettingBlockStatic.IsNotSet(SettingBlock.Setting.disableMelee) && !UGen.IsMouseOverUI() &&
                        !NVRPlayer.Instance.isHoldingAnything &&
                        !isStunned && !HasFlagOrQuirkballOrKeepAway() && !isDriving && !CameraManager.isFree &&
                        Time.time > NVRPlayer.throwEndTime)
                    {
                        meleeWeapon.SetActive(true);
                        if (weaponList.Count > 0 && weaponList[0] is HandHeldWeapon)
                            weaponList[0].gameObject.SetActive(false);
                        LoginManager.lastInputTime = Time.time;
                        meleeState = MeleeState.swingstart;
                        meleeSwingStart = Time.time;
                        if (!isVR)
                            animator.SetTrigger(animIdMeleeAttack);
                        photonView.RPC(nameof(RpcPlayerSwingMelee), RpcTarget.Others, false);
                        if (!isVR)
                            MasterAudio.PlaySound3DAtVector3AndForget("hammerSwing", myPos + Vector3.up * 2);
                        else
                            meleeSwingSoundPlayedVR = false;
                    }
                }
            }

            // Runs once per swing, after meleeSwingAttackTime. Outside VR the box sits in front of
            // the body; in VR it sits in front of the hand.
            if (meleeState == MeleeState.swingstart && Time.time >= meleeSwingStart + meleeSwingAttackTime)
            {
                meleeState = MeleeState.swingEnd;

                GadgetStats hammer =
                    GadgetStats.melee;
                float hammerDamage = hammer.damage;
                float hammerArea = hammer.area;

                Vector3 center;
                Quaternion rotation;
                Vector3 halfExtents;
                if (!isVR)
                {
                    rotation = tr.rotation;
                    center = myPos + rotation * new Vector3(0, 1.25f, 1.625f);
                    // With hammer area 1, the half extents are 1.25 × 1 × 1.5, centred 1.25 up and
                    // 1.625 ahead.
                    halfExtents = new Vector3(1.25f * hammerArea, 1, 1.5f * hammerArea);
                }
                else
                {
                    var pos = handPosition;
                    var forward = tr.forward;
                    forward.y = 0;
                    rotation = Quaternion.LookRotation(forward);
                    center = pos + rotation * new Vector3(0, 0, 1.5f);
                    halfExtents = new Vector3(1.5f * hammerArea, 1, 1.75f * hammerArea);
                }

                var soundPlayed = false;
                // Ghosts use a different layer mask for the overlap than living players.
                int hits = Physics.OverlapBoxNonAlloc(center, halfExtents, Geometry.physicsOverlapBuffer,
                    rotation,
                    isGhost ? 2097152 : 26295808);


                // Remembers the last gizmo hit, so several colliders of the same gizmo in a row
                // count once.
                Gizmo hitGizmo = null;
                for (int _i = 0; _i < hits; _i++)
                {
                    var hit = Geometry.physicsOverlapBuffer[_i];
                    var hitGo = hit.gameObject;
                    if (hitGo == gameObject)
                        continue;

                    var hitRb = GizoStaticHelper.GetEffectiveRigidBody(hit);
                    var otherGizmo = hitRb?.GetComponent<Gizmo>();
                    if (otherGizmo)
                    {
                        if (hitGizmo != otherGizmo)
                        {
                            hitGizmo = otherGizmo;
                            var dmg = hammerDamage * GetBfgDamageMultiplyer();
                            if (!GameStateManager.IsPassiveSpace)
                                otherGizmo.photonView.RPC(
                                    nameof(Gizmo.RPCGizmoHitByMelee),
                                    RpcTarget.All, false,
                                    rotation * meleeVelocityChange *
                                    hammer.forceGain,
                                    hitRb.worldCenterOfMass, photonView.ownerId, dmg,
                                    team);
                        }
                    }
                    else
                    {
                        if (!isGhost)
                        {
                            var voxelDataOther = hitGo.GetComponent<VoxelData>();
                            if (voxelDataOther)
                            {
                                var noteVoxel = voxelDataOther as NoteVoxel;
                                if (noteVoxel)
                                {
                                    noteVoxel.Trigger();
                                    soundPlayed = true;
                                }
                                else
                                {
                                    var snd = voxelDataOther._actionSound;
                                    if (snd != SoundEvent.NONE)
                                    {
                                        CmdPlaySound(SoundManager.Id(snd), hit.bounds.center);
                                        soundPlayed = true;
                                    }
                                }

                                if (GameStateManager.gameStarted)
                                {
                                    var vdRb = voxelDataOther.GetRb(true, true);
                                    // Blocks of the gizmo the player is seated in are not damaged.
                                    if (!vdRb || gizmoSeat == null || gizmoSeat.GetGizmo() !=
                                        Gizmo.Get(vdRb.transform))
                                    {
                                        voxelDataOther.SetLastHitBy(photonView.ownerId);
                                        voxelDataOther.TakeDamage(hammerDamage * GetBfgDamageMultiplyer(),
                                            WeaponFamily.melee, hit.bounds.center, true);
                                        if (vdRb)
                                        {
                                            // The push scales with 8 / mass, floored at mass 1, so
                                            // mass 4 gets 2×. The spin scales with 13 / max(10,
                                            // √|inertia tensor|).
                                            var mass = 8f / Mathf.Max(1f, vdRb.mass);
                                            var torqueMass = 13f /
                                                             Mathf.Max(
                                                                 10f,
                                                                 Mathf.Sqrt(
                                                                     vdRb.inertiaTensor
                                                                         .magnitude));

                                            vdRb.AddForce(rotation * (meleeVelocityChange * mass) *
                                                          hammer.forceGain,
                                                ForceMode.VelocityChange);
                                            // Bodies with angular drag of 32 or more get no spin.
                                            if (vdRb.angularDrag < 32f)
                                                vdRb.AddTorque(
                                                    rotation * (torqueMass * meleeAngularVelocityChange),
                                                    ForceMode.VelocityChange);
                                            if (voxelDataOther.rb)
                                                ConstructionManager.CmdSyncVoxelRigidBody(voxelDataOther);
                                        }
                                    }
                                }
                            }

                            if (Layer.IsLayerBot(hitGo))
                            {
                                var dmg = hammerDamage * GetBfgDamageMultiplyer();
                                var aiWander = hitGo.GetComponent<AiWander>();
                                if (aiWander != null)
                                {
                                    if (!Team.IsSameTeam(aiWander.team, team))
                                    {
                                        aiWander.photonView.RPC(nameof(AiWander.RpcAIMeleeDamageDamage),
                                            RpcTarget.All, false, dmg, photonView.ownerId);
                                        if (hammer.hpSteal > 0)
                                            StartCoroutine(
                                                StealHpCoroutine(dmg * hammer.hpSteal, hammer.effectDuration));
                                    }

                                    aiWander.rb.AddForce(rotation * meleeVelocityChange * hammer.forceGain,
                                        ForceMode.VelocityChange);
                                    aiWander.rb.AddTorque(rotation * meleeAngularVelocityChange,
                                        ForceMode.VelocityChange);
                                }
                                else
                                {
                                    var aiController = hitGo.GetComponent<AI.AgentController>();
                                    if (aiController != null)
                                    {
                                        if (!Team.IsSameTeam(aiController.team, team))
                                        {
                                            aiController.photonView.RPC(
                                                nameof(AI.AgentController.RpcAIMeleeDamageDamage),
                                                RpcTarget.All, false, dmg, photonView.ownerId);
                                            if (hammer.hpSteal > 0)
                                                StartCoroutine(
                                                    StealHpCoroutine(dmg * hammer.hpSteal,
                                                        hammer.effectDuration));
                                        }

                                        aiController.rb.AddForce(
                                            rotation * meleeVelocityChange * hammer.forceGain,
                                            ForceMode.VelocityChange);
                                        aiController.rb.AddTorque(rotation * meleeAngularVelocityChange,
                                            ForceMode.VelocityChange);
                                    }
                                }
                            }

                            if (Layer.IsLayerBullet(hitGo))
                            {
                                var bullet = hitGo.GetComponent<Bullet>();
                                var baitBullet = bullet as BaitGunBullet;
                                if (baitBullet)
                                {
                                    baitBullet.CmdDestroy();
                                }
                                else
                                {
                                    bullet.photonView.RPC(nameof(Bullet.RPCBulletHitByMelee), RpcTarget.All, false,
                                        photonView.ownerId,
                                        WeaponId.Default.data, hit.bounds.center, Vector3.up);
                                }
                            }
                        }

                        var otherPlayer = hitGo.GetComponent<PlayerCharacter>();
                        if (otherPlayer)
                        {
                            // A hit is sent unless the target carries a flag and the flag guards
                            // against the swing's direction.
                            if (!otherPlayer.HasFlag() ||
                                !otherPlayer.IsProtectedByFlag(rotation.Z().xz(), center))
                            {
                                float dmg = hammerDamage * GetBfgDamageMultiplyer();
                                if (!GameStateManager.IsPassiveSpace && !GameStateManager.IsPvPOutpost)
                                    otherPlayer.photonView.RPC(nameof(RpcPlayerHitByMelee), RpcTarget.All, false,
                                        rotation * meleeVelocityChange * hammer.forceGain, photonView.ownerId,
                                        dmg, hammer.effectDuration, hammer.fireDamage, false);

                                if (hammer.hpSteal > 0)
                                    StartCoroutine(
                                        StealHpCoroutine(dmg * hammer.hpSteal, hammer.effectDuration));
                                // Landing a hammer hit on a player ends spawn protection, as
                                // firing does.
                                if (isInvulnerabilityFromSpawn)
                                    EndInvulnerability();

                                if(NetworkManager.isPreLobby && canPVP)
                                {
                                    BellaRenAnalytics.Dispatch(BellaRenAnalytics.Trigger.HighFive, otherPlayer.GetName());
                                    BellaRenAnalytics.SendCohortEvent("ActivityInCommons");
                                }
                            }
                        }
                    }
                }

                if (!soundPlayed && hits > 0)
                    CmdPlaySound("impact", myPos + Vector3.up * 2);
            }


            // The swing ends after meleeSwingDuration, or as soon as anything is held. The
            // hand-held weapon hidden for the swing is shown again.
            if (meleeState != MeleeState.ready &&
                (Time.time > meleeSwingStart + meleeSwingDuration || NVRPlayer.Instance.isHoldingAnything))
            {
                meleeState = MeleeState.ready;
                meleeWeapon.SetActive(false);
                if (hasWeapon)
                    if (CurrentWeapon is HandHeldWeapon hhw)
                        hhw.gameObject.SetActive(true);
            }

            #endregion
        }

        Emote emote = Emote.none;
        if (externallyRequestedEmote != Emote.none)
        {
            emote = externallyRequestedEmote;
            externallyRequestedEmote = Emote.none;
        }

        if (emote != Emote.none)
            photonView.RPC(nameof(RpcShowEmote), RpcTarget.All, false, (int)emote);

        #region Weapon facing

        // When seated, weapons follow pitch here, because ApplyTurnAndPitch skips them in a seat.
        if (gizmoSeat != null)
            SetWeaponRotations(viewPitch);

        #endregion


        Vector3 velocity = rb.velocity;
        Vector3 handPos = myPos + Vector3.up;

        // Four horizontal rays from 1 unit above the feet look for play-space bounds. Each ray's
        // length is the speed toward that direction plus 4, smoothed at 8 units/s. A hit draws a
        // marker whose alpha is 1 − hitDistance / length: a hit halfway along shows 0.5. Inside
        // the loop, the local tr shadows the field of the same name.
        for (int i = 0; i < 4; i++)
        {
            const float tracePad = 4;

            var tr = traceDirs[i];
            float distNext = Mathf.Max(Vector3.Dot(velocity, tr), 0) + tracePad;
            float distLast = smoothedTraceDistances[i];
            distLast = Mathf.MoveTowards(distLast, distNext, Time.deltaTime * 8);
            smoothedTraceDistances[i] = distLast;
            if (Physics.Raycast(handPos, tr, out RaycastHit rayLimit, distLast, Layer.playspaceBoundMask))
            {
                var _gfx = SingleMonoBehaviour<PhotonPool>.instance.playerNearBoundaryEffectPrefab;
                var mesh = _gfx.GetComponent<MeshFilter>().sharedMesh;
                var mat = _gfx.GetComponent<MeshRenderer>().sharedMaterial;

                #region colorshare

                mat.SetColor(MaterialProp.TintColor, new Color(0.5f, 0.5f, 0.5f, 1 - rayLimit.distance / distLast));

                #endregion

                Graphics.DrawMesh(mesh,
                    Matrix4x4.TRS(rayLimit.point,
                        Quaternion.LookRotation(new Vector3(1, 1, 1).Cross(tr), tr),
                        new Vector3(0.5f, 0.5f, 0.5f)), mat, 0, CameraManager.camera, 0, null, false, false);
            }
        }
    }

    /// <summary>
    /// True until betweenFiresTimer reaches the current weapon's timeBetweenFire, and it blocks
    /// starting a new shot.
    /// </summary>
    internal bool IsReloading() => betweenFiresTimer < CurrentWeapon.timeBetweenFire;
}
