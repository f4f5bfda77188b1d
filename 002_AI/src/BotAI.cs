/*
 * Steers a bot along a grid path, either by writing throttle, turn and pitch inputs into a Gizmo
 * vehicle or, when there is no Gizmo, by pushing its own Rigidbody with acceleration forces that
 * hold it at a hover height. Callers set a point with SetTarget and then call DoFixedUpdate each
 * physics step. That step requests a path through the Seeker when the repath timer allows, and
 * OnPathComplete stores the result. CalculateVelocity walks the stored waypoints and returns a
 * horizontal velocity, a facing direction and a height offset, which both control branches
 * consume. DisableActiveMovement and TouchedGround bracket a span in which DoFixedUpdate does
 * nothing.
 */
using Pathfinding;
using System;
using AI.Core;
using DarkTonic.MasterAudio;
using Unity.Mathematics;
using UnityEngine;
using u;
using static Unity.Mathematics.math;
using static Pathfinding.VectorMath;
using Random = UnityEngine.Random;

[RequireComponent(typeof(Seeker))]
public class BotAI : MonoBehaviour, IMotionController
{
	
	public float repathRate = 1f;
	
	/// <summary>
	/// Length of the horizontal velocity CalculateVelocity returns while following a path.
	/// </summary>
	public float speed = 3f;
	
	public float turningSpeed = 5;
	
	/// <summary>
	/// Overwritten every step by DoFixedUpdate: 1.5 in the moving vehicle branch and 2 in the
	/// Rigidbody branch.
	/// </summary>
	public float pickNextWaypointDist = 2;
	
	/// <summary>
	/// Look-ahead distance used by CalculateTargetPoint, also rewritten each step.
	/// </summary>
	public float forwardLook = 1;
	
	public float endReachedDistance = 0.2f;

	public float accelerationKdY = 10f;

	/// <summary>
	/// The acceleration gain is used when the velocity change points along the current horizontal
	/// velocity; otherwise decelerationKd is used.
	/// </summary>
	public float accelerationKd = 2f;

	public float decelerationKd = 2f;
	
	public Vector3 Target
	{
		get { return target; }
	}
	
	public float Speed
	{
		get { return speed; }
		set { speed = value; }
	}
	public const float wYDamping = 0.5f;

	internal float activeMovementDisabledUntilTime;
	internal bool movementDisabledUntilTouchingGround;

	/// <summary>
	/// Negative values mean the vehicle is reversing. It starts at 1 so the bot first drives
	/// forward.
	/// </summary>
	private float directionCounter = 1f;
	/// <summary>
	/// Seconds between path requests; TrySearchPath and the arrival logic schedule with this value.
	/// </summary>
	internal float baseRepathRate = 16;

	/// <summary>
	/// Lifts the bot by raising vertical speed to 4 when its magnitude is at most 4, for example -2
	/// becomes 4 while 6 is kept. DoFixedUpdate then stays idle until TouchedGround is called after
	/// the duration.
	/// </summary>
	public void DisableActiveMovement(float duration)
	{
		Vector3 vel = rigid.velocity;
		if (abs(vel.y) <= 4)
			rigid.velocity = new Vector3(vel.x, 4f, vel.z);
		activeMovementDisabledUntilTime = Time.time + duration;
		movementDisabledUntilTouchingGround = true;
	}
	/// <summary>
	/// A landing before the timer runs out is ignored, so the bot stays out of control at least for
	/// the full duration.
	/// </summary>
	public void TouchedGround()
	{
		if (Time.time < activeMovementDisabledUntilTime)
			return;
		movementDisabledUntilTouchingGround = false;
		
	}

	

	/// <summary>
	/// When true, the next SetTarget is accepted even if it lies within 0.5 units of the current
	/// target.
	/// </summary>
	bool targetStale = false;

	Vector3 target;
	internal float baseSpeed;

	public void InjectWaypoint(Vector3 waypoint)
	{
		
	}

	public bool isOutOfControl => movementDisabledUntilTouchingGround;
	
	protected bool targetReached = false;

	public const float hoverAltitude = 2;
	

	protected Seeker seeker;

	protected Transform tr;

	[NonSerialized]
	public float nextRepath = 0f;

	protected Path path;

	protected Rigidbody rigid;

	/// <summary>
	/// Index into path.vectorPath. CalculateVelocity keeps it at 1 or more so that a previous
	/// waypoint always exists for CalculateTargetPoint.
	/// </summary>
	protected int currentWaypointIndex = 0;
	
	/// <summary>
	/// Fires once per arrival; OnPathComplete clears targetReached so it can fire again.
	/// </summary>
	public Action TargetReached;

	protected Vector3 lastFoundWaypointPosition;

	protected float lastFoundWaypointTime = -9999;

	/// <summary>
	/// Footsteps play at most once every 0.375 seconds.
	/// </summary>
	private float nextFootstepTime;

	private const float angKd = 8f;

	protected void Awake ()
	{
		seeker = GetComponent<Seeker>();
		
		// For example, a speed of 3 yields a baseSpeed between 2.55 and 3.45.
		baseSpeed = speed * Random.Range( 0.85f, 1.15f );
		
		tr = transform;
		rigid = GetComponent<Rigidbody>();
	}

	void OnEnable()
	{
		// A zero timer lets the first TrySearchPath request a path at once. The callback added
		// here is removed in OnDisable.
		nextRepath = 0f;
		lastFoundWaypointPosition = GetFeetPosition();
		
		seeker.pathCallback += OnPathComplete;
	}

	/// <summary>
	/// Flags a pending request with an error, then releases the claim taken in OnPathComplete
	/// before dropping the path.
	/// </summary>
	void OnDisable()
	{
		if (seeker != null && !seeker.IsDone())
			seeker.GetCurrentPath().Error();

		if (path != null)
			path.Release(this);
		
		path = null;
		
		seeker.pathCallback -= OnPathComplete;
	}

	/// <summary>
	/// Writing nextRepath before starting the request limits requests to one per baseRepathRate (16
	/// s by default), unless SetTarget resets the timer to 0.
	/// </summary>
	public void TrySearchPath(int traversableTags)
	{
		if (Time.time >= nextRepath && PathUpdateManager.graphsReady)
		{
			nextRepath = Time.time + baseRepathRate;
			seeker.traversableTags = traversableTags;
			// Start a new path to the target position, return the result to the OnPathComplete method
			seeker.StartPath(GetFeetPosition(), target);
		}
	}

	/// <summary>
	/// Cancels the pending request, postpones the next one and marks the target stale so that the
	/// next SetTarget takes effect even for the same point.
	/// </summary>
	public void ClearPath()
	{
		seeker.CancelCurrentPathRequest();
		
		nextRepath = Time.time + baseRepathRate;

		targetStale = true;
		if (path != null) path.Release(this);
		path = null;
	}
	
	/** Called when a path has completed. */
	public void OnPathComplete (Path _p) {
		// The path is claimed before the error check so that the release below balances the claim.
		// An errored result leaves the previous path in place.
		ABPath p = _p as ABPath;
		p.Claim(this);
		
		if (p.error) {
			p.Release(this);
			return;
		}

		//Release the previous path
		if (path != null) path.Release(this);
		path = p;

		//Reset the waypoint counter
		currentWaypointIndex = 0;
		targetReached = false;
	}

	public Vector3 GetFeetPosition()
	{
		return tr.position;
	}

	/// <summary>
	/// Unless the target is stale, a new point within 0.5 units (squared distance 0.25) is ignored;
	/// a move of 0.4 gives 0.16 and is dropped. An accepted target zeroes nextRepath so the next
	/// step requests a path.
	/// </summary>
	public void SetTarget(Vector3 _target)
	{
		if (!targetStale)
		{
			if (UGen.DistanceSquared(target, _target) <= 0.25f)
				return;
		}

		targetStale = false;
		target = _target;
		nextRepath = 0f;
	}
	/// <summary>
	/// Leaves the repath timer alone, so no request is forced, but marks the target stale so the
	/// next SetTarget always applies.
	/// </summary>
	public void SetTargetNoPath(Vector3 _target)
	{
		targetStale = true;
		target = _target;
	}

	/// <summary>
	/// kdPitch scales angular velocity about local X in the pitch input, ksPitch0 turns altitude
	/// error into a target pitch, and ksPitch1 scales the pitch error.
	/// </summary>
	public static float kdPitch = -0.125f;
	public static float ksPitch0 = -0.5f, ksPitch1 = 1;

	public void DoFixedUpdate(Gizmo gizmo, GameObject target, bool wideAI = false)
	{
		if (movementDisabledUntilTouchingGround)
			return;
		
		const int traversableTags = 1;
		TrySearchPath(traversableTags);
		
		Vector3 feetPosition = tr.position;
		
		// With no Gizmo the altitude is 0. With fans it is the driver height plus hoverAltitude
		// (2); otherwise it is the driver height alone.
		var desiredAltitude = UGen.IsNull(gizmo) ? 0f : gizmo.hasFans ? gizmo.driverHeightAboveGround + hoverAltitude : gizmo.driverHeightAboveGround;
		
		var vAltitude = CalculateVelocity(feetPosition, desiredAltitude);

		var (velNonYUnscaled, desiredForwardNotCorrected, desiredAltitude2) = vAltitude;
		
		var actualFwc = desiredForwardNotCorrected;
		// The parameter hides the target field. Within 6 horizontal units the bot faces that
		// object instead of the path direction.
		if (target)
		{
			var v = target.transform.position - feetPosition;
			v.y = 0;
			
			if (v.magnitude <= 6)
				actualFwc = v;
		} 
		
		RotateTowards(rigid, actualFwc);
		
		if (UGen.IsNotNull(gizmo))
		{
			var hasFans = gizmo.hasFans;
			var flying = gizmo.isFlying;
			
			var normal = gizmo.groundTopology;
			var rotationNow = Quat.Cast(gizmo.rb.rotation);

			var vm = velNonYUnscaled.magnitude;
			var vel = gizmo.rb.velocity;
			var forRot = Quat.Z(rotationNow);
			var velFwdLoc = Geometry.Dot(forRot, (float3)vel);

			var nmlToUp = Geometry.GetRotation(up(), Quat.Y(normal)); 
			
			var currentAngles = Quat.ToEulerXY(Quat.TDot(normal, Quat.Z(rotationNow)));
			
			// A zero velocity means CalculateVelocity found no path or the bot has arrived, so the
			// else branch brakes and turns in place.
			if (vm > 0)
			{
				var vNrml = velNonYUnscaled / vm;
				
				var vo = gizmo.rb.angularVelocity;
				
				var oy = vo.y;

				float3 targetUnitVelocity = Quat.Dot(nmlToUp, (float3)vNrml);

				var desiredLookAngle = uMath.WrapAngle(Quat.ToEulerXY(Quat.TDot(normal, targetUnitVelocity)).y - currentAngles.y);
				
				(pickNextWaypointDist, forwardLook) = (1.5f, clamp(velFwdLoc * 0.25f, 3f, 5f));
				
				// On the ground, a heading error above the threshold starts a reverse, but only
				// after at least 0.75 s of forward counting. The reverse starts at -0.03125 and
				// ends only once the counter reaches -0.75 and the error has dropped.
				if (uMath.Abs(desiredLookAngle) > 1.9634955f && !flying)
				{
					if (directionCounter >= 0.75f)
						directionCounter = -0.125f * 0.25f;
				} else if (directionCounter <= -0.75f)
					directionCounter = 0f;

				
				float velD;
				
				if (directionCounter < 0f && !flying)
				{
					directionCounter -= PlayerLoopManager.fixedDeltaTime;
					
					velD = -1f;
					gizmo.inputThrottle = -1;
				} else
				{
					// The target forward speed depends on a heading error between 0.25 and 1.5,
					// running from vm*1.5 toward 4. The throttle is the speed error clamped to ±1;
					// for example, 4 minus 3.5 gives 0.5.
					velD = FloatN.RemapSaturate(uMath.Abs(desiredLookAngle), 0.25f, (1.5f), vm * 1.5f, 4f);
					
					directionCounter += PlayerLoopManager.fixedDeltaTime;
					
					gizmo.inputThrottle = uMath.ClampMag(velD - velFwdLoc, 1f);
				}
				
				
				// When moving or throttling backwards, the turn sign flips so steering matches the
				// reversed travel.
				if (!flying)
					desiredLookAngle *= uMath.SignOr1(velFwdLoc + gizmo.inputThrottle * 4);
				

				// Half the yaw rate is subtracted as damping. On the ground the turn is divided by
				// 1 + forwardSpeed/8, so at speed 8 it is halved.
				var adzr = (desiredLookAngle - oy * 0.5f) * (flying ? 1f : (1f / (1f + max(0f, velFwdLoc) * 0.125f)));

				gizmo.inputTurn = uMath.ClampMag(adzr, 1f);
				
				if (hasFans)
				{
					float altitudePitchUnClamped;
					// Pitch for altitude applies only when the target speed is at least 5. It uses
					// the altitude error minus half the vertical speed, clamped to ±0.707.
					altitudePitchUnClamped = velD < 5 ? 0f : uMath.ClampMag((desiredAltitude2 - vel.y * 0.5f) * ksPitch0, 0.707f);

					var desiredForLookVel = altitudePitchUnClamped;
					
					var curPitch = -forRot.y;
					
					var inputPitch = (desiredForLookVel - curPitch) * ksPitch1 + UGen.Dot(vo, (Vector3)(Quat.X(rotationNow) * kdPitch));
					gizmo.inputPitch = (uMath.ClampMag(inputPitch, 1f));
				}
			} else
			{
				// Throttle opposes the current forward speed, and the turn toward actualFwc is
				// scaled by that motion clamped to ±1.
				var forRotRel = Quat.ToEulerXY(Quat.TDot(normal, Quat.Dot(nmlToUp, (float3)actualFwc.normalized)));
				
				gizmo.inputThrottle = uMath.ClampMag(-velFwdLoc, 1);
				var adzr = uMath.WrapAngle(forRotRel.y - currentAngles.y) * uMath.ClampMag(velFwdLoc + gizmo.inputThrottle * 4, 1);

				gizmo.inputTurn = uMath.ClampMag(adzr, 1f);
	
				gizmo.inputPitch = 0;
			}
		}
		else
		{
			var desiredVel = velNonYUnscaled;

			RaycastHit hit;
			var heightavg = desiredVel.sqrMagnitude > 0.0625f;
			// The ray origin is shifted 2 units along the desired direction, so it samples the
			// ground the bot is moving onto.
			var vnMaMax = desiredVel.normalized * 2;
			var actualDesiredHeight = max(0f, desiredAltitude2);
			{
				// With a desired height of 0, the ray starts 2.5 above the feet and is 5 long, so
				// it reaches 2.5 below them.
				var feetIsColliding = Physics.Raycast(
					feetPosition + new Vector3(0f, actualDesiredHeight + 0f + hoverAltitude + 0.5f, 0f) + vnMaMax, 
					Vector3.down,
					out hit,
					actualDesiredHeight + hoverAltitude + 0.5f + 2.5f,
					Layer.constructionLayersMask,
					QueryTriggerInteraction.Ignore
				);

				if (feetIsColliding)
				{
					actualDesiredHeight = hit.point.y - feetPosition.y;
					var hasGround = hit.distance <= hoverAltitude + 0.125f;
					if (hasGround)
					{
						if (heightavg && Time.time > nextFootstepTime)
						{
							nextFootstepTime = Time.time + 0.375f;
							if (CameraManager.IsInAudioRange(feetPosition, 64f * 0.375f))
								MasterAudio.PlaySound3DAtVector3AndForget("BaddieFootstep", tr.position);
						}
					}
				} else
				{
					// -1 marks that no ground was found. The vertical force then becomes 0 and
					// gravity acts unopposed.
					actualDesiredHeight = -1;
				}

				forwardLook = 1.5f;
				pickNextWaypointDist = 2f;
				var vel = rigid.velocity;

				var kdAltitude = accelerationKdY;
				
				// Spring toward the hit height, minus vertical-speed damping, minus gravity.y to
				// cancel gravity. The result is clamped at 0 so this force only pushes up.
				var weightedEstimatedFutureHeightFPT = actualDesiredHeight <= -1 ? 0f: max(0f, actualDesiredHeight * UGen.CritDampingKs(kdAltitude) - vel.y * kdAltitude - Physics.gravity.y);
				// spring : pos - xd => k(pd-p) - kd(vp-vd) + ag(t)

				var dV = desiredVel - new Vector3(vel.x, 0f, vel.z);

				var logicKd = (dV.x * vel.x + dV.z * vel.z) > 0 ?
					accelerationKd : decelerationKd;
				
				var weightedVelocity = new Vector3(dV.x * logicKd, weightedEstimatedFutureHeightFPT, dV.z * logicKd);
				
				// Acceleration mode ignores the Rigidbody's mass.
				rigid.AddForce(weightedVelocity, ForceMode.Acceleration);
			}
		}
	}

	protected static float XZSqrMagnitude (Vector3 a, Vector3 b) {
		float dx = b.x-a.x;
		float dz = b.z-a.z;
		return dx*dx + dz*dz;
	}
	
	protected static float XZMagnitude (Vector3 a, Vector3 b) {
		float dx = b.x-a.x;
		float dz = b.z-a.z;
		return Mathf.Sqrt(dx*dx + dz*dz);
	}
	

	/** Relative direction to the next waypoint.
	 * \see Speed
	 */
	protected (Vector3 nonY, Vector3 forN, float above) CalculateVelocity (Vector3 currentPosition, float desiredAltitude)
	{
		if (this.path == null || this.path.vectorPath == null || this.path.vectorPath.Count == 0) {
			var desiredVel = target - currentPosition;
			var depth = desiredVel.y;
			desiredVel.y = 0;
			Vector3 determinedForward;
			
			if (desiredVel.sqrMagnitude > 0.0625f)
				determinedForward = desiredVel;
			else
				determinedForward = tr.forward;
			return (Vector3.zero, determinedForward, depth);
		}
		
		// Find the first waypoint a bit in the future which is not visible (cannot linecast to it).
		// Then move to the waypoint before that one.
		// This makes the agent turn early to avoid obstacles
		var path = this.path.vectorPath;

		// A single-point path gets the current position prepended, which mutates the stored list
		// so that index 1 is valid.
		if (path.Count == 1)
			path.Insert(0, currentPosition);

		if (currentWaypointIndex >= path.Count)
			currentWaypointIndex = path.Count - 1;

		const int minIdx = 1;
		if (currentWaypointIndex <= minIdx)
			currentWaypointIndex = minIdx;

		var gridGraph = AstarPath.active.data.layerGridGraph;
		var n = gridGraph.GetNearestNode(currentPosition, NNConstraint.Default, 2);
		
		// Advances while the next waypoint is visible by a grid linecast, or while the current one
		// is within pickNextWaypointDist horizontally. It stops at the last waypoint.
		while (true) {
			if (currentWaypointIndex >= path.Count - 1)
				break;
			if (!gridGraph.Linecast(n, gridGraph.GetNearestNode(path[currentWaypointIndex + 1], NNConstraint.Default, 2)))
				currentWaypointIndex++;
			
			else if (XZSqrMagnitude(path[currentWaypointIndex], currentPosition) < pickNextWaypointDist*pickNextWaypointDist) {
				//Mark the current position as a fall-back if point is not found
				lastFoundWaypointPosition = currentPosition;
				lastFoundWaypointTime = Time.time;
				
				currentWaypointIndex++;
				
			} else {
				break;
			}
		}

		Vector3 determinedTarget;
		var pnc = gridGraph.GetNearestNode(path[currentWaypointIndex], NNConstraint.Default, 2);
		// A visible waypoint is used directly. Otherwise the method aims at a look-ahead point on
		// the previous segment, measured from the position one second ahead at current velocity.
		if (!gridGraph.Linecast(n, pnc))
			determinedTarget = path[currentWaypointIndex];
		else  
			determinedTarget = CalculateTargetPoint(currentPosition + rigid.velocity, path[currentWaypointIndex - 1], path[currentWaypointIndex]);

		determinedTarget.y += desiredAltitude;
		
		var v = determinedTarget - currentPosition;

		var overGroundY = v.y;
		
		// A climb of more than 1.5 above the altitude with a cube of those layers overhead is
		// reported as -1 instead of the height.
		if (overGroundY > (1.5f + desiredAltitude) && Physics.Raycast(currentPosition, Vector3.up, overGroundY, Layer.noPathCubeMask | Layer.kinematicCubeMask))
		{
			overGroundY = -1f;
		}

		v.y = 0;
		
		var forward = v;

		// Horizontal offsets shorter than 1 unit fall back to transform forward for facing.
		if (forward.sqrMagnitude < 1f)
			forward = tr.forward;
		
		// Arrival requires the last waypoint and a 3D distance within endReachedDistance. The
		// event fires once, the repath is postponed and the velocity is zero.
		if (currentWaypointIndex == path.Count - 1 && UGen.Distance(currentPosition, target) <= endReachedDistance)
		{
			if (!targetReached)
			{
				nextRepath = Time.time + baseRepathRate;
				targetReached = true;
				TargetReached?.Invoke();
			}

			return (Vector3.zero, forward, overGroundY);
		}

		return (v.normalized*speed, forward, overGroundY);
	}

	/// <summary>
	/// Builds a rotation from world up and dir, takes the error as an axis vector scaled by
	/// UGen.CritDampingKs(angKd), subtracts 6 times the angular velocity and integrates over
	/// fixedDeltaTime.
	/// </summary>
	internal static void RotateTowards(Rigidbody rb, Vector3 dir)
	{
		var forT = Quat.LookRotationYZ(new float3(0, 1, 0), (float3)dir);

		var forR = (quaternion)rb.rotation;

		var forRhs = Quat.GetRotationAsAxis(forT, forR);
		
		var force = forRhs * UGen.CritDampingKs(angKd)
			            + (-(float3)rb.angularVelocity) * (6);
		
		rb.angularVelocity += (Vector3)force * PlayerLoopManager.fixedDeltaTime;
	}

	/** Calculates target point from the current line segment */
	protected Vector3 CalculateTargetPoint (Vector3 p, Vector3 _a, Vector3 _b)
	{
		var a = new Vector3(_a.x, p.y, _a.z);
		var b = new Vector3(_b.x, p.y, _b.z);

		var magnitude = (a - b).magnitude;

		if (magnitude == 0f) return a;

		var c = Mathf.Clamp01(ClosestPointOnLineFactor(a, b, p));
		var lookAhead = Mathf.Clamp(forwardLook - XZMagnitude((b - a)*c + a, p), 0f, forwardLook) / magnitude;
		
		lookAhead = Mathf.Clamp(lookAhead + c, 0f, 1f);

		return (_b - _a) * lookAhead + _a;
	}
}
