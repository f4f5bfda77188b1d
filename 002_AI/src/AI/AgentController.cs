/*
 * Runs one networked AI agent on top of PlayerOrAi using Photon. OnPhotonInstantiate reads team,
 * name index and id from the instantiation data, then picks a BotAI or flight controller as the
 * motion controller, sets up visuals and hp, and builds the BehaviorTreeContext blackboard. Only
 * the owning client evaluates the behavior tree in FixedUpdate and writes pitch, position and yaw
 * in OnPhotonSerializeView; other clients steer their copy toward those values. Update watches for
 * ownership changes, takes over an agent whose owner has gone quiet, respawns an agent that stays
 * idle and hands ownership to a better placed player. Damage arrives through RPCs into TakeDamage
 * and death is broadcast through RpcDie, while fire, invulnerability, whirl and spore effects are
 * end times compared against Time.time.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using DarkTonic.MasterAudio;

using MiniGame;

using Photon.Pun;

using TMPro;

using Unity.Mathematics;

using UnityEngine;

namespace AI
{
	using Core;
	using Components;
	using Util;

	using static quaternion;

	using EvviNex.TRoutines;

	/// <summary>
	/// Fields such as hp, maxHp, team, tr, rb, animator, usesAvatar and weaponList are used here as
	/// inherited from PlayerOrAi. Photon calls OnPhotonInstantiate once on every client and
	/// OnPhotonSerializeView on each network tick.
	/// </summary>
	public class AgentController : PlayerOrAi, IPunObservable, IPunInstantiateMagicCallback
	{
		#region Serialized Fields
		/// <summary>
		/// baseStats.aiType picks the branch taken in many methods below: shot pattern, HUD
		/// messages, teleport threshold, speed scaling and scoring. The hp, speed range, initial
		/// invulnerability and wide flag also come from here.
		/// </summary>
		public AIStatsData baseStats;

		/// <summary>
		/// Instantiation stops early when this is null. After that it is evaluated against context
		/// in FixedUpdate, and only on the client that owns the agent.
		/// </summary>
		public BehaviorTree behaviorTree;

		[NonSerialized]
		public bool verboseDebug;

		[NonSerialized]
		public bool manualStep;

		[SerializeField]
		private GameObject hitEffect = default;

		[SerializeField]
		private GameObject slamEffect = default;

		[SerializeField]
		private GameObject flashEffect = default;

		[SerializeField]
		private GameObject deathEffect = default;

		[SerializeField]
		private GameObject lifeForceSuckerEffect = default;

		[SerializeField]
		private GameObject whirlEffect = default;

		[SerializeField]
		private GameObject sporeEffect = default;

		[SerializeField]
		private Color primaryColor;

		[SerializeField]
		private Color teamColor;

		[SerializeField]
		private PhysicMaterial burrowPhysicsMaterial = default;

		#endregion

		#region Private Fields
		/// <summary>
		/// Blackboard shared with the behavior tree. Keys used in this class include
		/// "targetPlayer", "isBurrowed", "swoopAttackSwooping", "lastHitBy", "isInvulnerable",
		/// "healthCritical" and "hitOneWaySphere". It is created near the end of
		/// OnPhotonInstantiate, so members that touch it must not run before that.
		/// </summary>
		protected BehaviorTreeContext context;

		/// <summary>
		/// Saved at instantiation so RpcUnburrow can restore the collider after RpcBurrow swaps in
		/// burrowPhysicsMaterial.
		/// </summary>
		private PhysicMaterial defaultPhysicMaterial;

		private GameObject whirlEffectInstance = null;

		private GameObject sporeEffectInstance = null;

		[NonSerialized]
		public int id;

		private int nameId;

		/// <summary>
		/// Holds the BotAI when one exists, otherwise the AgentFlightController. It stays null when
		/// the object has neither, and every use below checks for that.
		/// </summary>
		private IMotionController motionController;

		private BotAI agent;

		private AgentFlightController flightController;

		private Pathfinding.FunnelModifier funnelPathModifier;

		private Pathfinding.SimpleSmoothModifier smoothPathModifier;

		private LootTable lootTable;

		private Collider collider;

		/// <summary>
		/// Animator parameter hashes are computed once, so the per-frame SetFloat and SetTrigger
		/// calls skip string hashing.
		/// </summary>
		private static readonly int speedTagHash = Animator.StringToHash("speed");

		private static readonly int flyingTagHash = Animator.StringToHash("flying");

		private static readonly int SpinAttack = Animator.StringToHash("spinAttackLoop");

		private static readonly int AnimLoop = Animator.StringToHash("loop");

		private static readonly int ThrowTopTrigger = Animator.StringToHash("throwTop");

		private const byte maxLives = 1;

		/// <summary>
		/// World y height at or above which IsAtCruisingAltitude reports true for a flying agent.
		/// </summary>
		private const float MinCruisingAltitude = 10f;

		/// <summary>
		/// Zero means not burning. A positive value is the Time.time when the burn ends. -1 means
		/// the agent burns until SetNotOnFire, death or the game state ends it.
		/// </summary>
		private float onFireEndTime = 0f;

		private bool fireCoroutineRunning = false;

		private bool isFlying = false;

		/// <summary>
		/// Only Liftoff changes this, and only from Inactive to Liftoff.
		/// </summary>
		private AgentFlightState flightState = AgentFlightState.Inactive;

		/// <summary>
		/// Paused holds Update at its pause check until stateEndTime, and then the state returns to
		/// Active.
		/// </summary>
		private AgentState agentState = AgentState.Inactive;

		private float stateEndTime = 0f;

		private float invulnerableEndTime = 0f;

		/// <summary>
		/// Until this time TakeDamage scales damage by DamageResistanceFactor. RpcWhirlAttack sets
		/// it to the whirl end time.
		/// </summary>
		private float damageResistanceEndTime = 0f;

		private float sporeAttackEndTime = 0f;

		[NonSerialized]
		public bool immuneToWind = false;

		/// <summary>
		/// Position sampled every 64 frames. If the agent has moved less than 1 m since the last
		/// sample once idleTimeout has passed, it is respawned.
		/// </summary>
		private Vector3 lastPosition;

		private float idleTimeout = 0f;

		private float nextTransferownershipTest = 0f;

		/// <summary>
		/// Authority as seen in the last Update. A mismatch with hasAuthority means ownership has
		/// just changed.
		/// </summary>
		protected bool hadAuthority = false;

		/// <summary>
		/// Grace period, in seconds, added after spawn or after an ownership change before takeover
		/// or handoff checks apply again.
		/// </summary>
		private const float transferOwnershipDelayChanged = 6f;

		/// <summary>
		/// The periodic handoff check is spaced by a random interval between these two values, so
		/// that clients do not test in lockstep.
		/// </summary>
		private const float transferOwnershipDelayMin = 3f;

		private const float transferOwnershipDelayMax = 4f;

		/// <summary>
		/// Idle limits in seconds, chosen per game mode by GetIdleTimeout. The death match value is
		/// also passed to UGen.ApplyCollisionDamage in OnCollisionEnter.
		/// </summary>
		private const float idleTimeoutDeathMatch = 30f;

		private const float idleTimeoutTimeTrial = 20f;

		private const float idleTimeoutTowerDefence = 40f;

		private const float maxWidth = 5f;

		/// <summary>
		/// Refreshed by every serialize call and by RpcKeepAlive. A non-owner treats the owner as
		/// gone once this is more than AgentTimeoutThreshold seconds old.
		/// </summary>
		protected float lastRecievedPhotonUpdate = 0f;

		protected float lastAttemptedOwnershipTakeoverTime = 0f;

		private const float AgentTimeoutThreshold = 2f;

		private const float AgentTakeoverCooldown = 1f;

		/// <summary>
		/// A burrowed Hider owner sends RpcKeepAlive every 1.75 s. This is shorter than the 2 s
		/// timeout, so other clients keep seeing a fresh update time.
		/// </summary>
		protected float nextKeepAliveSendTime = 0f;

		private const float KeepAliveSendFrequency = 1.75f;

		/// <summary>
		/// Damage multiplier during resistance. For example, a 40 damage hit lands as 10.
		/// </summary>
		private const float DamageResistanceFactor = 0.25f;

		/// <summary>
		/// Hit points per second given to turretBeingWatered. At 60 frames per second this is about
		/// 0.17 hp per frame.
		/// </summary>
		private const float TurretHealRate = 10f;

		#region Whirl Attack

		[NonSerialized]
		public bool debug = true;

		private const float meleeExplosionRadius = 5.0f;

		private const float meleeRange = 3.5f;

		private bool whirlAttackInProgress = false;

		private float whirlAttackEndTime = 0f;

		/// <summary>
		/// Set to 187.5 divided by the attack duration, so a 5 s whirl has a maximum of 37.5 damage
		/// per second per target.
		/// </summary>
		private float whirlAttackMaxDPS = 0f;

		/// <summary>
		/// Reused every whirl tick as the output list for GetPlayersInRange, so no new list is
		/// allocated.
		/// </summary>
		private List<PlayerOrAi> whirlAttackTargets = new List<PlayerOrAi>();

		/// <summary>
		/// One life-force effect per target playerId. Each effect is reused while the target stays
		/// in range and hidden when it leaves.
		/// </summary>
		private Dictionary<int, LifeForceSuckerEffect> lifeForceSuckerEffectMap = new Dictionary<int, LifeForceSuckerEffect>();

		/// <summary>
		/// Whirl damage gathered per player id between flushes. FlushWhirlDamage sends it as one
		/// TakeDamage call per player about once a second.
		/// </summary>
		private Dictionary<int, float> whirlAttackDamageMap = new Dictionary<int, float>();

		private const float WhirlAttackFlushFrequency = 1.0f;

		private float nextWhirlAttackFlushTime = 0f;

		#endregion
		#endregion

		public override bool isGhost
		{
			get { return false; }
		}
		#region Accessors
		public BehaviorTreeContext Context { get { return context; } }

		internal AIType AIType { get { return baseStats.aiType; } }

		internal bool isNPC
		{
			// Types npc and Human count as NPCs.
			get { return (AIType == AIType.npc || AIType == AIType.Human); }
		}

		internal bool isTraditionalBaddie
		{
			// Anything that is not an NPC and not baddieGun. These agents update ScoreManager
			// baddie counts when spawned and destroyed.
			get { return (!isNPC && AIType != AIType.baddieGun); }
		}

		/// <summary>
		/// Thirty percent of maxHp. For example, maxHp 200 gives 60, and CheckIfHealthIsCritical
		/// marks health critical at 60 hp or below.
		/// </summary>
		internal float CriticalHealthThreshold { get { return maxHp * 0.3f; } }

		internal override bool isMasterClient
		{
			get { return false; }
		}

		private int damagerId { get { return id; } }

		internal override int playerId { get { return id; } }

		private bool isOnFire
		{
			// The fireCoroutineRunning term keeps this true after the end time passes, until
			// BurnCoroutine's next one-second tick actually stops the burn.
			get { return Time.time < onFireEndTime || onFireEndTime < 0f || fireCoroutineRunning; }
		}

		public bool IsSporeAttackActive
		{
			get { return Time.time < sporeAttackEndTime; }
		}

		private bool isInvulnerable
		{
			// Stored on the blackboard instead of in a field, so the behavior tree can read the
			// same flag.
			get { return context.GetOrSet("isInvulnerable", false); }
			set { context.Set("isInvulnerable", value); }
		}

		internal int lastHitBy
		{
			get { return context.GetOrSet("lastHitBy", 0); }
			// Every set raises the Attacked event, even when the value is unchanged, so each
			// collision or hit that sets it notifies the tree again.
			set
			{
				context.Set("lastHitBy", value);
				context.RaiseEvent(BehaviorTreeEvent.Attacked);
			}
		}

		internal float Speed { get { return motionController.Speed; } }

		internal bool IsAtCruisingAltitude
		{
			get { return isFlying && tr.position.y >= MinCruisingAltitude; }
		}
		#endregion
		#region Instantiation
		protected virtual void CreateBehaviorTreeContext()
		{
			this.context = new BehaviorTreeContext
			{
				Agent = this.motionController,
				Source = this,
				Logger = Log,
				ErrorLogger = LogError
			};
		}

		/// <summary>
		/// Runs on every client. The instantiation data must be laid out as [byte team, byte
		/// nameId, int id], because the unboxing casts below need those exact types. The steps
		/// depend on their order: components first, then hp, then authority setup, then the
		/// context, and finally invulnerability, which writes to the context.
		/// </summary>
		public virtual void OnPhotonInstantiate(PhotonMessageInfo info)
		{
			if (behaviorTree == null)
			{
				LogError("Could not create " + GetType().Name + " because its behavior tree is not set");
				return;
			}

			if (GetComponent<Pathfinding.Seeker>() == null)
			{
				LogError("Could not create " + GetType().Name + " because it does not have a Seeker component.");
				return;
			}

			if (AIType == AIType.Boss)
			{
				HUDBehaviour<HUDBackyardBrawl>.instance.ShowBigBaddieMessage();
			}

			// Asks PathUpdateManager to refresh paths. SetLocal makes the same call when this
			// client gains ownership.
			PathUpdateManager.TouchPaths();

			object[] instanceData = photonView.InstantiationData;

			team = (byte)instanceData[0];
			nameId = (byte)instanceData[1];
			id = (int)instanceData[2];

			tr = transform;
			rb = GetComponent<Rigidbody>();
			funnelPathModifier = GetComponent<Pathfinding.FunnelModifier>();
			smoothPathModifier = GetComponent<Pathfinding.SimpleSmoothModifier>();
			lootTable = GetComponent<LootTable>();
			collider = GetComponent<Collider>();
			// The collider is dereferenced here, so the prefab must have one.
			defaultPhysicMaterial = collider.sharedMaterial;

			agent = GetComponent<BotAI>();
			if (agent != null)
			{
				motionController = agent;
			}
			else
			{
				flightController = GetComponent<AgentFlightController>();
				if (flightController != null)
					motionController = flightController;
			}

			name = AIManager.GetName(nameId);
			isFlying = (AIType == AIType.Flyer);

			all.Add(this);
			AIManager.allAis.Add(this);

			// Sets the update time 6 s into the future, so non-owners cannot try a takeover until
			// 8 s after spawn (6 s plus the 2 s timeout).
			lastRecievedPhotonUpdate = Time.time + transferOwnershipDelayChanged;

			if (usesAvatar)
			{
				CreateAvatarMesh();
				WeaponId w;
				// The weapon comes from nameId modulo 3. For example, nameId 7 gives 1, which
				// means a potatoGun.
				switch (nameId % 3)
				{
					case 0:
						w = new WeaponId {
							id = WeaponFamily.stunGun, index = 1, tier = 1
						};
						break;
					case 1:
						w = new WeaponId {
							id = WeaponFamily.potatoGun, index = 5, tier = 1
						};
						break;
					default:
						w = new WeaponId {
							id = WeaponFamily.boomerang, index = 8, tier = 1
						};
						break;
				}

				CmdSetWeapon(w, 0);
			}
			else
			{
				// Agents without an avatar use their own skinned mesh. Team and dye colors go
				// through a MaterialPropertyBlock, so the shared material is left as it is.
				atlasedMesh = GetComponentInChildren<SkinnedMeshRenderer>();
				atlasedMeshMaterial = atlasedMesh.sharedMaterial;
				animator = GetComponent<Animator>();
				animator.SetBool(flyingTagHash, (AIType == AIType.Flyer));

				MaterialPropertyBlock mpb = new MaterialPropertyBlock();
				mpb.SetColor(MaterialProp.TeamColor, teamColor);
				mpb.SetColor(MaterialProp.PrimaryDye, primaryColor);
				atlasedMesh.SetPropertyBlock(mpb);

				Transform t = tr.Find("canvas/text");
				if (t)
					t.GetComponent<TextMeshProUGUI>().text = name;
			}

			// GetIdleTimeout returns an absolute deadline, not a duration.
			idleTimeout = GetIdleTimeout();

			maxHp = baseStats.maxHp * 1f;

			SetHP(maxHp);

			livesLeft = maxLives;

			agentState = AgentState.Active;

			if (motionController != null)
			{
				// Each agent gets a random speed within the stats range. The large type later
				// replaces this with an hp-based value in TakeDamage.
				motionController.Speed = UnityEngine.Random.Range(baseStats.minSpeed, baseStats.maxSpeed);
				motionController.Speed *= 1f;

				if (motionController is BotAI bai)
				{
					bai.accelerationKd *= 1f;
					bai.decelerationKd *= 1f;
					bai.accelerationKdY *= 1f;
				}
			}

			if (healthbar != null)
			{
				healthbar.SetSource(this);
				healthbar.Refresh();
			}

			// The owner enables gravity and its movement controller. Other clients turn both off
			// and follow the serialized stream instead.
			if (hasAuthority)
				SetLocal();
			else
				SetRemote();

			hadAuthority = hasAuthority;

			if (isTraditionalBaddie)
				ScoreManager.UpdateBaddieCounts();

			Team.TeamChanged();
			ScoreManager.ScoreOrLivesChanged();

			// SetHP(maxHp) above runs before this subscription. The subscription itself must come
			// before damage, because CheckIfHealthIsCritical writes to the context.
			SubscribeOnHPChanged(CheckIfHealthIsCritical);

			CreateBehaviorTreeContext();

			// Called as a local method, not through Photon, so each client starts its own
			// invulnerability timer and outline effect.
			RPCAISetInvulnerable(baseStats.initialInvulnerabilityTime);
		}
		#endregion
		#region Serialization
		/// <summary>
		/// The owner packs pitch, position and yaw into one bit-stream buffer. Readers must take
		/// the values out in the same order: pitch, position, yaw.
		/// </summary>
		public virtual void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
		{
			lastRecievedPhotonUpdate = Time.time;

			if (stream.IsWriting)
			{
				u.BitStreamWriter bsw = new u.BitStreamWriter();
				bsw.WriteFraction(viewPitch, 7, -2);
				bsw.WritePosition(rb.position);
				bsw.WriteEulerAngle(rb.rotation.eulerAngles.y);
				stream.SendNext(bsw.GetBuffer());
			}
			else
			{
				// An owner that receives data for its own agent ignores it.
				if (hasAuthority) return;

				// Squared distances: 100 (10 m) for a Boss and 64 (8 m) for other types. Beyond
				// this the copy snaps to the received position.
				float forceTeleportThreshold = AIType == AIType.Boss ? 100f : u.FloatN.Squared(8f);

				u.BitStreamReader bsr = new u.BitStreamReader((byte[])stream.ReceiveNext());
				viewPitch = bsr.ReadFraction(7, -2);
				Vector3 point = bsr.ReadPosition();
				rb.rotation = Quaternion.Euler(0, bsr.ReadEulerAngle(), 0);

				// Inside the threshold, the copy moves by setting velocity to ten times the
				// offset. For example, a 3 m offset gives 30 m/s, while a 6 m offset gives 60 m/s,
				// which is capped to 48 (100 for a Boss).
				Vector3 dir = point - tr.position;
				if (dir.sqrMagnitude > forceTeleportThreshold)
				{
					rb.position = point;
					rb.velocity = Vector3.zero;
				}
				else
				{
					rb.velocity = UGen.ClampMag(dir * 10, AIType == AIType.Boss ? 100f : 48f);
				}

				// Rotation is set directly from the stream, so any leftover spin is cleared.
				rb.angularVelocity = Vector3.zero;

				int numWeapons = weaponList.Count;
				for (int i = 0; i < numWeapons; i++)
				{
					weaponList[i].SetPitch(viewPitch);
				}
			}
		}
		#endregion
		#region Update Routines
		/// <summary>
		/// Runs on every client. The animation and spore cleanup steps happen everywhere, but the
		/// remote branch returns before the owner-only logic.
		/// </summary>
		private void Update()
		{
			if (!PathUpdateManager.graphsReady)
				return;

			if (isDead)
				return;

			if (usesAvatar)
			{
				Vector3 localVelocity = u.Quat.Inverse(tr.rotation) * rb.velocity;
				float flatVelocityMagnitude = UGen.xz(localVelocity).magnitude;
				animator.SetFloat(animIdSpeed, flatVelocityMagnitude);
				animator.SetFloat(animIdMoveX, localVelocity.x);
				animator.SetFloat(animIdMoveZ, localVelocity.z);
			}
			else
			{
				animator.SetFloat(speedTagHash, rb.velocity.magnitude);
			}

			// On gaining ownership, the blackboard is cleared so the tree starts fresh, then
			// movement is enabled. Either way, handoff checks wait another 6 s.
			if (this.hasAuthority != this.hadAuthority)
			{
				if (this.hasAuthority)
				{
					this.context.Clear();
					this.SetLocal();
				}
				else
				{
					this.SetRemote();
				}

				this.hadAuthority = this.hasAuthority;

				this.nextTransferownershipTest = Time.time + transferOwnershipDelayChanged;
			}

			// Runs on all clients, so each one recycles its own spore effect copy once the 5 s
			// window from RpcSporeAttack ends.
			if (sporeEffectInstance != null && !IsSporeAttackActive)
			{
				u.PooledEffect.Recycle(sporeEffectInstance);
				sporeEffectInstance = null;
			}

			float now = Time.time;

			// A non-owner claims the agent when the owner has sent nothing for 2 s, at least 1 s
			// has passed since this client's last attempt, and the local player is the closest one
			// according to IsClosestPlayer.
			if (!this.hasAuthority)
			{
				bool timedOut = now > (lastRecievedPhotonUpdate + AgentTimeoutThreshold);
				bool tookOverRecently = now > (lastAttemptedOwnershipTakeoverTime + AgentTakeoverCooldown);

				if (timedOut && tookOverRecently && AgentExtensions.IsClosestPlayer(this, PlayerCharacter.localInstance, photonView.ownerId))
				{
					this.photonView.TransferOwnership(PlayerCharacter.localInstance.photonView.ownerId);
					lastAttemptedOwnershipTakeoverTime = now;
				}

				return;
			}

			bool bHidden = false;

			if (AIType == AIType.Hider)
			{
				// While burrowed, the Hider skips the idle respawn below and sends keep-alives.
				bHidden = context.GetOrDefault("isBurrowed", false);

				if (bHidden && now > nextKeepAliveSendTime)
				{
					this.photonView.RPC("RpcKeepAlive", RpcTarget.All, false);
					nextKeepAliveSendTime = now + KeepAliveSendFrequency;
				}
			}

			// While Paused, nothing below runs, including pitch, idle checks and handoff.
			if (this.agentState == AgentState.Paused)
			{
				if (Time.time <= this.stateEndTime)
				{
					return;
				}

				agentState = AgentState.Active;
			}

			if (this.turretBeingWatered != null)
			{
				UpdateWatering(Time.deltaTime);
			}

			float pitch = 0f;

			// Pitch toward a live target is minus the arcsine of height over distance. For
			// example, a target 5 m higher at 10 m distance gives asin(0.5) = 30°, so pitch is
			// -30. A swooping agent keeps its own facing.
			if (context.TryGet("targetPlayer", out PlayerOrAi target))
			{
				bool bSwooping = context.GetOrDefault("swoopAttackSwooping", false);
				if (!target.isDead)
				{
					Vector3 vTargetDirection = target.tr.position - transform.position;
					pitch = math.asin(vTargetDirection.y / vTargetDirection.magnitude) * Mathf.Rad2Deg * -1;
					if (!bSwooping) transform.LookAt(target.transform);
				}
			}

			// Moves viewPitch toward the target pitch by a deltaTime fraction of the gap each
			// frame. Weapons get the smoothed value here, and remote copies get it from the
			// stream.
			viewPitch += (pitch - viewPitch) * Time.deltaTime;

			int numWeapons = weaponList.Count;
			for (int i = 0; i < numWeapons; i++)
			{
				weaponList[i].SetPitch(viewPitch);
			}

			// Runs one frame in 64. Moving more than 1 m (squared distance 1) resets the idle
			// deadline. Otherwise, once the deadline passes, the agent is teleported to a respawn
			// point with a cleared blackboard.
			if ((Time.frameCount & 63) == 0)
			{
				Vector3 currentPosition = this.transform.position;

				if (UGen.DistanceSquared(currentPosition, lastPosition) > 1)
				{
					idleTimeout = GetIdleTimeout();
					lastPosition = currentPosition;
				}
				else if (Time.time > idleTimeout && !bHidden)
				{
					context.Clear();
					this.transform.position = GetSpawnPoint(true);
				}
			}

			// Ownership handoff is skipped while the local VR player holds the agent, and when
			// only one player is present.
			if (Time.time > nextTransferownershipTest && !isDead)
			{
				if (!NewtonVR.NVRPlayer.Instance.IsHolding(gameObject))
				{
					if (PlayerCharacter.allPlayers.Count > 1)
					{
						nextTransferownershipTest = Time.time + UnityEngine.Random.Range(transferOwnershipDelayMin, transferOwnershipDelayMax);

						PlayerCharacter idealOwner = GetIdealOwner();
						if (!UGen.RefEquals(idealOwner, PlayerCharacter.localInstance))
						{
							this.photonView.TransferOwnership(idealOwner.photonView.ownerId);
						}
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// The behavior tree, whirl damage and BotAI steering run only on the owner. Other clients
		/// just follow serialized data.
		/// </summary>
		void FixedUpdate()
		{
			if (!hasAuthority) return;

			if (!PathUpdateManager.graphsReady)
				return;

			if (isDead)
				return;

			behaviorTree.Evaluate(context);

			if (whirlAttackInProgress)
			{
				UpdateWhirl(Time.deltaTime);
			}

			if (this.agent != null && this.agent.enabled)
			{
				this.agent.DoFixedUpdate(null, null, this.baseStats.wide);
			}
		}

		/// <summary>
		/// Extends a pause that is already running instead of shortening it. For example, if paused
		/// until 10 and Pause(0.5) is called at 9.8, the pause now lasts until 10.3. The same call
		/// at 9 leaves the end time at 10.
		/// </summary>
		public void Pause(float duration = 0.5f)
		{
			var newStateEndTime = Time.time + duration;

			if (agentState == AgentState.Paused)
			{
				stateEndTime = Mathf.Max(stateEndTime, newStateEndTime);
				return;
			}

			this.agentState = AgentState.Paused;
			this.stateEndTime = newStateEndTime;
		}

		/// <summary>
		/// Runs on every client that receives a damage RPC. It returns without effect while dead,
		/// invulnerable, after the game ends, or while swooping or burrowed. Only the owner updates
		/// hate and starts death.
		/// </summary>
		public void TakeDamage(float damage, WeaponId weaponId, int hitByPhotonPlayerId)
		{
			if (isDead)
				return;

			if (isInvulnerable)
				return;

			if (ScoreManager.hasGameEnded)
				return;

			if (context != null)
			{
				if (context.GetOrDefault("swoopAttackSwooping", false))
					return;

				if (context.GetOrDefault("isBurrowed", false))
					return;
			}

			if (Time.time < this.damageResistanceEndTime)
			{
				damage *= DamageResistanceFactor;
			}

			AddHP(-damage);

			// Large agents set agent.speed from the fraction of hp left, blended between the stats
			// speeds. Here agent is assumed to be non-null.
			if (baseStats.aiType == AIType.large)
			{
				// linearly scale speed to 0X to 2X as a function of hp
				float hp_fraction = 1f * hp/maxHp;
				this.agent.speed = u.FloatN.Lerp(hp_fraction, baseStats.maxSpeed, baseStats.minSpeed);
			}

			PlayerOrAi hitBy = PlayerOrAi.GetFromPlayerId(hitByPhotonPlayerId, false);

			// The floating number and damage flash are shown only on the owner, and only when the
			// local player made the hit.
			if (Mathf.RoundToInt(damage) > 0 && hasAuthority && hitBy == PlayerCharacter.localInstance)
			{
				FloatingText.Create(string.Format("-{0}", Mathf.RoundToInt(damage)), Color.red, tr.position, 1f, 1f, 1.215f);

				TRoutine.Start(this, ShowDamageMaterial(), true);
			}

			if (weaponId.id != WeaponFamily.none)
			{
				u.MatExplosion.Create(weaponId, tr.position + Vector3.up, Vector3.up, true);
			}

			if (this.hitEffect != null)
			{
				u.MatExplosion.Add(this.hitEffect, tr.position + Vector3.up, u.Quat.RandomYRotation());
			}

			if (CameraManager.IsInAudioRange(tr.position, 32f))
				MasterAudio.PlaySound3DAtVector3AndForget("avatarHit", tr.position);

			// A direct method call, so it runs only on this client and not as a network RPC.
			RPCAgentHit(hitByPhotonPlayerId, hp, damage, weaponId.id);

			if (this.hasAuthority)
			{
				this.context.HateList.UpdateHate(this.lastHitBy, damage);

				if (hp <= 0)
				{
					CmdDie(true, -1, (WeaponFamily)weaponId);
				}
			}
			else
			{
				// Non-owners keep hp just above zero (1/1024), so a copy cannot count the agent as
				// dead before the owner's RpcDie arrives.
				SetHP(Mathf.Max(0.0009765625f, hp));
			}
		}

		/// <summary>
		/// An agent with a weapon simply fires it. Otherwise it spawns networked bowling balls at
		/// 16 m/s, or 64 m/s for a super projectile.
		/// </summary>
		internal void ShootAt(PlayerOrAi target, bool superProjectile = false, bool predictive = false, bool fuzz = true)
		{
			if (target == null)
				return;

			if (hasWeapon)
			{
				DoFire();
				return;
			}

			float shotSpeed = superProjectile ? 64f : 16f;

			Vector3 targetDelta = target.tr.position - tr.position;

			// Predictive aim estimates flight time, moves the target forward along its velocity
			// (with vertical velocity cut to a quarter), re-estimates the time, then turns
			// targetDelta into a launch velocity: offset divided by time, plus target velocity.
			// For example, 32 m at 16 m/s gives a first estimate of 2 s.
			if (predictive)
			{
				Vector3 targetVel = target.rb.velocity;
				targetVel.y *= 0.25f;

				float flightTime1 = targetDelta.magnitude / shotSpeed;

				Vector3 futurePos = targetDelta + flightTime1 * targetVel;

				float flightTime2 = futurePos.magnitude / shotSpeed; // re-estimate the flight time

				targetDelta.x = targetDelta.x / flightTime2 + targetVel.x;
				targetDelta.y = targetDelta.y / flightTime2 + targetVel.y;
				targetDelta.z = targetDelta.z / flightTime2 + targetVel.z;
			}

			// The wobble is one eighth of the distance, so a 16 m shot can drift by up to ±2 m in
			// x and z. Tutorial agents use twice that range.
			float targetWobbleDelta = (fuzz) ? targetDelta.magnitude * 0.125f : 0f;

			List<Vector3> shots = u.Pool<List<Vector3>>.Alloc();
			switch (this.baseStats.aiType)
			{
				case AIType.small:
				case AIType.target:
				case AIType.baddieGun:
				case AIType.npc:
				case AIType.Ranged:
				case AIType.Tank:
				case AIType.Support:
				default:
				{
					if (fuzz)
					{
						targetDelta.x += UnityEngine.Random.Range(-targetWobbleDelta, targetWobbleDelta);
						targetDelta.z += UnityEngine.Random.Range(-targetWobbleDelta, targetWobbleDelta);
					}

					shots.Add(targetDelta);
					break;
				}
				// These types fire a fan of three shots: straight ahead, and rotated 20° either
				// way about the vertical axis.
				case AIType.medium:
				case AIType.large:
				case AIType.Patrol:
				case AIType.Guard:
				{
					if (fuzz)
					{
						targetDelta.x += UnityEngine.Random.Range(-1f, 1f);
						targetDelta.z += UnityEngine.Random.Range(-1f, 1f);
					}
					Quaternion rot = Quaternion.AngleAxis(20f, Vector3.up);

					shots.Add(targetDelta);
					shots.Add(rot * targetDelta);
					shots.Add(u.Quat.Inverse(rot) * targetDelta);
					break;
				}
				case AIType.tutorial:
				{
					if (fuzz)
					{
						targetDelta.x += UnityEngine.Random.Range(-targetWobbleDelta * 2f, targetWobbleDelta * 2f);
						targetDelta.z += UnityEngine.Random.Range(-targetWobbleDelta * 2f, targetWobbleDelta * 2f);
					}

					shots.Add(targetDelta);
					break;
				}
			}

			int numShots = shots.Count;
			for (int i = 0; i < numShots; i++)
			{
				Vector3 shot = shots[i];
				float dir = shot.magnitude;
				// Non-predictive shots are rescaled to shotSpeed, and the gravity term then adds
				// half of -g times the flight time. For example, 16 m at 16 m/s means t = 1, which
				// adds about 4.9 m/s upward.
				Vector3 velocity = predictive ? shot : (shot * (shotSpeed / dir));

				// correction for gravity
				velocity -= (dir / shotSpeed) * 0.5f * Physics.gravity;

				// The projectile gets [damagerId, launch velocity, null] as instantiation data and
				// spawns 1.25 m along the shot direction from a point 1 m above the agent.
				PhotonNetwork.Instantiate(
					/** prefabName **/superProjectile ? "BowlingBallBig" : "BowlingBallAI",
					/** pos **/tr.position + Vector3.up + (shot.normalized * 1.25f),
					/** rot **/Quaternion.LookRotation(shot),
					/** group **/0,
					/** data **/new object[] { this.damagerId, velocity, null }
				);
			}

			// Returns the pooled list. Every path after Alloc reaches this line.
			u.PoolExtensions.Free(shots, 1024);
		}

		/// <summary>
		/// Spawns a networked exploding top 2 m ahead and 1.5 m up. It carries the thrower id, the
		/// target's playerId and a random 1 to 3 s duration, and the throw animation is triggered.
		/// </summary>
		internal void ShootTopAt(PlayerOrAi target)
		{
			Vector3 pos = tr.position + (tr.up * 1.5f) + (tr.forward * 2f);
			Quaternion rot = Quaternion.AngleAxis(90f,Vector3.right);
			float duration = UnityEngine.Random.Range(1f, 3f);

			object[] data = new object[] { damagerId, target.playerId, duration };

			PhotonNetwork.Instantiate(
				"WhirlerExplodingTop",
				pos,
				rot,
				0,
				data
			);
			animator.SetTrigger(ThrowTopTrigger);
		}

		internal void DeployTurret()
		{
			Vector3 pos = tr.position + (tr.forward * 3f);
			// Spawns a turret 3 m in front of the agent with the agent's rigidbody rotation.
			AIManager.SpawnTurret("PoopBotPoisonGardenerTurret_3", pos, rb.rotation);
		}

		public override void DisplayAlert()
		{
			if (alertEffect == null)
				return;

			// The alert effect appears 8 m above a Boss and 3 m above other agents.
			Vector3 offsetPoint = tr.up * ((AIType == AIType.Boss) ? 8f : 3f);

			u.MatExplosion.Add(alertEffect, tr.position + offsetPoint, identity);
		}

		/// <summary>
		/// Sent with RpcTarget.All, so the sender runs RpcDie too. The attacker passed along is the
		/// current lastHitBy.
		/// </summary>
		protected void CmdDie(bool playerWin, int teamIdReached, WeaponFamily weaponId)
		{
			this.photonView.RPC("RpcDie", RpcTarget.All, true, playerWin, teamIdReached, lastHitBy, (byte)weaponId);
		}

		#region PlayerOrAI
		public override string GetName()
		{
			return name;
		}

		internal override string GetPortraitUrl()
		{
			string[] portraits = AvatarCustomizationController.presetPortraits;
			// Portraits and appearance presets are picked by nameId modulo the array length, so
			// the same nameId always gets the same look.
			return portraits[nameId % portraits.Length];
		}

		internal override int GetUGID()
		{
			return id;
		}

		internal override byte[] GetAppearance()
		{
			AvatarCustomizationController.TouchPresets();
			byte[][] presets = AvatarCustomizationController.presetsByteData;
			return presets[nameId % presets.Length];
		}

		internal override void UpdateMeshRenderer()
		{
			this.ToggleAvatarVisibility(true);
		}
		#endregion
		#region Ownership Handling
		/// <summary>
		/// Remote copies are moved by the velocity set in OnPhotonSerializeView, so gravity and the
		/// local movement controller are turned off.
		/// </summary>
		private void SetRemote()
		{
			rb.useGravity = false;
			if (agent != null)
				agent.enabled = false;
			else if (flightController != null)
				flightController.enabled = false;
		}

		private void SetLocal()
		{
			PathUpdateManager.TouchPaths();
			rb.useGravity = true;
			if (agent != null)
				agent.enabled = true;
			else if (flightController != null)
				flightController.enabled = true;
		}
		#endregion
		#region Routines
		/// <summary>
		/// Returns an absolute deadline: Time.time plus 40 s for tower defence, 20 s for an AI time
		/// trial, or 30 s otherwise.
		/// </summary>
		private static float GetIdleTimeout()
		{
			return Time.time + (ScoreManager.isTowerDefence ? idleTimeoutTowerDefence : ScoreManager.isAiTimeTrial ? idleTimeoutTimeTrial : idleTimeoutDeathMatch);
		}

		/// <summary>
		/// For a respawn, a random baddie spawner snapped to the navmesh is used first. Otherwise
		/// it picks random team markers until one has no player on that team, giving up after 17
		/// tries and using the last pick. With no markers, it uses a random grid point.
		/// </summary>
		private static Vector3 GetSpawnPoint(bool isRespawn)
		{
			if (isRespawn)
			{
				GameObject[] baddie_spawns = ScoreManager.GetBaddieSpawners();
				if (baddie_spawns.Length > 0)
				{
					// choose a random baddie spawner
					return UGen.GetClosestPointOnNavmesh(UGen.SelectRandom(baddie_spawns).transform.position);
				}
			}

			Vector3[] markerArray = Team.GetMarkers();
			if (markerArray.Length != 0)
			{
				int attemptNumber = 0;
				int team;
				do
				{
					team = UnityEngine.Random.Range(0, markerArray.Length);

					if (!PlayerCharacter.allPlayers.Exists(u => u.team == team))
					{
						return markerArray[team];
					}

					if (++attemptNumber > 16)
						break;
				} while (true);

				return markerArray[team];
			}

			return GetRandomSpawnPoint();
		}

		private static Vector3 GetRandomSpawnPoint()
		{
			// 0.4375 of the grid span on each side of the center. For example, a 64 m span gives x
			// in ±28.
			float gridWidthDiv16 = Grid.gridSpanInMetersX * 0.4375f; // 7/16ths or 87.5%
			float gridDepthDiv16 = Grid.gridSpanInMetersZ * 0.4375f; // 7/16ths or 87.5%
			float yOffset = Grid.gridHeightInMeters * 0.75f;

			Vector3 spawnPos = new Vector3(UnityEngine.Random.Range(-gridWidthDiv16, gridWidthDiv16),
										   yOffset,
										   UnityEngine.Random.Range(-gridDepthDiv16, gridDepthDiv16));
			// snap-down
			if (Physics.SphereCast(spawnPos, 0.5f, Vector3.down, out var hit, yOffset, Layer.constructionLayersMask))
			{
				spawnPos = hit.point;
			}
			else
			{
				spawnPos.y = 2f;
			}
			return UGen.GetClosestPointOnNavmesh(spawnPos);
		}
		#endregion

		#region declare outside of functions to prevent compile allocations
		protected void Log(string msg)
		{
			if (debug)
				return;
		}

		protected void LogError(string msg)
		{
			if (debug)
				return;
		}

		/// <summary>
		/// Called on every hp change. It sets or removes the healthCritical key at the 30%
		/// threshold.
		/// </summary>
		private void CheckIfHealthIsCritical()
		{
			if (hp <= CriticalHealthThreshold)
			{
				context.Set("healthCritical", true);
			}
			else
			{
				context.Remove("healthCritical");
			}
		}

		/// <summary>
		/// Credits a kill to the local player only when that player made the final hit. On PvP
		/// outposts, the master client may also spawn a boss.
		/// </summary>
		protected override void OnDeath(bool isAssist, int hitByPlayerId)
		{
			BackyardBrawlTarget egg = (AIType == AIType.Boss) ? BackyardBrawlTarget.BossPhase1 : BackyardBrawlTarget.Baddie;

			if (isAssist)
				MiniGameS<BackyardBrawlMiniGame>.instance?.RegisterAssist(egg);
			else if (PlayerCharacter.localInstance && PlayerCharacter.localInstance.playerId == hitByPlayerId)
				MiniGameS<BackyardBrawlMiniGame>.instance?.RegisterKill(egg);

			if (GameStateManager.IsPvPOutpost && PhotonNetwork.IsMasterClient)
			{
				MiniGameS<BackyardBrawlMiniGame>.instance.TrySpawnBoss(AIType);
			}
		}

		/// <summary>
		/// The funnel and smooth modifiers exclude each other. Turning one on disables the other if
		/// it exists.
		/// </summary>
		internal void UseFunnelPathModifier()
		{
			if (funnelPathModifier == null)
				return;

			if (smoothPathModifier != null && smoothPathModifier.enabled)
				smoothPathModifier.enabled = false;

			funnelPathModifier.enabled = true;
		}

		internal void UseSmoothPathModifier()
		{
			if (smoothPathModifier == null)
				return;

			if (funnelPathModifier != null && funnelPathModifier.enabled)
				funnelPathModifier.enabled = false;

			smoothPathModifier.enabled = true;
		}

		/// <summary>
		/// Returns false unless flight is Inactive, so only the first call moves the state to
		/// Liftoff.
		/// </summary>
		internal bool Liftoff()
		{
			if (flightState != AgentFlightState.Inactive)
				return false;

			flightState = AgentFlightState.Liftoff;
			return true;
		}

		/// <summary>
		/// Called from RpcDie on every client. It uses a local Instantiate, not a Photon spawn, so
		/// each client rolls and places its own loot.
		/// </summary>
		protected void DropLoot()
		{
			if(lootTable == null) return;

			GameObject toSpawn = lootTable.Roll();

			if(toSpawn == null) return;

			var loot = Instantiate(toSpawn);
			loot.transform.position = this.tr.position;
			loot.SetActive(true);
		}
		#endregion

		#region RPCs
		/// <summary>
		/// Sets lastHitBy before TakeDamage, so the hate list update and CmdDie see this attacker.
		/// Burning is applied afterwards for any positive fire rate, unless the weapon is
		/// burnBullets.
		/// </summary>
		[PunRPC]
		internal void RPCAITakeDamage(float damage, int ownerId, int _weaponId, float fireDamagePerSecond, float effectDuration)
		{
			WeaponId w = (WeaponId)_weaponId;
			this.lastHitBy = ownerId;
			this.TakeDamage(damage, w, ownerId);

			if (w != WeaponFamily.burnBullets)
			{
				if(fireDamagePerSecond > 0f && this.isActiveAndEnabled)
				{
					SetOnFire(ownerId, fireDamagePerSecond, effectDuration);
				}
			}
		}

		/// <summary>
		/// Reads owner, weapon and fire values from this client's copy of the bullet. If the
		/// bullet's view can't be found, the call does nothing.
		/// </summary>
		[PunRPC]
		internal void RpcAIBulletDamage(float damage, int viewId)
		{
			var photonView = PhotonView.Find(viewId);
			if (photonView == null) return;

			var bullet = photonView.GetComponent<Bullet>();
			this.RPCAITakeDamage(damage, bullet.ownerId, bullet.weaponId.data, bullet.fireDamagePerSecond, bullet.effectDuration);
		}

		[PunRPC]
		internal void RpcAIMeleeDamageDamage(float damage, int playerViewOwner)
		{
			this.lastHitBy = playerViewOwner;
			this.TakeDamage(damage, WeaponId.Default, playerViewOwner);
		}

		[PunRPC]
		private void RPCAgentHit(int hitByPhotonPlayerId, float hpRemaining, float damage, WeaponFamily weapon)
		{
			// Hits are credited to the attacker only while the game is in the destruction state.
			if (!GameStateManager.isStateDestruction) return;

			PlayerOrAi hitBy = PlayerOrAi.GetFromPlayerId(hitByPhotonPlayerId, false);

			if (hitBy != null)
				hitBy.AddHit(playerId, hpRemaining <= 0f, hitBy.isInGizmo, false, weapon);
		}

		/// <summary>
		/// Runs on all clients. It zeroes hp and aura, stops any whirl and its effects, registers
		/// the death, drops loot, scores, and disables motion. Only the owner destroys the network
		/// object.
		/// </summary>
		[PunRPC]
		internal void RpcDie(bool win, int teamIdReached, int _lastHitBy, byte weaponId)
		{
			if (AIType == AIType.Boss)
			{
				HUDBehaviour<HUDBackyardBrawl>.instance.ShowBigBaddieDeathMessage();
			}

			this.lastHitBy = _lastHitBy;

			this.SetHP(0);
			SetAura(0);

			whirlAttackInProgress = false;
			whirlAttackEndTime = 0f;
			ClearLifeSuckerFX();

			this.RegisterDeath(_lastHitBy);

			DropLoot();

			if (GameStateManager.IsPvPOutpost && PlayerCharacter.localInstance is var pc && pc && pc.playerId == _lastHitBy)
			{
				UGen.GALogEventByOutpostType("BackyardBaddiesKilled", BackyardBrawlUtils.GetBackyardBrawlOutpostType(pc), AnalyticsEventFlags.None);
			}

			if (CameraManager.IsInAudioRange(this.tr.position, 48f))
				MasterAudio.PlaySound3DAtVector3AndForget("BaddieDeath", tr.position);

			// baddieGun agents never change score. Others record a kill when win is true, or a
			// base reach for teamIdReached otherwise.
			if (this.baseStats.aiType != AIType.baddieGun)
			{
				if (win)
					ScoreManager.AIDestroyed(_lastHitBy, this.id, (WeaponFamily)weaponId);
				else
					ScoreManager.AIReachedBase(teamIdReached);
			}

			if (deathEffect != null)
				u.MatExplosion.Add(deathEffect, tr.position, identity);

			if (motionController != null)
			{
				motionController.ClearPath();
				(motionController as MonoBehaviour).enabled = false;
			}

			if (usesAvatar)
			{
				animator.SetTrigger(animIdDeath);
			}

			if (this.hasAuthority)
				PhotonNetwork.Destroy(this.gameObject);

			Team.TeamChanged();
		}

		/// <summary>
		/// Each client works out damage from its own local player's force factor level. Below level
		/// 5 the damage is cut to a quarter.
		/// </summary>
		[PunRPC]
		internal void RpcBaddieMelee()
		{
			float damage = (PhotonProps.GetForceFactorLevel(PhotonNetwork.LocalPlayer) < 5) ? Config.baddieMeleeDamage * 0.25f : Config.baddieMeleeDamage;

			RpcAISetAnimatorTrigger("spinAttack");

			UGen.DoExplosion(
				/** origin **/tr.position + Vector3.up,
				/** radius **/meleeExplosionRadius,
				/** force **/75f,
				/** damage **/damage,
				/** ownerId **/this.damagerId,
				/** type **/WeaponId.Default,
				/** fireDamagePerSecond **/0,
				/** effectDuration **/0,
				/**stealHpRatio**/0,
				/**illuminationFxDuration**/0f
			);
		}

		[PunRPC]
		internal void RpcBossSlamFX()
		{
			if (slamEffect == null)
				return;

			u.MatExplosion.Add(slamEffect, tr.position, identity);
		}

		[PunRPC]
		internal void RpcBossFlashFX()
		{
			if (flashEffect == null)
				return;

			u.MatExplosion.Add(flashEffect, tr.position, identity);
		}

		/// <summary>
		/// Extends the end time and never shortens it. The outline coroutine starts only when the
		/// agent was not already invulnerable.
		/// </summary>
		[PunRPC]
		private void RPCAISetInvulnerable(float duration)
		{
			bool start = !isInvulnerable;

			invulnerableEndTime = Mathf.Max(invulnerableEndTime, Time.time + duration);

			if (start)
			{
				isInvulnerable = true;
				StartCoroutine(InvulnerableOutlineCoroutine());
			}
		}

		[PunRPC]
		private void RPCAIWanderClearInvulnerable()
		{
			// Setting the end time to zero also makes a running outline coroutine turn the effect
			// off on its next frame.
			invulnerableEndTime = 0.0f;
			isInvulnerable = false;
		}

		// render invulnerability effect for accompanying duration
		private IEnumerator InvulnerableOutlineCoroutine()
		{
			// Polls every frame until invulnerableEndTime passes, so later extensions keep the
			// effect on without restarting it.
			tr.Find("InvulnBuffFX").gameObject.SetActive(true);
			while (true)
			{
				if (Time.time >= invulnerableEndTime)
				{
					tr.Find("InvulnBuffFX").gameObject.SetActive(false);
					isInvulnerable = false;
					yield break;
				}

				yield return null;
			}
		}
		#endregion
	#region Fire Effects (PoopBot)

	/// <summary>
	/// An agent already burning either gains more time on its current end (for example 12 + 3 = 15)
	/// or becomes indefinite with a negative duration. A new burn sets its end time and starts
	/// BurnCoroutine.
	/// </summary>
	[PunRPC]
        public void SetOnFire(int attackerPlayerId, float damagePerSecond, float effectDuration)
        {
            if (attackerPlayerId != -1)
            {
                lastHitBy = attackerPlayerId;
            }

            if (isOnFire)
            {
                if (effectDuration >= 0f)
                {
                    onFireEndTime += effectDuration;
                }
                else
                {
                    onFireEndTime = -1f;
                }
            }
            else
            {
                onFireEndTime = (effectDuration > 0f) ? Time.time + effectDuration : -1f;

				StartCoroutine(BurnCoroutine(damagePerSecond));
            }
        }

		/// <summary>
		/// Deals damagePerSecond once per second with attacker -1. It stops once a timed end has
		/// passed, on death, or when the game leaves the destruction state. It also toggles the
		/// fire effect on every client.
		/// </summary>
		private IEnumerator BurnCoroutine(float damagePerSecond)
		{
			photonView.RPC("ShowOnFireEffect", RpcTarget.All, false, true);
			fireCoroutineRunning = true;
			while (true)
			{
				yield return UGen.waitFor1Second;

				if ((onFireEndTime > 0 && Time.time >= onFireEndTime) || isDead || !GameStateManager.isStateDestruction)
				{
					photonView.RPC("ShowOnFireEffect", RpcTarget.All, false, false);
					onFireEndTime = 0;
					fireCoroutineRunning = false;
					yield break;
				}

				TakeDamage(damagePerSecond * 1f, (WeaponId)WeaponFamily.fire, -1);
			}
		}
		
		/// <summary>
		/// Replaces the end time, including an indefinite -1, with now plus the given delay.
		/// BurnCoroutine notices on its next one-second tick.
		/// </summary>
		[PunRPC]
        public void SetNotOnFire(float timeToExtinguish)
        {
            if (isDead)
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
        private void ShowOnFireEffect(bool onFire)
        {
			tr.Find("OnFireFX").gameObject.SetActive(onFire);
		}
		#endregion
		#region Whirl Attack Control
		#region RPCs
		/// <summary>
		/// Repeated calls are ignored while a whirl is running. The agent resists damage for the
		/// whole whirl, spins faster with the animator speed set to the meleeRange value, and moves
		/// at double speed, which UpdateWhirl halves again at the end. Rotation is frozen on all
		/// axes except the vertical one.
		/// </summary>
		[PunRPC]
		internal void RpcWhirlAttack(float attackDuration)
		{
			if (whirlAttackInProgress)
				return;

			float now = Time.time;

			whirlAttackInProgress = true;
			whirlAttackEndTime = now + attackDuration;

			this.damageResistanceEndTime = this.whirlAttackEndTime;

			nextWhirlAttackFlushTime = now + WhirlAttackFlushFrequency;

			this.animator.SetTrigger(SpinAttack);
			this.animator.SetBool(AnimLoop, true);
			this.animator.speed = meleeRange;
			agent.speed *= 2f;

			rb.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;

			if (whirlEffect != null)
				whirlEffectInstance = u.PooledEffect.Get(whirlEffect, Vector3.zero, tr);

			whirlAttackMaxDPS = 187.5f / attackDuration;
		}
		#endregion

		/// <summary>
		/// Called only from the owner's FixedUpdate. When the end time passes or the agent dies, it
		/// flushes remaining damage and undoes the speed, animator, constraints and effects set by
		/// RpcWhirlAttack.
		/// </summary>
		private void UpdateWhirl(float deltaTime)
		{
			// end whirl attack
			float now = Time.time;
			if (isDead || now >= whirlAttackEndTime)
			{
				// final flush
				FlushWhirlDamage();
				this.nextWhirlAttackFlushTime = 0f;

				whirlAttackInProgress = false;
				this.animator.SetBool(AnimLoop, false);
				this.animator.speed = 1f;
				agent.speed *= 0.5f;

				rb.constraints = RigidbodyConstraints.None;

				if (whirlEffect != null)
					whirlEffect.SetActive(false);

				ClearLifeSuckerFX();

				if (whirlEffectInstance != null)
				{
					u.PooledEffect.Recycle(whirlEffectInstance);
					whirlEffectInstance = null;
				}
				return;
			}

			HashSet<int> playerAttackedSet = u.Pool<HashSet<int>>.Alloc();

			float minWhirlDamageScalar = 0f;

			// Targets within 15 m count. Strength comes from squared distance between 225 (15 m
			// squared) and 0, scaled by the maximum damage per second and the frame time.
			float whirlRange = 15f;
			float maxWhirlPullRange = whirlRange * whirlRange;
			float minWhirlPullRange = minWhirlDamageScalar;

			whirlAttackTargets.Clear();
			int numTargetsInRange = this.GetPlayersInRange(whirlRange, ref whirlAttackTargets);
			for (int n = 0; n < numTargetsInRange; n++)
			{
				PlayerOrAi attackTarget = whirlAttackTargets[n];

				if (attackTarget.isGhostOrDead)
					continue;

				int attackerPlayerId = attackTarget.playerId;

				playerAttackedSet.Add(attackerPlayerId);

				Vector3 deltaTo = tr.position - attackTarget.tr.position;

				float strength = u.FloatN.InverseLerp(deltaTo.sqrMagnitude, maxWhirlPullRange, minWhirlPullRange);

				float potentialDamage = whirlAttackMaxDPS * strength * deltaTime;

				// only do declarative damage locally
				if (attackTarget.hasAuthority)
				{
					if (attackTarget is PlayerCharacter)
					{
						if (!this.whirlAttackDamageMap.TryGetValue(attackerPlayerId, out float dmg))
						{
							dmg = 0f;
						}

						dmg += potentialDamage;

						this.whirlAttackDamageMap[attackerPlayerId] = dmg;
					}
					deltaTo.Normalize();
					attackTarget.GetEffectiveRigidbody().velocity += 29.160002f * deltaTime * deltaTo;
				}

				// The agent gains as many hit points as it could deal, for every live target in
				// range, whether or not that target was damaged here.
				AddHP(potentialDamage);

				if (this.lifeForceSuckerEffect != null)
				{
					LifeForceSuckerEffect fxInstance;

					if (!this.lifeForceSuckerEffectMap.TryGetValue(attackerPlayerId, out fxInstance))
					{
						GameObject fx = u.PooledEffect.Get(this.lifeForceSuckerEffect, default(Vector3), null);
						if (fx != null)
						{
							fxInstance = fx.GetComponent<LifeForceSuckerEffect>();
							if (fxInstance != null)
							{
								fxInstance.Sucker = this.gameObject;
								fxInstance.Target = attackTarget.gameObject;

								this.lifeForceSuckerEffectMap[attackerPlayerId] = fxInstance;
							}
						}
					}
					else
					{
						fxInstance.gameObject.SetActive(true);
					}
				}
			}

			// turn off any lifesucker effects that aren't in range
			foreach (var entry in lifeForceSuckerEffectMap)
			{
				var attackerPlayerId = entry.Key;
				if (!playerAttackedSet.Contains(attackerPlayerId))
				{
					entry.Value.gameObject.SetActive(false);
				}
			}

			if (now >= nextWhirlAttackFlushTime)
			{
				FlushWhirlDamage();
				nextWhirlAttackFlushTime = now + WhirlAttackFlushFrequency;
			}

			u.PoolExtensions.Free(playerAttackedSet, 1024);
		}

		private void FlushWhirlDamage()
		{
			// Players that are missing, dead or ghosts are skipped. The map is cleared either way,
			// so their pending damage is dropped.
			foreach(var kvp in this.whirlAttackDamageMap)
			{
				PlayerCharacter player = PlayerCharacter.GetPlayerFromPhotonPlayerId(kvp.Key);
				if (player == null || player.isGhostOrDead)
					continue;

				player.TakeDamage(kvp.Value, this.playerId, WeaponFamily.none, false, Damage.Type.physical);
			}

			this.whirlAttackDamageMap.Clear();
		}

		/// <summary>
		/// Returns every life-force effect to the pool and empties the map, so the next whirl
		/// creates fresh ones.
		/// </summary>
		private void ClearLifeSuckerFX()
		{
			foreach (var lifeForceSucker in lifeForceSuckerEffectMap.Values)
			{
				u.PooledEffect.Recycle(lifeForceSucker.gameObject);
			}

			lifeForceSuckerEffectMap.Clear();
		}
		#endregion
		#region Watering Can Control
		#region RPCs
		[PunRPC]
		internal void StartWateringTurret(int turretId)
		{
			// Only a TurretController found by this id starts watering. Any other id leaves the
			// current turret as it is.
			var agent = PlayerOrAi.GetFromPlayerId(turretId,false);
			if (agent == null || !(agent is Components.TurretController ai))
				return;

			turretBeingWatered = ai;
		}

		[PunRPC]
		internal void StopWateringTurret()
		{
			turretBeingWatered = null;
		}
		#endregion
		private TurretController turretBeingWatered = null;
		
		/// <summary>
		/// Called from the owner's Update while a turret is set. It heals at TurretHealRate times
		/// the frame time.
		/// </summary>
		private void UpdateWatering(float deltaTime)
		{
			var hpDelta = TurretHealRate * deltaTime;
			turretBeingWatered.AddHP(hpDelta);
		}
		#endregion
		#region Fart Control (PoopBot)
		#region RPCs

		/// <summary>
		/// Both RPCs swap the physics material and kinematic state on every client. Non-owners also
		/// mirror the isBurrowed key, so TakeDamage and the collision code see it, while the
		/// owner's key is not touched here.
		/// </summary>
		[PunRPC]
		internal void RpcBurrow()
		{
			if (burrowPhysicsMaterial != null)
				collider.sharedMaterial = burrowPhysicsMaterial;

			rb.isKinematic = true;

			if (!hasAuthority)
				context.Set("isBurrowed", true);
		}

		[PunRPC]
		internal void RpcUnburrow()
		{
			collider.sharedMaterial = defaultPhysicMaterial;

			rb.isKinematic = false;

			if (!hasAuthority)
				context.Remove("isBurrowed");
		}

		[PunRPC]
		internal void RpcKeepAlive()
		{
			lastRecievedPhotonUpdate = Time.time;
		}

		/// <summary>
		/// Shows the spore effect for 5 s. Update recycles it once IsSporeAttackActive turns false.
		/// </summary>
		[PunRPC]
		internal void RpcSporeAttack()
		{
			sporeEffectInstance = u.PooledEffect.Get(this.sporeEffect, Vector3.zero, tr);
			sporeAttackEndTime = Time.time + 5f;
		}
		#endregion

		#endregion

		/// <summary>
		/// First works out who gets the credit (player, thrown voxel, another AI, or bullet owner),
		/// then decides whether to deal damage. The damage block runs only while
		/// okToApplyCollisionDamage is false. The flag starts true when the BotAI is out of control
		/// and is set true for a friendly bullet in team play.
		/// </summary>
		private void OnCollisionEnter(Collision collision)
		{
			GameObject other = collision.gameObject;

			bool okToApplyCollisionDamage = (agent == null || !agent.isOutOfControl);
			float collisionDamageMultiplier = 1f;

			if (Layer.IsLayerBuff(other))
			{
				if (ScoreManager.isCoinAI)
				{
					// are you a coin?
					Coin coin = other.GetComponent<Coin>();
					if (coin)
					{
						Coin.Remove(coin);
					}
				}
			}

			PlayerCharacter player = u.GizoStaticHelper.GetPlayer(collision);
			if (player)
			{
				this.lastHitBy = player.playerId;

				if (player.hasSuperMass)
				{
					okToApplyCollisionDamage = false;
					collisionDamageMultiplier = 6f;
				}
			}

			Rigidbody rigidbody = collision.rigidbody;  // stomping on something will apply that something's rigidbody to that collision, even if the player forms a two point contact
			if (rigidbody)
			{
				// Squared speed 36 means anything moving faster than 6 m/s, or any bullet, clears
				// the flag.
				if (rigidbody.velocity.sqrMagnitude > 36.0f || Layer.IsLayerBullet(other))
				{
					okToApplyCollisionDamage = false;
				}
			}

			VoxelData voxelData = other.GetComponent<VoxelData>();
			if (voxelData && voxelData.lastHitBy != -1)
			{
				this.lastHitBy = voxelData.lastHitBy;
			}
			AiWander otherAi = other.GetComponent<AiWander>();
			if (otherAi && otherAi.lastHitBy != -1)
			{
				if (Damage.IsPlayer(otherAi.lastHitBy))
				{
					this.lastHitBy = otherAi.lastHitBy;
				}
				else
				{
					this.lastHitBy = otherAi.playerId;
				}
			}

			if (!okToApplyCollisionDamage)
			{
				Bullet bullet = other.GetComponent<Bullet>();
				WeaponFamily weaponId = WeaponFamily.none;

				if (bullet)
				{
					weaponId = bullet.weaponId.id;
					
					int bulletOwnerPlayerId = bullet.GetOwnerId();

					if (!Team.isFreeForAll && Team.GetTeamFromId(bulletOwnerPlayerId) == this.team)
					{
						okToApplyCollisionDamage = true;
					}
					else
					{
						this.lastHitBy = bulletOwnerPlayerId;
					}
				}

				if (!okToApplyCollisionDamage)
				{
					// Target and Boss agents, bullets and swooping agents skip the generic
					// collision damage. The multiplier is 6 when the colliding player has super
					// mass.
					bool isNotMeleeType = (baseStats.aiType == AIType.target || baseStats.aiType == AIType.Boss);

					bool bInSwoopAttack = context.GetOrDefault("swoopAttackSwooping", false);
					
					if (!bullet && !isNotMeleeType && !bInSwoopAttack)
						UGen.ApplyCollisionDamage(this, collision, collisionDamageMultiplier * Damage.GetBfgMultiplier(this.lastHitBy), idleTimeoutDeathMatch, weaponId);

					// send the purple striped gnome count
					if (baseStats.aiType == AIType.Boss)
					{
						if (voxelData && voxelData.voxelType == VoxelType.gardenBaddie)
						{
							ProgressionDataManager.SyncAggregateMetricWithServer(ProgressionMetric.ThrowBaddieGnomeAtBaddieBoss, 1);
						}
					}

					// Only the client that owns a bullet allowed to damage this agent works out
					// damage and broadcasts it, so each hit is applied once per client through
					// RpcAIBulletDamage.
					if (!isDead && bullet && bullet.hasAuthority && bullet.CheckSetCanDamage(this))
					{
						// calculate damage only if we know this is the leading bullet
						float damage = bullet.CalculateDamage();

						// send object view and damage amount
						photonView.RPC("RpcAIBulletDamage", RpcTarget.All, false, damage, bullet.photonView.ViewID);

						// steal health, if required
						if (bullet.hpSteal > 0f)
						{
							PlayerOrAi spawner = bullet.spawner;
							if (spawner != null)
								spawner.StartCoroutine(spawner.StealHpCoroutine(damage * bullet.hpSteal, bullet.effectDuration));
						}
					}
				}
			}

			// Copies the final attacker id to the blackboard and records it as a collision. An id
			// of -1 removes the key.
			if (this.lastHitBy != -1)
			{
				this.context.Set("lastHitBy", this.lastHitBy);
				this.context.Collisions.Add(this.lastHitBy);
			}
			else
			{
				this.context.Remove("lastHitBy");
			}
		}

		private void OnCollisionStay(Collision collision)
		{
			if (agent == null)
				return;

			// An out-of-control BotAI counts as grounded when the first contact normal points
			// mostly upward (y above 0.5, about 60° from vertical).
			if (agent.isOutOfControl && collision.contacts[0].normal.y > 0.5f)
			{
				agent.TouchedGround();
			}
		}

		internal override void OnCollisionWithOneWaySphere()
		{
			this.context.Set("hitOneWaySphere", true);
		}

		/// <summary>
		/// Removes the agent from the registries, clears the blackboard and resets the timed
		/// effects. If the local player is parented to this Boss, the player is detached and
		/// re-enabled.
		/// </summary>
		protected virtual void OnDestroy()
		{
			AIManager.Remove(this);
			all.Remove(this);

			context.Clear();

			if (isTraditionalBaddie)
				ScoreManager.UpdateBaddieCounts();

			damageResistanceEndTime = 0f;
			invulnerableEndTime = 0f;
			onFireEndTime = 0f;

			if (AIType == AIType.Boss)
			{
				PlayerCharacter pc = PlayerCharacter.localInstance;
				if (pc != null && pc.tr.parent == transform)
				{
					pc.UntackFromBossPhase1();
					pc.enabled = true;
				}
			}
		}
	}
}
