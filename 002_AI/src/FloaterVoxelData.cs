/*
 * A balloon voxel that holds a steady upward speed and can lift the local player. Grabbing tells
 * all clients the player holds a balloon, logs analytics, caps durability at 10 and briefly
 * disables foot pull and traction. Dropping clears the holding flag. It pops when it strikes a
 * block or the playspace bounds from below.
 */
using NewtonVR;
using Photon.Pun;
using static UGen;
using UnityEngine;

public class FloaterVoxelData : VoxelData
{
	const float upwardSpeed = 4f;

	protected override void Awake()
	{
		base.Awake();
		// Set to the dynamic cube layer with mixed dynamics at startup.
		this.gameObject.layer = Layer.dynamicCube;
		GetMeta().dynamics = u.VoxelDynamics.mixed;
	}

	public override GameObject Grabbed()
	{
		var player = PlayerCharacter.localInstance;
		if( player ){
			player.photonView.RPC("RpcSetHoldingBaloon", RpcTarget.All, false, true);
			GALogEventByOutpostType("SpeedwayFlyBalloon", OvermapOutpostType.Movement);
			UGen.GALogEvent("BalloonRide");
			BellaRenAnalytics.SendCohortEvent("ActivityInCommons");
			
			player.DisableFootPull(1f);
			// Caps durability at 10 and never raises it.
			this.currentDurability = Mathf.Min(this.currentDurability,10f);
			var gizmo = player.GetGizmo();
			if( gizmo ) {
				gizmo.DisableTraction(2f);
			}
		}
		return base.Grabbed();
	}

	public override void Dropped(bool isThrow)
	{
		base.Dropped(isThrow);
		if( PlayerCharacter.localInstance ){
			PlayerCharacter.localInstance.photonView.RPC("RpcSetHoldingBaloon", RpcTarget.All, false, false);	
		}
	}

	void FixedUpdate()
	{
		// No lift without a rigidbody, or while it is kinematic or asleep.
		if (this.rb == null || this.rb.isKinematic || this.rb.IsSleeping())
			return;
		float mass = this.rb.mass;
		if (NVRPlayer.Instance.IsHolding(this.gameObject)) {
			// While held, the mass to lift grows by 20 plus the player's rigidbody mass.
			mass += 20f;
			PlayerCharacter player = PlayerCharacter.localInstance;
			if (player) {
				mass += player.GetEffectiveRigidbody().mass;
			}
		}
		// Force equals mass times (target velocity minus velocity minus gravity). With default
		// gravity and a body at rest this is mass*(4+9.81) upward, falling to exact gravity
		// cancellation once it rises at 4.
		this.rb.AddForce((upwardSpeed * Vector3.up - this.rb.velocity - Physics.gravity) * mass, ForceMode.Force);
	}


	public override void OnCollisionEnter(Collision collision)
	{
		base.OnCollisionEnter(collision);
		GameObject go = collision.gameObject;
		if (this.rb)
		{
			if (Layer.IsLayerBlock(go) || Layer.IsLayerPlaypaceBounds(go))
			{
				// Counts only contacts whose normal points within about 22 degrees of straight
				// down (y at most -0.925).
				if( collision.contacts[0].normal.y <= -0.925f ) {
					if( NVRPlayer.Instance.IsHolding(this.gameObject) ){
						// Syncs the balloon-ride metric only if the local player is holding it
						// when it pops.
						ProgressionDataManager.SyncMetricWithServer(ProgressionMetric.BalloonRideUntilPop);
					}
					Die(WeaponFamily.none, false);
				}
			}
		}
	}
}
