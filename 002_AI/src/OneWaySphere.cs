/*
 * Uses a trigger sphere in PvP outposts as a barrier around a protected interior. Anything
 * entering the outer shell is pushed out past the sphere with outward velocity. Players reaching
 * the inner region become invulnerable. Leaving the trigger ends that invulnerability and starts
 * the brawl for the local player, unless a session is already active.
 */
using u;
using UnityEngine;

public class OneWaySphere : SingleMonoBehaviour<OneWaySphere>
{
	private float innerRadius = 1;
	private float outerRadius = 3;
	private float extendedRadius = 3;
	private float shellWidth = 2;

	private float reflectionSpeed = 10;

	public bool isHemisphere;

	private SphereCollider sphereCollider;
	private float squaredInnerMag { get {return innerRadius*innerRadius;} }
	private float squaredOuterMag { get {return outerRadius*outerRadius;} }
	public float squaredExtendedMag { get {return extendedRadius*extendedRadius;} }
	public Vector3 centerPos = Vector3.zero;

	private void OnEnable()
	{
		sphereCollider = GetComponent<SphereCollider>();
		// Radii come from the collider radius scaled by x only. For example, radius 5 at scale 2
		// gives outer 10, inner 8 and extended 12.
		outerRadius = sphereCollider.radius * transform.localScale.x;
		innerRadius = outerRadius - shellWidth;
		extendedRadius = outerRadius + shellWidth;
		Vector3 center = sphereCollider.center;
		Vector3 localScale = transform.localScale;
		// The collider center is scaled per axis and added to the position, ignoring rotation.
		centerPos = new Vector3(transform.position.x + center.x*localScale.x,transform.position.y + center.y*localScale.y,transform.position.z + center.z*localScale.z);
	}
	private void OnTriggerEnter(Collider other) {
		if(!GameStateManager.IsPvPOutpost) return;
		var diff = other.transform.position - centerPos;
		if(diff.sqrMagnitude > squaredInnerMag){// if we are in the outer shell region, bounce back
			// Raising diff.y to at least 0.15 keeps the push from pointing below horizontal.
			if(diff.y < 0.15f) diff.y = 0.15f;
			var dir = diff.normalized;
			// Moves the gizmo found for the collider if there is one, otherwise the collider's own
			// transform.
			if(GizoStaticHelper.GetGizmo(other.transform)){
				GizoStaticHelper.GetGizmo(other.transform).transform.position = centerPos + dir*extendedRadius;
			}else{
				other.transform.position = centerPos + dir*extendedRadius;
			}
			var rb = other.attachedRigidbody;
			if(rb != null){			
				rb.velocity = dir * reflectionSpeed;
			}
			var playerOrAi = other.GetComponent<PlayerOrAi>();
			if(playerOrAi != null && playerOrAi.hasAuthority){
				playerOrAi.OnCollisionWithOneWaySphere();
			}
		}else{// we are in the inner region, make the player invulnerable
			var player = other.GetPlayer();
			if(player!=null){
				player.SetInulvnerableForeverNoFX();
			}
		}
	}
	private void OnTriggerExit(Collider other) {
		if(!GameStateManager.IsPvPOutpost) return;
		var player = other.GetComponent<PlayerCharacter>();
		if(player==null) return;
		if(BackyardBrawlMiniGame.SessionIsActive) return;
		// player left the zone, end invulnerability
		player.EndInvulnerability();
		if(PlayerHelpers.IsLocalPlayer(player))
			BackyardBrawlMiniGame.instance.StartGame();
	}

	internal Vector3 GetRandomPosition()
	{
		// Positions lie on a flat disc of radius innerRadius - 1 around the transform position.
		var unitCircle = Random.insideUnitCircle * (innerRadius - 1);
		return transform.position + new Vector3(unitCircle.x, 0, unitCircle.y);
	}
}
