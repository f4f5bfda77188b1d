/*
 * Runs one block of the voxel level, reading its per-type settings from VoxelMetadata by voxelType
 * and tracking durability and who hit it last. Hits arrive through OnCollisionEnter or TakeDamage
 * and lower currentDurability. At zero, Die sends the destruction over the network, and the client
 * side lands in DoDestructionOnClient for effects, score, respawn and coins. Break-off creates a
 * Rigidbody on demand through SetFree, SetFreeInternal and MakeRb, and the static
 * dynamicVoxelCount caps how far freeing spreads to voxels above. The 64-bit id, decoded by
 * VoxelId, decides whether a voxel counts as a level voxel or a gizmo voxel.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using DarkTonic.MasterAudio;
using System.Diagnostics;
using Photon.Pun;
using MiniGame;
using System;

using Debug = UnityEngine.Debug;

public class VoxelData : MonoBehaviour, IHandInteractable
{
	/// <summary>
	/// Stays -1 until SetOwner stores a creator.
	/// </summary>
	public int creatorUgid = -1;

	/// <summary>
	/// Credit for the latest hit: copied to voxels freed above this one, checked for enemy-thrown
	/// damage, and passed along with the destruction and to rampage scoring.
	/// </summary>
	[System.NonSerialized]
	public int lastHitBy = PlayerOrAi.playerIdInvalid;

	public const VoxelType outOfRangePlaceholder = VoxelType.blockBlue;

	/// <summary>
	/// Shared by all voxels: Grabbed stores the material returned by SetTransparent here, and
	/// Dropped hands it to UnsetTransparent and clears it, so one saved material is held at a time.
	/// </summary>
	static Material lastGrabbedMaterial;

	public VoxelType voxelType;

	/// <summary>
	/// Voxels freed by SetFreeInternal minus dynamic ones destroyed; SetFree stops spreading
	/// break-off to neighbours once this reaches 32.
	/// </summary>
	internal static short dynamicVoxelCount;

	/// <summary>
	/// Result of GetParentConfig: the nearest kind of container found walking up the hierarchy.
	/// </summary>
	public enum ParentConfig
	{
		level,
		movingPlatform,
		Gizmo,
	}


	public Mesh lod;
	const bool useLods = true;

	/// <summary>
	/// this is the value to put on photonView.instantiationId
	/// If the voxel is created by the level, then value will be:
	/// VoxelId.SetHeaderAndId(VoxelId.levelIdHeader, localVoxelId)
	/// If the voxel is created dynamically, then the value will be 0.
	/// If the value is 0 it means the PhotonView came from the Prefab. 
	/// </summary>
	public long id;

	internal const int renderBatchId = -1;

	[SerializeField]
	GameObject particlePrefabOnDestroy;
	/// <summary>
	/// Sentinel stored in currentDurability once client-side destruction has run;
	/// hasDestroyBeenCalled tests for exactly this value, while isDying is true for anything at or
	/// below zero.
	/// </summary>
	const float destroyDurability = -1;

	/// <summary>
	/// Zero until Start copies the type's durability in, so isDying reads true and hits are ignored
	/// before then.
	/// </summary>
	[NonSerialized]
	public float currentDurability;

	/// <summary>
	/// Own body, cached by PreAwake or created by MakeRb; null for voxels that have not broken off.
	/// </summary>
	[NonSerialized]
	public Rigidbody rb;

	/// <summary>
	/// Walks up from the direct parent and stops at the first ancestor that decides it: no parent
	/// or the level root gives level, a Gizmo gives Gizmo, a MovingPlatformVoxel gives
	/// movingPlatform. A Gizmo is checked before a platform on the same transform, and a nearer
	/// platform wins over a farther gizmo.
	/// </summary>
	public VoxelData.ParentConfig GetParentConfig()
	{
		var parent = transform.parent;
		while (true)
		{
			if (parent == null)
			{
				return ParentConfig.level;
			}
			if (parent == DestructionGameStateManager.levelTransform)
			{
				return ParentConfig.level;
			}

			if ((bool)parent.GetComponent<u.Gizmo>())
			{
				return ParentConfig.Gizmo;
			}
			if ((bool)parent.GetComponent<MovingPlatformVoxel>())
			{
				return ParentConfig.movingPlatform;
			}
			parent = parent.parent;
		}
	}

	/// <summary>
	/// Own body if present, else the nearest Rigidbody on this object or its ancestors; used to
	/// read the speed of a thrown block.
	/// </summary>
	Rigidbody GetEffectiveRigidBody()
	{
		if (rb)
		{
			return rb;
		}
		return GetComponentInParent<Rigidbody>();
	}

	public bool isAtRootOfLevel
	{
		get
		{
			return GetParentConfig() == ParentConfig.level;
		}
	}
	public bool isOnMovingPlatform
	{
		get
		{
			return GetParentConfig() == ParentConfig.movingPlatform;
		}
	}

	/// <summary>
	/// Decided from the id header, not the hierarchy: true for any header other than the
	/// Photon-view and level headers, so it can disagree with GetParentConfig.
	/// </summary>
	public bool isInGizmo
	{
		get
		{
			return VoxelId.IsGizmoVoxel(id);
		}
	}

	internal uint idHeader => VoxelId.GetHeader(id);

	internal bool createdByLevel => VoxelId.IsLevelVoxel(id);

	internal u.Gizmo GetGizmo()
	{
		return u.Gizmo.Get(this.transform);
	}

	/// <summary>
	/// Indexes the shared metadata table by the enum value; every per-type property below reads
	/// through here.
	/// </summary>
	public VoxelMetadata GetMeta()
	{
		return VoxelMetadata.all[(int)voxelType];
	}

	/// <summary>
	/// Types with disableGrab are never grabbable; gizmo voxels defer to their gizmo and are
	/// refused when none is found; loose voxels need empty hands, no weapon and non-kinematic
	/// dynamics.
	/// </summary>
	public virtual bool CanInteract(bool hasWeapon, IHandInteractable currentlyHolding)
	{
		if (GetMeta().disableGrab)
		{
			return false;
		}
		if (isInGizmo)
		{
			var gizmo = GetGizmo();
			if (gizmo == null)
			{
				return false;
			}
			return gizmo.CanInteract(hasWeapon, currentlyHolding);
		}

		return !hasWeapon && currentlyHolding is null && !isKinematic;
	}

	/// <summary>
	/// Floaters are always picked up on their own; other gizmo voxels hand the grab to the gizmo,
	/// which returns the object actually held. A lone voxel credits the local player, turns
	/// see-through, breaks loose with propagation and tells the other clients.
	/// </summary>
	public virtual GameObject Grabbed()
	{
		var gizmo = this is FloaterVoxelData ? null : GetGizmo();
		// if there is no gizmo, then it's not in a gizmo, it could be at the root of the level, or
		// be in a moving platform. Just do the base thing.
		if (gizmo == null)
		{
			lastHitBy = PhotonNetwork.LocalPlayer.ActorNumber;
			lastGrabbedMaterial = GetComponentInChildren<Renderer>().SetTransparent();
			SetFree(true);
			PlayerCharacter.localInstance.photonView.RPC(nameof(PlayerCharacter.RpcPickedUpVoxelData), RpcTarget.Others, false, id); // ignoreChildGo
			return this.gameObject;
		}
		else
		{
			return gizmo.Grabbed();
		}
	}

	/// <summary>
	/// Gizmo voxels skip the rigid body sync; transparency is only restored if Grabbed saved a
	/// material.
	/// </summary>
	public virtual void Dropped(bool isThrow)
	{
		if (!isInGizmo)
		{
			ConstructionManager.CmdSyncVoxelRigidBody(this);
		}
		if (lastGrabbedMaterial)
		{
			GetComponentInChildren<Renderer>().UnsetTransparent(lastGrabbedMaterial);
			lastGrabbedMaterial = null;
		}
	}

	internal Mesh GetLod()
	{
		return lod;
	}

	public Vector3 voxelSize => GetMeta().voxelSize; 

	public bool isIndestructable => GetMeta().isIndestructible; 

	/// <summary>
	/// kinematic types never break loose, mixed ones break loose on demand, dynamic ones are
	/// simulated whenever not in construction or lobby.
	/// </summary>
	public bool isKinematic => GetMeta().dynamics == u.VoxelDynamics.kinematic; 

	public bool isSometimesDynamic => GetMeta().dynamics == u.VoxelDynamics.mixed;

	public bool isAlwaysDynamic => GetMeta().dynamics == u.VoxelDynamics.dynamic;

	protected float durability => GetMeta().durability;
	float scoreValue => GetMeta().scoreValue;

	public bool hasCategory(VoxelCategories category)
	{
		return GetMeta().VoxelCategories.Contains(category);
	}

	public SoundEvent _actionSound{ get{
		return GetMeta().actionSound;
	}}

	public bool isDying
	{
		get
		{
			return currentDurability <= 0;
		}
	}
	public bool hasDestroyBeenCalled
	{
		get
		{
			return currentDurability == destroyDurability;
		}
	}

	/// <summary>
	/// Returns the body that moves this voxel: its own; else, with breakOffIfNecessary for a mixed
	/// voxel outside a gizmo and outside rampage, the one SetFree creates; else the rb of the
	/// nearest ancestor Gizmo, or null when there is none.
	/// </summary>
	internal Rigidbody GetRb(bool breakOffIfNecessary, bool propagateBreakOff)
	{
		if (rb)
		{
			return rb;
		}

		var hasGiz = isInGizmo;

		// Not all voxels start out with an rb, breakOff is a method to make an rb appear
		if(breakOffIfNecessary
			&& GetMeta().dynamics == u.VoxelDynamics.mixed 
			// don't break off if the platform or gizmo are made of mixed voxels
			&& !hasGiz
			&& !ScoreManager.isRampage
		)
		{
			SetFree(propagateBreakOff);
			// Still null if SetFreeInternal returned early outside the destruction state or MakeRb
			// found no body.
			return rb;
		}

		// Only Gizmo components match here; moving platforms are passed over.
		var tf = transform.parent;
		while (true)
		{
			if (tf == null)
			{
				return null;
			}
			var gizmo = tf.GetComponent<u.Gizmo>();
			if(gizmo){
				return gizmo.rb;
			}
			tf = tf.parent;
		}
	}

	/// <summary>
	/// Looks only at the voxel's own body, so a voxel moved by a gizmo's body reads false.
	/// </summary>
	internal bool IsDynamic()
	{
		return rb && !rb.isKinematic;
	}

	/// <summary>
	/// With destroyRb the body is removed entirely; otherwise it is only frozen. Nothing happens
	/// when there is no body.
	/// </summary>
	public void SetFixed(bool destroyRb)
	{
		if (rb)
		{
			if (destroyRb)
			{
				DestroyRb();
				return;
			}
			rb.isKinematic = true;
		}
	}

	/// <returns>Wether voxel actually changed state</returns>
	public bool SetFree(bool propagateBreakOff, bool sleep = false)
	{
		// Kinematic types and voxels that are already simulated report no change.
		if (isKinematic)
		{
			return false;
		}
		if (rb && !rb.isKinematic)
		{
			return false;
		}
		SetFreeInternal(sleep);

		// Break-off spreads one step: the 0.25-radius sphere one unit above the centre finds
		// voxels resting on top, and SetFreeInternal frees them without propagating further.
		if (propagateBreakOff && dynamicVoxelCount < 32)
		{
			var hits = Physics.OverlapSphere(transform.position + Vector3.up * 1f, 0.25f, Layer.dynamicCubeMask | Layer.noPathCubeMask | Layer.kinematicCubeMask);
			foreach (var hit in hits)
			{
				var above = hit.gameObject.GetComponent<VoxelData>();
				if (!above)
				{
					continue;
				}
				// Credit passes to every voxel found above, including those skipped below.
				if (lastHitBy != PlayerOrAi.playerIdInvalid)
				{
					above.lastHitBy = lastHitBy;
				}
				if (above.isKinematic)
				{
					continue;
				}
				if (above.rb && !above.rb.isKinematic)
				{
					continue;
				}
				// Only level voxels above are freed; dynamically placed ones stay put.
				if (above.createdByLevel)
				{
					above.SetFreeInternal(sleep);
				}
			}
		}
		return true;
	}

	public void SetFreeInternal(bool sleep = false)
	{
		// Outside the destruction state nothing changes. The count rises even when a frozen body
		// already existed.
		if (!GameStateManager.isStateDestruction)
		{
			return;
		}
		if (!rb)
		{
			MakeRb();
		}
		dynamicVoxelCount++;

		// Detaches platform and gizmo voxels to the level root, keeping their world pose, so they
		// fall independently of their former parent.
		if (isOnMovingPlatform || isInGizmo)
		{
			transform.SetParent(DestructionGameStateManager.levelTransform, worldPositionStays: true);
		}
		// rb might be null in the case when mixed voxels are part of a gizmo
		if (rb)
		{
			rb.isKinematic = false;
			rb.useGravity = true;
			if (sleep)
			{
				rb.Sleep();
			}
		}
	}

	/// <summary>
	/// Looks one level up only: the parent's VoxelData if it has one, otherwise this; assumes a
	/// parent transform exists.
	/// </summary>
	public VoxelData GetRootVoxelData()
	{
		var dataParent = transform.parent.GetComponent<VoxelData>();
		if (!dataParent)
		{
			return this;
		}
		return dataParent;
	}

	public void CheckDepth()
	{
		var dataParent = transform.parent.GetComponent<VoxelData>();
		if (dataParent)
		{
			var dataParentParent = dataParent.transform.parent.GetComponent<VoxelData>();
			for (int i = 0; i < transform.childCount; i++)
			{
				var go = transform.GetChild(i);
			}
		}
	}

	public GameObject GetRootGameObject()
	{
		var root = GetRootVoxelData();
		return root.gameObject;
	}

	/// <summary>
	/// True when the parent carries no VoxelData; needs a parent transform like GetRootVoxelData.
	/// </summary>
	public bool IsRoot()
	{
		var root = transform.parent.GetComponent<VoxelData>();
		return root == null;
	}

	[Conditional("DEVELOPMENT_BUILD"), Conditional("UNITY_EDITOR")]
	internal static void CheckValidVoxelCollider(GameObject go)
	{
		var colliders = go.GetComponents<Collider>();
		foreach (var collider in colliders)
		{
			if (collider is BoxCollider || collider is SphereCollider || collider is CapsuleCollider)
			{
				continue;
			}
			else if (collider is MeshCollider meshCol)
			{
				var isConvex = meshCol.convex;
			}
		}
	}
	/// <summary>
	/// In construction or lobby every body is frozen without gravity; in other states only
	/// always-dynamic types are simulated.
	/// </summary>
	public virtual void ModeChanged(GameState priorGameState)
	{
		if (GameStateManager.isStateConstructionOrLobby)
		{
			if (rb)
			{
				rb.isKinematic = true;
				rb.useGravity = false;
			}
		}
		else if (rb)
		{
			if (isAlwaysDynamic)
			{
				rb.isKinematic = false;
				rb.useGravity = true;
			}
			else
			{
				rb.isKinematic = true;
				rb.useGravity = false;
			}
		}
		// Level voxels register in u.VoxelLevel.voxels at index id (header 0, so id is the local
		// index), growing the array to id + 1: id 5 with 3 slots resizes it to 6.
		if (GameStateManager.isStateDestructionOrLobby && createdByLevel)
		{
			if (id >= u.VoxelLevel.voxels.Length)
			{
				UGen.Resize(ref u.VoxelLevel.voxels, (int)(id + 1));
			}
			if (u.VoxelLevel.voxels[id] != this)
			{
				u.VoxelLevel.voxels[id] = this;
			}
		}
	}
	public void SetLastHitBy(int _lastHitBy)
	{
		lastHitBy = _lastHitBy;
	}

	/// <summary>
	/// Caches a body placed on the prefab and forces discrete collision detection on it.
	/// </summary>
	internal void PreAwake()
	{
		rb = GetComponent<Rigidbody>();
		if (rb && rb.collisionDetectionMode != CollisionDetectionMode.Discrete)
		{
			rb.collisionDetectionMode = CollisionDetectionMode.Discrete;
		}
	}

	protected virtual void Awake()
	{
		PreAwake();
	}

	protected virtual void Start()
	{
		currentDurability = durability;
	}

	public virtual void OnCollisionEnter(Collision collision)
	{
		if (isDying)
		{
			return;
		}
		var other = collision.gameObject;
		if (!GameStateManager.isStateDestruction)
		{
			return;
		}

		bool isBullet = false;
		float multiplier = 1f;

		// Only the local player's own collisions are handled here; another client's player falls
		// through to the normal damage path.
		if (other.IsLayerPlayer())
		{
			var player = other.GetComponent<PlayerCharacter>();
			if (player.IsLocalPlayer())
			{
				// Unless the super or jetpack case applies, touching the local player never
				// damages the block, because the method returns after this branch.
				bool doDefaultTakeDamage = true;
				if (player.hasSuperOrJetpackMass)
				{ // chuck blocks toward enemies if you are about to kill them / set them on fire
					SetLastHitBy(player.playerId);
					multiplier = 4f;
					doDefaultTakeDamage = false;
					isBullet = true;
				}
				else if(lastHitBy != PlayerOrAi.playerIdInvalid && lastHitBy != player.playerId && !Team.IsPhotonPlayerIdFriendlyFire(player.team, lastHitBy))
				{ // getting hit by enemy thrown blocks
					var theRb = GetEffectiveRigidBody();
					if (theRb)
					{
						var vel = theRb.velocity;
						// Speed above 6 units per second. A block the local player holds takes the
						// holder's id instead; otherwise the player takes 100 damage credited to
						// the thrower, except in the commons outpost.
						if (vel.sqrMagnitude > 36f)
						{
							if (NewtonVR.NVRPlayer.Instance.IsHolding(this.gameObject))
							{
								// swap lastHitBy to holder id
								lastHitBy = player.photonView.ownerId;
							}
							else if (!GameStateManager.IsCommonsOutpost)
							{
								player.TakeDamage(
									damage:100f,
									hitByPhotonPlayerId:lastHitBy,
									weapon: WeaponFamily.none,
									desaturate: true
								);
							}
						}
					}
				}
				if (doDefaultTakeDamage)
				{
					return;
				}
			}
		}

		if (!other.CompareTag("Coin"))
		{
			UGen.DoCollisionSoundIfAppropriate(collision, this._actionSound);
		}

		// Indestructible voxels stop here, except a sometimes-dynamic one with no body yet, which
		// goes on to the damage below; TakeDamage frees such a voxel before its indestructible
		// check.
		if (isIndestructable)
		{
			if (!isSometimesDynamic || UGen.IsNotNull(rb))
			{
				return;
			}
		}
		var bulletFamily = WeaponFamily.none;

		// Bullets credit their owner, deal their calculated damage at the first contact point when
		// damagePerShot is positive, and mark the hit as a bullet for collision damage.
		if (other.IsLayerBullet())
		{
			Bullet bullet = other.GetComponent<Bullet>();
			if (bullet)
			{
				bulletFamily = (WeaponFamily)bullet.weaponId;
				SetLastHitBy(bullet.GetOwnerId());
				isBullet = true;
				if (bullet.damagePerShot > 0)
				{
					TakeDamage(bullet.CalculateDamage(), (WeaponFamily)bullet.weaponId, collision.contacts[0].point);
				}
			}
		}

		// Targets and transparent voxels pass a divisor of 8, others 30; the multiplier is 4 for a
		// super-mass player hit, else 1, scaled by Damage.GetBfgMultiplier for lastHitBy.
		var divisor = (voxelType == VoxelType.target || voxelType == VoxelType.transparent) ? 8 : 30;
		UGen.ApplyCollisionDamage(this, collision, multiplier * Damage.GetBfgMultiplier(lastHitBy), divisor, isBullet, bulletFamily);
	}

	/// <summary>
	/// Outside rampage a hit on a non-gizmo voxel first tries to break it loose, before the
	/// indestructible check. Rampage doubles damage: durability 10 hit for 6 drops to -2 and calls
	/// Die.
	/// </summary>
	public virtual void TakeDamage(float damage, WeaponFamily weaponId, Vector3 position, bool syncDeath = false)
	{
		if (isDying)
		{
			return;
		}
		if (!ScoreManager.isRampage && !isInGizmo)
		{
			SetFree(true);
		}
		if (isIndestructable)
		{
			return;
		}
		if (ScoreManager.isRampage)
		{
			damage *= 2;
		}
		currentDurability -= damage;
		if (currentDurability <= 0)
		{
			Die(weaponId, syncDeath);
		}
	}

	public bool isTargetOrPopup => voxelType == VoxelType.target || voxelType == VoxelType.popup;


	/// <summary>
	/// Marks the voxel with the -1 sentinel, drops it from the dynamic count if its own body was
	/// simulated, and deactivates rather than destroys the object, so DoRespawnOnClient can
	/// reactivate it.
	/// </summary>
	internal void DoDestructionOnClientInternal(){
		currentDurability = destroyDurability;
		ClearStaticRenderBatches();
		if (IsDynamic())
		{
			dynamicVoxelCount--;
		}

		gameObject.SetActive(false);
	}

	public virtual void DoDestructionOnClient(WeaponFamily weaponId)
	{
		// Position is captured before deactivation; the explosion and a dissolve inheriting the
		// body's velocities only play when on screen and a particle prefab is set.
		Vector3 position = transform.position;
		var wasRbNull = rb == null;
		DoDestructionOnClientInternal();
		MasterAudio.PlaySound3DAtVector3AndForget(SoundManager.Id(_actionSound), position);
		if (CameraManager.IsInView(position) && particlePrefabOnDestroy)
		{
			u.MatExplosion.Add(particlePrefabOnDestroy, position, (quaternion)transform.rotation);
			if (rb)
			{
				DissolvingBlocks.DissolveBlock(this, 1.25f, rb.velocity, rb.angularVelocity);
			}
			else
			{
				DissolvingBlocks.DissolveBlock(this, 1.25f, default, default);
			}
		}

		// scores
		if (isTargetOrPopup)
		{
			// Each target or popup adds one point, and victory is rechecked in targets mode.
			ScoreManager.pointsScored++;
			ScoreManager.ScoreOrLivesChanged();

			if (ScoreManager.isTargets)
			{
				ScoreManager.CheckVictoryConditions();
			}
		}
		// Rampage credits whoever hit last, if that id still resolves to a player or AI.
		if (ScoreManager.isRampage && lastHitBy != PlayerOrAi.playerIdInvalid)
		{
			var poa = PlayerOrAi.GetFromPlayerId(lastHitBy);
			if (poa)
			{
				MiniGame.Rampage.BlockDestroyed(poa);
			}
		}

		// respawning voxels
		if (voxelType == VoxelType.respawning || voxelType == VoxelType.respawningFall || voxelType == VoxelType.cherryBlossom)
		{
			// Bushes reactivate at once with collider and renderer off, because a coroutine can
			// only start on an active object.
			GetComponent<Collider>().enabled = false;
			GetComponent<MeshRenderer>().enabled = false;
			transform.Find("RespawnFX").gameObject.SetActive(true);
			gameObject.SetActive(true);
			StartCoroutine(DoBushRespawnSequence());
		}
		else if (NetworkManager.isPreLobby || voxelType == VoxelType.balloonBlue || voxelType == VoxelType.floater || voxelType == VoxelType.balloonGreen || voxelType == VoxelType.balloonPurple || voxelType == VoxelType.spiderWeb || voxelType == VoxelType.heartBalloonBlack || voxelType == VoxelType.heartBalloonPurple || voxelType == VoxelType.heartBallooonRed || voxelType == VoxelType.heartBallooonWhite || voxelType == VoxelType.ammoPickup)
		{
			// Only level voxels are rescheduled, after 30 seconds or 60 in rampage; in pre-lobby
			// every non-bush type respawns this way.
			if (createdByLevel)
			{
				Invoke(nameof(DoRespawn), ScoreManager.isRampage ? 60 : 30);
			}
		}

		// coin drop
		if (voxelType != VoxelType.ammoPickup && voxelType != VoxelType.spiderWeb && !ScoreManager.isTutorialIntro && !ScoreManager.isRampage)
		{
			// Every voxel but ammo pickups and spider webs drops a coin, launched upward at 8 from
			// one unit above, outside the tutorial intro and rampage.
			Coin.Create(position + Vector3.up, new Vector3(0, 8, 0));
		}
	}

	internal void ClearStaticRenderBatches()
	{
		u.LodManager.ClearStaticRenderBatches(renderBatchId);
	}

	/// <summary>
	/// Regrows in steps: after 8 to 12 seconds mesh S1, ten seconds later S2, ten more and the full
	/// mesh, 28 to 32 seconds in all. Durability is restored before the collider is re-enabled, so
	/// the bush is not dying when hit again.
	/// </summary>
	IEnumerator DoBushRespawnSequence()
	{
		yield return new WaitForSeconds(UnityEngine.Random.Range(8f, 12f));
		transform.Find("MeshS1").gameObject.SetActive(true);
		MasterAudio.PlaySound3DAtVector3AndForget("hedgeRegrow", transform.position);
		yield return new WaitForSeconds(10);
		transform.Find("MeshS1").gameObject.SetActive(false);
		transform.Find("MeshS2").gameObject.SetActive(true);
		MasterAudio.PlaySound3DAtVector3AndForget("hedgeRegrow", transform.position);
		yield return new WaitForSeconds(10);
		transform.Find("MeshS2").gameObject.SetActive(false);
		GetComponent<MeshRenderer>().enabled = true;
		transform.Find("RespawnFX").gameObject.SetActive(false);
		currentDurability = durability;
		MasterAudio.PlaySound3DAtVector3AndForget("hedgeRegrow", transform.position);
		GetComponent<Collider>().enabled = true;
	}

	/// <summary>
	/// Called by the timer set in DoDestructionOnClient; skipped once the game has left the
	/// destruction state.
	/// </summary>
	public void DoRespawn()
	{
		if (!GameStateManager.isStateDestruction)
		{
			return;
		}
		DoRespawnOnClient();
	}

	public void DoRespawnOnClient()
	{
		if (!GameStateManager.isStateDestruction)
		{
			return;
		}
		currentDurability = durability;
		// Level voxels that are not always dynamic lose their body so they sit fixed again, then
		// return to the spawn stored under the low 32 bits of their id.
		if (createdByLevel)
		{
			if (!isAlwaysDynamic)
			{
				SetFixed(true);
			}
			// uses localpos incase it's on a gizmo
			ref var spawn = ref u.VoxelStruct.level[VoxelId.GetId(id)];
			transform.localPosition = spawn.position;
			transform.localRotation = spawn.rotation;
		}
		gameObject.SetActive(true);
	}

	[Conditional("Never")]
	public void CacheSpawnPosition()
	{
	}

	/// <summary>
	/// Durability 0 makes further hits be ignored; the destruction goes out as a command when
	/// wantSync is set, as an RPC otherwise, and demo gizmo voxels send nothing.
	/// </summary>
	public void Die(WeaponFamily weaponId, bool wantSync)
	{
		currentDurability = 0;
		if (!VoxelId.IsDemoGizmo(id))
		{
			if (wantSync)
			{
				ConstructionManager.instance.CmdDestroyVoxelOnClients(id, lastHitBy, weaponId);
			}
			else
			{
				ConstructionManager.instance.RpcDestroyVoxelOnClients(id, lastHitBy, (byte)weaponId);
			}
		}
	}

	/// <summary>
	/// The name then carries the id: "Block(Clone)" with id 42 becomes "Block_42".
	/// </summary>
	public void SetId(long _id)
	{
		id = _id;
		gameObject.name = gameObject.name.Replace("(Clone)", "_" + _id);
	}

	public void SetOwner(int _ugid)
	{
		creatorUgid = _ugid;
	}

	public virtual void OnPlaced()
	{
	}

	public void MakeRb()
	{
		rb = gameObject.AddComponent<Rigidbody>();
		if(rb == null)
		{
			// can happen when The VoxelData came from instantiation and the listener script hasn't been added,
			// and was moved to and update function called from  a level reset.
			rb = gameObject.GetComponent<Rigidbody>();
			if (rb == null)
			{
				return;
			}
		}

		// Caps depenetration speed at 32 and takes mass from the type's metadata.
		rb.maxDepenetrationVelocity = 32f;
		rb.mass = GetMeta().mass;
	}

	/// <summary>
	/// Removes the body at once rather than at frame end and clears the cache, so rb checks read
	/// false straight away.
	/// </summary>
	public void DestroyRb()
	{
		DestroyImmediate(rb);
		rb = null;
	}

	internal bool canMergePhysics => GetMeta().CanMergePhysics();

	public bool CanMerge()
	{
		return GetMeta().canMerge;
	}

	public void InvokeSetActive()
	{
		gameObject.SetActive(true);
	}

	/// <summary>
	/// Builds a fresh array of the eight furniture prop types on every read.
	/// </summary>
	public static VoxelType[] indoorDecorTypes => new VoxelType[]{
		VoxelType.brokenArmchairProp,
		VoxelType.brokenBookcaseProp,
		VoxelType.brokenCouchProp,
		VoxelType.woodChairProp1,
		VoxelType.woodChairProp2,
		VoxelType.woodCoffeeTableProp,
		VoxelType.woodRoundTableProp,
		VoxelType.woodNightstandProp,
	};

	/// <summary>
	/// Linear membership test against indoorDecorTypes.
	/// </summary>
	public static bool IsIndoorDecor(VoxelType _voxelType)
	{
		return new List<VoxelType>(indoorDecorTypes).Contains(_voxelType);
	}
}
