/*
 * Builds, drives and networks a vehicle made of voxel blocks. When Photon instantiates it, the
 * instantiation data carry either the block bytes or a URL to fetch them. Load then turns the
 * blocks into wheel, fan, wing, balloon and seat records, rebuilds merged colliders, sets mass,
 * centre of mass and inertia, and adds the gizmo to the static `all` list. The owner's FixedUpdate
 * applies the driving and flight forces from the input fields, and OnPhotonSerializeView sends
 * pose and inputs to other peers, which steer their rigidbody toward it. Update swaps LOD meshes
 * and drives audio and exhaust effects on each instance. Collisions, bullets, melee and fire all
 * feed TakeDamage; at zero hp the owner broadcasts RPCGizmoDie, which dissolves the blocks and
 * later destroys the object.
 */
using DarkTonic.MasterAudio;
using Photon.Pun;
using System;
using System.Collections;
using System.Collections.Generic;
using EvviNex.TRoutines;
using Unity.Mathematics;
using UnityEngine;
using EvviNex;
using MiniGame;

namespace u
{
	public class Gizmo : PhotonMonoBehaviour, IPunObservable, IHandInteractable,
		IPunInstantiateMagicCallback
	{
		internal static readonly string goTag = "Gizmo";
		[Header("Primary tweakables for gizmo stats")]
		public static float minWingRollGain = 0;
		public static float maxWingRollGain = 1.25f;
		public static float topSpeedDragGain = 0.9f;
		private static float minThrottleGain = 6, maxThrottleGain = 14;
		public static float minTurnCenterGain = 0.5f, maxTurnCenterGain = 1;
		public static float minInputTurn = 1, maxInputTurn = 4;
		public static float minFlyingInputTurn = 1, maxFlyingInputTurn = 4;
		public static float minPitchCenterGain = 0.5f, maxPitchCenterGain = 1;
		private static float minInputPitch = 0.5f, maxInputPitch = 0.75f;

		/// <summary>
		/// Stays -1 unless the third instantiation value supplies an id; GizmoId prefers the
		/// record's id whenever a record is set.
		/// </summary>
		private int gizmoId = -1;
		/// <summary>
		/// Registry of loaded gizmos: Load appends to it, OnDestroy removes from it, and
		/// GetDeployedGizmos scans it.
		/// </summary>
		internal static Gizmo[] all = Array.Empty<Gizmo>();
		internal static bool infiniteHealth = false;
		internal static bool allowFuelDrain = true;

		// Wing torque gains
		public float wingKdY = 4;
		/// <summary>
		/// Per-axis gains for the flight torque in FixedUpdate; wingKdAng multiplies the local
		/// (pitch, yaw, roll) error between the aimed rates and the current angular velocity.
		/// </summary>
		public float3 wingKsAng = new float3(0.2f, 0.2f, 0.2f);
		public float3 wingKdAng = new float3(4, 2, 2);

		public float maxEngineSoundVolume = 1;

		public float propellorAudioGain = 0.25f;

		public float skidVolume = 0.375f;

		/// <summary>
		/// float.MaxValue means no skid is pending; Update resets it to that value whenever it
		/// pauses the skid sound.
		/// </summary>
		private float skidEndTime = float.MaxValue;
		/// <summary>
		/// Holds the stats computed from the voxels; every speed, handling and acceleration gain
		/// below reads its Normalized values.
		/// </summary>
		private GizmoAggregateStats _gizmoStats = new GizmoAggregateStats();

		/// <summary>
		/// All the various seats on the body of the Gizmo that a player
		/// can sit in.
		/// </summary>
		internal GizmoSeat[] seats = Array.Empty<GizmoSeat>();

		/// <summary>
		/// Scales the centre-of-mass height in Load and the ground rest height in EnumerateWheels;
		/// cofmYClamp caps that height as a fraction of the smaller wheel half-extent.
		/// </summary>
		public float cofmYGain = 0.375f;
		public float cofmYClamp = 0.75f;

		public float turnCenterRange = 1;
		public float pitchCenterRange = 1;

		public float slideKd = 8;

		public float wheelCDamping = 8;

		#region Float Details

		public float balloonL = 4, balloonR = 1;

		public float balloonKd = 4;

		public float balloonKsGain = 0.75f;

		public float balloonMGain = 0.25f;

		#endregion

		internal WheelInfo[] wheels = Array.Empty<WheelInfo>();
		internal FanInfo[] fans = Array.Empty<FanInfo>();
		internal WingInfo[] wings = Array.Empty<WingInfo>();
		internal BalloonInfo[] balloons = Array.Empty<BalloonInfo>();
		public float downForceGain = 1.125f;
		public float stabilizerGain = 1;
		public float stabilizerAngle = 70;
		public float stabilizerDamping = 4;
		internal ParticleFXTrigger[] exhaustBlocks = Array.Empty<ParticleFXTrigger>();
		internal VoxelData[] gunMountBlocks = Array.Empty<VoxelData>();


		/// <summary>
		/// The id of the player who last hit this Gizmo.
		/// </summary>
		internal int lastHitPlayer = -1;

		private float throttleVolume = 0.3f;

		private double metersTraveledSinceDeployment = -1;

		internal float hp;
		internal float maxHp;

		/// <summary>
		/// Gates collision effects in DoCollision: the impact sound needs it at 0, impact damage
		/// needs it below lastCollisionCounterMax, and every collision sets it to the max.
		/// </summary>
		private byte lastCollisionCounter;
		private byte sendCounter;
		const byte lastCollisionCounterMax = 6;
		const float collisionDamageSpeedThreshold = 6f;
		const float collisionDamageSpeedSoundThreshold = 15f;
		const float gizmoImpactDamage = 300f;

		const float gizmoMassGain = 0.0625f;
		const float smoothingTelePortDistance = 10f;
		const float smoothingMaxSpeed = 48f;

		/// <summary>
		/// Computed once from gravity and the shock constants by the first gizmo that is
		/// instantiated. It is used as the expected sag of the wheels, both for the driver's height
		/// and for lowering wheel visuals on non-owners.
		/// </summary>
		public static float averageShockCompression;

		const float minFanGain = 5f, maxFanGain = 20f;
		const float minFlightDrag = 0f, maxFlightDrag = 0.125f;
		const float engineGainBrakeMin = 1f, engineGainBrakeMax = 1.75f;
		const float MinTopSpeed = 6f, MaxTopSpeed = 36f;
		const float flightDragNoThottle = 0.375f;
		const float wingDiveKd = 2f;

		internal GizmoRecord GizmoRecord => gizmoRecord;

		/// <summary>
		/// The current id of this Gizmo. Returns the hard coded <see cref="gizmoId"/> if there is no record;
		/// </summary>
		internal int GizmoId
		{
			get
			{
				if (gizmoRecord != null)
				{
					return gizmoRecord.id;
				}

				return gizmoId;
			}
		}

		GizmoRecord gizmoRecord;

		/// <summary>
		/// Each derived gain lerps between its bounds by a normalized stat. For example, Handling
		/// 0.5 gives a wing roll gain of 0.625.
		/// </summary>
		private float wingRollGain =>
			(math.lerp(minWingRollGain, maxWingRollGain, _gizmoStats.Handling.Normalized));

		private float fanGain => (math.lerp(5f, 20f, _gizmoStats.Acceleration.Normalized));

		/// <summary>
		/// The stat is inverted, so more top speed means less drag: TopSpeed 1 gives 0 and TopSpeed
		/// 0 gives 0.125.
		/// </summary>
		private float flightDrag => (math.lerp(0.0f, 0.125f, 1.0f - _gizmoStats.TopSpeed.Normalized));

		/// <summary>
		/// With topSpeedDragGain 0.9, full throttle settles where throttleGain equals vF times this
		/// drag, that is at topSpeed / 0.9. For topSpeed 21 the car levels out near 23.3 m/s.
		/// </summary>
		private float DrivingDrag(float topSpeed, float acc)
		{
			return acc / topSpeed * topSpeedDragGain;
		}

		private float throttleGain =>
			(math.lerp(minThrottleGain, maxThrottleGain, _gizmoStats.Acceleration.Normalized));

		private float engineGainBrake =>
			(math.lerp(1, 1.75f, _gizmoStats.Deceleration.Normalized));

		/// <summary>
		/// Measured in meters/sec.
		/// </summary>
		public float topSpeed =>
			(math.lerp(6, 36, _gizmoStats.TopSpeed.Normalized));

		private float turnCenterGain =>
			(math.lerp(minTurnCenterGain, maxTurnCenterGain, _gizmoStats.Handling.Normalized));

		/// <summary>
		/// Scales the steering input by a handling-based factor, using a separate range while
		/// flying. With Handling 0.5 and the default ranges, an input of 1 becomes 2.5.
		/// </summary>
		private float getAdjInputTurn(float t)
		{
			return t * (isFlying
				? math.lerp(minFlyingInputTurn, maxFlyingInputTurn, _gizmoStats.Handling.Normalized)
				: math.lerp(minInputTurn, maxInputTurn, _gizmoStats.Handling.Normalized));
		}

		private float pitchCenterGain =>
			(math.lerp(minPitchCenterGain, maxPitchCenterGain, _gizmoStats.Handling.Normalized));

		private float getAdjInputPitch(float t)
		{
			return t * (math.lerp(minInputPitch, maxInputPitch, _gizmoStats.Handling.Normalized));
		}

		[SerializeField]
		protected Material _damageMaterial;
		internal Transform tr;
		private Rigidbody gizmoRb;
		internal const int voxelIdHeaderUGidBits = 10;
		/// <summary>
		/// The spawner id lives in the header bits above the low 10. For example, header 5123
		/// shifted right by 10 gives 5.
		/// </summary>
		internal int spawnerUGid => (int)(voxelIdHeader >> voxelIdHeaderUGidBits);
		internal uint voxelIdHeader;
		internal VoxelData[] voxels;
		internal byte[] cachedGizmoBytes;
		public bool isDestroyed;

		internal static Gizmo localInstance;

		/// <summary>
		/// Stats are recalculated from the block list each time blocks are assigned, so the gains
		/// above follow the current blocks.
		/// </summary>
		internal void SetVoxelsAndCalculateStats(VoxelData[] _voxels)
		{
			voxels = _voxels;
			_gizmoStats.CalculateFromVoxels(voxels);
		}


		/// <summary>
		/// byte.MaxValue marks a gizmo with no controller as belonging to no team.
		/// </summary>
		internal byte team => !controller ? byte.MaxValue : controller.team;
		/// <summary>
		/// Stays true through the frame in which Time.time equals the end time.
		/// </summary>
		internal bool isTractionDisabled => tractionDisableEndTime >= Time.time;
		internal float IMGain;
		internal float tractionDisableEndTime;
		internal Extents wheelExtents;
		internal float boundsCenterY;
		internal float boundsRadius;
		internal float driverHeightAboveGround;
		internal float groundLY;
		public const float minEngineSoundPitch = 0.625f, maxEngineSoundPitch = 1.25f;
		[Space(16)] public AudioSource skidSound;
		public AudioSource engineSoundLow;
		public AudioSource engineSoundMed;
		public AudioSource engineSoundHigh;
		public AudioSource engineSoundIdle;
		public AudioSource propellerAudioSource;
		public AudioSource miscEffectAudioSource;
		public AudioClip[] gearShiftClips;

		const float maxSlideForce = 1.5f;
		const float maxFowrardForce = 2.5f;
		const float skidPitchMin = 0.7f;
		const float skidPitchMax = 1f;
		const float skidPitchSpeed = 0f;
		const float gearShiftVolume = 0.1875f;

		/// <summary>
		/// Uses a pooled list, including inactive children, and returns it to the pool afterwards;
		/// the call count equals the number of child colliders.
		/// </summary>
		internal void IgnoreCollisionsWith(Collider collider, bool ignore)
		{
			List<Collider> lC = Pool<List<Collider>>.Alloc();
			GetComponentsInChildren(true, lC);
			for (int i = 0, n = lC.Count; i < n; i++)
				Physics.IgnoreCollision(collider, lC[i], ignore);
			lC.Free();
		}

		/// <summary>
		/// Sets every collider pair between the two gizmos, so the cost is the product of their
		/// child-collider counts.
		/// </summary>
		internal void IgnoreCollisionsWith(Gizmo b, bool ignore)
		{
			List<Collider> lA = Pool<List<Collider>>.Alloc();
			List<Collider> lB = Pool<List<Collider>>.Alloc();
			GetComponentsInChildren(true, lA);
			b.GetComponentsInChildren(true, lB);
			int nA = lA.Count, nB = lB.Count;
			for (int i = 0; i < nA; i++)
				for (int j = 0; j < nB; j++)
					Physics.IgnoreCollision(lA[i], lB[j], ignore);
			lA.Free();
			lB.Free();
		}

		internal sbyte gear;
		internal float engineRPM;
		internal byte nitrousCounter;
		internal float clutchTimer;
		public const float clutchTimerMax = 0.5f;
		const float maxEngineRPM = 1;
		const int gearCount = 4;
		const float secondsPerGear = 0.625f;
		const float shockKd = 16f;
		const float shockKsGain = 1.5f;
		/// <summary>
		/// Speed span of one gear. With throttleGain 10 each gear covers 6.25 m/s, so gear 3 starts
		/// at 18.75 m/s.
		/// </summary>
		private float speedPerGear => throttleGain * secondsPerGear;
		float RpmSpeed(float speedZ) => MathF.Min(16, math.pow(math.abs(speedZ) / (speedPerGear * 4), 1.5f));

		internal PlayerOrAi controller;
		internal Rigidbody rb;

		/// <summary>
		/// Turns a local x/z offset at the ground plane height groundLY into a world point.
		/// </summary>
		internal Vector3 GetGroundOrigin(float lx, float lz)
		{
			return transform.TransformPoint(
				new Vector3(lx, groundLY, lz));
		}

		/// <summary>
		/// Caps the deceleration applied when no throttle is held: 3 m/s² with no controller, 4
		/// with one.
		/// </summary>
		public float autoDragGain => controller == null ? 3 :
			4;

		public float waterDragGain => engineTier != 0 ? 5 : 2.5f;

		internal bool hasWings => wings.Length != 0;
		internal bool hasFans => fans.Length != 0;
		internal bool hasWheels => wheels.Length != 0;

		float lastReceivedPhotonUpdate;



		#region Values that control where a Gizmo turns

		const float brakeThresh = -3;

		internal float inputPitch, inputTurn, inputThrottle;

		const float maxPullForce = 0; // Maximum pull force gizmo body can generate

		#endregion

		#region Variables regarding how Gizmos sit on the ground

		const float wheelYBias = 1f;
		const float baseRestD = 1.25f;
		const float maxOverExtendD = 0.375f;
		const float capsuleCYOffset = 0.25f;
		/// <summary>
		/// The wheel ray starts wheelYBias above the wheel, so with maxContactD at 2.625 it reaches
		/// 1.625 below the wheel itself.
		/// </summary>
		const float restD = 2.25f, wheelProbeRadius = 2.625f, maxContactD = restD + 0.25f + 0.125f;
		const float wheelRadius = 0.5f;
		const int wheelProbeMask = 17835776;

		internal quaternion groundTopology;

		#endregion // Variables regarding how Gizmo's sit on the ground

		public const float gizmoScale = 0.5f;

		internal int supportWheelContactCount, totalWheelContactCount;
		internal float glideCounter;

		internal float wallClimbingCounter;
		const float wallClimbingCounterMax = 5;

		internal bool isFlying;
		bool hasSuctionCups;
		bool isInAudioRange;

		/// <summary>
		/// Both SetHP and AddHP raise onHPChanged; SetMaxHP does not.
		/// </summary>
		public void SetHP(float _hp)
		{
			hp = _hp;
			onHPChanged?.Invoke();
		}

		public void SetMaxHP(float _hp)
		{
			maxHp = _hp;
		}

		public void AddHP(float _hp)
		{
			hp += _hp;
			onHPChanged?.Invoke();
		}

		protected Action onHPChanged;

		/// <summary>
		/// Removing the action before adding it keeps a repeated subscription from firing twice.
		/// </summary>
		public void SubscribeOnHPChanged(Action addedAction)
		{
			onHPChanged -= addedAction;
			onHPChanged += addedAction;
		}

		/// <summary>
		/// Keeps the later of the current and the new end time, so a short disable never cuts a
		/// longer one short.
		/// </summary>
		internal void DisableTraction(float duration)
		{
			tractionDisableEndTime = math.max(tractionDisableEndTime, Time.time + duration);
		}

		internal bool isControlled => controller != null;

		internal bool isAiControlled => controller is AiWander;

		public void OnPhotonInstantiate(PhotonMessageInfo info)
		{
			// The zero check means only the first instantiated gizmo computes the shared
			// compression value.
			if (averageShockCompression == 0)
				averageShockCompression = Physics.gravity.y * downForceGain / (UGen.CritDampingKs(shockKd) * shockKsGain) +
				                          baseRestD - 0.5f;
			tr = transform;
			rb = GetComponent<Rigidbody>();
			// The object stays inactive until Load finishes building it and reactivates it.
			gameObject.SetActive(false);

			// These limits on depenetration and spin speed keep overlapping colliders from
			// flinging the body too hard.
			rb.maxDepenetrationVelocity = 12;
			rb.maxAngularVelocity = 6;

			var objs = photonView.InstantiationData;
			var payload = objs[0];
			// The second instantiation value is the voxel id header. It is checked by forming a
			// full voxel id with the header in the upper 32 bits and 1 in the lower; a bad header
			// logs, reports and stops loading.
			voxelIdHeader = (uint)((int)objs[1]);
			if (!VoxelId.IsGizmoVoxel(((long)voxelIdHeader << 32) + 1))
			{
				UnityEngine.Debug.LogError("Voxel id header for photon instantiated Gizmo is bad; <" +
				                           voxelIdHeader + ">");
				RollbarNotifier.ErrorMsg("Voxel id header for photon instantiated Gizmo is bad; <" +
				                         voxelIdHeader + ">");
				return;
			}

			// The optional third value holds a gizmo id; a null entry leaves the default of -1.
			if (objs.Length > 2)
			{
				if (objs[2] != null)
				{
					gizmoId = (int)objs[2];
				}
			}

			// A byte array is loaded at once, while a string is treated as a URL and fetched by
			// LoadAsync.
			if ((payload is byte[]))
			{
				Load((byte[])payload);
			}
			else
			{
				TRoutine.Start(LoadAsync((string)payload));
			}
		}

		/// <summary>
		/// Records when the skid should end, but only restarts the sound at minimum pitch if it is
		/// not already playing; nothing happens out of audio range.
		/// </summary>
		private void SetSkidding(float duration)
		{
			if (isInAudioRange)
			{
				skidEndTime = Time.time + duration;
				if (!skidSound.isPlaying)
				{
					skidSound.pitch = skidPitchMin;
					skidSound.Play();
				}
			}
		}

		/// <summary>
		/// Wheels with a negative slideCounter are left alone; the others get 3 here and, in the
		/// rear-wheel variant, only wheels behind the local origin (z &lt; 0) get 5.
		/// </summary>
		private void SetAllWheelsSkidding(float duration)
		{
			if (isInAudioRange)
			{
				SetSkidding(duration);
				for (int i = 0; i < wheels.Length; i++)
				{
					WheelInfo v = wheels[i];
					if (v.slideCounter >= 0)
						v.slideCounter = 3;
				}
			}
		}

		private void SetRearWheelsSkidding(float duration)
		{
			if (isInAudioRange)
			{
				SetSkidding(duration);
				for (int i = 0; i < wheels.Length; i++)
				{
					WheelInfo v = wheels[i];
					if (v.slideCounter >= 0)
						if (v.localPosition.z < 0)
							v.slideCounter = 5;
				}
			}
		}

		/// <summary>
		/// Each sitter keeps its vertical velocity and loses its horizontal velocity before leaving
		/// its seat.
		/// </summary>
		internal void EjectDriver(bool failureOkay)
		{
			for (int i = 0; i < seats.Length; i++)
			{
				GizmoSeat s = seats[i];
				if (s.sitter)
				{
					var rb = s.sitter.rb;
					if (rb != null)
					{
						var v = rb.velocity;
						rb.velocity = new Vector3(0, v.y, 0);
					}

					s.sitter.SetDrivingLocal(null);
					s.sitter = null;
				}
			}
		}

		/// <summary>
		/// Returns early outside an active match or PvP outpost, when there are no gun mount
		/// blocks, or when the loadout tray has no current weapon. Otherwise it sets the tray's
		/// weapon on the controller.
		/// </summary>
		public void SetupGunMounts()
		{
			if (!GameStateManager.isInActiveMatch && !GameStateManager.IsPvPOutpost)
				return;
			if (gunMountBlocks.Length == 0)
				return;
			var controller = this.controller;
			var currentWeapon = SingleMonoBehaviourAuto<GadgetLoadoutTray>.instance.GetCurrentWeapon();
			if (currentWeapon == null)
				return;
			controller.CmdSetWeapon((WeaponId)currentWeapon, 0, null);
		}

		private float onFireEndTime;
		private bool fireCoroutineRunning;

		/// <summary>
		/// Counts as burning while the end time is in the future, while it is -1 (burning with no
		/// end), or while the fire coroutine is still running.
		/// </summary>
		private bool isOnFire
		{
			get { return Time.time < onFireEndTime || onFireEndTime < 0 || fireCoroutineRunning; }
		}

		#region damage functions

		/// <summary>
		/// Damage passes through the guards and modifiers below in order. Game over, a destroyed
		/// gizmo, a player hit in a PvP outpost, and physical damage with infinite health or in
		/// passive space (unless forced) all return before hp changes.
		/// </summary>
		public void TakeDamage(float damage, int hitByPhotonPlayerId, WeaponFamily weapon = WeaponFamily.none,
			bool desaturate = false, Damage.Type type = Damage.Type.physical, bool force = false)
		{
			if (ScoreManager.hasGameEnded) return;
			if (isDestroyed) return;
			var hitter = PlayerOrAi.GetFromPlayerId(hitByPhotonPlayerId);
			if (GameStateManager.IsPvPOutpost && hitter is PlayerCharacter)
			{
				return;
			}

			if (!force)
			{
				if (type == Damage.Type.physical && infiniteHealth || GameStateManager.IsPassiveSpace)
				{
					return;
				}
			}

			// In a race, damage never lowers hp; it only slows the body. Damage is capped at 100,
			// so 50 damage removes 12.5% of the velocity, and fire removes only a fixed-time-step
			// fraction of that each tick.
			if (ScoreManager.isRace)
			{
				damage = Mathf.Min(100, damage);
				var norm = (damage / 100);
				var isFireForce = type == Damage.Type.fire;
				if (type == Damage.Type.physical || type == Damage.Type.fire)
					rb.velocity -= rb.velocity * ((isFireForce ? PlayerLoopManager.fixedDeltaTime * 0.25f : 0.25f) * norm);
				return;
			}

			// A winning controller takes 25% more damage. An AI victim hit by a player scales by
			// rsqrt(skill/4 + 1/4) and a player victim hit by an AI by its square root. Skill 3
			// gives 1 in both cases, while skill 7 gives about 0.71 and 1.41.
			if (this.controller != null)
			{
				if (this.controller.isWinning)
				{
					damage *= 1.25f;
				}

				var aiCtrl = this.controller as AiWander;
				if (aiCtrl != null)
				{
					aiCtrl.SetLastHitBy(hitByPhotonPlayerId);
					var pc = hitter as PlayerCharacter;
					if (pc != null)
					{
						var skill = pc.GetSkill();
						damage *= math.rsqrt(skill * 0.25f + 0.25f);
					}
				}
				else if (hitter is AiWander)
				{
					var pc = this.controller as PlayerCharacter;
					if (pc.IsNotNull())
					{
						var skill = pc.GetSkill();
						damage *= math.sqrt(skill * 0.25f + 0.25f);
					}
				}
			}


			// AddHP with a negative value raises onHPChanged. The attacker, when known and when
			// this gizmo has a controller, is credited through AddHit with the controller's id.
			this.lastHitPlayer = hitByPhotonPlayerId;
			AddHP(-damage);
			var healthNetAdjustForUser = PlayerOrAi.GetFromPlayerId(hitByPhotonPlayerId);
			if (healthNetAdjustForUser && this.controller.IsNotNull())
			{
				var displayWeapon = ownerId;
				healthNetAdjustForUser.AddHit(displayWeapon, false, healthNetAdjustForUser.isInGizmo, true, weapon);
			}

			// Vibration and the red edge effect apply only to the local player's own gizmo, and
			// never for fuel damage.
			if (isLocalPlayerGizmo && type != Damage.Type.fuel && this.controller.IsLocalPlayer())
			{
				Vibration.Vibrate(43);
				SingleMonoBehaviour<HUDEdgeEffectManager>.instance.Show(HUDEdgeEffect.Damage);
			}

			// The floating number and the damage-material flash appear only when the rounded
			// damage is positive and not fuel.
			if (type != Damage.Type.fuel &&
			    Mathf.RoundToInt(damage) > 0)
			{
				FloatingText.Create(string.Format("-{0}", Mathf.RoundToInt(damage)), Color.red,
					transform.position, 1f, 1f, 1.215f);
				TRoutine.Start(this, ShowDamageMaterial());
			}

			// Only the authority starts the death, so a single RPC goes out; the race meter and
			// analytics run only for the local player's gizmo.
			if (hp <= 0 && hasAuthority)
			{
				CmdDie(hitByPhotonPlayerId);
				if (isLocalPlayerGizmo)
				{
					if (NetworkManager.isRace && isLocalPlayerGizmo)
					{
						PlayerCharacter.localInstance.SetGizmoMeter(100);
					}

					if(type != Damage.Type.fuel)
					{
						UGen.GALogEvent("GizmoWasted", AnalyticsEventFlags.None);
					}
				}
			}
		}

		internal void CmdDie(int hitByPhotonPlayerId)
		{
			photonView.RPC("RPCGizmoDie", RpcTarget.All, true, hitByPhotonPlayerId);
		}

		/// <summary>
		/// On every peer: the driver is thrown out, the blocks fly apart and dissolve, the kill is
		/// shown and counted, and the owner destroys the gizmo after destroyDelay.
		/// </summary>
		[PunRPC]
		internal void RPCGizmoDie(int hitByPhotonPlayerId)
		{
			// The flag makes the death idempotent if several peers or hits trigger it.
			if (isDestroyed) return;
			isDestroyed = true;
			var victim = controller;
			EjectDriver(true);
			var v = rb != null ? rb.velocity : Vector3.zero;
			// Blocks inherit the body velocity plus an 8 m/s upward kick and are pushed outward
			// from the gizmo's position.
			DissolveBlocks(transform.position, v + Vector3.up * explosionForce, Vector3.zero);
			var killer = PlayerOrAi.GetFromPlayerId(hitByPhotonPlayerId);
			// The kill feed and the metric only count when both sides are known and the gizmo did
			// not kill its own driver.
			if (victim != null && killer != null && killer != victim)
			{
				KillFeed.instance?.RegisterGizmoKill(hitByPhotonPlayerId, victim.playerId);
				if (killer.IsLocalPlayer())
					ProgressionDataManager.SyncAggregateMetricWithServer(ProgressionMetric.EnemyGizmoDestroyed, 1);
			}
			// Only the owner schedules the network destroy, after 1.25 s so the dissolve can play.
			if (hasAuthority) Invoke(nameof(DelayedDestroy), destroyDelay);
		}
		#endregion // damage functions


		/// <summary>
		/// Each block flies away from the centre at 8 m/s on top of baseV and spins about the
		/// horizontal axis perpendicular to that direction; null entries are skipped.
		/// </summary>
		void DissolveBlocks(Vector3 explosionCenter, Vector3 baseV, Vector3 baseAngularV)
		{
			if (voxels == null) return;
			for (var i = 0; i < voxels.Length; i++)
			{
				var vd = voxels[i];
				if (vd == null) continue;
				var randV = vd.transform.position - explosionCenter;
				randV.Normalize();

				var dissolveV = baseV + randV * 8.0f;
				var dissolveAngV = baseAngularV + Vector3.up.Cross(randV) * 2f;

				DissolvingBlocks.DissolveBlock(vd, 2.5f, dissolveV, dissolveAngV);
			}
		}

		void DelayedDestroy()
		{
			PhotonNetwork.Destroy(gameObject);
		}

		#region audio

		public void StartSounds()
		{
		}

		/// <summary>
		/// Stops the named loops globally through MasterAudio rather than through this gizmo's own
		/// audio sources.
		/// </summary>
		public void StopSounds()
		{
			MasterAudio.StopAllOfSound("EngineUseLoop");
			MasterAudio.StopAllOfSound("ExhaustPipeLoop");
		}

		#endregion // audio

		#region GetTurnAngle Functions

		/// <summary>
		/// Both map a wheel's local coordinate to -1..1 across the wheel extents; for example, a
		/// wheel at the front edge gives 1.
		/// </summary>
		float WheelFrontT(WheelInfo v)
		{
			return (v.localPosition.z - wheelExtents.center.z) / wheelExtents.extents.z;
		}

		float WheeXT(WheelInfo v)
		{
			return (v.localPosition.x - wheelExtents.center.x) / wheelExtents.extents.x;
		}

		/// <summary>
		/// Ackermann-style steering angle for a turn centre at 1/inverseTurnCenter. Wheels on the
		/// side toward the centre get a smaller divisor and so turn harder. For example, with k =
		/// 0.25 and a wheel 1 ahead and 1 to the side, 0.25 / 0.75 gives atan(0.333), about 18.4°.
		/// The 0.99 clamp keeps the angle under 45°.
		/// </summary>
		float GetTurnAngleWheel(float3 localPosition, float inverseTurnCenter)
		{
			var frontTToInverseTurnCenter = 1 - (localPosition.x - wheelExtents.center.x) * inverseTurnCenter;
			return math.atan(
				uMath.ClampMag((localPosition.z - wheelExtents.center.z) * inverseTurnCenter /
				               math.max(0.125f, frontTToInverseTurnCenter), 0.99f));
		}

		/// <summary>
		/// Same geometry as the wheel version, but measured from the local origin instead of the
		/// wheel extents centre.
		/// </summary>
		float GetTurnAngleFan(float3 localPosition, float inverseTurnCenter)
		{
			var frontTToInverseTurnCenter = 1 - (localPosition.x) * inverseTurnCenter;
			return math.atan(
				uMath.ClampMag(localPosition.z * inverseTurnCenter /
				               math.max(0.125f, frontTToInverseTurnCenter), 0.99f));
		}

		float GetPitchAngleFan(float3 localPosition, float inversePitchCenter)
		{
			return math.atan(uMath.ClampMag(localPosition.z * inversePitchCenter, 0.99f));
		}

		#endregion

		#region Audio Functions

		/// <summary>
		/// Crossfades three engine loops by RPM: low = 1 - rpm², med = 1 - 0.75(2rpm-1)², high =
		/// saturate(2rpm-1). At rpm 0.5 that is 0.75, 1 and 0; at rpm 1 it is 0, 0.25 and 1. Idle
		/// fades out linearly, and all four share a pitch lerped from 0.625 to 1.25.
		/// </summary>
		void UpdateEngineSounds(bool inRange)
		{
			if (inRange)
			{
				float a = 0, b = 0, c = 0;
				float x = engineRPM * 2 - 1;
				a = 1 - engineRPM * engineRPM;
				b = 1 - (x * x) * 0.75f;
				c = uMath.Saturate(math.lerp(-1, 1, engineRPM));
				var fullVolume = SoundManager.volume * maxEngineSoundVolume;
				var engineSoundVolume = fullVolume * throttleVolume;
				var basePitch = math.lerp(minEngineSoundPitch, maxEngineSoundPitch, engineRPM);
				engineSoundHigh.volume = c * engineSoundVolume;
				engineSoundHigh.pitch = basePitch;
				engineSoundMed.volume = b * engineSoundVolume;
				engineSoundMed.pitch = basePitch;
				engineSoundLow.volume = a * engineSoundVolume;
				engineSoundLow.pitch = basePitch;

				if (!engineSoundLow.isPlaying)
				{
					engineSoundLow.Play();
				}
				if (!engineSoundMed.isPlaying)
				{
					engineSoundMed.Play();
				}
				if (!engineSoundHigh.isPlaying)
				{
					engineSoundHigh.Play();
				}

				if (!engineSoundIdle.isPlaying)
				{
					engineSoundIdle.Play();
				}

				engineSoundIdle.volume = Mathf.Lerp(1, 0, engineRPM) * fullVolume;
				engineSoundIdle.pitch = basePitch;
			}
			else
			{
				engineSoundLow.Stop();
				engineSoundMed.Stop();
				engineSoundHigh.Stop();
				engineSoundIdle.Stop();
			}
		}

		#endregion

		/// <summary>
		/// Fetches the block bytes, then reports and stops on a request error, or stops if the
		/// object was destroyed while waiting.
		/// </summary>
		IEnumerator LoadAsync(string url)
		{
			var www = UnityEngine.Networking.UnityWebRequest.Get(url);
			yield return www.SendWebRequest();
			if (!www.error.IsNullOrEmpty())
			{
				const string key_failedToLoadGizmo_r = "FailedToLoadGizmo";
				var data = new Dictionary<string, string>();
				data.Add("url", url);
				data.Add("error", www.error);
				UGen.Exception(key_failedToLoadGizmo_r, data);
				yield break;
			}

			if (!this)
			{
				yield break;
			}

			// Waits up to 640 frames for a destruction, lobby or build-outpost state. If none
			// arrives, the owner destroys the network object and loading is abandoned.
			int counter = 0;
			while (!(GameStateManager.isStateDestructionOrLobby || GameStateManager.IsBuildOutpost))
			{
				if (++counter >= 640)
				{
					if (hasAuthority)
					{
						PhotonNetwork.Destroy(gameObject);
					}

					yield break;
				}

				yield return null;
				if (!this)
				{
					yield break;
				}
			}

			Load(www.downloadHandler.data);
		}

		/// <summary>
		/// Takes the first steering-wheel block and builds W, the inverse of its local rotation
		/// snapped to a cardinal rotation, so the vehicle is re-oriented to face the way that wheel
		/// faces.
		/// </summary>
		public static void AlignGizmoToSteeringWheel(VoxelData[] voxels)
		{
			// Remove rotation from all wheel voxels

			quaternion W = quaternion.identity;
			foreach (var vd in voxels)
			{
				if (!vd.hasCategory(VoxelCategories.SteeringWheel)) continue;
				W = (quaternion)Quat.AlignToCardinal(Quat.Inverse(vd.transform.localRotation));
				break;
			}

			// A |w| of 1 means W is the identity (or its negative), so nothing needs re-orienting.
			if (math.abs(W.value.w) < 1)
			{
				foreach (var vd in voxels)
				{
					// Wheels, propellers and boost blocks get an identity rotation; every other
					// block is rotated by W and snapped back to a cardinal orientation.
					if (vd.hasCategory(VoxelCategories.Wheel) ||
					    (vd.hasCategory(VoxelCategories.Propeller)) ||
					    vd.voxelType == VoxelType.gizmoBoost)
					{
						vd.transform.localRotation = quaternion.identity;
						continue;
					}

					vd.transform.localRotation = Quat.AlignToCardinal((Quaternion)W * vd.transform.localRotation);
				}

				// Positions of all blocks are then rotated by W to match the new orientation.
				foreach (var vd in voxels)
				{
					vd.transform.localPosition = Quat.Dot(W, (float3)vd.transform.localPosition);
				}
			}
		}

		/// <summary>
		/// Scales each block's position and size by gizmoScale and returns the box around the
		/// scaled positions, seeded from the first block; an empty array returns a default box.
		/// </summary>
		internal static Extents ScaleGizmoAndCalculateExtents(VoxelData[] voxels, float gizmoScale)
		{
			var wheelExtents = default(Extents);
			bool ext0 = true;
			foreach (var item in voxels)
			{
				var lP = item.transform;
				lP.localPosition *= gizmoScale;
				lP.localScale *= gizmoScale;

				if (ext0)
				{
					wheelExtents = new Extents((float3)item.transform.localPosition);
					ext0 = false;
				}
				else
				{
					wheelExtents.Encapsulate((float3)item.transform.localPosition);
				}
			}

			return wheelExtents;
		}

		/// <summary>
		/// Builds the playable gizmo from block bytes. The order matters: blocks are aligned and
		/// scaled before positions are rounded and measured, EnumerateWheels must run before the
		/// centre of mass uses wheelExtents, and the object is reactivated before the rigidbody's
		/// computed centre of mass is read.
		/// </summary>
		private void Load(byte[] bytes)
		{
			if (isDestroyed) 
			{
				Debug.LogError("Gizmo is destroyed; exit early.");
				return;
			}

			// The archive loader is expected to fill voxels; if it does not, loading stops with an
			// error.
			GameArchive.LoadGameDataFromVoxels(bytes, this, true);

			if (voxels == null)
			{
				Debug.LogError("No voxels set on Gizmo!");
				return;
			}

			cachedGizmoBytes = bytes;

			AlignGizmoToSteeringWheel(voxels);

			var voxelExtents = ScaleGizmoAndCalculateExtents(voxels, gizmoScale);

			// Only the horizontal centre is removed, so blocks are centred on x/z while keeping
			// their heights.
			var normalizingOffset = new Vector3(voxelExtents.center.x, 0, voxelExtents.center.z);

			boundsCenterY = voxelExtents.center.y;
			// Radius is 75% of the half-extent diagonal plus 1.
			boundsRadius = Geometry.Length(voxelExtents.extents) * 0.75f + 1;

			float xMin = float.MaxValue, yMin = float.MaxValue, zMin = float.MaxValue;
			// Positions are rounded on the grid after centring, and the lowest x, y and z are
			// tracked. Moving 1 below those minimums leaves room for the collider grid indexing
			// below.
			foreach (var item in voxels)
			{
				var tr = item.transform;
				var pos = tr.localPosition;

				var rounded = Grid.RoundToMultipleOf64(pos - normalizingOffset);
				xMin = math.min(xMin, rounded.x);
				yMin = math.min(yMin, rounded.y);
				zMin = math.min(zMin, rounded.z);
				tr.localPosition = rounded;
			}

			xMin -= 1;
			zMin -= 1;
			yMin -= 1;

			// The parent moves by the removed offset in world space, so the blocks stay where they
			// were in the world.
			transform.position += (transform.rotation * normalizingOffset);

			jumpBlock = GizmoUtils.GetGizmoBlockOfType(voxels, VoxelType.gizmoJump);
			boostBlock = GizmoUtils.GetGizmoBlockOfType(voxels, VoxelType.gizmoBoost);

			// Both max and current hp start at the durability stat.
			SetMaxHP(_gizmoStats.Durability.Value);
			SetHP(_gizmoStats.Durability.Value);


			seats = Array.Empty<GizmoSeat>();

			// Looked up before seats are rebuilt, including inactive children.
			var pCS = GetComponentInChildren<SteeringWheel>(true);


			foreach (var item in voxels)
			{
				if (item.voxelType == VoxelType.gizmoPassengerStand)
				{
					UGen.Add(ref seats, ((GizmoSeat)item));
				}
			}

			// Among the gathered passenger seats, a SteeringWheel found later is swapped into slot
			// 0.
			if (seats.Length > 1)
			{
				if (!(seats[0] is SteeringWheel))
				{
					for (int i = 1; i < seats.Length; i++)
					{
						if (seats[i] is SteeringWheel)
						{
							UGen.Swap(ref seats[0], ref seats[i]);
							break;
						}
					}
				}
			}

			// Wheel, fan, wing and balloon records and wheelExtents must exist before the seat
			// height and centre of mass below are computed.
			EnumerateWheels();

			// The child steering wheel is appended as a seat, and its height sets the driver
			// height; wheeled gizmos add the expected shock sag on top.
			if (pCS)
			{
				UGen.Add(ref seats, pCS);
				driverHeightAboveGround = pCS.transform.localPosition.y;
			}
			else
			{
				driverHeightAboveGround = 0;
			}

			if (hasWheels)
			{
				driverHeightAboveGround += averageShockCompression;
			}

			// A gizmo with wheels, fans or balloons that also has a seat gets no engine gravity;
			// FixedUpdate applies a stronger gravity force to it instead.
			bool isFloater = wheels.Length != 0 || fans.Length != 0 || balloons.Length != 0;
			rb.useGravity = seats.Length == 0 || !isFloater;
			// Mass is the summed block mass scaled by 1/16.
			rb.mass = _gizmoStats.Mass * gizmoMassGain;
			var gunMountList = Pool<List<VoxelData>>.Alloc();
			foreach (var item in voxels)
			{
				var go = item.gameObject;
				var lay = go.layer;

				// Every block ends up on the dynamic cube layer, whatever layer it had.
				if (lay == Layer.kinematicCube || lay == Layer.noPathCube)
				{
					go.layer = Layer.dynamicCube;
				}
				else if (lay != Layer.dynamicCube)
				{
					go.layer = Layer.dynamicCube;
				}

				// For floaters, each child collider gets the gizmo material, except that very
				// bouncy ones (bounciness 0.875 or more) get the frictionless bounce material
				// instead.
				if (isFloater)
				{
					var lC = Pool<List<Collider>>.Alloc();
					GetComponentsInChildren(true, lC);
					foreach (var cld in lC)
					{
						if (cld.sharedMaterial == null)
							cld.sharedMaterial = Dynamics.gizmoMaterial;
						else if (cld.sharedMaterial.bounciness >= 0.875f)
							cld.sharedMaterial = Dynamics.frictionlessBounce;
						else
							cld.sharedMaterial = Dynamics.gizmoMaterial;
					}
					lC.Free();
				}

				// Exhaust blocks collect their particle triggers for DoExhaustFX, and gun mounts
				// are gathered for sorting.
				if (item.voxelType == VoxelType.singleExhaust)
				{
					UGen.Add(ref exhaustBlocks, item.GetComponent<ParticleFXTrigger>());
				}
				else if (item.voxelType == VoxelType.gizmoGunMount)
				{
					gunMountList.Add(item);
				}
			}

			// Mounts are ordered by nearness to a point 4 units ahead of the steering wheel.
			// Distances within 0.125 of each other count as equal, so near-ties keep no forced
			// order.
			if (pCS && gunMountList.Count > 1)
			{
				var bestC = pCS.transform.localPosition + new Vector3(0, 0, 4);
				gunMountList.Sort((a, b) =>
				{
					var aD = UGen.DistanceSquared(a.transform.localPosition, bestC);
					var bD = UGen.DistanceSquared(b.transform.localPosition, bestC);
					if (aD + 0.125f < bD)
						return -1;
					if (aD > bD + 0.125f)
						return 1;
					return 0;
				});
			}

			gunMountBlocks = gunMountList.ToArray();
			gunMountList.Free();
			// Occupancy grid indexed [y, x], where each entry is a bitmask of occupied z cells.
			// Every block's own collider is stamped into it and then destroyed, so the merged
			// colliders built next replace them.
			var c4 = new uint[8, 8];
			foreach (var voxel in voxels)
			{
				var c = voxel.GetComponent<Collider>();
				if (c == null)
					continue;

				var tr = voxel.transform;
				var lR = tr.localRotation;
				var c0 = lR * voxel.GetMeta().voxelOffset;
				var lP = tr.localPosition;

				// Grid origin of the block relative to the minimums found above.
				var originY = FloatN.RoundToInt(lP.y - yMin);
				var originX = FloatN.RoundToInt(lP.x - xMin);
				var originZ = FloatN.RoundToInt(lP.z - zMin);

				// The block's size is rotated into local axes and each axis is at least 1 cell.
				// The offsets centre that span on the block position, shifted by its rotated meta
				// offset.
				var voxelSize = Quat.RotateExtents(lR, voxel.GetMeta().voxelSize);
				int xS = math.max(1, FloatN.RoundToInt(voxelSize.x)),
					yS = math.max(1, FloatN.RoundToInt(voxelSize.y)),
					zS = math.max(1, FloatN.RoundToInt(voxelSize.z));

				var xO = -(int)(((xS - c0.x) * 0.5f));
				var yO = -(int)(((yS - c0.y) * 0.5f));
				var zO = -(int)(((zS - c0.z) * 0.5f));

				var kx = originX + xO;
				var ky = originY + yO;
				var kz = originZ + zO;
				// Marks every cell the block covers; y and x indices below 0 are clamped to 0.
				for (int pt = kx; pt < kx + xS; pt++)
				{
					for (int u = ky; u < ky + yS; u++)
					{
						for (int v = kz; v < kz + zS; v++)
						{
							c4[math.max(0, u), math.max(0, pt)] |= 1u << v;
						}
					}
				}

				UnityEngine.Object.DestroyImmediate(c);
			}

			// Scans each x/y column for runs of consecutive z bits. A single cell becomes a sphere
			// and a longer run becomes one capsule along z. For example, the mask 00111010 gives a
			// sphere at z 1 and a capsule from z 3 to 5, centred at 4 with height 3.
			var c5 = c4;
			for (int i = 0; i < 8; i++)
			{
				for (int j = 0; j < 8; j++)
				{
					var k = 0;
					while (k < 8)
					{
						var l = -1;
						while (k < 8)
						{
							if (((c5[j, i] >> k) & 1) != 0)
							{
								l = k++;
								break;
							}

							++k;
						}

						// No set bit remains in this column, so the scan moves to the next one.
						if (l == -1)
						{
							break;
						}

						for (; k < 8; k++)
						{
							if (((c5[j, i] >> k) & 1) == 0)
							{
								break;
							}
						}

						// m is the last set z of the run, and l its first.
						var m = k - 1;

						if (m - l == 0)
						{
							var c3 = this.gameObject.AddComponent<SphereCollider>();
							c3.center = new Vector3(i + xMin, j + yMin, l + zMin);
							c3.radius = 0.5f;
							c3.sharedMaterial = Dynamics.gizmoMaterial;
						}
						else
						{
							var c2 = this.gameObject.AddComponent<CapsuleCollider>();
							c2.center = new Vector3(i + xMin, j + yMin, (l + m) * 0.5f + zMin);
							c2.radius = 0.5f;
							c2.direction = 2;
							c2.height = m - l + 1;
							c2.sharedMaterial = Dynamics.gizmoMaterial;
						}
					}
				}
			}

			// Activation comes before the centre-of-mass adjustment so it starts from the
			// rigidbody's value for the new colliders.
			gameObject.SetActive(true);

			// The centre of mass is moved toward the bottom centre of the wheels: x and z offsets
			// are scaled by 0.75 and capped at 37.5% of the wheel half-extent, and the height is
			// scaled by cofmYGain and capped at floorShift. For wheel half-extents 1 and 2 the cap
			// is 0.75, so a raw height of 3 becomes 0.75.
			var centerOfWheels = wheelExtents.center;
			centerOfWheels.y -= wheelExtents.extents.y;
			var adjustedCofm = (float3)rb.centerOfMass - centerOfWheels;

			var floorShift =
				cofmYClamp * MathF.Min(wheelExtents.extents.x, wheelExtents.extents.z);
			adjustedCofm.x = uMath.ClampMag(adjustedCofm.x * 0.75f, wheelExtents.extents.x * 0.375f);
			adjustedCofm.z = uMath.ClampMag(adjustedCofm.z * 0.75f, wheelExtents.extents.z * 0.375f);
			adjustedCofm.y = MathF.Min(adjustedCofm.y * cofmYGain, floorShift);
			rb.centerOfMass = centerOfWheels + adjustedCofm;

			// The inertia tensor is replaced by a uniform value at 6/8.25 of the original
			// magnitude, applied through UGen._xxx with no rotation.
			var cV = rb.inertiaTensor.magnitude * (6.0f / 8.25f);
			rb.inertiaTensor = UGen._xxx(cV);
			rb.inertiaTensorRotation = quaternion.identity;

			// The first pass counts blocks with a low-detail mesh so the array is sized exactly;
			// the second fills it with both meshes and materials for Update to swap.
			int lodCount = 0;
			for (int i = 0, n = voxels.Length; i < n; i++)
			{
				if (voxels[i].GetLod())
				{
					lodCount++;
				}
			}

			lods = new Lod[lodCount];
			lodCount = 0;
			for (int i = 0, n = voxels.Length; i < n; i++)
			{
				var vX = voxels[i];
				var lM1 = vX.GetLod();
				if (lM1 == null)
					continue;

				var lodData = lodCount++;
				ref var lod = ref lods[lodData];
				var mR = vX.GetComponent<MeshRenderer>();
				var mF = vX.GetComponent<MeshFilter>();
				lod.lod0 = mF.sharedMesh;
				lod.lod1 = lM1;
				lod.material0 = mR.sharedMaterial;
				lod.material1 = LodManager.GetLod(lod.material0, vX.GetMeta().lodHasSpecular);
				lod.meshRenderer = mR;
				lod.meshFilter = mF;
			}

			// IMGain is the larger of mass per unit of that inertia and a third of the squared
			// wheel half-extent length.
			var rbM = rb.mass;
			var mV = rbM / cV;
			var wheelExt = Geometry.LengthSquared(wheelExtents.extents) * (1.0f / 3.0f);
			IMGain = math.max(mV, wheelExt);

			groundTopology = tr.rotation;
			UGen.Add(ref all, this);
			// Before the lobby, except in backyard brawl, player spheres pass through the gizmo.
			if (NetworkManager.isPreLobby && !ScoreManager.isBackyardBrawl)
			{
				foreach (var v in PlayerCharacter.allPlayers)
				{
					IgnoreCollisionsWith(v.sphereCollider, true);
				}
			}

			DestructionGameStateManager.ProcessGizmo(this);
		}

		/// <summary>
		/// Returns the low `count` bits and shifts them out. For example, 10110110 with count 3
		/// returns 110 (6) and leaves 10110.
		/// </summary>
		static uint ReadBits(ref uint bits, int count)
		{
			var v = (int)(bits & ((1 << count) - 1));
			bits >>= count;
			return (uint)v;
		}



		static void WriteBits(ref uint bits, ref int counter, uint value, int count )
		{
			counter += count;
			bits |= value << counter;
		}

		/// <summary>
		/// The owner writes pose and inputs into a bit stream. Other peers read them, pull their
		/// rigidbody toward the pose, and adopt the inputs for effects and sound.
		/// </summary>
		public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
		{
			if (stream.IsWriting)
			{
				#region Write

				var s = default(BitStreamWriter);
				s.WritePosition(tr.position);
				s.WriteRotation(tr.rotation);
				// Throttle and turn are written as normalized values with the argument 2 and must
				// be read back the same way.
				s.WriteNormalized(inputThrottle, 2);
				s.WriteNormalized(inputTurn, 2);
				// The byte counter wraps, so every 16th send (16, 32, ... 256) adds the driver's
				// player id; otherwise only a false flag is sent.
				if (((++sendCounter) & 15) == 0 && controller != null)
				{
					s.WriteBool(true);
					s.WritePackedInt(controller.playerId);
				}
				else
                {
					s.WriteBool(false);
				}
				stream.SendNext(s.GetBuffer());

				#endregion // Write
			}
			else
			{
				// Time between received updates; Update also reads the stored time to halt stale
				// bodies.
				float newLastReceivedTime = Time.time;
				float photonDeltaT = newLastReceivedTime - lastReceivedPhotonUpdate;
				this.lastReceivedPhotonUpdate = newLastReceivedTime;

				if (!photonView.IsMine)
				{
					var sR = new BitStreamReader((byte[])stream.ReceiveNext());
					var sP = sR.ReadPosition();
					var sQ = sR.ReadRotation();
					var gDP = sP - rb.position;

					// A gap over 10 m or more than 2 s between packets snaps the body and stops
					// it.
					if (gDP.sqrMagnitude > (smoothingTelePortDistance * smoothingTelePortDistance) || photonDeltaT > 2)
					{
						rb.position = sP;
						rb.rotation = sQ;
						rb.velocity = Vector3.zero;
						rb.angularVelocity = Vector3.zero;
					}
					else
					{
						// Otherwise the velocity is set to close the gap in about 0.1 s, capped at
						// 48 m/s; for example, 3 m behind gives 30 m/s.
						rb.velocity = UGen.ClampMag(gDP * smoothingTelePortDistance, smoothingMaxSpeed);
						NetworkManager.RotateTowardsOnSerialize(sQ, rb);
					}

					inputThrottle = sR.ReadNormalized(2);
					inputTurn = sR.ReadNormalized(2);

					// When an id arrives and that player is not already in the steering wheel, it
					// is seated there locally.
					if(sR.ReadBool())
					{
						var ctrl = PlayerOrAi.GetFromPlayerId(sR.ReadPackedInt());
						if (ctrl)
						{
							var wheel = GetSteeringWheel();
							if (wheel && !UGen.RefEquals(wheel, ctrl.gizmoSeat))
							{
								ctrl.SetDrivingLocal(wheel);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// A hard velocity set also disables traction for 0.5 s, so wheel forces do not immediately
		/// cancel it.
		/// </summary>
		[PunRPC]
		internal void RPCSetGizmoVelocity(Vector3 v, Vector3 vAng)
		{
			rb.velocity = v;
			rb.angularVelocity = vAng;
			DisableTraction(0.5f);
		}

		[PunRPC]
		internal void RPCSetGizmoAddVelocity(Vector3 v, Vector3 vAng)
		{
			rb.velocity += v;
			rb.angularVelocity += vAng;
		}

		internal int GetSeatId(GizmoSeat seat)
		{
			return UGen.FindIndexObject(seats, seat);
		}

		/// <summary>
		/// Returns null for a negative or out-of-range id instead of throwing.
		/// </summary>
		internal GizmoSeat GetSeat(int seatId)
		{
			return seatId >= 0 && seats.Length > seatId ? seats[seatId] : null;
		}

		protected override void Awake()
		{
			base.Awake();
			isDestroyed = false;
		}

		/// <summary>
		/// Ejects riders and runs client-side destruction on each remaining block not yet
		/// destroyed, then clears the local instance and unregisters from `all`.
		/// </summary>
		private void OnDestroy()
		{
			EjectDriver(true);
			if (voxels != null)
			{
				foreach (var vd in voxels)
				{
					if (vd && !vd.hasDestroyBeenCalled)
					{
						vd.DoDestructionOnClientInternal();
					}
				}
			}

			if (localInstance == this)
			{
				localInstance = null;
			}

			isDestroyed = true;
			UGen.RemoveObject(ref all, this);
		}

		/// <summary>
		/// Per-wheel state, rebuilt each physics step from the ground ray.
		/// </summary>
		internal class WheelInfo
		{
			internal UnityEngine.Collider otherCld;
			internal Contact contact;

			internal WheelVoxel wheel;
			internal bool isValidSupport;

			internal bool disableSkids;
			internal bool isSticky;
			internal sbyte slideCounter;
			internal SkidMarkManager.Line skidLine;
			internal float3 contactV;

			internal float force;
			internal UnityEngine.Rigidbody otherRb => otherCld.attachedRigidbody.GetEffectiveRigidBody();
			internal float3 globalC, localPosition;

			internal quaternion localRotation = quaternion.identity;
			internal float3 vAng, vLin;
			internal float slideTraction => contact.slideTraction;
			internal float thrustTraction => contact.thrustTraction;

			internal bool inContact => contact.isValid;

			internal float localSpinVelocity;
			/// <summary>
			/// localSpin at float.MaxValue marks a wheel that should not spin; DisableSpin sets
			/// that for blocks that are not drivable.
			/// </summary>
			internal bool wantSpin => localSpin != float.MaxValue;
			internal float localSpin;

			internal void DisableSpin()
			{
				localSpin = float.MaxValue;
			}
		}

		internal class FanInfo
		{
			internal VoxelData fan;
			internal float3 localPosition;
			internal float vAng;
		}

		internal class WingInfo
		{
			internal VoxelData wing;
			internal float3 localPosition;
			internal float3 globalC;
			internal quaternion gQ;
			internal float pitch;
		}

		internal class BalloonInfo
		{
			internal FloaterVoxelData v;
			internal float3 localPosition;
			internal float3 vLin, vAng;
		}

		/// <summary>
		/// Ground contact found by a wheel probe; FixedUpdate fills it with full weight and
		/// traction on each hit.
		/// </summary>
		internal struct Contact
		{
			internal float3 contactPoint, normal, forward, left;
			internal float d, weight;
			internal float slideTraction, thrustTraction;
			internal bool notDrivable, isValid;
		}

		internal struct ExtraContact
		{
			internal float3 contactPoint, normal;
			internal float d;
		}

		bool _showingDamageMaterial;

		/// <summary>
		/// A second pass while a flash is already showing exits at once. Otherwise the damage
		/// material is layered on all renderers except line renderers for 0.5 s, then extra
		/// materials are removed from those that still exist.
		/// </summary>
		internal IEnumerator ShowDamageMaterial()
		{
			if (_showingDamageMaterial)
				yield break;
			_showingDamageMaterial = true;

			var meshRenderers = Pool<List<Renderer>>.Alloc();
			gameObject.GetComponentsInChildren(meshRenderers);

			for (int i = 0; i < meshRenderers.Count; i++)
			{
				var meshRenderer = meshRenderers[i];
				if (meshRenderer is LineRenderer)
					continue;
				meshRenderer.SetTwoMaterials(meshRenderer.sharedMaterial, _damageMaterial);
			}

			yield return new WaitForSeconds(0.5f);

			for (int i = 0; i < meshRenderers.Count; i++)
			{
				var meshRenderer = meshRenderers[i];
				if (meshRenderer == null)
					continue;
				if (meshRenderer is LineRenderer)
					continue;

				meshRenderer.RemoveMaterialsOtherThanFirst();
			}
			meshRenderers.Free(1024);
			_showingDamageMaterial = false;
		}

		/// <summary>
		/// Seats the player in the first empty seat; a player with a deploy pending is refused.
		/// </summary>
		internal bool PickUpPassenger(PlayerOrAi p)
		{
			if (p.pendingGizmoDeploy)
				return false;
			foreach (var v in seats)
			{
				if (v.sitter == null)
				{
					p.CmdSetDriving(v);
					return true;
				}
			}

			return false;
		}


		/// <summary>
		/// Both meshes and materials of one block, so Update can switch detail without lookups.
		/// </summary>
		private struct Lod
		{
			public MeshFilter meshFilter;
			public MeshRenderer meshRenderer;
			public Material material0, material1;
			public Mesh lod0, lod1;
		}

		Lod[] lods = Array.Empty<Lod>();
		bool isLowLod;

		float angularDistance;

		/// <summary>
		/// Half a wheel turn: Update plays the suction sound once per π radians of wheel rotation.
		/// </summary>
		const float angleBetweenSuctionCups = Mathf.PI;

		const float pitchFlightThresh = -0.125f;
		
		internal bool onGround => supportWheelContactCount > 0;

		private bool isLocalPlayerGizmo => this == localInstance;

		Vector2 _previousPosition;

		const int nitrousMax = 90;

		/// <summary>
		/// Grabbing needs hp above zero and a free seat. In a match, an id equal to the logged-in
		/// id is refused.
		/// </summary>
		internal bool CanGrab(int ugid)
		{
			if (hp <= 0) return false;
			if (NetworkManager.isMatch && ugid == LoginManager.ugid) return false;
			foreach (var seat in seats)
			{
				if (seat.sitter == null) return true;
			}

			return false;
		}

		internal bool CanGrabAsDriver(int ugid)
		{
			return CanGrab(ugid) && controller == null;
		}

		/// <summary>
		/// Resolves from the root of the hierarchy, returning null when that root is not a gizmo
		/// root.
		/// </summary>
		internal static Gizmo Get(Transform tr)
		{
			tr = tr.root;
			var op = tr.gameObject;
			if (!op.IsGizmoRoot()) return null;
			return op.GetComponent<Gizmo>();
		}

		internal static Gizmo Get(GameObject go)
		{
			if (!go.IsLayerGizmo())
				return null;
			return Get(go.transform);
		}

		internal static bool Is(GameObject go)
		{
			if (!go.IsLayerGizmo())
				return false;
			return Get(go.transform) != null;
		}

		/// <summary>
		/// Resolves a block or a player to its gizmo, or returns the gizmo itself; other types
		/// return null.
		/// </summary>
		public static Gizmo Get(IHandInteractable h)
		{
			if (h == null)
				return null;
			var v = h as VoxelData;
			if (v != null)
				return v.GetGizmo();

			var p = h as PlayerOrAi;
			if (p != null)
				return p.GetGizmo();

			var g = h as Gizmo;
			if (g != null)
				return g;
			return null;
		}

		/// <summary>
		/// Refused when the held object already belongs to this gizmo.
		/// </summary>
		public bool CanInteract(bool hasWeapon, IHandInteractable currentlyHolding)
		{
			return Get(currentlyHolding) != this && CanGrab(LoginManager.ugid);
		}

		/// <summary>
		/// A free steering wheel is preferred over other free seats. With no free seat, the gizmo
		/// itself is taken over and returned.
		/// </summary>
		public GameObject Grabbed()
		{
			Vibration.StartDelayedVibration("gizmo_enter", 430, 0.5f);
			foreach (var seat in seats)
			{
				if (seat is SteeringWheel && seat.sitter == null)
					return seat.Grabbed();
			}

			foreach (var seat in seats)
			{
				if (seat.sitter == null)
					return seat.Grabbed();
			}

			TakeOwnership();
			SingleMonoBehaviourAuto<GadgetLoadoutTray>.instance.UpdateUse();
			return gameObject;
		}

		public void Dropped(bool thrown)
		{
			SingleMonoBehaviourAuto<GadgetLoadoutTray>.instance.UpdateUse();
			Vibration.StopDelayedVibration("gizmo_enter");
		}

		public SteeringWheel GetSteeringWheel()
		{
			for (int i = 0; i < seats.Length; i++)
			{
				if (seats[i] && seats[i] is SteeringWheel wheel)
					return wheel;
			}

			return null;
		}

		public bool HasGunMount()
		{
			return gunMountBlocks.Length != 0;
		}

		/// <summary>
		/// Matches on the spawner id from the voxel header, so every live gizmo spawned by that id
		/// is returned.
		/// </summary>
		internal static List<Gizmo> GetDeployedGizmos(int ugid)
		{
			var result = new List<Gizmo>();
			for (int i = 0; i < all.Length; i++)
			{
				var g = all[i];
				if (g.spawnerUGid == ugid)
					result.Add(g);
			}

			return result;
		}

		internal bool isLocalSpanwed => spawnerUGid == LoginManager.ugid;

		internal static List<Gizmo> GetDeployedGizmos(PlayerCharacter pc)
		{
			return GetDeployedGizmos(pc.GetUgid());
		}

		internal bool HasPlayer(PlayerOrAi pc)
		{
			for (int i = 0; i < seats.Length; i++)
			{
				if (seats[i].sitter == pc)
					return true;
			}

			return false;
		}

		internal bool HasPlayer(GameObject pc)
		{
			for (int i = 0; i < seats.Length; i++)
			{
				var seat = seats[i];
				if (seat.sitter && seat.sitter.gameObject == pc)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Removes the part of the hit point's velocity that opposes the push, so the point ends up
		/// moving at least as fast as the push along it. Pushing 5 against a point moving -3
		/// applies 8. Damage applies only with no controller or a different team.
		/// </summary>
		[PunRPC]
		internal void RPCGizmoHitByMelee(Vector3 velocityChange, Vector3 _gc, int hitBy, float damage, byte attackerTeam)
		{
			var cofm = rb.worldCenterOfMass;
			if (CameraManager.IsInView(rb.worldCenterOfMass, 64))
			{
				MeleeEffectPool.CreateEffect(cofm + Vector3.up, Quaternion.Euler(-90, UnityEngine.Random.Range(-180, 180), 0));
			}

			var dir = velocityChange.normalized;
			var pointV = rb.GetPointVelocity(_gc);
			var along = UGen.Dot(dir, pointV);
			if (along < 0)
				velocityChange -= along * dir;
			rb.AddForce(velocityChange, ForceMode.VelocityChange);
			DisableTraction(0.5f);
			if (controller == null || !Team.IsSameTeam(attackerTeam, controller.team))
			{
				TakeDamage(damage, hitBy, WeaponFamily.melee, true, Damage.Type.physical, false);
			}
		}

		[PunRPC]
		internal void RpcGizmoTakeDamage(float damage, int bulletOwnerId, float effectDuration, float fireDamagePerSecond, byte weapon, bool isFuel)
		{
			TakeDamage(damage, bulletOwnerId, (WeaponFamily)weapon, true, isFuel ? Damage.Type.fuel : Damage.Type.physical, false);
		}

		/// <summary>
		/// If already burning, a positive duration extends the end time and any other value makes
		/// the fire endless (-1). Otherwise it sets the end time and starts the damage coroutine.
		/// </summary>
		[PunRPC]
		public void SetOnFire(int attackerPlayerId, float damagePerSecond, float effectDuration, WeaponFamily weapon)
		{
			if (isDestroyed) return;
			if (isOnFire)
			{
				if (effectDuration > 0)
				{
					onFireEndTime += effectDuration;
					return;
				}

				onFireEndTime = -1;
				return;
			}

			onFireEndTime = effectDuration > 0 ? Time.time + effectDuration : -1;
			StartCoroutine(FireCoroutine(attackerPlayerId, damagePerSecond, weapon));
		}

		/// <summary>
		/// Deals damagePerSecond once per second after each wait. It stops and clears the effect
		/// when a positive end time passes, the gizmo is destroyed, or the game leaves the
		/// destruction state, resetting the end time to 0.
		/// </summary>
		private IEnumerator FireCoroutine(int attackerPlayerId, float damagePerSecond, WeaponFamily weapon)
		{
			photonView.RPC("ShowOnFireEffect", RpcTarget.All, false, true);
			fireCoroutineRunning = true;
			var wait = new WaitForSeconds(1);
			while (true)
			{
				yield return wait;
				if (onFireEndTime > 0 && Time.time >= onFireEndTime || isDestroyed || !GameStateManager.isStateDestruction)
				{
					onFireEndTime = 0;
					fireCoroutineRunning = false;
					photonView.RPC("ShowOnFireEffect", RpcTarget.All, false, false);
					yield break;
				}

				TakeDamage(damagePerSecond, attackerPlayerId, weapon, false, Damage.Type.fire, false);
			}
		}

		/// <summary>
		/// Sets a finite end time, which also gives an endless fire an end.
		/// </summary>
		[PunRPC]
		public void SetNotOnFire(float timeToExtinguish)
		{
			if (isDestroyed) return;
			if (!isOnFire) return;
			onFireEndTime = Time.time + timeToExtinguish;
		}

		/// <summary>
		/// The flame effect is a child of the controller, so it is skipped when there is no driver.
		/// </summary>
		[PunRPC]
		private void ShowOnFireEffect(bool onFire)
		{
			if (controller == null) return;
			controller.tr.Find("OnFireFX_Gizmo").gameObject.SetActive(onFire);
		}

		internal void OnCollisionEnter(Collision collision)
		{
			var contact = collision.contacts[0];
			// Landing on a surface whose normal points mostly up (y > 0.5) restores the player's
			// in-air jump count.
			if (contact.normal.y > 0.5f)
			{
				if (controller is PlayerCharacter pc && pc.IsNotNull())
				{
					pc.inAirJumpCount = 1;
				}
			}

			var other = collision.gameObject;
			// Impact speed is measured along the first contact normal only.
			var impactSpeed = UGen.Dot(collision.relativeVelocity, contact.normal);
			var vd = VoxelExtentions.GetVoxelData(other);
			if (vd.IsNotNull())
			{
				if (controller is AiWander ai && ai.hasAuthority)
				{
					ai.ProcessCollisionWithVoxel(collision, vd);
				}
			}

			if (Layer.IsLayerBuff(other) && controller)
			{
				controller.ProcessBuffOrCoinCollision(other);
			}

			// Collisions faster than 6 m/s run DoCollision on the authority, or on any peer in
			// audio range for the sound.
			if (math.abs(impactSpeed) > collisionDamageSpeedThreshold)
			{
				if (isInAudioRange || hasAuthority)
				{
					DoCollision(contact.point, contact.normal, impactSpeed, collision.rigidbody, vd);
				}
			}

			// A hostile top explodes on contact; its authority sends 50 damage and removes it.
			if (other.CompareTag("Top"))
			{
				var top = other.GetComponent<ExplodingTop>();
				var topOwnerId = top.GetOwnerId();
				if (!Team.IsPhotonPlayerIdFriendlyFire(this, topOwnerId))
				{
					top.DoExplosion(false);
					if (top.hasAuthority)
					{
						float topDamage = 50;
						photonView.RPC("RpcGizmoTakeDamage", RpcTarget.All, false, topDamage, topOwnerId, 0f, 0f, WeaponId.melee.idAsByte, false);
						top.Die();
					}
				}
			}
			else if (Layer.IsLayerBullet(other))
			{
				var bullet = other.GetComponent<Bullet>();
				var bulletOwnerId = bullet.GetOwnerId();
				// Buff bullets pass the team check; stun and buff bullets deal no damage here.
				// Only the bullet's authority applies damage, once per target as CheckSetCanDamage
				// allows.
				if (controller == null || !Team.IsPhotonPlayerIdFriendlyFire(this, bulletOwnerId) || bullet is BuffGunBullet)
				{
					if (!(bullet is StunGunBullet) && !(bullet is BuffGunBullet) && bullet.hasAuthority && bullet.CheckSetCanDamage(this))
					{
						float bulletDamage = bullet.CalculateDamage();
						if (bulletDamage > 0)
						{
							photonView.RPC("RpcGizmoTakeDamage", RpcTarget.All, false, bulletDamage, bulletOwnerId, bullet.effectDuration, bullet.fireDamagePerSecond, bullet.weaponId.idAsByte, false);
						}

						// With hp steal, the shooter regains the bullet damage times the steal
						// fraction over the effect duration.
						if (bullet.hpSteal > 0)
						{
							var spawner = bullet.spawner;
							if (spawner)
							{
								spawner.StartCoroutine(spawner.StealHpCoroutine(bulletDamage * bullet.hpSteal, bullet.effectDuration));
							}
						}
					}
				}
			}
		}

		private int ownerId => controller ? controller.playerId : -1;

		/// <summary>
		/// Returns whether the hit body counts as heavy. A hit block with no rigidbody is freed
		/// into one first, and the block is tagged with the driver as its last hitter.
		/// </summary>
		private bool DoCollision(Vector3 c0, float3 normal, float speed, Rigidbody hitRb, VoxelData vd)
		{
			bool isHeavy = true;
			if (vd)
			{
				if (hitRb == null && vd.SetFree(true, false))
					hitRb = vd.rb;
				if (controller)
					vd.SetLastHitBy(ownerId);
			}

			// Bodies of 8 mass or less count as light.
			if (hitRb && hitRb.mass <= 8)
				isHeavy = false;

			// Impact grows linearly from 3 m/s and reaches 1 at 35 m/s; for example, 19 m/s gives
			// 0.5 and 150 damage.
			float impact = math.min(1, (speed - 3) / 32);
			if (isInAudioRange && speed > collisionDamageSpeedSoundThreshold && lastCollisionCounter == 0)
			{
				MasterAudio.PlaySound3DAtVector3AndForget("GizmoImpact", c0, impact);
			}

			if (lastCollisionCounter < lastCollisionCounterMax && hasAuthority && hitRb != null)
			{
				float damage = gizmoImpactDamage * impact;
				hitRb = hitRb.GetEffectiveRigidBody();
				var hitGo = hitRb.gameObject;
				// The normal is flipped to point at the other body, with its vertical part forced
				// upward.
				normal = -normal;
				normal.y = math.abs(normal.y);
				// Speed is shared by mass ratio: equal masses halve it, and a body twice this mass
				// keeps a third.
				if (hitRb.IsNotNull())
					speed *= math.rcp(1 + hitRb.mass * math.rcp(rb.mass));

				// Another gizmo is pushed and damaged by RPC; bots and agents are damaged unless
				// on the same team, bosses take no damage, and both are pushed.
				var otherGizmo = Get(hitGo);
				if (otherGizmo)
				{
					otherGizmo.photonView.RPC("RPCGizmoHitByMelee", RpcTarget.All, false, (Vector3)(normal * (speed * 0.5f)), c0, photonView.ownerId, damage, team);
				}
				else if (!Layer.IsLayerPlayer(hitGo) && Layer.IsLayerBot(hitGo))
				{
					var ai = hitGo.GetComponent<AiWander>();
					if (ai != null)
					{
						if (!controller || !Team.IsSameTeam(ai.team, controller.team))
						{
							ai.photonView.RPC("RpcAIMeleeDamageDamage", RpcTarget.All, false, damage, ownerId);
						}

						hitRb.AddForce(normal * speed, ForceMode.VelocityChange);
					}
					else
					{
						var agent = hitGo.GetComponent<AI.AgentController>();
						if (agent != null)
						{
							if (agent.baseStats.aiType != AI.Core.AIType.Boss)
							{
								if (!controller || !Team.IsSameTeam(agent.team, controller.team))
								{
									agent.photonView.RPC("RpcAIMeleeDamageDamage", RpcTarget.All, false, damage, ownerId);
								}
							}

							hitRb.AddForce(normal * speed, ForceMode.VelocityChange);
						}
					}
				}
			}

			lastCollisionCounter = lastCollisionCounterMax;
			return isHeavy;
		}

		internal void DoJump(float vY, float3 n, bool wantFlip)
		{
			if (isTractionDisabled) return;
			var body = rb;
			var vN = Geometry.Dot(n, body.velocity);
			// Velocity into the surface is cancelled first, so a gizmo falling at 2 m/s into the
			// ground gets 2 m/s more lift.
			vY -= math.min(0, vN);
			// Time to return to launch height. With gravity -9.81, a 10 m/s jump lasts about 2.04
			// s.
			float airTime = -vY * 2 / Physics.gravity.y;
			var camFlat = new float3(CameraManager.cameraZ.x, 0, CameraManager.cameraZ.z);
			// The rotation needed to stand upright on n facing the flat camera direction is spread
			// over the air time. A flip adds one full turn about a random horizontal axis.
			var spin = Quat.ToAxis(Quat.DotT(Quat.LookRotationYZ(n, camFlat), (quaternion)body.rotation));
			body.AddForce(n * vY, ForceMode.VelocityChange);
			if (wantFlip)
			{
				float angle = UGen.random.NextFloat() * math.PI * 2;
				spin += new float3(math.cos(angle) * math.PI * 2, 0, math.sin(angle) * math.PI * 2);
			}

			// Replaces the current spin outright by subtracting it.
			body.AddTorque(spin / airTime - (float3)body.angularVelocity, ForceMode.VelocityChange);
			if (controller)
			{
				controller.CmdPlaySound("jump", body.worldCenterOfMass);
			}

			// Traction stays off for most of the flight so wheel forces do not fight the jump, and
			// fans get a reverse spin for show.
			DisableTraction(0.625f * airTime);
			foreach (var fan in fans)
			{
				fan.vAng = -32;
			}

			if (jumpBlock)
			{
				jumpBlock.GetComponent<ParticleFXTrigger>()?.TriggerFX();
			}
		}

		/// <summary>
		/// Nitrous lasts 90 physics steps, during which FixedUpdate applies throttle 3 in the
		/// throttle's direction.
		/// </summary>
		internal void DoDash()
		{
			DrainFuel(_gizmoStats.FuelDashRate);
			boostBlock.GetComponent<ParticleFXTrigger>()?.TriggerFX();
			nitrousCounter = nitrousMax;
		}

		internal void DoExhaustFX(bool turnOn)
		{
			for (int i = 0; i < exhaustBlocks.Length; i++)
			{
				exhaustBlocks[i].ToggleFX(turnOn);
			}
		}

		/// <summary>
		/// Builds the float, wheel, fan and wing records, destroying each of those blocks'
		/// colliders so only the merged ones remain. It also sets wheelExtents, which drives
		/// steering, ground height and centre of mass.
		/// </summary>
		void EnumerateWheels()
		{
			var fV = base.GetComponentsInChildren<FloaterVoxelData>(true);
			var fC = fV.Length;
			if (fC > 0)
			{
				balloons = new BalloonInfo[fC];
				for (int i = 0; i < fC; i++)
				{
					var v = fV[i];
					Vector3 loc = v.transform.localPosition;
					UnityEngine.Object.DestroyImmediate(v.GetComponent<Collider>());
					balloons[i] = new BalloonInfo() { v = v, localPosition = loc };
				}
			}

			var wV = base.GetComponentsInChildren<WheelVoxel>(true);
			var wC = wV.Length;
			if (wC > 0)
			{
				wheelExtents = new Extents((float3)wV[0].transform.localPosition);
				wheels = new WheelInfo[wV.Length];
				for (int i = 0; i < wC; i++)
				{
					Vector3 loc = wV[i].transform.localPosition;
					UnityEngine.Object.DestroyImmediate(wV[i].GetComponent<Collider>());
					wheels[i] = new WheelInfo()
					{
						wheel = wV[i],
						localPosition = loc,
						isSticky = wV[i].isSticky,
					};
					if (wV[i].isSticky)
					{
						hasSuctionCups = true;
					}

					// Wheels whose blocks are not drivable are marked not to spin.
					if (!wV[i].GetMeta().isDrivable)
						wheels[i].DisableSpin();
					wheelExtents.Encapsulate(loc);
					// Non-owners do not simulate shocks, so their wheel visuals are lowered by the
					// expected sag.
					if (!this.hasAuthority)
					{
						loc.y -= averageShockCompression;
						wV[i].transform.localPosition = loc;
					}
				}
			}
			else
			{
				// Without wheels the extents start at the rigidbody's centre of mass.
				wheelExtents = new Extents((float3)rb.centerOfMass);
			}

			
			foreach (var v in voxels)
			{
				
				if (v.hasCategory(VoxelCategories.Propeller))
				{
					UnityEngine.Object.DestroyImmediate(v.GetComponent<Collider>());
					var tr = v.transform;
					var lP = (float3)tr.localPosition;
					FanInfo fI = new FanInfo() { fan = v, localPosition = lP };
					// Fans widen the wheel box only horizontally.
					wheelExtents.Encapsulate(new float3(lP.x, wheelExtents.center.y, lP.z));

					tr.SetChildrenActive(false);
					UGen.Add(ref fans, fI);
				}
			}

			foreach (var v in voxels)
			{
				if (v.voxelType == VoxelType.gizmoWingLeft || v.voxelType == VoxelType.gizmoWingRight)
				{
					UnityEngine.Object.DestroyImmediate(v.GetComponent<Collider>());
					var lP = (float3)v.transform.localPosition;
					var wI = new WingInfo() { wing = v, localPosition = lP, };
					UGen.Add(ref wings, wI);
				}
			}

			// Half-extents are at least 0.5 on x and z. The ground plane sits 0.75 below the
			// lowest point, and the rest height is the smaller half-extent times cofmYGain above
			// it; for halves 1 and 2 that is 0.375.
			var wheelHalves = wheelExtents.extents;
			wheelHalves.x = math.max(wheelHalves.x, 0.5f);
			wheelHalves.z = math.max(wheelHalves.z, 0.5f);
			groundLY = wheelExtents.min.y + -0.75f;
			var xzGround = math.min(wheelHalves.x, wheelHalves.z) * cofmYGain;
			var restY = groundLY + xzGround;
			wheelExtents.center.y = restY;
			wheelHalves.y = (xzGround);
			wheelExtents.extents = wheelHalves;
		}

		private bool canDrainFuel => false;

		const float fuelDrainCooldown = 1;
		private float fuelDrainTargetTime = 0;

		public void DrainFuel(float fuelAmt)
		{
			if (!canDrainFuel)
			{
				return;
			}
			photonView.RPC("RpcGizmoTakeDamage", RpcTarget.All, false, fuelAmt, 0, 0f, 0f, byte.MinValue, true);
		}

		/// <summary>
		/// Drains at most once per fuelDrainCooldown second.
		/// </summary>
		private void DrainFuelOverTime()
		{
			if(Time.time > fuelDrainTargetTime)
			{
				DrainFuel(_gizmoStats.FuelRatePerSec);
				fuelDrainTargetTime = Time.time + fuelDrainCooldown;
			}
		}

		void PlayMiscEffectSound(AudioClip clip, float volume)
		{
			miscEffectAudioSource.PlayOneShot(clip, volume);
		}

		public void ResetThrottle()
		{
			inputThrottle = 0;
		}

		// The owner's physics step. Load turns gravity off for a floater, so it pulls here (times downForceGain).
		// Each wheel probes the ground below it and its shock springs the body up. On the ground the throttle drives
		// along forward (harder when braking against motion, drag caps it near topSpeed, released it rolls to a stop;
		// a shift up idles it for the clutch), the turn input yaws, side slip is damped and the body leans to the
		// ground; in the air fans push, wings lift, the inputs pitch and yaw, drag slows it; balloons float it.
		// Each rider sits at its seat's mount point.
		void FixedUpdate()
		{
			if (isDestroyed || tr == null || voxels == null) return;
			// Riders with local authority are placed at their mount point and given the body
			// velocity before the authority check, so they follow on every peer.
			foreach (var s in seats)
				if (s.sitter && s.sitter.hasAuthority) { s.sitter.rb.position = s.GetMountPoint(); s.sitter.rb.velocity = rb.velocity; }
			if (!hasAuthority) return;
			var q = (quaternion)tr.rotation;
			float3 up = Quat.Y(q), fwd = Quat.Z(q), right = Quat.X(q), v = rb.velocity, w = rb.angularVelocity, n = 0;
			// Rising speed shortens the effective rest length through the damping term; dt is the
			// physics step.
			float ks = UGen.CritDampingKs(shockKd) * shockKsGain, vF = math.dot(v, fwd), wUp = math.dot(w, up), dt = Time.fixedDeltaTime;
			if (!rb.useGravity) rb.AddForce(Physics.gravity * downForceGain, ForceMode.Acceleration);
			supportWheelContactCount = totalWheelContactCount = 0;
			foreach (var wI in wheels)
			{
				float3 p = tr.TransformPoint(wI.localPosition);
				wI.contact = default; wI.isValidSupport = false; wI.force = 0;
				// Wheels with no hit keep a cleared contact and add no force.
				if (!Physics.Raycast(p + up * wheelYBias, -up, out var hit, maxContactD, wheelProbeMask)) continue;
				wI.otherCld = hit.collider;
				wI.contact = new Contact { contactPoint = hit.point, normal = hit.normal, d = hit.distance, weight = 1, slideTraction = 1, thrustTraction = 1, isValid = true };
				totalWheelContactCount++;
				// A hit counts as support only on ground facing mostly up (normal y >= 0.5) or
				// with a sticky wheel, which lets suction wheels hold walls.
				if (!(wI.isValidSupport = hit.normal.y >= 0.5f || wI.isSticky)) continue;
				supportWheelContactCount++; n += (float3)hit.normal;
				// The spring pushes only, never pulls. It is divided by the wheel count so all
				// wheels together behave like one spring; past restD the compression term is
				// negative and the force is 0.
				wI.force = math.max(0, ks * (restD - hit.distance) - shockKd * math.dot(rb.GetPointVelocity(p), up)) / wheels.Length;
				rb.AddForce(up * wI.force, ForceMode.Acceleration);
			}
			isFlying = supportWheelContactCount == 0;
			// The ground frame is the mean support normal, or world up when flying.
			groundTopology = Quat.LookRotationYZ(isFlying ? math.up() : math.normalize(n), fwd);
			if (nitrousCounter > 0) nitrousCounter--;
			clutchTimer = math.max(0, clutchTimer - dt);
			// Nitrous overrides the input, and the clutch cuts it to 0 while its timer runs.
			var thr = nitrousCounter > 0 ? nitrousThrottle * uMath.SignOr1(inputThrottle) : clutchTimer > 0 ? 0 : inputThrottle;
			// Gear comes from forward speed in either direction; shifting up on the ground starts
			// the clutch cut.
			var g = (sbyte)math.min(gearCount - 1, (int)(math.abs(vF) / speedPerGear));
			if (g > gear && !isFlying) clutchTimer = clutchTimerMax;
			// RPM is the fraction through the current gear. For example, 14 m/s at 6.25 m/s per
			// gear is gear 2 at rpm 0.24.
			gear = g; engineRPM = math.min(maxEngineRPM, math.abs(vF) / speedPerGear - g);
			if (!isFlying && !isTractionDisabled)
			{
				// Forces scale with the share of wheels touching; 3 of 4 gives 0.75.
				var grip = (float)supportWheelContactCount / wheels.Length;
				// During a clutch cut, no force is applied. With no input, the body brakes by up
				// to autoDragGain and stops exactly when vF/dt is small. Otherwise throttle
				// accelerates, with the brake gain when pushing more than 3 against the motion,
				// minus speed drag.
				var acc = thr == 0 && inputThrottle != 0 ? 0 : thr == 0 ? -uMath.ClampMag(vF / dt, autoDragGain)
					: thr * throttleGain * (thr * vF < brakeThresh ? engineGainBrake : 1) - vF * DrivingDrag(topSpeed, throttleGain);
				rb.AddForce((fwd * acc - right * math.dot(v, right) * slideKd) * grip, ForceMode.Acceleration);
				// Steering yaw fades in up to 4 m/s and reverses when rolling backwards, damping
				// any yaw rate that does not match.
				var yaw = up * (getAdjInputTurn(inputTurn) * uMath.ClampMag(vF * 0.25f, 1) - wUp) * wheelCDamping * turnCenterGain;
				var nG = Quat.Y(groundTopology);
				// Within 70° of the ground normal (cos ≈ 0.34) the body is sprung and damped
				// toward it; past that it is left to roll.
				if (math.dot(up, nG) >= math.cos(math.radians(stabilizerAngle)))
					yaw += math.cross(up, nG) * UGen.CritDampingKs(stabilizerDamping) * stabilizerGain - (w - up * wUp) * stabilizerDamping;
				rb.AddTorque(yaw * grip, ForceMode.Acceleration);
			}
			else if (isFlying)
			{
				// In the air, wings damp vertical speed. Drag is weaker with throttle held, and
				// torque tracks aimed pitch and yaw rates while levelling the roll.
				if (hasWings) rb.AddForce(-up * math.dot(v, up) * wingKdY, ForceMode.Acceleration);
				rb.AddForce(-v * (thr != 0 ? flightDrag : flightDragNoThottle), ForceMode.Acceleration);
				var aim = new float3(getAdjInputPitch(inputPitch) * pitchCenterGain, getAdjInputTurn(inputTurn) * turnCenterGain, -right.y * stabilizerGain);
				rb.AddTorque(Quat.Dot(q, wingKdAng * (aim - Quat.TDot(q, w))), ForceMode.Acceleration);
			}
			// Fans push only when some wheel is airborne or there are no wheels.
			if (hasFans && (supportWheelContactCount < wheels.Length || !hasWheels))
				rb.AddForce(fwd * thr * fanGain, ForceMode.Acceleration);
			// Each balloon lifts 0.75 of the strengthened gravity and damps velocity. Two balloons
			// give about 16.6 m/s² up against 11 down, so the gizmo rises, while one balloon only
			// slows the fall.
			foreach (var b in balloons)
				rb.AddForce(-(float3)Physics.gravity * (downForceGain * balloonKsGain) - v * (balloonKd * balloonMGain), ForceMode.Acceleration);
		}

		private void Update()
		{
			if (isDestroyed) return;
			var gP = tr.position;
			var isAudible = CameraManager.IsInAudioRange(gP, gizmoAudioRange);
			var isInView = CameraManager.IsInView(gP);

			// A non-owner that has heard nothing for 0.25 to 1 s is stopped once. Moving the
			// stored time back 1 s keeps this from repeating.
			if (!hasAuthority && Time.time > lastReceivedPhotonUpdate + 0.25f && Time.time < lastReceivedPhotonUpdate + 1)
			{
				rb.velocity = Vector3.zero;
				rb.angularVelocity = Vector3.zero;
				lastReceivedPhotonUpdate -= 1;
			}


			if (isInView)
			{
				// Low detail starts beyond 1.25 times the LOD distance squared; meshes swap only
				// when the state changes, and only while in view.
				var isLQ = UGen.DistanceSquared(CameraManager.cameraC, gP) >= LodManager.lodDistanceSquared * 1.25f;

				if (isLQ != isLowLod)
				{
					isLowLod = isLQ;
					var vC = lods.Length;
					if (isLQ)
					{
						for (int i = 0; i < vC; i++)
						{
							ref var lod = ref lods[i];
							lod.meshFilter.mesh = lod.lod1;
							lod.meshRenderer.sharedMaterial = lod.material1;
						}
					}
					else
					{
						for (int i = 0; i < vC; i++)
						{
							ref var lod = ref lods[i];
							lod.meshFilter.mesh = lod.lod0;
							lod.meshRenderer.sharedMaterial = lod.material0;
						}
					}
				}

			}

			float speed = rb.velocity.magnitude;

			// The speed milestones are reported only for the local player's gizmo while on the
			// ground.
			if (isLocalPlayerGizmo && PlayerCharacter.localInstance.isInGizmo)
			{
				float speedFromGizmo = EvviNex.MathEx.ConvertVelocityToMPH(rb.velocity);
				if (!this.isFlying)
				{
					if (speedFromGizmo >= 70)
					{
						ProgressionDataManager.SyncMetricWithServer(ProgressionMetric.GizmoDriven70MPH);
					}

					if (speedFromGizmo >= 80)
					{
						ProgressionDataManager.SyncMetricWithServer(ProgressionMetric.GizmoDriven80MPH);
					}

					if (speedFromGizmo >= 90)
					{
						ProgressionDataManager.SyncMetricWithServer(ProgressionMetric.GizmoDriven90MPH);
					}

					if (speedFromGizmo >= 100)
					{
						ProgressionDataManager.SyncMetricWithServer(ProgressionMetric.GizmoDriven100MPH);
					}
				}
			}

			// Mirrors the effective throttle of FixedUpdate: full under nitrous and zero during
			// the clutch cut.
			var absInputThrottle = inputThrottle;
			if (nitrousCounter > 0)
			{
				absInputThrottle = uMath.SignOr1(absInputThrottle);
			}
			else if (clutchTimer > 0)
			{
				absInputThrottle = 0;
			}

			if (absInputThrottle != 0 && isLocalPlayerGizmo)
			{
				DrainFuelOverTime();
			}
			
			// Exhaust only shows for forward throttle while in view.
			if (absInputThrottle > 0 && isInView)
			{
				DoExhaustFX(true);
			}
			else
			{
				DoExhaustFX(false);
			}

			// This block runs while audible and for one more frame on leaving range, so the sounds
			// get stopped.
			if (isAudible || isAudible != isInAudioRange)
			{
				if (!isAudible)
				{
					StopSounds();
				}
				else if (!isInAudioRange)
				{
					StartSounds();
				}

				float absInput = math.abs(absInputThrottle);
				if (fans.Length != 0)
				{
					if (isAudible)
					{
						float rp = 0;
						// Propeller volume only targets a value when a wheel is off the ground or
						// there are no wheels. It eases toward that target, and the source is
						// paused at zero.
						if (supportWheelContactCount < wheels.Length || wheels.Length == 0)
						{
							rp = absInput * SoundManager.volume * propellorAudioGain;
						}

						propellerAudioSource.volume = FloatN.Towards(propellerAudioSource.volume, rp,
							0.125f * Time.deltaTime, Time.deltaTime);
						if (propellerAudioSource.volume == 0)
						{
							if (propellerAudioSource.isPlaying)
								propellerAudioSource.Pause();
						}
						else if (!propellerAudioSource.isPlaying)
						{
							propellerAudioSource.Play();
						}
					}
					else
					{
						propellerAudioSource.Stop();
					}
				}

				// Wheel rotation is tracked as distance over the 0.5 wheel radius; 5 m/s is 10
				// rad/s, about three suction sounds a second.
				if (hasSuctionCups && supportWheelContactCount > 0 && speed >= 0.01f)
				{
					angularDistance += (speed * Time.deltaTime) / 0.5f;
					if (angularDistance >= angleBetweenSuctionCups)
					{
						MasterAudio.PlaySound3DAtTransformAndForget("SuctionCup", transform, 1);
						angularDistance -= angleBetweenSuctionCups;
					}
				}

				// Nitrous forces engine loudness to 1.25; otherwise it eases toward the throttle
				// size.
				if (nitrousCounter != 0)
				{
					throttleVolume = 1.25f;
				}
				else
				{
					throttleVolume = FloatN.Towards(throttleVolume, absInput, 0.5f * Time.deltaTime,
						8.0f * Time.deltaTime);
				}

				// Engine loops play only while audible and on the ground.
				UpdateEngineSounds(isAudible && !isFlying);

				// The skid sound stops when its time is over, when out of range, or when the gizmo
				// leaves the ground during a skid.
				if (Time.time > skidEndTime || !isAudible ||
				    (skidEndTime != float.MaxValue && supportWheelContactCount == 0))
				{
					skidSound.Pause();
					skidEndTime = float.MaxValue;
				}
				else
				{
					var remain = uMath.Saturate(FloatN.InverseLerp(Time.time, skidEndTime, skidEndTime - 0.375f));
					var volume = FloatN.Lerp(remain, 0f, skidVolume * SoundManager.volume);

					var pit = FloatN.Lerp(remain, skidPitchMin, skidPitchMax);
					skidSound.pitch = FloatN.Towards(skidSound.pitch, pit, skidPitchSpeed * Time.deltaTime);
					skidSound.volume = volume;
				}
			}

			isInAudioRange = isAudible;
			// When this peer owns the gizmo but not its driver, it claims control of the gizmo for
			// that driver.
			if (hasAuthority && controller && !controller.hasAuthority)
			{
				controller.TakeControlOfGizmo(this);
			}
		}

		const float gizmoAudioRange = 18;

		static float nextDashSoundTime;

		const float nitrousThrottle = 3;

		internal bool hasSteeringWheel
		{
			get
			{
				for (int i = 0; i < seats.Length; i++)
				{
					if (seats[i] is SteeringWheel)
						return true;
				}

				return false;
			}
		}

		internal VoxelData jumpBlock;

		internal bool hasJumpBlock => jumpBlock != null;

		internal VoxelData boostBlock;

		internal bool hasBoostBlock => boostBlock != null;

		internal GizmoEngineVoxel engineBlock;

		internal int engineTier;

		internal bool hasEngineBlock => engineBlock != null;

		internal GizmoFuelTankVoxel fuelTankBlock;

		internal bool hasFuelTankBlock => fuelTankBlock != null;

		internal float lastKilledServerTime = 0;

		/// <summary>
		/// The first occupied steering-wheel seat becomes the driver seat and its sitter the
		/// controller; every other seat is cleared as driver. With none, the controller stays null.
		/// </summary>
		internal void UpdateDriverSeat()
		{
			controller = null;
			bool ctrlSet = false;
			for (int i = 0; i < seats.Length; i++)
			{
				var seat = seats[i];
				if (!ctrlSet && seat.sitter != null && seat.isSteeringWheel)
				{
					ctrlSet = true;
					seat.isDriverSeat = true;
					var sitter = seat.sitter;
					this.controller = sitter;

					// AI drivers get fixed handling, speed and braking, overriding the stats from
					// the blocks.
					if (isAiControlled)
					{
						_gizmoStats.Acceleration.OverrideNormalized(.75f);
						_gizmoStats.Deceleration.OverrideNormalized(1);
						_gizmoStats.TopSpeed.OverrideNormalized(0.375f);
						_gizmoStats.Handling.OverrideNormalized(1f);

					}

					// Every block records the driver as its last hitter.
					var id = sitter.playerId;
					for(int ii = 0; ii < voxels.Length; ii++)
                    {
						voxels[ii].lastHitBy = id;
                    }
				}
				else
				{
					seat.isDriverSeat = false;
				}

			}
		}


		const float damagePerShot = 1.0f;
		const float explosionRadius = 5f;
		const float explosionForce = 8f;
		const float destroyDelay = 1.25f;
		const float debrisLifetime  = 1.125f;

		DarkTonic.MasterAudio.SoundGroupVariation engineSound;

		internal void SetGizmoRecord(GizmoRecord _gizmoRecord)
        {
			gizmoRecord = _gizmoRecord;
        }

	}
}
