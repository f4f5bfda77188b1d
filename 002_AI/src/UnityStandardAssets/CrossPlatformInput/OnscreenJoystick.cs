/*
 * Adds the visible parts to the base joystick. On press it places the group and nub canvas groups
 * at the touch point, and during drags it moves the nub to the knob position the base class
 * computed. CanvasHider fades them in or out. The group appears once a drag passes 16 pixels from
 * the tap and is hidden again on reset once onboarding has progressed or a stored tap flag is set,
 * unless alwaysVisible is on.
 */
using UnityEngine;
using Unity.Mathematics;
using UnityEngine.EventSystems;

namespace UnityStandardAssets.CrossPlatformInput
{
	public class OnscreenJoystick : Joystick
    {
        public override void OnDrag(PointerEventData data)
        {
            // base.OnDrag must run first because it refreshes m_UpdatedPos, which is used below.
            base.OnDrag(data);

            // Show controls when the player has swiped far enough from the tap
            var dragDistanceVector = data.position - tapPos;
            if (dragDistanceVector.magnitude > swipeDistanceThreshold)
                ShowJoystickGroup();

            // In an overlay canvas, screen pixels match world positions, so m_UpdatedPos is
            // assigned directly; otherwise it is converted through the UI camera into this
            // joystick's local rect space and used as the nub's anchored position.
            if (referenceCanvas.renderMode == RenderMode.ScreenSpaceOverlay)
            {
                joystickNub.transform.localPosition = Vector3.zero;
                joystickNub.transform.position = m_UpdatedPos;            
            }
            else
            {
                Vector2 pos;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, m_UpdatedPos, CameraManager.uiCamera, out pos);
                (joystickNub.transform as RectTransform).anchoredPosition = pos;
            }
        }

        [SerializeField] bool alwaysVisible;

        public CanvasGroup joystickGroup;
        public CanvasGroup joystickNub;

        /// <summary>
        /// Static, so every instance shares it and it reflects whichever instance last changed it.
        /// </summary>
        public static bool JoystickIsVisible;

        public void ShowJoystickGroup()
        {
            // Nothing is shown when the joystick setting is off.
            if (!SettingsManager.showJoystick)
                return;

            CanvasHider.SetAlpha1(joystickGroup);
            CanvasHider.SetAlpha1(joystickNub);
            JoystickIsVisible = true;

        	// Showing the joystick in construction state also calls ForceCanPlaceBlock(false).
        	if(GameStateManager.isStateConstruction){
				ConstructionManager.ForceCanPlaceBlock(false);
			}
        }

        Vector2 tapPos = (Vector2)Vector3.zero;

        /// <summary>
        /// Pixels between the tap and the pointer needed before a drag shows the joystick group.
        /// </summary>
        float swipeDistanceThreshold = 16f;

        protected override void Start()
		{
			base.Start();

			// Unless alwaysVisible, the group starts hidden if onboarding is finished, the gizmo
			// test-drive target is completed, or the stored tap value exceeds 1; that path leaves
			// the nub as it was.
			if (!alwaysVisible) {
				if (PersistantSingletonMonobehaviour<NUXManager>.instance.isFinished ||
					PersistantSingletonMonobehaviour<NUXManager>.instance.HasCompletedTarget(NUXTarget.GizmoTestDriveAssociation) ||
					PlayerPrefs.GetInt(hasPressedKey, 0) > 1) {
					JoystickIsVisible = false;
					CanvasHider.SetAlpha0(joystickGroup);

					return;
				}
			}

			JoystickIsVisible = true;
			CanvasHider.SetAlpha1(joystickGroup);
			CanvasHider.SetAlpha1(joystickNub);

		}
        public void HideJoystick() {
            JoystickIsVisible = false;
            CanvasHider.SetAlpha0(joystickGroup);
        }

        protected override void ResetJoystickPosition()
        {
            if (!alwaysVisible) {
                // Reset hides the group when the stored tap value exceeds 0, which OnPointerDown
                // sets, and it checks the NUXManager instance for null first.
                if ((PersistantSingletonMonobehaviour<NUXManager>.instance != null && 
                     (PersistantSingletonMonobehaviour<NUXManager>.instance.isFinished ||
                      PersistantSingletonMonobehaviour<NUXManager>.instance.HasCompletedTarget(NUXTarget.GizmoTestDriveAssociation))) ||
                    PlayerPrefs.GetInt(hasPressedKey, 0) > 0) {
                    JoystickIsVisible = false;
                    CanvasHider.SetAlpha0(joystickGroup);
                }
            }

            // The nub is always hidden on reset, and then the base class zeroes the axes.
            CanvasHider.SetAlpha0(joystickNub);

            base.ResetJoystickPosition();
        }

        public override void OnPointerUp(PointerEventData data)
        {
            base.OnPointerUp(data);
        }

        string hasPressedKey = "playerHasTappedStickKey";

        public override void OnPointerDown(PointerEventData data)
        {
            base.OnPointerDown(data);
            tapPos = data.position;

            // Records that the stick has been tapped, which lets later resets hide the group.
            PlayerPrefs.SetInt(hasPressedKey, 1);

            // The tutorial event is logged only while movement is the current target, before
            // trying to advance past it.
            if(PersistantSingletonMonobehaviour<NUXManager>.instance.target == NUXTarget.MovementAssociation)
                UGen.GALogTutEvent("tut_1b_Movement");
            PersistantSingletonMonobehaviour<NUXManager>.instance.TryAdvanceTarget(NUXTarget.MovementAssociation);

            // With fixedPosition the group stays in place and the nub is centred on it; otherwise
            // both move to the press point, using the same overlay versus camera conversion as
            // OnDrag.
            if (fixedPosition)
                joystickNub.transform.localPosition = joystickGroup.transform.localPosition;
            else if (referenceCanvas.renderMode == RenderMode.ScreenSpaceOverlay) {
                joystickGroup.transform.localPosition = Vector3.zero;
                joystickNub.transform.localPosition = Vector3.zero;
                joystickGroup.transform.position = m_StartPos;
                joystickNub.transform.position = m_StartPos;
            }
            else {
                Vector2 pos;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, m_StartPos, CameraManager.uiCamera, out pos);
                (joystickGroup.transform as RectTransform).anchoredPosition = pos;
                (joystickNub.transform as RectTransform).anchoredPosition = pos;
            }
        }

	}
}
