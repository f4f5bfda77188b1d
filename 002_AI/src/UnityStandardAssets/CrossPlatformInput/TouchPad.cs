/*
 * Turns pointer events on a UI touch area into one output chosen by controlType: camera turn and
 * pitch on the local player, joystick axes built from accumulated drag, or raw deltas passed to
 * onDrag. When building is allowed, a press over a voxel block also arms a long-press delete,
 * which Update completes once the hold passes its time threshold. A release that stayed short and
 * small counts as a tap, which places a block or pulses the shoot, melee or jump button. In camera
 * mode a release can also fling leftover turn. LeanTouch gestures feed pinch zoom in selfie mode.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Lean.Touch;
using System;
using System.Collections.Generic;

namespace UnityStandardAssets.CrossPlatformInput
{
	public class TouchPad : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler, IInitializePotentialDragHandler
	{
		public enum ControlType { Camera, Input, BindingDistribution, None }
		public ControlType controlType;
		public bool tapToShoot = true;
		public bool tapToJump;

		[SerializeField] private ControllerButton tapToMeleeButton;
		[SerializeField] private ControllerButton tapToShootButton;
		[SerializeField] private ControllerButton tapToJumpButton;

		public float Xsensitivity = 1f;
		public float Ysensitivity = 1f;


		[Range(0f, 0.95f)] public float							inertia = 0.5f;
		/// <summary>
		/// Pointer id of the most recent press; -1 after its release. Drags and releases from any
		/// other pointer skip tap, delete and camera handling.
		/// </summary>
		private int 											activeFinger = -1;

		/// <summary>
		/// Joystick-mode running drag per axis, plus the sign of the last drag on each axis that
		/// reached deadZone.
		/// </summary>
		private Vector2											accumulatedDelta = Vector2.zero;
		private Vector2Int										deltaDirections = Vector2Int.zero;

		/// <summary>
		/// Set on press and cleared on release. In selfie mode OnGesture resets it from the finger
		/// count, and while it is set, drags are dropped so a pinch does not also turn the camera.
		/// </summary>
		private bool											isMultiTouch = false;

		/// <summary>
		/// A touch stays a tap only while it is within this many pixels of the press point and
		/// younger than swipeTimeThreshold; 13 px of travel or 0.25 s of real time turns it into a
		/// swipe.
		/// </summary>
		public float											swipeDistanceThreshold = 12f;
		private Vector2											currPos = Vector2.zero;
		private Vector2											tapPos = Vector2.zero;
		private float											touchTime = 0;
		private int												touchCount = 0;

		private bool											tapInvalid = false;

		private const float										swipeTimeThreshold = 0.25f;

		internal Action<float>									onPinch = delegate (float x) { };

		/// <summary>
		/// Dragging farther than this from the press point, outside a long press, cancels the
		/// pending delete.
		/// </summary>
		public float											deleteDragThreshold = 64f;
		private GameObject										chosenDeleteBlock;
		private float         									deleteTimestamp;
		private float 											normalDeleteTimeThreshold = 0.75f;
		private float 											quickDeleteTimeThreshold = 0.2f;
		private bool 											canLongDelete;
		private bool 											isInLongPress;

		public bool 											controlsCameraRebound = false;
		public float 											zoomScale = 3f;

		public string 											HorizontalAxisName = "Horizontal";
		public string 											VerticalAxisName = "Vertical";
		public float 											xMaxMovementRange = 100f;
		public float 											yMaxMovementRange = 100f;

		/// <summary>
		/// Compared against the scaled per-event drag, not against pixels.
		/// </summary>
		public float 											deadZone = 5f;


		internal Action<Vector2>								onDrag = delegate (Vector2 dragDelta) { };

		private Vector2 										dragVel = Vector2.zero;

		/// <summary>
		/// Count of presses not yet released. It is zeroed in OnEnable, and Update rebounds pitch
		/// only while it is zero.
		/// </summary>
		private int 											activeInputCount = 0;

		internal Action 										onMultiUp;
		internal Action 										onMultiDown;

		public void OnInitializePotentialDrag(PointerEventData eventData)
		{
			// With no drag threshold, OnDrag fires from the very first movement, so tap distance
			// and timing see every move.
			eventData.useDragThreshold = false;
		}

		void EndLongDelete()
		{
			canLongDelete = false;
			if(SingleMonoBehaviour<LongPressDeleteMeter>.instance)SingleMonoBehaviour<LongPressDeleteMeter>.instance.EndFill();
			chosenDeleteBlock = null;
		}

		void CheckPickedForDelete()
		{
			// Have you dragged off of the thing you are holding?
			if (chosenDeleteBlock == null)return;
			// Re-picks the block under the pointer each frame; landing on another block or on
			// empty space cancels the pending delete.
			VoxelData pickedBlock = ConstructionManager.PickBlock(SingleMonoBehaviour<CameraManager>.instance.ScreenPointToRay(Input.mousePosition), -1f);
			if (pickedBlock == null || pickedBlock.gameObject != chosenDeleteBlock)
			{
				EndLongDelete();
			}
		}

		void Update()
		{
			// In gizmo race joystick mode, with rebound on and no finger down, the player's pitch
			// eases toward level each frame until it is within 0.01 of zero.
			if(controlType == ControlType.Input && controlsCameraRebound && activeInputCount == 0 && CameraManager.isGizmoRace)
			{
				PlayerCharacter p = PlayerCharacter.localInstance;
				if(p != null)
				{
					if(p.viewPitch > 0.01f || p.viewPitch < -0.01f)
					{
						p.viewPitch = Mathf.SmoothStep(p.viewPitch, 0f, Time.deltaTime * 10f);
					}
				}
			}
			ProcessDelete();
		}

		/// <summary>
		/// The hold needed to delete: 0.75 s normally, 0.2 s while isInLongPress is set.
		/// </summary>
		float delTimeThreshold => isInLongPress ? quickDeleteTimeThreshold : normalDeleteTimeThreshold;

		void ProcessDelete()
		{
			if(NetworkManager.isBuildObserver){
				return;
			}
			
			CheckPickedForDelete();

			if (NetworkManager.canBuild && canLongDelete)
			{
				if (Input.GetMouseButton(0))
				{
					// The hold is measured from the press or from the last delete. For example,
					// pressed at t=10 with the 0.75 s threshold, the delete fires on the first
					// frame after t=10.75.
					if (Time.time > deleteTimestamp + delTimeThreshold)
					{
						VoxelData pickedBlock = ConstructionManager.PickBlock(SingleMonoBehaviour<CameraManager>.instance.ScreenPointToRay(Input.mousePosition), -1f);
						if (pickedBlock && pickedBlock.gameObject == chosenDeleteBlock)
						{
							// The undo entry is pushed before removal. EndLongDelete runs whether
							// or not the pick still matched, so one press removes at most one
							// block.
							UndoStack.PushUndo(new UndoStack.BoxAction(pickedBlock.gameObject, false));
							ConstructionManager.Remove(pickedBlock.gameObject); 
							deleteTimestamp = Time.time;
							UGen.GALogEvent("BuildLongDelete");
						}

						EndLongDelete();
					}
				}
			}
		}

		public void OnDrag(PointerEventData data)
		{
			// This allows us to detect pinching without getting crazy drag deltas
			if (data.pointerId != activeFinger)
			{
				return;
			}
			if (SelfieCameraController.selfieModeActive && isMultiTouch)
			{
				return;
			}

			currPos = data.position;

			Vector2 dragDelta;
			if(!tapInvalid)
			{
				// Both distances are measured from the press point, not from the previous event.
				bool failedDistanceThreshold = (data.position - tapPos).magnitude > swipeDistanceThreshold;
				bool canDeleteDrag = (data.position - tapPos).magnitude > deleteDragThreshold;

				if(failedDistanceThreshold || Time.realtimeSinceStartup - touchTime >= swipeTimeThreshold)
				{
					tapInvalid = true;
				}

				if(canDeleteDrag  && !isInLongPress)
				{
					EndLongDelete();
				}
			}

			if(tapInvalid)
			{
				tapInvalid = true;
				// Both axes are divided by screen width, which keeps sensitivity independent of
				// resolution and aspect. By default Y is negated, and the invert setting flips
				// that, the reverse of how X is handled.
				dragDelta = new Vector2(((data.delta.x / Screen.width) * Xsensitivity) * (SettingsManager.camereaInvertX ? -1f : 1f),
													((data.delta.y / Screen.width) * Ysensitivity) * (SettingsManager.camereaInvertY ? 1f : -1f));
			}
			else
			{
				// Until the touch is ruled out as a tap, drags yield zero, so a tap does not nudge
				// the camera or the joystick.
				dragDelta = Vector2.zero;
			}

			if(controlType == ControlType.Camera)
			{
				if ((CameraManager.isThirdPerson || CameraManager.isFirstPerson) && !UGen.IsMouseOverUI())
				{
					PlayerCharacter p = PlayerCharacter.localInstance;
					if (p)
					{
						// A pending targeting flag scales only this one drag and is consumed here.
						float sensitivityScale = TouchPad.isTargeting ? 0.3243f : 1f;
						TouchPad.isTargeting = false;
						dragDelta *= sensitivityScale;
						p.ApplyTurnAndPitch(dragDelta.x, dragDelta.y, false);
					}
				}
			}
			else if(controlType == ControlType.Input)
			{
				Vector2Int currentDirections = new Vector2Int(Math.Sign(dragDelta.x), Math.Sign(dragDelta.y));
				Vector2 deltaMagnitudes = new Vector2(Mathf.Abs(dragDelta.x), Mathf.Abs(dragDelta.y));

				// A sign flip resets an axis's sum only when the new drag reaches deadZone;
				// smaller opposing jitter just reduces the sum.
				if(currentDirections.x != deltaDirections.x && deltaMagnitudes.x >= deadZone)
				{
					deltaDirections.x = currentDirections.x;
					accumulatedDelta.x = 0f;
				}

				if(currentDirections.y != deltaDirections.y && deltaMagnitudes.y >= deadZone)
				{
					deltaDirections.y = currentDirections.y;
					accumulatedDelta.y = 0f;
				}

				accumulatedDelta += dragDelta;

				// The movement ranges are paired with -1 and 1 so a larger range needs more
				// accumulated drag for the same axis value.
				Vector2 output = new Vector2(u.FloatN.RemapClamp(accumulatedDelta.x, -xMaxMovementRange, xMaxMovementRange, -1f, 1f),
											 u.FloatN.RemapClamp(accumulatedDelta.y, -yMaxMovementRange, yMaxMovementRange, -1f, 1f));

				if(CameraManager.isGizmoRace)
				{
					PlayerCharacter p = PlayerCharacter.localInstance;
					if(p)
					{
						// In gizmo race the same drag also turns the player, passing true where
						// camera mode passes false.
						p.ApplyTurnAndPitch(dragDelta.x, dragDelta.y, true);
					}
				}

				CrossPlatformInputManager.SetAxis(HorizontalAxisName, output.x);

				// As opposed to the camera input, UP JOYSTICK ON PHONE MUST BE -1.
				// This is because, by default on phones joystick up = 1 and down = -1.
				// Hence, we invert it for mobile input.
				CrossPlatformInputManager.SetAxis(VerticalAxisName, -output.y);
			}

			else if(controlType == ControlType.BindingDistribution)
			{
				// Binding distribution mode hands the zeroed or scaled delta to onDrag and sets no
				// axes.
				onDrag(dragDelta);
			}
		}

		public void OnMultiDown(List<LeanFinger> fingers)
		{
		}

		public void OnMultiUp(List<LeanFinger> fingers)
		{
		}

		/// <summary>
		/// Set through StunTapToAction to suppress the tap action of the current touch; cleared
		/// when the active finger is released.
		/// </summary>
		bool _stunTapTo;
		internal void StunTapToAction()
		{
			_stunTapTo = true;
		}

		public void OnPointerDown(PointerEventData data)
		{
			if (controlType == ControlType.Input)
			{
				// Joystick mode recenters on every press and on every release.
				ResetInputDeltas();
			}
			activeFinger = data.pointerId;
			tapPos = data.position;
			touchTime = Time.realtimeSinceStartup;
			tapInvalid = false;
			isMultiTouch = true;
			activeInputCount++;

			if (NetworkManager.canBuild)
			{
				VoxelData pickedBlock = ConstructionManager.PickBlock(SingleMonoBehaviour<CameraManager>.instance.ScreenPointToRay(Input.mousePosition), -1f);

				// Long delete arms only for a single touch over a block while ConstructionManager
				// allows long presses. The meter fills over the same threshold that ProcessDelete
				// checks.
				if (!ConstructionManager.preventLongPress && Input.touchCount < 2 && pickedBlock) // You're only allowed to long delete with one finger.
				{
					chosenDeleteBlock = pickedBlock.gameObject;
					canLongDelete = true;
					deleteTimestamp = Time.time;
					SingleMonoBehaviour<LongPressDeleteMeter>.instance.StartFill(delTimeThreshold);
				}
			}
		}

		void OnEnable()
		{
			// Unsubscribing first keeps repeated enables from registering OnGesture twice.
			LeanTouch.OnGesture -= OnGesture;
			LeanTouch.OnGesture += OnGesture;

			activeInputCount = 0;
		}

		public void OnPointerUp(PointerEventData data)
		{
			if (controlType == ControlType.Input)
			{
				ResetInputDeltas();
			}

			touchCount = LeanTouch.Fingers.Count;
			activeInputCount--;

			isMultiTouch = false;

			// Every finger updates the counters above, but only the active finger goes on to tap,
			// delete and fling handling.
			if (activeFinger != data.pointerId)
			{
				return;
			}

			EndLongDelete();
			isInLongPress = false;

			// Taps are handled only when something can use them: a shoot or jump button, or build
			// mode.
			if (tapToShootButton != null || tapToJumpButton != null || NetworkManager.canBuild)
			{
				// Small and short enough swipe gets counted as tap to shoot.
				if (!_stunTapTo && (Time.realtimeSinceStartup - touchTime) <= swipeTimeThreshold && !tapInvalid)
				{
					PlayerCharacter pChar = PlayerCharacter.localInstance;
					if (pChar)
					{
						if (NetworkManager.canBuild)
						{
							// A tap places a block unless the joystick is showing or an armed
							// delete has passed half its hold time. For example, with the 0.2 s
							// threshold, releasing 0.15 s after arming places nothing.
							bool isValidPlacementTap = !OnscreenJoystick.JoystickIsVisible;
							bool notQuickDeleteDrag = !canLongDelete || Time.time < deleteTimestamp + (delTimeThreshold * 0.5f);
							if(isValidPlacementTap && notQuickDeleteDrag)
							{
								ConstructionManager.ProcessConstruction(data.position, true, false);
							}
						}
						else
						{
							if (tapToShootButton != null)
							{
								// Holding an object or a silo pulses shoot outside rampage.
								// Separately, a weapon pulses shoot, and having no weapon pulses
								// melee outside gizmos and passive spaces.
								if(InteractButton.heldObject != null || InteractButton.siloObject != null)
								{
									if(!ScoreManager.isRampage){
										tapToShootButton?.DownOneFrame();
									}
								}

								if (pChar.hasWeapon)
								{
									tapToShootButton?.DownOneFrame();
								}
								else if (!PlayerCharacter.localInstance.isInGizmo && !GameStateManager.IsPassiveSpace)
								{
									tapToMeleeButton?.DownOneFrame();
								}
							}

							if (tapToJumpButton != null)
							{
								tapToJumpButton.DownOneFrame();
							}
						}
					}
				}
			}

			_stunTapTo = false;
			// Dropping ownership means later drags are ignored until the next press.
			activeFinger = -1;

			if (controlType == ControlType.Camera)
			{
				if (CameraManager.isThirdPerson || CameraManager.isFirstPerson)
				{
					if (!UGen.IsMouseOverUI())
					{
						PlayerCharacter pChar = PlayerCharacter.localInstance;

						if (pChar)
						{
							// dragVel covers only the movement since the last OnDrag. If it
							// exceeds 1 px and the player's last turn or pitch delta exceeds 2,
							// both deltas are reapplied clamped to 16 with their own sign, so a
							// TurnDelta of -20 turns by -16.
							dragVel = data.position - currPos;
							float turnPower = Mathf.Abs(pChar.TurnDelta);
							float pitchPower = Mathf.Abs(pChar.PitchDelta);

							float turnDir = Mathf.Sign(pChar.TurnDelta);
							float pitchDir = Mathf.Sign(pChar.PitchDelta);

							if (dragVel.sqrMagnitude > 1f)
							{
								if (turnPower > 2f || pitchPower > 2f)
								{
									pChar.ApplyTurnAndPitch(turnDir * Mathf.Clamp(turnPower, 0f, 16f),
														pitchDir * Mathf.Clamp(pitchPower, 0f, 16f),
														false);
								}
							}

							// The deltas are zeroed whether or not a fling happened, so the next
							// release never reuses them.
							pChar.TurnDelta = 0f;
							pChar.PitchDelta = 0f;
						}
					}
				}
			}
		}

		void OnGesture(List<LeanFinger> fingers)
		{
			if (SelfieCameraController.selfieModeActive)
			{
				// The pinch ratio minus 1 is the signed change. With two or more fingers, its size
				// must exceed the selfie threshold, and onPinch receives it negated: a ratio of
				// 1.05 sends -0.05 if 0.05 is above the threshold.
				float pinchRatio = (LeanGesture.GetPinchRatio(fingers, 0f) - 1f);
				float ratioMinusSelfieThreshold = Mathf.Abs(pinchRatio) - MobileCameraTweakables.SelfiePinchThreshold;

				isMultiTouch = false;
				if (fingers.Count >= 2)
				{
					isMultiTouch = true;

					if(ratioMinusSelfieThreshold > 0f)
					{
						onPinch(-pinchRatio);
					}
				}
			}
		}

		void ResetInputDeltas()
		{
			// Clears both the accumulation and the axes so the virtual stick returns to center.
			accumulatedDelta = Vector2.zero;
			deltaDirections = Vector2Int.zero;

			CrossPlatformInputManager.SetAxis(HorizontalAxisName, 0f);
			CrossPlatformInputManager.SetAxis(VerticalAxisName, 0f);
		}

		/// <summary>
		/// Shared by all TouchPad instances; the next camera-mode drag reads it and clears it.
		/// </summary>
		internal static bool isTargeting = false;
	}
}
