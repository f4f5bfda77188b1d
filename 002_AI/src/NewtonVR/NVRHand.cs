/*
 * Runs one hand's pick-up, carry, throw and place behaviour for the local player. Each Update
 * finds the nearest interactable within the player's grab radius, outlines it and sets it on the
 * interact button, starts a hold when the pickup button goes down, previews a throw arc while the
 * button is held, and ends the hold on release or when network authority is lost. BeginInteraction
 * records the hold: object, rigidbody, saved mass and collider material, and target offsets.
 * FixedUpdate uses that record to pull the object toward the player with a clamped spring-damper,
 * and ClearHeld restores the saved values. EndInteraction either throws the body along the camera
 * or, when the aimed point is close, snaps it to a grid.
 */
using DarkTonic.MasterAudio;
using u;
using Unity.Mathematics;
using UnityEngine;
using Ray = UnityEngine.Ray;

namespace NewtonVR
{
	public class NVRHand : MonoBehaviour
	{
		/// <summary>
		/// Camera-space launch velocity: (0, 0.5, 2) normalized is about (0, 0.243, 0.970), so this
		/// is roughly (0, 6.06, 24.25) with speed 25.
		/// </summary>
		static readonly Vector3 throwVelocity = new Vector3(0f, 0.5f, 2f).normalized * 25f;

		/// <summary>
		/// held, heldGo and heldRb describe one hold: BeginInteraction sets them together and
		/// ClearHeld clears them together. heldRb stays null if the object has no Rigidbody.
		/// </summary>
		internal IHandInteractable held; // Not using Grabbable for speed
		internal GameObject heldGo;
		internal Rigidbody heldRb;
		const float PLACE_DISTANCE = 3f;
		/// <summary>
		/// Mass and collider material captured in BeginInteraction and written back in ClearHeld;
		/// savedMass also weights the held body in FixedUpdate's tractor force split.
		/// </summary>
		PhysicMaterial savedMaterial;
		float savedMass;

		/// <summary>
		/// True only while something is held, the trajectory's latest raycast hit a collider, and
		/// that hit is within 3 units of the held object; EndInteraction uses the same distance to
		/// choose placing over throwing.
		/// </summary>
		internal bool placeable => heldGo != null && trajectoryRenderer.latestRaycastHit.collider != null && Vector3.Distance(heldGo.transform.position, trajectoryRenderer.latestRaycastHit.point) <= PLACE_DISTANCE;

		public const int fullHapticIntensity = 3999;
		public const int halfHapticIntensity = 2000;

		/// <summary>
		/// grabCooldownEnd is the time before which IsTriggerEnabled refuses (set 0.5 s ahead by a
		/// throw); nextOwnershipTest is when Update next checks authority, and float.MaxValue turns
		/// that check off.
		/// </summary>
		float grabCooldownEnd = 0;
		float nextOwnershipTest = 0;
		const float ownershipTestDelay = 0.125f;

		protected TrajectoryRenderer trajectoryRenderer;

		[SerializeField] GameObject trajectoryMarkerPrefab;
		[SerializeField] GameObject trajectoryMarkerEndPrefab;
		[SerializeField] GameObject trajectoryPlaceMarkerEndPrefab;

		private const float timeBetweenTrajectoryMarkers = 0.125f;
		private const int numberOfAllowedTrajectoryMarkers = 30;

		/// <summary>
		/// Marker count used instead of 30 while holding a FlagHandler.
		/// </summary>
		private const int numberOfTrajectoryMarkersDaldatec = 3;

		/// <summary>
		/// Set by the press that grabbed, so that same press neither shows a trajectory nor throws
		/// on release; cleared once the pickup button is no longer held.
		/// </summary>
		bool justGrabbed = false;
		float nextHapticPulse;
		/// <summary>
		/// Object currently outlined and shown on the interact button, compared each frame with the
		/// new target to detect a change.
		/// </summary>
		GameObject siloChanged;

		/// <summary>
		/// If the held object is destroyed or inactive, the hold is cleared without a throw. A
		/// destroyed object fails ClearHeld's existence test, so Dropped is not called for it.
		/// Returns what is still held, or null.
		/// </summary>
		internal IHandInteractable CleanHolding() {
			if( held == null ) {
				return null;
			}
			if( heldGo == null || !heldGo.activeInHierarchy ) {
				ClearHeld(false);
			}
			return held;
		}

		public bool isLeftHand
		{
			get
			{
				// Compares against the player's LeftHand slot; NVRPlayer puts only RightHand in
				// Hands.
				return NVRPlayer.Instance.LeftHand == this;
			}
		}

		public bool isRightHand
		{
			get
			{
				return !this.isLeftHand;
			}
		}

		//Class Methods
		public bool IsTriggerEnabled() {
			// Grabbing needs a living local player, an expired throw cooldown, the mouse off UI,
			// and destruction or build-outpost state.
			PlayerCharacter pc = PlayerCharacter.localInstance;

			if( !pc || pc.isGhostOrDead ) {
				return false;
			}

			if( Time.time < grabCooldownEnd ) {
				return false;
			}

			if( UGen.IsMouseOverUI() ) {
				return false;
			}

			if( !GameStateManager.isStateDestruction && !GameStateManager.IsBuildOutpost ) {
				return false;
			}

			return true;
		}

		public bool UseButtonDown {
			get { return IsTriggerDown(); }
		}

		public bool UseButtonUp {
			get { return IsTriggerUp(); }
		}

		public bool UseButtonPressed {
			get { return IsTriggerPressed(); }
		}

		public bool IsMenuDown()
		{
			return false;
		}

		public bool IsTriggerDown()
		{
			return false;
		}

		public bool IsTriggerUp()
		{
			return false;
		}

		public bool IsTriggerPressed()
		{
			return false;
		}

		public bool IsGripPressed()
		{
			return false;
		}

		public bool IsGripDown()
		{
			return false;
		}

		public bool IsTouchPadPressed()
		{
			return false;
		}

		public bool IsTouchPadDown()
		{
			return false;
		}

		public bool IsTouchPadUp()
		{
			return false;
		}

		public bool IsTouchPadTouched()
		{
			return false;
		}

		public bool IsTouchPadTouchDown()
		{
			return false;
		}

		public bool IsTouchPadTouchUp()
		{
			return false;
		}

		/// <summary>
		/// Read the controller's Pickup button as down, held and up; Update uses these for grab,
		/// aim and release.
		/// </summary>
		public static bool GetNonVRButtonDown() {
			return Controller.GetButtonDown( ControllerButtonType.Pickup );
		}

		public static bool GetNonVRButton() {
			return Controller.GetButton( ControllerButtonType.Pickup );
		}

		public static bool GetNonVRButtonUp() {
			return Controller.GetButtonUp( ControllerButtonType.Pickup );
		}

		/// <summary>
		/// Matches the exact held object, or, when go's effective rigidbody is in a gizmo, any
		/// object sharing the held object's effective rigidbody.
		/// </summary>
		public bool IsHolding( GameObject go ) {
			if( go == null || heldGo == null ) {
				return false;
			}

			Rigidbody rb = GizoStaticHelper.GetEffectiveRigidBody( go );
			if( GizoStaticHelper.IsInGizmo( rb ) ) {
				if( rb == GizoStaticHelper.GetEffectiveRigidBody( heldGo ) ) {
					return true;
				}
			}

			return heldGo == go;
		}

		public bool isHoldingAnything
		{
			get
			{
				// Unity's object truth test also counts a destroyed object as not held.
				return heldGo && heldGo.activeInHierarchy;
			}
		}

		public Vector2 GetTouchPad()
		{
			return Vector2.zero;
		}
		//End Class Methods
		protected void Start()
		{
			// Created in Start, so Update and placeable depend on Start having run.
			trajectoryRenderer = new TrajectoryRenderer(trajectoryMarkerPrefab, trajectoryPlaceMarkerEndPrefab, trajectoryMarkerEndPrefab, false, true, true);
		}

		bool PreventAllSelections {
			get {
				return SelfieCameraController.selfieModeActive || PlayerCharacter.localInstance.isInGizmo;
			}
		}

		bool PreventPlayerSelection( GameObject go ) {
			return false;
		}

		protected void Update() {

			GameObject go = null;
			IHandInteractable iGo = null;

			CleanHolding();
			PlayerCharacter pc = PlayerCharacter.localInstance;

			// Targets are searched only when grabbing is allowed and the player has no quirkball
			// or keep-away item.
			if( IsTriggerEnabled() && pc && !pc.HasQuirkballOrKeepAway() ) {
				(IHandInteractable closestInteractable, GameObject goTemp) = GetClosest();
				iGo = closestInteractable;
				go = goTemp;
			}
			// While a build-outpost building is being placed, targeting resets and the frame ends
			// before outlines, grabs or releases run.
			if( GameStateManager.isBuildOutpostBuilding ) {
				siloChanged = null;
				go = null;
				iGo = null; // Ignore target when building.
				CleanHolding();
				return;
			}
			// When selections are blocked, the new and previous targets both lose their outline
			// and the frame ends with no target.
			if( siloChanged != null || go != null ) {
				if( PreventAllSelections || PreventPlayerSelection( go ) ) {
					if( go != null ) {
						UGen.ClearOutline( go );
					}
					if( siloChanged != null ) {
						UGen.ClearOutline( siloChanged );
					}
					siloChanged = null; // Manually cleared. Make sure it's registered as a change, so we don't spam ourselves if we unlock while targeting the same thing.
					go = null;
					iGo = null; // No target when in selfie mode.
					CleanHolding();
					return;
				}
			}

			if( siloChanged == null ) {
				InteractButton.Set( null );
			}

			// On a target change, the old outline is removed and the interact button follows the
			// new target. The cyan outline is skipped in a gizmo, and a flag is not highlighted
			// before its validPickupTime.
			if( siloChanged != go ) {
				if( siloChanged != null ) {
					UGen.ClearOutline( siloChanged );
				}
				siloChanged = go;
				InteractButton.Set( siloChanged );
				if( siloChanged ) {
					FlagHandler fh = siloChanged.GetComponent<FlagHandler>();
					if( fh == null || Time.time > fh.validPickupTime ) {
						Color localColor = new Color( 0.0f, 1.0f, 1.0f, 1.0f );
						if( !pc.isInGizmo ) {
							UGen.SetOutline( siloChanged, 1f, localColor );
						}
						if( siloChanged.GetComponent<AvatarProxy>() ) {
							siloChanged.GetComponent<AvatarProxy>().Healthbar?.Refresh();
						}
					}
				}
			}

			// Grab branch runs with no hold, or with any target even while holding. In ball or
			// keep-away mode a FlagHandler target is grabbed with no button press. An existing
			// hold is ended without a throw first.
			if( held == null || iGo != null ) {
				// We're not holding anything and we've got something to grab, or what we're holding isn't what we want to grab
				if( iGo != null ) {
					FlagHandler fh = ScoreManager.isDaldatecBallOrKeepAway ? iGo as FlagHandler : null;
					if( IsTriggerDown() || GetNonVRButtonDown() || fh != null ) {
						if( held != null ) {
							EndInteraction( false );
						}

						PickupClosest(iGo, go);
						justGrabbed = true;
					}
				}

				trajectoryRenderer.SetActive(false);
			}
			else {
				// While holding, the arc starts at the held object with the same
				// player-plus-camera velocity a throw would use, and appears only after the
				// grabbing press has ended.
				if(GetNonVRButton() && !justGrabbed && pc)
				{
					trajectoryRenderer.SetActive(true);
					trajectoryRenderer.SetTrajectoryPoints(heldGo.transform.position, pc.rb.velocity + SingleMonoBehaviour<CameraManager>.instance.transform.rotation * throwVelocity, 0.75f, timeBetweenTrajectoryMarkers, (held is FlagHandler) ? numberOfTrajectoryMarkersDaldatec : numberOfAllowedTrajectoryMarkers);
				}
				else
				{
					trajectoryRenderer.SetActive(false);
				}

				// Release ends the hold as a throw unless the player has keep-away.
				if( IsTriggerUp() || ( GetNonVRButtonUp() && !justGrabbed ) ) {
					if( pc && !pc.HasKeepAway() ) {
						EndInteraction( true );
					}
				}
			}

			if( !GetNonVRButton() ) {
				justGrabbed = false;
			}

			// Every 0.125 s, a held BaitGunBullet or AiWander is checked for network authority.
			// Other types never reach this check because BeginInteraction set nextOwnershipTest to
			// float.MaxValue.
			if( held != null && Time.time > nextOwnershipTest ) {
				nextOwnershipTest = Time.time + ownershipTestDelay;
				PhotonMonoBehaviour pp = held as BaitGunBullet;
				if( !pp ) {
					pp = held as AiWander;
				}
				if( pp && !pp.hasAuthority ) {
					// We lost ownership, release!
					EndInteraction( false );
				}
			}
		}

		static Vector3 defaultHeldPosition = new Vector3(0f, 0.125f, 0.5f);

		/// <summary>
		/// Hold targets in the player's frame, set by BeginInteraction and read by FixedUpdate:
		/// where the anchor should sit, which local point of the object is the anchor (its extents
		/// center), and its rotation relative to the player.
		/// </summary>
		Vector3 interactingLocalPosition;
		Vector3 heldLocalPosition;
		Quaternion interactingLocalRotation;

		/// <summary>
		/// Damping gains, speed caps (48 in tractor mode), angular speed cap and per-second limits
		/// on velocity change for FixedUpdate. ksGain is the throw spin and grabRetroForceGain is
		/// the throw recoil.
		/// </summary>
		const float kd = 10f;
		const float kdAng = 5f;

		const float maxHeldSpeed = 16f;
		const float maxHeldSpeedGizmo = 48f;
		const float maxHeldW = 5f;
		const float maxHeldAcc = 40f;
		const float maxHeldAccAng = 10f;
		const float ksGain = 1.5f;
		internal const float grabRetroForceGain = -0.125f;

		void FixedUpdate() {

			// Skips the step with no held Rigidbody or an inactive held object.
			if(heldRb==null || !heldGo.activeInHierarchy) {
				return;
			}

			PlayerCharacter pc = PlayerCharacter.localInstance;
			Transform heldTransform = heldGo.transform;

			float dtf = PlayerLoopManager.fixedDeltaTime;

			if(pc!=null) {
				// Tractor mode applies in a gizmo or while holding a FloaterVoxelData; it raises
				// the speed cap and splits the push by mass.
				bool isGizmoTractor = pc.isInGizmo || held is FloaterVoxelData;

				AiWander wander = held as AiWander;
				// A held AiWander has its own movement suspended each step. If it carries a flag,
				// quirkball or keep-away item, Random.Range(0,64) gives 0 to 63, so the player
				// takes 30 physical damage on about 1 step in 64.
				if( wander ) {
					wander.DisableActiveMovement( 1f );
					if( wander.HasFlagOrQuirkballOrKeepAway() ) {
						if(Random.Range(0,64) == 0) {
							// In this game, we want to hurt people when they press up really close to a ball head.
							pc.TakeDamage( 30f, wander.id, WeaponFamily.none, true, Damage.Type.physical );
						}
					}
				}

				// Remaining rotation from the object to the player's rotation times the stored
				// relative rotation; its angle is wrapped before use.
				Quaternion angularTarget = pc.rb.rotation * interactingLocalRotation * Quaternion.Inverse(heldTransform.rotation);

				angularTarget.ToAngleAxis(out float angleDegree, out Vector3 axis);
				angleDegree = uMath.WrapAngleD(angleDegree);

				float ks = UGen.CritDampingKs(15f);
				float ksAng = UGen.CritDampingKs(7.5f);

				Vector3 targetPosition = pc.GetHeldPositionInFixedUpdate(interactingLocalPosition);
				float3 pc_com = pc.rb.worldCenterOfMass;
				float3 diffPosition = targetPosition - heldTransform.TransformPoint(heldLocalPosition); // Done the V3 way so we can consider bounds.


				Rigidbody grabbeeRb = pc.GetEffectiveRigidbody();
				float3 com_offset = pc_com - grabbeeRb.worldCenterOfMass;

				// Desired angular velocity is currentW plus dt times (axis*angle*ksAng minus
				// currentW*kdAng), capped at 5 rad/s. The change from currentW is then limited
				// along that direction to maxHeldAccAng*dt and applied as torque.
				if( angleDegree != 0f ) {
					angleDegree *= Mathf.Deg2Rad;

					Vector3 currentW = heldRb.angularVelocity;

					Vector3 diffW = axis * (angleDegree * ksAng) - currentW * kdAng;
					Vector3 accel = currentW + diffW * dtf;

					float desiredSpeed = accel.magnitude;
					if( desiredSpeed > maxHeldW ) {
						accel *= maxHeldW / desiredSpeed;
					}

					Vector3 acceleration = accel - currentW;
					float currentAcc = Vector3.Dot( acceleration, accel.normalized ); // "How much work can we possibly do"?
					if( currentAcc > maxHeldAccAng * dtf ) {
						acceleration *= maxHeldAccAng * dtf / currentAcc;
					}
					heldRb.AddTorque( acceleration, ForceMode.Acceleration );
				}

				// Works relative to the player body's velocity at the player's center of mass
				// (linear velocity plus angular velocity cross offset), so a moving or spinning
				// player carries the object along.
				float3 vp = (float3)grabbeeRb.velocity + math.cross( grabbeeRb.angularVelocity, com_offset );
				float3 vd = (float3)heldRb.velocity - vp;
				// acc is the relative velocity to reach this step, capped at 16 (48 in tractor
				// mode); for example, a magnitude of 20 is scaled by 0.8.
				float3 diffV = diffPosition * ks - vd * kd;
				float3 acc = vd + diffV * dtf;

				float desiredSpeedV = u.Geometry.Length(acc);
				float maxSpeed = isGizmoTractor ? maxHeldSpeedGizmo : maxHeldSpeed;

				if( desiredSpeedV > maxSpeed ) {
					acc *= maxSpeed / desiredSpeedV;
				}
				// Only the part of the change along acc is limited, to 40 per second times dt.
				float3 accelerationV = acc - vd;
				float currentAccV = u.Geometry.Dot( accelerationV, u.Quat.normalizedSafe(acc) ); // "How much work can we possibly do"?

				if( currentAccV > maxHeldAcc * dtf ) {
					accelerationV *= maxHeldAcc * dtf / currentAccV;
				}

				// Removes gravity's velocity change over one step from the requested change.
				accelerationV -= math.float3(Physics.gravity)*dtf;

				float3 mrb, mheldRb;
				mrb = mheldRb = 1f;

				// Splits the change between the held body and the player by inverse mass,
				// normalized so the two weights sum to 1 per axis. For example, savedMass 6 and
				// player mass 2 give 1/6 and 1/2, which normalize to 0.25 for the held body and
				// 0.75 for the opposite push on the player. A floater outside a gizmo splits x and
				// z 0.5 each, with only y using savedMass.
				if( isGizmoTractor ) {
					// This code balances it,
					if( held is FloaterVoxelData && !pc.isInGizmo ) {
						float3 Q = 1f / math.float3(grabbeeRb.mass, savedMass, grabbeeRb.mass);
						mrb = Q;
						mheldRb = 1f / grabbeeRb.mass;
					}
					else {
						mrb = 1 / savedMass;      // still used for damping, shouldn't vary.
						mheldRb = 1f / grabbeeRb.mass;   // inverted for reuse.
					}
					float3 QK = mrb + mheldRb;
					float3 QD = 1f / QK;
					mrb *= QD;
					mheldRb *= QD;
				}

				heldRb.AddForce( mrb * accelerationV, ForceMode.Acceleration );
				if( isGizmoTractor ) {
					float3 fForce = accelerationV * -mheldRb;

					// In a gizmo, the reaction is added straight to the player body's velocity,
					// and com_offset cross the push to its angular velocity; otherwise it is
					// applied as an acceleration.
					if( pc.isInGizmo ) {
						Vector3 linear = fForce;
						Vector3 angular = u.Geometry.Cross( com_offset, fForce );

						grabbeeRb.velocity += linear;
						grabbeeRb.angularVelocity += angular;
					}
					else {
						grabbeeRb.AddForce( fForce, ForceMode.Acceleration );
					}
				}
			}
		}

		[System.Diagnostics.Conditional("UNITY_STANDALONE_WIN")]
		public void TriggerHapticPulse( ushort durationMicroSec = fullHapticIntensity ) {

		}

		[System.Diagnostics.Conditional("UNITY_STANDALONE_WIN")]
		public void LongHapticPulse( float seconds = 0.25f, ushort impulse = fullHapticIntensity )
		{
		}

		System.Collections.IEnumerator DoLongHapticPulse( float seconds, ushort impulse )
		{
			yield break;
		}

		[System.Diagnostics.Conditional("UNITY_STANDALONE_WIN")]
		public void LongHapticPulseWhileNotNull( UnityEngine.Object whileNotNull, float seconds, ushort impulse = fullHapticIntensity ) {
		}

		System.Collections.IEnumerator DoLongHapticPulseWhileNotNull( UnityEngine.Object whileNotNull, float seconds, ushort impulsed ) {
			yield break;
		}

		internal void ClearOutline() {
			UGen.ClearOutline( heldGo );
		}

		/// <summary>
		/// Hold fields are nulled before Dropped is called, so anything that reads them from
		/// Dropped finds the hand empty. Mass and material are restored, and Dropped runs only if
		/// the object still exists.
		/// </summary>
		void ClearHeld( bool isThrow ) {

			IHandInteractable saveHeld = held;
			GameObject saveHeldGo = heldGo;

			held = null;
			heldGo = null;
			if( heldRb ) {
				heldRb.mass = savedMass;
			}
			heldRb = null;
			if( saveHeldGo ) {
				Collider co = saveHeldGo.GetComponent<Collider>();
				if( co ) {
					co.sharedMaterial = savedMaterial;
				}
				saveHeld.Dropped( isThrow );
			}
		}

		/// <summary>
		/// Needs a local player; an object already in a gizmo loses its outline.
		/// </summary>
		public void BeginInteraction(IHandInteractable interactable, GameObject go ) {
			PlayerCharacter pc = PlayerCharacter.localInstance;
			if( !pc ) {
				return;
			}
			if( go != null && GizoStaticHelper.IsInGizmo( go ) ) {
				UGen.ClearOutline( go );
			}

			heldRb = null;
			heldGo = null;

			// The interactable supplies the object to hold; if it returns null, no hold starts.
			go = interactable.Grabbed();
			if( go == null ) {
				return;
			}

			held = interactable;
			heldGo = go;
			heldRb = go.GetComponent<Rigidbody>();

			// adjust mass:

			if( heldRb ) {
				// A FloaterVoxelData is held at mass 32, and 32 is also what gets saved and
				// restored. Other bodies are held at mass 2 and get their own mass back.
				if( held is FloaterVoxelData ) {
					savedMass = heldRb.mass = 32f;
				}
				else {
					savedMass = heldRb.mass;
					heldRb.mass = 2f;
				}
			}

			Extents ge = u.Geometry.ComputeLocalExtents( go );
			Quaternion rotation = go.transform.rotation;
			// Gizmo objects keep only the turn part of their rotation.
			if( u.Gizmo.Is(go)) {
				rotation = u.Quat.ExtractTurn(rotation);
			}

			interactingLocalRotation = u.Quat.Inverse( pc.tr.rotation ) * rotation;
			// A floater's anchor is the player origin point. In a gizmo the object is lifted by
			// its extent along the player's up; otherwise it sits 0.125 up and at -0.5 plus its
			// extent along forward. For example, extents (0.5, 0.25, 1) with capV (0, 0, 1) give
			// cap 1 and z 0.5.
			if( held is FloaterVoxelData ) {
				interactingLocalPosition = new Vector3( 0f, 0f, 0f );
			}
			else if( pc.isInGizmo ) {
				Vector3 capV = u.Quat.TDot( rotation, u.Quat.Y( pc.tr.rotation ) );

				float gizmoCap =
					Mathf.Abs( ge.extents.y*capV.y ) +
					Mathf.Abs( ge.extents.z*capV.z ) +
					Mathf.Abs( ge.extents.x*capV.x );
				interactingLocalPosition = new Vector3( 0f, gizmoCap, 0f );
			}
			else {
				Vector3 capV = u.Quat.TDot( rotation, u.Quat.Z( pc.tr.rotation ) );

				float cap =
					Mathf.Abs( ge.extents.y*capV.y ) +
					Mathf.Abs( ge.extents.z*capV.z ) +
					Mathf.Abs( ge.extents.x*capV.x );

				interactingLocalPosition = new Vector3( 0f, 0.125f, -0.5f + cap );
			}

			heldLocalPosition = ge.center;

			// The collider is frictionless while held; ClearHeld puts the saved material back.
			Collider collider = go.GetComponent<Collider>();
			if( collider ) {
				savedMaterial = collider.sharedMaterial;
				collider.sharedMaterial = u.Dynamics.frictionlessMaterial;
			}

			// A BaitGunBullet or AiWander takes network ownership and is rechecked by Update every
			// 0.125 s; anything else is never checked.
			PhotonMonoBehaviour p = interactable as BaitGunBullet;
			if( !p ) {
				p = interactable as AiWander;
			}
			if( p ) {
				p.TakeOwnership();
				nextOwnershipTest = Time.time + ownershipTestDelay;
			}
			else {
				nextOwnershipTest = float.MaxValue;
			}

			VoxelData voxel = go.GetComponent<VoxelData>();
			if( voxel != null && voxel.voxelType == VoxelType.sphereNonStick && GameStateManager.IsCommonsOutpost ) {
				UGen.GALogMinigameEvent( "MiniBowlingEnterCommons", "" );
			}
		}

		/// <summary>
		/// CleanHolding runs first, so a destroyed or inactive object is cleared without a throw
		/// and skips the rest. Sound, lastHeld and a throwEndTime 1 s ahead are then recorded.
		/// </summary>
		public void EndInteraction( bool isThrow = false ) {
			CleanHolding();
			if( held != null ) {
				UGen.ClearOutline( heldGo );
				MasterAudio.PlaySound3DAtVector3AndForget( "blockThrow", heldGo.transform.position );
				NVRPlayer.lastHeld = heldGo;
				NVRPlayer.throwEndTime = Time.time + 1f;

				Rigidbody rb = heldRb;

				// Throws only with a Rigidbody. If the aimed hit is more than 3 units from the
				// body it is launched; otherwise it is stopped and snapped by
				// GetPlacementOrientation.
				if( rb & isThrow ) {

					PlayerCharacter pc = PlayerCharacter.localInstance;
					if( pc ) {
						if( Vector3.Distance( trajectoryRenderer.latestRaycastHit.point, rb.transform.position ) > PLACE_DISTANCE ) {
							// Launch velocity is the camera-turned throwVelocity plus the player's
							// velocity, with 1.5 spin about the camera's right axis and a 0.5 s
							// grab cooldown. In a gizmo, the player body gets a recoil of -0.125
							// times that velocity.
							Vector3 thrownVelocity = SingleMonoBehaviour<CameraManager>.instance.transform.rotation * throwVelocity + pc.rb.velocity;
							rb.velocity = thrownVelocity;
							rb.angularVelocity += SingleMonoBehaviour<CameraManager>.instance.transform.right * ksGain;
							grabCooldownEnd = Time.time+0.5f;
							if( pc && pc.isInGizmo ) {
								Rigidbody pcBody = pc.GetEffectiveRigidbody();
								Vector3 retroForce = thrownVelocity * grabRetroForceGain;
								pcBody.AddForceAtPosition( retroForce, pc.rb.worldCenterOfMass, ForceMode.Acceleration );
							}
						}
						else {
							// Falls as normal
							rb.velocity = Vector3.zero;
							rb.angularVelocity = Vector3.zero;
							(Vector3 position, Vector3 rotation) = GetPlacementOrientation(rb.transform.position, rb.transform.eulerAngles);

							rb.transform.position = position;
							rb.transform.eulerAngles = rotation;
						}
					}
				}

				// Throw analytics in the pre-lobby read heldGo, so they must run before ClearHeld.
				if( isThrow && NetworkManager.isPreLobby ) {
					BellaRenAnalytics.Dispatch( BellaRenAnalytics.Trigger.ThrowBlocks );
					BellaRenAnalytics.SendCohortEvent( "ActivityInCommons" );
					UGen.GALogEventByOutpostType( "CommonsNewThrowBlock", OvermapOutpostType.Commons );

					UGen.GALogEventByOutpostType( "BackyardThrowBlock", OvermapOutpostType.PVP_0 );
					UGen.GALogEventByOutpostType( "BackyardThrowBlock", OvermapOutpostType.PVP_1 );
					UGen.GALogEventByOutpostType( "BackyardThrowBlock", OvermapOutpostType.PVP_2 );

					VoxelData voxel = heldGo.GetComponent<VoxelData>();
					if( voxel != null && voxel.voxelType == VoxelType.sphereNonStick && GameStateManager.IsCommonsOutpost ) {
						UGen.GALogMinigameEvent( "MiniBowlingExitCommons", "MiniBowlingEnterCommons" );
					}
				}

				ClearHeld( isThrow );
			}
		}
		
		/// <summary>
		/// Snaps each axis to an odd coordinate and each Euler angle to a multiple of 90. C#'s %
		/// keeps the sign, so 3.4 → 2 → 3 and -3.4 → -2 → -3; an angle of 100 → RoundToInt(1.11) =
		/// 1 → 90.
		/// </summary>
		internal (Vector3 position, Vector3 rotationEuler) GetPlacementOrientation( Vector3 position, Vector3 rotation ) {
			float x = position.x - position.x%2;
			float y = position.y - position.y%2;
			float z = position.z - position.z%2;

			position.x = x + (x>0f ? 1 : -1);
			position.y = y + (y>0f ? 1 : -1);
			position.z = z + (z>0f ? 1 : -1);
			rotation.x = Mathf.RoundToInt(rotation.x/90f)*90;
			rotation.y = Mathf.RoundToInt(rotation.y/90f)*90;
			rotation.z = Mathf.RoundToInt(rotation.z/90f)*90;
			return (position, rotation);
		}

		/// <summary>
		/// True when a 0.1875-radius sphere placed 0.25 above the top of the bounds touches a
		/// no-path or kinematic cube, ignoring triggers.
		/// </summary>
		static bool IsObjectAbove( Collider collider ) {
			Bounds bounds = collider.bounds;
			return Physics.CheckSphere(
				new Vector3( bounds.center.x, bounds.center.y + bounds.extents.y + 0.25f, bounds.center.z ),
				0.1875f,
				Layer.noPathCubeMask | Layer.kinematicCubeMask,
				QueryTriggerInteraction.Ignore
			);
		}

		(IHandInteractable closest, GameObject closestGo) GetClosest() {
			PlayerCharacter pc = PlayerCharacter.localInstance;
			if( !pc ) {
				return (null, null);
			}
			IHandInteractable closest = null;
			float minSqrDist = float.MaxValue;
			Vector3 point = pc.handPosition;
			const int grabbableLayerMask = Layer.defaultMask | Layer.dynamicCubeMask | Layer.noPathCubeMask | Layer.playerMask | Layer.botMask | Layer.pickupMask | Layer.flagMask | Layer.kinematicCubeMask;
			// Results go into a shared buffer; only the first hitCount entries are from this
			// query.
			int hitCount = Physics.OverlapSphereNonAlloc( point, pc.grabRadius, Geometry.physicsOverlapBuffer, grabbableLayerMask, QueryTriggerInteraction.Collide );

			GameObject closestGo = null;

			for( int i = 0; i < hitCount; i++ ) {
				Collider col = Geometry.physicsOverlapBuffer[i];
				IHandInteractable go = col.GetComponent<IHandInteractable>();
				// A candidate must be interactable, not already held and accept interaction;
				// candidates are ranked by plain distance from the hand point to their bounds
				// center.
				if( !go.IsNull() && held!=go && go.CanInteract( pc.hasWeapon, held ) ) {
					float d = Vector3.Distance( point, col.bounds.center );
					if( d < minSqrDist ) {
						// In ball or keep-away mode, the first pickable FlagHandler nearer than
						// the current best is returned at once.
						if( ScoreManager.isDaldatecBallOrKeepAway ) {
							if( go is FlagHandler fh ) {
								if( Time.time < fh.validPickupTime ) {
									continue;
								}
								return (go, col.gameObject);
							}
						}
						if( go is VoxelData && IsObjectAbove(col) && !u.Gizmo.Get( col.transform ) ) {
							// Also, don't allow you to target an object that has something above it.
							continue;
						}

						minSqrDist = d;
						closest = go;
						closestGo = col.gameObject;
					}
				}
			}

			// With no hand target in certain outpost modes, a forward raycast from this hand up to
			// sightInspectDistance can pick an object that is both sight- and hand-interactable.
			if( closest == null ) {

				if( ( GameStateManager.IsPvPOutpost && !BackyardBrawlMiniGame.SessionIsActive ) || GameStateManager.IsMovementOutpost || GameStateManager.isPreviewMode ) { // If there is no blossom block, see if there is an interactable sights thing  

					RaycastHit hitInfo;
					const int layerMask = Layer.defaultMask | Layer.dynamicCubeMask | Layer.noPathCubeMask | Layer.botMask | Layer.pickupMask | Layer.flagMask | Layer.kinematicCubeMask;
					if( Physics.Raycast( transform.position, transform.forward, out hitInfo, pc.sightInspectDistance, layerMask ) ) {
						if( hitInfo.collider.gameObject.GetComponent<ISightInteractable>() != null ) {
							closest = hitInfo.collider.gameObject.GetComponent<IHandInteractable>();
							if( closest != null ) {
								closestGo = hitInfo.collider.gameObject;
							}
						}
					}
				}
			}

			return (closest, closestGo);
		}

		/// <summary>
		/// Update passes go from the same GetClosest result as a non-null closest, so go is set
		/// here.
		/// </summary>
		void PickupClosest(IHandInteractable closest, GameObject go)
		{
			BeginInteraction( closest, go );
			MasterAudio.PlaySound3DAtVector3AndForget( "blockGrab", go.transform.position );
		}

		//Private Functions
		private void SetDeviceIndex(int index)
		{

		}
	}
}
