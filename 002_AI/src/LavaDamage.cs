/*
 * Lava trigger that sets entering players, bots and gizmos on fire through RPCs and damages
 * destructible voxels directly every frame. Enters and exits are counted per GameObject, so an
 * object with several colliders is handled only on its first enter and its last exit. A voxel
 * stays on the burn list after leaving until its timeToExtinguish countdown runs out or it starts
 * dying, and then its fire effect is removed. The component disables itself when its entity count
 * reaches zero and re-enables on the next entry.
 */
using System.Collections.Generic;
using UnityEngine;
using u;

public class LavaDamage : MonoBehaviour
{
	private enum EntityType
	{
		LegacyBot,
		Bot,
		Gizmo,
		PlayerCharacter,
		Voxel,
		Unsupported
	}

	private struct EntityInfo
	{
		public EntityType entityType;
		public object target;
	}

	public float damagePerSecond = 20f;
	public float timeToExtinguish = 3f;
	/// <summary>
	/// Voxels damaged in Update, with no duplicates.
	/// </summary>
	private readonly List<VoxelData> collidingVoxels = new List<VoxelData>();
	/// <summary>
	/// Number of an object's colliders currently inside the trigger.
	/// </summary>
	private readonly Dictionary<GameObject, int> collisionCounts = new Dictionary<GameObject, int>();
	/// <summary>
	/// Seconds left before a voxel that has left the lava is extinguished.
	/// </summary>
	private readonly Dictionary<GameObject, float> timeTillExtinguish = new Dictionary<GameObject, float>();
	private float cooldownTimer;

	/// <summary>
	/// Incremented on each first enter of any type, Unsupported included. Non-voxels decrement it
	/// on their last exit, and voxels decrement it when Update drops them.
	/// </summary>
	private int totalCollidingEntities;

	private void Awake()
	{
		// Starts disabled so Update does not run until something enters.
		enabled = false;
	}

	private void OnTriggerEnter( Collider other )
	{
		int count = UpdateCount( other.gameObject, 1 );
		// An object with two colliders reaches counts 1 and then 2; only the first reaches the
		// switch.
		if ( count != 1 )
		{
			return;
		}

		EntityInfo entityInfo = GetEntityTypeAndTarget( other.gameObject );
		switch ( entityInfo.entityType )
		{
			case EntityType.PlayerCharacter:
				PlayerCharacter pc = entityInfo.target as PlayerCharacter;
				if ( pc != null && pc.hasAuthority )
				{
					// Only the instance with authority sends the RPC, and it sends it to all
					// clients.
					pc.photonView.RPC( nameof( pc.SetOnFire ), Photon.Pun.RpcTarget.All, false, -3, damagePerSecond, -1f, WeaponFamily.none );
				}

				break;
			case EntityType.Gizmo:
				u.Gizmo gizmo = entityInfo.target as u.Gizmo;
				if ( gizmo != null && gizmo.hasAuthority )
				{
					gizmo.photonView.RPC( nameof( gizmo.SetOnFire ), Photon.Pun.RpcTarget.All, false, -3, damagePerSecond, -1f, WeaponFamily.none );
				}

				break;
			case EntityType.LegacyBot:
				AiWander ai = entityInfo.target as AiWander;
				if ( ai != null && ai.hasAuthority )
				{
					// The legacy bot RPC takes no weapon family argument.
					ai.photonView.RPC(
						nameof( ai.SetOnFire ),
						Photon.Pun.RpcTarget.All,
						false,
						-3,
						damagePerSecond,
						-1f );
				}

				break;
			case EntityType.Bot:
				AI.AgentController aiAgent = entityInfo.target as AI.AgentController;
				if ( aiAgent != null && aiAgent.hasAuthority )
				{
					aiAgent.photonView.RPC( nameof( aiAgent.SetOnFire ), Photon.Pun.RpcTarget.All, false, -3, damagePerSecond, -1f );
				}

				break;
			case EntityType.Voxel:
				// A voxel re-entering cancels its pending extinguish countdown. The effect starts
				// only when the voxel is newly tracked, so re-entry does not add a second one.
				timeTillExtinguish.Remove( other.gameObject );
				if ( TrackEntity( entityInfo ) )
				{
					StartFireFX( other.gameObject );
				}

				break;
		}

		totalCollidingEntities++;

		if ( !enabled )
		{
			enabled = true;
		}
	}

	private void OnTriggerExit( Collider other )
	{
		int count = UpdateCount( other.gameObject, -1 );
		// Only the last collider of an object to leave gets past this check.
		if ( count != 0 )
		{
			return;
		}

		EntityInfo entityInfo = GetEntityTypeAndTarget( other.gameObject );
		switch ( entityInfo.entityType )
		{
			case EntityType.PlayerCharacter:
				PlayerCharacter pc = entityInfo.target as PlayerCharacter;
				if ( pc != null && pc.hasAuthority )
				{
					pc.photonView.RPC( nameof( pc.SetNotOnFire ), Photon.Pun.RpcTarget.All, false, timeToExtinguish );
				}

				break;
			case EntityType.LegacyBot:
				AiWander ai = entityInfo.target as AiWander;
				if ( ai != null && ai.hasAuthority )
				{
					ai.photonView.RPC( nameof( ai.SetNotOnFire ), Photon.Pun.RpcTarget.All, false, timeToExtinguish );
				}

				break;
			case EntityType.Bot:
				AI.AgentController aiAgent = entityInfo.target as AI.AgentController;
				if ( aiAgent != null && aiAgent.hasAuthority )
				{
					aiAgent.photonView.RPC( nameof( aiAgent.SetNotOnFire ), Photon.Pun.RpcTarget.All, false, timeToExtinguish );
				}

				break;
			case EntityType.Gizmo:
				u.Gizmo gizmo = entityInfo.target as u.Gizmo;
				if ( gizmo != null && gizmo.hasAuthority )
				{
					gizmo.photonView.RPC( nameof( gizmo.SetNotOnFire ), Photon.Pun.RpcTarget.All, false, timeToExtinguish );
				}

				break;
			case EntityType.Voxel:
				//This does not call ExtinguishVoxel so that voxel fires do not have to extinguish via lava - they will now extinguish via lava OR by falling off the level and being destroyed.
				timeTillExtinguish[other.gameObject] = timeToExtinguish;
				break;
		}

		// Voxels stay counted after leaving, because they keep burning until Update drops them.
		if ( entityInfo.entityType != EntityType.Voxel )
		{
			totalCollidingEntities--;
		}
	}

	private void Update()
	{
		if ( totalCollidingEntities == 0 )
		{
			enabled = false;
			return;
		}

		// At 20 damage per second and a 0.02 s frame, each voxel takes 0.4.
		float delta = damagePerSecond * Time.deltaTime;

		// Iterates backwards so RemoveAt does not skip the next element.
		for ( int i = collidingVoxels.Count - 1; i >= 0; i-- )
		{
			VoxelData entity = collidingVoxels[i];
			// A destroyed voxel is just dropped; its effect was parented to it.
			if ( entity == null )
			{
				collidingVoxels.RemoveAt( i );
				totalCollidingEntities--;
				continue;
			}

			if ( entity.isDying )
			{
				collidingVoxels.RemoveAt( i );
				totalCollidingEntities--;
				ExtinguishVoxel( entity.gameObject );
				continue;
			}

			float timeLeft;
			if ( timeTillExtinguish.TryGetValue( entity.gameObject, out timeLeft ) )
			{
				// With the default 3 seconds, the voxel is extinguished on the first frame after
				// about 3 seconds have passed.
				timeLeft -= Time.deltaTime;
				if ( timeLeft <= 0 )
				{
					collidingVoxels.RemoveAt( i );
					totalCollidingEntities--;
					ExtinguishVoxel( entity.gameObject );
					continue;
				}

				timeTillExtinguish[entity.gameObject] = timeLeft;
			}

			// Damage continues during the countdown, so a voxel burns for a while after leaving
			// the lava.
			entity.TakeDamage( delta, WeaponFamily.fire, entity.transform.position );
		}
	}

	/// <summary>
	/// Only voxels are tracked. This returns true only when the voxel was newly added.
	/// </summary>
	private bool TrackEntity( EntityInfo entityInfo )
	{
		switch ( entityInfo.entityType )
		{
			case EntityType.Voxel:
				VoxelData voxel = entityInfo.target as VoxelData;
				if ( voxel != null && !collidingVoxels.Contains( voxel ) )
				{
					collidingVoxels.Add( voxel );
					return true;
				}

				break;
		}

		return false;
	}

	/// <summary>
	/// Checks the player layer first, then the bot layer (legacy bot before agent), then the
	/// rigidbody's owning gizmo, then a destructible voxel. Indestructible voxels and anything else
	/// count as Unsupported.
	/// </summary>
	private EntityInfo GetEntityTypeAndTarget( GameObject go )
	{
		if ( Layer.IsLayerPlayer( go ) )
		{
			PlayerCharacter pc = go.GetComponent<PlayerCharacter>();
			if ( pc == null )
			{
				return new EntityInfo
				{
					entityType = EntityType.Unsupported
				};
			}

			return new EntityInfo
			{
				entityType = EntityType.PlayerCharacter,
				target = pc
			};
		}

		if ( Layer.IsLayerBot( go ) )
		{
			AiWander legacyAi = go.GetComponent<AiWander>();
			if ( legacyAi != null )
			{
				return new EntityInfo
				{
					entityType = EntityType.LegacyBot,
					target = legacyAi
				};
			}

			AI.AgentController aiAgent = go.GetComponent<AI.AgentController>();
			if ( aiAgent == null )
			{
				return new EntityInfo
				{
					entityType = EntityType.Unsupported
				};
			}

			return new EntityInfo
			{
				entityType = EntityType.Bot,
				target = aiAgent
			};
		}

		if ( go.GetEffectiveRigidBody() != null )
		{
			u.Gizmo gizmo = go.GetEffectiveRigidBody().GetComponent<u.Gizmo>();
			if ( gizmo != null )
			{
				return new EntityInfo
				{
					entityType = EntityType.Gizmo,
					target = gizmo
				};
			}

			if ( go.GetVoxelData() != null && !go.GetVoxelData().isIndestructable )
			{
				VoxelData firstVoxelData = go.GetVoxelData();
				return new EntityInfo
				{
					entityType = EntityType.Voxel,
					target = firstVoxelData
				};
			}

			return new EntityInfo
			{
				entityType = EntityType.Unsupported
			};
		}

		return new EntityInfo
		{
			entityType = EntityType.Unsupported
		};
	}

	/// <summary>
	/// A missing key counts as 0, so an exit with no matching enter stores -1.
	/// </summary>
	private int UpdateCount( GameObject go, int countDelta )
	{
		int newCount = countDelta;
		if ( collisionCounts.ContainsKey( go ) )
		{
			newCount += collisionCounts[go];
		}

		collisionCounts[go] = newCount;

		return newCount;
	}


	private void StartFireFX( GameObject go )
	{
		Transform goTransform = go.transform;
		// Made from the pool on this client only, as every client runs this trigger itself, then
		// parented so it follows the voxel.
		GameObject fxInstance = PhotonPool.instance.Instantiate( "FX_BlockFire", goTransform.position, Quaternion.identity );
		// If the pool returns nothing, the voxel is still tracked and damaged, only without the
		// effect.
		if ( fxInstance == null )
		{
			return;
		}

		fxInstance.SetActive( true );
		fxInstance.transform.SetParent( goTransform );

		ParticleSystem ps = fxInstance.GetComponent<ParticleSystem>();
		if ( ps != null )
		{
			ps.Play();
		}
	}

	private void StopFireFX( GameObject go )
	{
		// Transform.Find with a plain name searches only direct children named FX_BlockFire.
		GameObject fxInstance = go.transform.Find( "FX_BlockFire" )?.gameObject;
		if ( fxInstance == null )
		{
			return;
		}

		// Detached first so the pooled instance no longer follows the voxel.
		fxInstance.transform.SetParent( null );
		PhotonPool.instance.Destroy( fxInstance );
	}

	/// <summary>
	/// Clears the countdown and collision count, so a later entry starts from zero; callers remove
	/// the voxel from collidingVoxels.
	/// </summary>
	private void ExtinguishVoxel( GameObject go )
	{
		timeTillExtinguish.Remove( go );
		collisionCounts.Remove( go );
		StopFireFX( go );
	}
}
