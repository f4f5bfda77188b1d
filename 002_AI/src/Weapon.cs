/*
 * Turns gadget stats into firing parameters, spawns networked projectiles through Photon and, for
 * the local player, drives the trajectory preview and the aim-assist lock marker. The gadget
 * record and mount settings are looked up lazily from gadgetItemData, and SetStats copies the
 * record's stats into the serialized fields that the firing code reads. Awake resolves the muzzle
 * and pitch transforms, and Start sets the starting ammo. Fire builds the shot from
 * GetProjectileInfo, then bends it by aim assist or random spread, spawns one or several
 * projectiles and may start a burst coroutine that calls Fire again. Update and
 * OnVelocityForceChanged only act once CreateTrajectoryRenderer has built a renderer, and they
 * share lastAimAssistTarget with ClearAimAssistTarget.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using Sirenix.OdinInspector;
using u;
using Unity.Mathematics;
using UnityEngine;

public class Weapon : MonoBehaviour
{
	protected const string tabGroupId = "1";
	protected const string newSettingsGroup = "New Weapon Settings";
	protected const string legacySettingsGroup = "Legacy Weapon Settings";

	/// <summary>
	/// Static, so these flags are shared by every Weapon instance.
	/// </summary>
	public static bool bottomlessClip = false;
	public static bool infiniteAmmo = false;
	
	#region optional new weapon definition
	[TabGroup(tabGroupId, newSettingsGroup), SerializeField]
	public GadgetItemData gadgetItemData;

	internal bool isRayWeapon
	{
		get { return WeaponFamilyHelpers.IsRayWeapon(weaponId.id); }
	}

	public void UpdateGadgetItemData(GadgetItemData newData)
	{
		// weaponId is derived from the new data by its explicit conversion, and the virtual
		// UpdateStats hook then runs with both fields already updated.
		gadgetItemData = newData;
		weaponId = (WeaponId) gadgetItemData;
		UpdateStats();
	}

	private const string aimLockTransform = "AutoAimLock";
	/// <summary>
	/// The target whose AutoAimLock child is currently switched on; ClearAimAssistTarget hides that
	/// child and resets this to null.
	/// </summary>
	internal PlayerOrAi lastAimAssistTarget;

	internal PlayerOrAi owner;

	internal PlayerCharacter ownerPc
	{
		// Null when the owner is an AI or any other non-PlayerCharacter.
		get { return owner as PlayerCharacter; }
	}
	#endregion

	#region gadget record
	private GadgetRecord gadgetRecord;

	public GadgetRecord GadgetRecord => GetGadgetRecord();

	/// <summary>
	/// A null result is not cached, so a missing gadgetItemData or a failed lookup is retried on
	/// every call.
	/// </summary>
	private GadgetRecord GetGadgetRecord()
	{
		if (gadgetRecord == null)
		{
			if (gadgetItemData == null)
			{
				return null;
			}

			gadgetRecord = InventoryManager.GetGadgetRecordByFriendlyId(gadgetItemData.FriendlyId);
		}

		return gadgetRecord;
	}

	/// <summary>
	/// Null when no record can be found, which callers use to take the legacy path.
	/// </summary>
	public GadgetStats GetGadgetStats()
	{
		var record = GetGadgetRecord();
		return record != null ? record.stats : null;
	}
	#endregion
	
	#region gadget mount settings

	private GadgetMountSettings gadgetMountSettings;


	public GadgetMountSettings GadgetMountSettings => GetGadgetMountSettings();

	private GadgetMountSettings GetGadgetMountSettings()
	{
		// The null-conditional chain gives null if the record or its presets are missing, and the
		// lookup is then retried on the next call.
		if (gadgetMountSettings == null)
		{
			gadgetMountSettings = GadgetRecord?.WeaponFamilyPresets?.GadgetMountSettings;
		}

		return gadgetMountSettings;
	}

	public GadgetRecord.GadgetRecordPrefabs GadgetPrefabs => GadgetRecord?.Prefabs;

	private Bullet bullet;
	public virtual Bullet Bullet => bullet;

	#endregion
	
	public virtual void UpdateStats()
	{
	}

	public bool HasGadgetItemData => gadgetItemData != null;
	
	#region optional cameraShake
	[TabGroup(tabGroupId, newSettingsGroup), SerializeField]
	protected CameraShakeData _cameraShake;
	#endregion
	
	[TabGroup(tabGroupId, newSettingsGroup), SerializeField]
	public WeaponId weaponId;
  
	
	/// <summary>
	/// True for every family except the four listed here.
	/// </summary>
	public static bool IsHandHeld(WeaponFamily weaponId)
	{
		return weaponId != WeaponFamily.gatlingGun && weaponId != WeaponFamily.turret2 && weaponId != WeaponFamily.boomerang &&
		       weaponId != WeaponFamily.none;
	}

	public static bool WantsTrajectoryLineRenderer(WeaponFamily id)
	{
		return id == WeaponFamily.catapult || id == WeaponFamily.bazooka ||
		       id == WeaponFamily.artillery2 ||
		       id == WeaponFamily.potatoGun || id == WeaponFamily.stunGun ||
		       id == WeaponFamily.bubbleGun || id == WeaponFamily.baitGun;
	}

	public bool wantsTrajectoryLineRender => WantsTrajectoryLineRenderer(weaponId.id);

	#region deprecated
	[TabGroup(tabGroupId, legacySettingsGroup), SerializeField]
	public int shotsPerClip = 100;

	/// <summary>
	/// Backing store for shotsLeft; writing it directly skips the ammo sync in the setter.
	/// </summary>
	internal short _shotsLeft;
	public short shotsLeft
	{
		get { return _shotsLeft; }
		// Each write is pushed into the owning player's ammo store, so Start can restore the count
		// later; AI owners have no PlayerCharacter and skip it.
		set
		{
			_shotsLeft = value;
			ownerPc?.SetAmmoCount(weaponId, _shotsLeft);
		}
	}

	/// <summary>
	/// Maps a pickup voxel type to its weapon family; any type not listed gives none.
	/// </summary>
	public static WeaponFamily GetId(VoxelType t)
	{
		switch (t)
		{
			case VoxelType.bazooka: return WeaponFamily.bazooka;
			case VoxelType.grenade: return WeaponFamily.grenade;
			case VoxelType.catapult: return WeaponFamily.catapult;
			case VoxelType.jetpack: return WeaponFamily.jetpack;
			case VoxelType.artillery2: return WeaponFamily.artillery2;
			case VoxelType.grapplingHook: return WeaponFamily.grapplingHook;
			case VoxelType.potatoGun: return WeaponFamily.potatoGun;
			case VoxelType.stunGun: return WeaponFamily.stunGun;
			case VoxelType.bubbleGun: return WeaponFamily.bubbleGun;
			case VoxelType.romanCandle: return WeaponFamily.romanCandle;
			case VoxelType.baitGun: return WeaponFamily.baitGun;
			case VoxelType.blockGun: return WeaponFamily.blockGun;
			case VoxelType.buffGun: return WeaponFamily.buffGun;
			case VoxelType.baddieGun: return WeaponFamily.baddieGun;
			default: return WeaponFamily.none;
		}
	}
	
	[TabGroup(tabGroupId, newSettingsGroup), SerializeField]
	protected GameObject bulletPrefab;
	
	[SerializeField, TabGroup(tabGroupId, legacySettingsGroup)]
	public GameObject muzzleFlashPrefab;

	[SerializeField, TabGroup(tabGroupId, legacySettingsGroup)] 
	public GameObject muzzleFlashVRPrefab;

	[TabGroup(tabGroupId, newSettingsGroup), SerializeField]
	public Transform pitchTransform;

	[TabGroup(tabGroupId, newSettingsGroup), SerializeField]
	public Transform bulletTransform;

	[TabGroup(tabGroupId, newSettingsGroup), SerializeField]
	public float fireDelay;
	
	[TabGroup(tabGroupId, newSettingsGroup), SerializeField]
	public bool isFireOnHold;

	[TabGroup(tabGroupId, newSettingsGroup), SerializeField]
	public bool shotsInheritVelocity = false;

	[TabGroup(tabGroupId, legacySettingsGroup), SerializeField]
	public bool hidePlayer;

	[TabGroup(tabGroupId, legacySettingsGroup), SerializeField]
	protected GameObject trajectoryMarkerPrefab;

	[TabGroup(tabGroupId, legacySettingsGroup), SerializeField]
	protected GameObject trajectoryMarkerEndPrefab;

	[TabGroup(tabGroupId, legacySettingsGroup), SerializeField]
	protected GameObject trajectoryMarkerEndPrefabSmall;

	protected TrajectoryRenderer trajectoryRenderer;

	[TabGroup(tabGroupId, legacySettingsGroup), SerializeField]
	public float fireForce;

	/// <summary>
	/// Fraction added to 1 when scaling fireForce in GetProjectileInfo, so 0.2 gives 1.2 times the
	/// speed; set by OnVelocityForceChanged.
	/// </summary>
	protected float _fireForceModifier;
	#endregion //deprecated

	#region ownerships
	public bool ownerHasAuthority => owner.hasAuthority;

	public bool isOwnerPlayerCharacter => owner is PlayerCharacter;

	public bool isOwnerAi => !isOwnerPlayerCharacter;
	#endregion

	public GameObject TrajectoryMarkerPrefab => trajectoryMarkerPrefab;

	public GameObject TrajectoryMarkerEndPrefab => trajectoryMarkerEndPrefab;
	
	/// <summary>
	/// Read by Fire: above 0 steers the shot toward a target, below 0 adds random spread, and 0
	/// leaves the shot as aimed.
	/// </summary>
	public sbyte aimAssist = 1;
	private const float targetCosThresh = 0.75f;
	protected const float targetCosThreshZapGun = 0.75f;
	private const float zBiasDefault = 1f;
	protected const float zBiasZapGun = 2f;

	/// <summary>
	/// Degrees added to the pitch of gravity-affected weapons in SetPitch.
	/// </summary>
	private const float weaponGravityPitchOffset = -5f;

	[TabGroup(tabGroupId, legacySettingsGroup)]
	public float shotRadius = 0.5f;

	private int projectileCount = 1;
	internal bool isFirstWeaponInGizmo = true;
	public bool isGattlingGun
	{
		get { return weaponId.id == WeaponFamily.gatlingGun; }
	}
	#region trajectory settings
	[TabGroup(tabGroupId, legacySettingsGroup), SerializeField]
	protected int numberOfTrajectoryMarkers = 10;

	[TabGroup(tabGroupId, legacySettingsGroup), SerializeField]
	protected float trajectoryTimeBetweenMarkers = 0.1f;
	#endregion

	#region timing
	[TabGroup(tabGroupId, newSettingsGroup), SerializeField]
	public float timeBetweenFire = 0.5f;
	#endregion

	#region interfaces

    public virtual bool IsInCooldown()
    {
	    return false;
    }

    protected virtual void UpdateShotsLeft(bool isBuff){}

    /// <summary>
    /// Fills in any unassigned transforms: the muzzle falls back to a ProjectileStart descendant
    /// found breadth-first, then to this transform.
    /// </summary>
    protected virtual void Awake()
    {
	    if (!bulletTransform)
	    {
		    bulletTransform = transform.FindBreadthFirst("ProjectileStart");
		    if (!bulletTransform)
		    {
			    bulletTransform = transform;
		    }
	    }

	    if (!pitchTransform)
	    {
		    pitchTransform = transform;
		    if (bulletTransform)
		    {
			    // A muzzle nested deeper than a direct child is pitched through its parent;
			    // otherwise the muzzle itself, which may be this transform, is pitched.
			    if (bulletTransform != transform && bulletTransform.parent != transform)
			    {
				    pitchTransform = bulletTransform.parent;
			    }
			    else
			    {
				    pitchTransform = bulletTransform;
			    }
		    }
	    }
    }

	public void SetStats(GadgetStats config)
	{
		// Copies the record's stats into the fields that firing and the trajectory preview read,
		// so it must run before those are used.
		aimAssist = config.aimAssist ? (sbyte) 1 : (sbyte) 0;

		if (weaponId == WeaponFamily.catapult)
		{
			trajectoryMarkerEndPrefab = GadgetPrefabs?.TrajectoryMarkerEndPrefab;
		}

		if (isRayWeapon)
		{
			// The cast throws if a ray-family weapon is not a ZapGun; shotDuration is written into
			// the caller's config object, so it reads 1 afterwards.
			var rayGun = (ZapGun) this;
			config.shotDuration = 1f;
			rayGun.chainRange = config.area;
			rayGun.damage = config.damage;
			rayGun.effectDuration = config.effectDuration;
			rayGun.chainDamageGain = config.chainDamageGain;
			rayGun.fireDamage = config.fireDamage;
			rayGun.hpHeal = config.hpSteal;
		}

		if (config.shotDuration > 0 && config.shotSpeed > 0)
		{
			// Range is capped at 48 and gets one marker per 4 units, spaced in time to span it:
			// duration 2 and speed 20 give range 40, 10 markers and 40 / (10 * 20) = 0.2 seconds
			// apart.
			var range = math.min(48f,
				config.shotDuration * config.shotSpeed);
			numberOfTrajectoryMarkers = FloatN.RoundToInt(range * 0.25f);
			trajectoryTimeBetweenMarkers =
				(range) / (numberOfTrajectoryMarkers * config.shotSpeed);
		}

		projectileCount = config.projectileCount;

		// A clip size of 999 or more set on the prefab is not replaced by the stat.
		if (shotsPerClip < 999 && config.shotCount > 0)
			shotsPerClip = config.shotCount;

		fireForce = config.shotSpeed;
		timeBetweenFire = config.reloadTime;
	}

	private bool WantsGravity()
	{
		// Gadget data decides when present; the switch below covers legacy weapons only.
		if (gadgetItemData != null)
		{
			return gadgetItemData.UsesGravity;
		}

		switch (weaponId.id)
		{
			case WeaponFamily.bazooka:
			case WeaponFamily.stunGun:
			case WeaponFamily.romanCandle:
			case WeaponFamily.gatlingGun:
			case WeaponFamily.boomerang:
				return false;
			default:
				return true;
		}
	}

	internal void CreateTrajectoryRenderer()
	{
		// Gadget weapons take their marker prefabs from the record and draw no line; legacy
		// weapons use the serialized prefabs and draw a line only when the shot uses gravity.
		if (GadgetRecord != null)
		{
			trajectoryRenderer = new TrajectoryRenderer(
				trajectoryMarkerPrefab: GadgetPrefabs?.TrajectoryMarkerPrefab,
				trajectoryMarkerEndHitPrefab: GadgetPrefabs?.TrajectoryMarkerEndEnemyPrefab,
				trajectoryMarkerEndMissPrefab: GadgetPrefabs?.TrajectoryMarkerEndPrefab,
				wantLineRenderer: false, 
				_wantsGravity: WantsGravity(),
				showPlaceEnd: false
			);
			return;
		}
		
		trajectoryRenderer = new TrajectoryRenderer(
				trajectoryMarkerPrefab: trajectoryMarkerPrefab,
				trajectoryMarkerEndHitPrefab: trajectoryMarkerEndPrefab,
				trajectoryMarkerEndMissPrefab: trajectoryMarkerEndPrefab,
				wantLineRenderer: WantsGravity(),
				_wantsGravity: WantsGravity(),
				showPlaceEnd: false
			);
	}
    
    protected virtual void Start()
    {
        // The baddie gun takes its clip size and reload time from Config instead of its stats.
        if (weaponId == WeaponFamily.baddieGun)
        {
	        shotsPerClip = Config.baddieGunNumShots;
	        timeBetweenFire = Config.baddieGunReloadTime;
        }

		if (PlayerHelpers.IsLocalPlayer(owner))
		{
			var localPlayerAmmo = PlayerCharacter.localInstance.GetAmmoCount(weaponId);
			
			// A negative stored count means nothing was saved for this weapon, so it gets a full
			// reload.
			if (localPlayerAmmo >= 0)
			{
				shotsLeft = (short) localPlayerAmmo;
				UpdateShotsLeft(false);
			}
			else
			{
				Reload(false);
			}
		}
		else
		{
			Reload(false);
		}
	}

	public void Reload(bool isBuff = false)
	{
		// Ammo never goes down here and is at least 1: shotsPerClip 10 with ammoPlus5 at 2 and
		// ammoMinus5 at 0 gives 20, and 25 shots left stay 25; extraAmmo raises the target to
		// 1000.
		shotsLeft = (short) math.max(math.max(1, (int) _shotsLeft),
			Config.extraAmmo
				? 1000
				: shotsPerClip + 5 * SettingBlockStatic.Get(SettingBlock.Setting.ammoPlus5) -
				  5 * SettingBlockStatic.Get(SettingBlock.Setting.ammoMinus5)
		);

		UpdateShotsLeft(isBuff);
	}

	public void AddAmmo(int shots)
	{
		// Goes through the property, so the new count is also synced to the owner's ammo store.
		shotsLeft += (short) shots;
		UpdateShotsLeft(true);
	}

	public virtual void Update()
	{
		if (trajectoryRenderer != null)
		{
			TrajectoryRenderer.State newState;
			// The preview is hidden for remote or AI owners, for all but the first weapon in a
			// gizmo, in build mode and while a menu is open; while reloading only the target is
			// drawn.
			if (!PlayerHelpers.IsLocalPlayer(owner) || !isFirstWeaponInGizmo || ConstructionManager.inBuildMode || 
			    SingleMonoBehaviour<GameStateManager>.instance.menuOn)
			{
				newState = TrajectoryRenderer.State.off;
			}
			else
			{
				newState = ((PlayerCharacter)owner).IsReloading() ? 
					TrajectoryRenderer.State.drawTarget: 
					TrajectoryRenderer.State.drawTrajectoryAndTarget;
			}
			
			// Only a change of state is applied, so a hidden preview also hides the lock marker
			// once instead of on every frame.
			if (newState != trajectoryRenderer.state)
			{
				trajectoryRenderer.SetState(newState);
				
				if (newState == TrajectoryRenderer.State.off)
				{
					ClearAimAssistTarget();
				} 
			}
		}
	}
	
	

	public virtual void FireStart()
	{
	}

	internal (Vector3 bulletPosition, Vector3 velocity, float fireForce, Vector3 forward) GetProjectileInfo()
	{
		var bulletPosition = bulletTransform.position;

		var forward = u.Quat.Z(bulletTransform.rotation);
		
		// remove vertical component
		if (PlayerHelpers.IsLocalPlayer(owner))
		{
			var pc = (PlayerCharacter) owner;
			var dotUp = Vector3.Dot(forward, pc.groundNormal);
			// When aiming slightly downward (dotUp between -0.825 and 0) at an upward-facing cube
			// surface within 24 units and no more than 1 unit below the player, the part of
			// forward along the ground normal is removed so the shot runs along the ground.
			if (dotUp < 0 && dotUp > -0.825f
			              && Physics.Raycast(bulletPosition, forward, out var hit, 24, Layer.dynamicCubeMask | Layer.kinematicCubeMask)
			              && UGen.Dot(hit.normal, pc.groundNormal) > 0.5f
			              && Vector3.Dot(hit.point - pc.tr.position, pc.groundNormal) >= -1)
			{
				forward -= dotUp * (Vector3) pc.groundNormal;
			}
		}

		var fireForce = this.fireForce * (1 + _fireForceModifier);
		var velocity = forward * fireForce;
		// Adds the owner's rigidbody velocity to the shot's own.
		if (shotsInheritVelocity)
			velocity += owner.rb.velocity;

		return (bulletPosition, velocity, fireForce, forward);
	}

	internal float GetRange()
	{
		// Distance is speed times flight time; a ZapGun keeps fireForce alone, and
		// _fireForceModifier is not included.
		var range = fireForce;
		if (this is ZapGun) return range; //zapgun is canceled out.
		var gadgetStat = GetGadgetStats();
		if (gadgetStat != null)
		{
				range *= gadgetStat.shotDuration;
		}

		return range;		
	}

	private float GetAimAssistThresh()
	{
		return 0.875f;
	}
	
	protected (PlayerOrAi target, Vector3 velocity) GetAimAssistTarget(Vector3 myC, Vector3 velocity, float speed)
		{
			PlayerOrAi target = null;
			var _owner = owner;
			
			var wantsGravity = WantsGravity();
			
			// The gadgetRecord field is read, not the property, so the 16-second fallback also
			// applies while the record has not yet been looked up.
			var range = isRayWeapon ? speed : speed * (gadgetRecord != null ? gadgetRecord.stats.shotDuration : 16);
			var zBias = isRayWeapon ? zBiasZapGun : zBiasDefault;
			var thresh = GetAimAssistThresh();
			var forward = velocity.normalized;
			var targetT = Targeting.FindBestTarget(myC, forward, zBias, 0.5f, range, thresh, _owner.team, _owner);
			if (targetT)
			{
				var dir = targetT.GetTargetPosition() - myC;
				var mag = dir.magnitude;
				Vector3 aimVelocity;
				if (isRayWeapon)
				{
					aimVelocity = dir;
				}
				else
				{
					// Leads a moving target: flight time is distance over speed, the target's
					// vertical speed is quartered, and the aim point is worked out twice, the
					// second time with the time to the first estimate.
					var time = mag / speed;
					var targetVelocity = targetT.rb.velocity;
					targetVelocity.y *= 0.25f;

					var offsetTarget = dir + time * targetVelocity;
					time = offsetTarget.magnitude / speed;
					var deadlyTarget = dir + time * targetVelocity;

					mag = deadlyTarget.magnitude;

					var p = deadlyTarget + forward * zBias;
					var d = Vector3.Dot(p, forward);
					var mg = p.magnitude;

					// The lead point, pushed forward by zBias, must be within about acos(0.875 *
					// 0.875), near 40 degrees, of the aim; otherwise the original velocity is
					// kept.
					if (d < mg * thresh * 0.875f)
					{
						aimVelocity = velocity;
					}
					else
					{
						aimVelocity = deadlyTarget / time;
						if (wantsGravity)
						{
							// Raises the launch to offset the fall under gravity: a flight of 1
							// second with gravity -9.81 adds 4.905 upward.
							aimVelocity.y -= time * 0.5f * Physics.gravity.y;
						}
					}
				}



				// The target is accepted when it is 2 units or less away or when terrain and
				// kinematic cubes do not block the line; otherwise the caller gets null and its
				// own velocity back.
				if (!(mag > 2) || !Physics.Raycast(myC, aimVelocity, mag, Layer.terrainMask | Layer.kinematicCubeMask, QueryTriggerInteraction.Ignore))
				{
					target = targetT;
					velocity = aimVelocity;
				}
			}
			
			return (target, velocity);
		}
	
	private void ClearAimAssistTarget()
	{
		if (lastAimAssistTarget)
		{
			lastAimAssistTarget.tr.Find(aimLockTransform)?.gameObject.SetActive(false);
		}
		lastAimAssistTarget = null;
	}
	
    public virtual Bullet Fire(GameObject ignoreCollisions, bool hasBfg, List<int> otherBullets, 
	    bool isReentry = false)
    {
	    // Camera shake and vibration only for the local player.
	    if (PlayerHelpers.IsLocalPlayer(owner))
	    {
		    SingleMonoBehaviour<CameraManager>.instance.AddShake(_cameraShake, 1f);
		    Vibration.Vibrate(32);
	    }

	    var _owner = owner;

	    var projectileInfo = GetProjectileInfo();
	    var bulletPosition = projectileInfo.bulletPosition;
	    var velocity = projectileInfo.velocity;
	    var fireForce = projectileInfo.fireForce;
	    var forward = projectileInfo.forward;

	    var isAi = isOwnerAi;

	    var gadgetStat = GetGadgetStats();

	    // aim assist
	    if (aimAssist > 0)
	    {
		    velocity = GetAimAssistTarget(bulletPosition, velocity, fireForce).velocity;
	    }
	    else if (aimAssist < 0)
	    {
		    // Cross(up, velocity) is horizontal, at right angles to the shot and as long as its
		    // horizontal speed; the shot is turned sideways by up to 0.4 of that and lifted by up
		    // to half its speed.
		    var right = Vector3.Cross(Vector3.up, velocity);
		    velocity += FloatN.Bezier(UnityEngine.Random.value, -0.4f, -0.4f, 0.4f, 0.4f) * right;
		    velocity.y += velocity.magnitude * UnityEngine.Random.value * 0.5f;
	    }

	    // create the bullet projectile
	    var projectileId = 
		    bulletPrefab.name;
	    Bullet projectile = null;
	    var bonusDamagePerShot = 0f;
	    // With several projectiles or bursts, each projectile gets the damage per shot read from
	    // the pooled prefab.
	    if (gadgetStat != null && gadgetStat.projectileCount * gadgetStat.burstCount > 1)
	    {
		    bonusDamagePerShot = u.PhotonPool.FindPrefab(
				    projectileId)
			    .GetComponent<Bullet>().damagePerShot;
	    }
	    // AI owners always take this single-projectile path.
	    if (gadgetStat == null || gadgetStat.projectileCount <= 1 || (isAi))
	    {
		    projectile = PhotonNetwork.Instantiate(
				    projectileId,
				    bulletPosition,
				    Quaternion.LookRotation(forward),
				    0,
				    new object[] {_owner.playerId, velocity, otherBullets.Count == 0 ? null : otherBullets.ToArray()}
			    )
			    .GetComponent<Bullet>();

	    	otherBullets.Add(projectile.photonView.ViewID);

		    if (bonusDamagePerShot != 0)
		    {
			    // An AI fires one projectile and no bursts, so its damage is multiplied to match:
			    // 4 projectiles in 3 bursts give 12 times the base damage.
			    if (isAi)
			    	projectile.damagePerShot = bonusDamagePerShot * gadgetStat.projectileCount * gadgetStat.burstCount;
				else
					projectile.damagePerShot = bonusDamagePerShot;
		    }
	    }
	    else if (gadgetStat != null)
	    {
		    var bulletRotation = Quaternion.LookRotation(forward);
		    var right = u.Quat.X(bulletRotation);
		    var up = u.Quat.Y(bulletRotation);

		    // Spread is scaled by shot speed: fireForce 20 with gap 0, which counts as 0.5, gives
		    // 1.25.
		    float projectileSpacing = 0.125f * fireForce * (gadgetStat.projectileGap == 0 ? 0.5f : gadgetStat.projectileGap);
		    for (int i = 0; i < gadgetStat.projectileCount; i++)
		    {
			    // The first projectile flies straight; the others get a random offset in a disc,
			    // and the max(0, ...) turns only upward, never downward, so they fan out.
			    var relOffset = i == 0 ? 
				    Vector2.zero : 
				    UnityEngine.Random.insideUnitCircle * projectileSpacing;
			    var offset = velocity + relOffset.x * right + math.max(0, relOffset.y) * up;
			    projectile = PhotonNetwork.Instantiate(
					    projectileId,
					    position: bulletPosition,
					    rotation: bulletRotation,
					    0,
					    new object[] { _owner.playerId, offset, otherBullets.Count == 0 ? null : otherBullets.ToArray()}
				    )
				    .GetComponent<Bullet>();
			    if (bonusDamagePerShot != 0) projectile.damagePerShot = bonusDamagePerShot;
				otherBullets.Add(projectile.photonView.ViewID);
		    }
	    }

	    UpdateShotsLeft(false);
	    
	    // Bursts start only from the first call, never for AI owners, so calls from DoBurst do not
	    // start bursts of their own.
	    if (gadgetStat != null && !isReentry && !isAi && gadgetStat.burstCount > 1)
	    {
		    StartCoroutine(DoBurst(gadgetStat.burstCount, gadgetStat.burstGap, otherBullets));
	    }

	    return projectile;
    }

    /// <summary>
    /// Fires the remaining burstCount - 1 volleys, gap seconds apart, all sharing one list of view
    /// ids.
    /// </summary>
    private IEnumerator DoBurst(int burstCount, float gap, List<int> bullets)
    {
	    int currentBurst = 1;
	    while (currentBurst < burstCount)
	    {
		    yield return new WaitForSeconds(gap);
		    Fire(owner.gameObject, owner.hasBfg, bullets, true);
		    currentBurst++;
	    }
    }
    
    /// <summary>
    /// Stores the speed modifier and then refreshes the preview and the lock marker from the new
    /// projectile info.
    /// </summary>
    public virtual void OnVelocityForceChanged(float force)
    {
	    _fireForceModifier = force;
		if (trajectoryRenderer == null) return;
		
	    if (!trajectoryRenderer.isOff)
	    {
		    var projectileInfo = GetProjectileInfo();
		    var bulletPosition = projectileInfo.bulletPosition;
		    var velocity = projectileInfo.velocity;
		    var fireForce = projectileInfo.fireForce;

		    if (trajectoryRenderer.isTrajectoryOn)
		    {
			    // When the owner rides a gizmo, the gizmo's rigidbody is handed to the renderer
			    // with the trajectory points.
			    Rigidbody polledBackRigidbody = null;
			    if (owner && owner.isInGizmo)
			    {
				    polledBackRigidbody = owner.GetGizmo().rb;
			    }
			    trajectoryRenderer.SetTrajectoryPoints(bulletPosition, velocity, shotRadius,
														trajectoryTimeBetweenMarkers, numberOfTrajectoryMarkers, 
														polledBackRigidbody);
		    }
		    
		    if (aimAssist > 0)
		    {
			    var target = GetAimAssistTarget(bulletPosition, velocity, fireForce).target;

			    // The marker is only switched when the target changes, so the old target's marker
			    // is hidden first.
			    if (target != lastAimAssistTarget)
			    {
				    ClearAimAssistTarget();

				    if (target)
				    {
					    var lt = target.tr.Find(aimLockTransform);
					    if ((bool) lt)
					    {
							lt.gameObject.SetActive(true);
							// The marker grows with the square root of distance from the camera:
							// 48 units gives a scale of 1.5 on all axes.
							lt.localScale = math.sqrt(lt.position.Distance(CameraManager.cameraC) * 0.046875f)._xxx();
					    }

					    lastAimAssistTarget = target;
				    }
			    }
		    }
	    }
    }

    private void OnDestroy()
    {
	    // Hides any lock marker left on a target and removes the preview markers along with the
	    // weapon.
	    ClearAimAssistTarget();
	    if (trajectoryRenderer != null)
	    {
		    trajectoryRenderer.Destroy();
		    trajectoryRenderer = null;
	    }
    }

    #endregion //interfaces

    public void SetPitch(float weaponPitch)
	{
		if (pitchTransform)
		{
			// The gatling gun stays fixed at -36 degrees; gravity weapons get
			// weaponGravityPitchOffset added to the pitch they are given.
			pitchTransform.localRotation = u.Quat.XRotationD(
				weaponId == WeaponFamily.gatlingGun ? 
					-36f : 
					(WantsGravity() ? weaponPitch + weaponGravityPitchOffset : weaponPitch));
		}
	}

	public virtual void TriggerChange(bool newTriggerPressed){}

	public virtual Transform GetActiveBulletTransform()
	{
		return bulletTransform;
	}
}
