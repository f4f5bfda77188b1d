/*
 * Handles the overmap camera. The public ProcessCameraUpdate gathers touches that are not over UI,
 * records the pointer position and, when any touches remain, turns a tap into a node selection. A
 * tap is a press and release that moves no more than dragThreshold pixels; on release a physics
 * raycast looks for an enabled OvermapRaycastObject and its parent OvermapNode. An unlocked node
 * becomes the current selection, with the previous one kept and highlights toggled through
 * OvermapManager, while a locked node shows a popup instead. Camera motion goes through
 * targetPosition, which the position setters keep in sync and the movement routine eases toward
 * within the clamp bounds.
 */
using UnityEngine;
using Lean.Touch;
using System.Collections.Generic;
using EvviNex;
using UnityEngine.EventSystems;

public class OvermapCamera : MonoBehaviour
{
	/// <summary>
	/// Rebuilt on each update, holding only the touches that are not over a UI element.
	/// </summary>
	private List<LeanFinger> fingersTouch;

	public bool ignoreUI = true;

	public float scrollMultiplier = 1.0f;

	/// <summary>
	/// The share of the remaining gap that ProcessCameraMovementInput covers per 1/30 s of frame
	/// time. At 0 the camera never moves, and at 1 it snaps to the target.
	/// </summary>
	public float sharpness = 0.8f;

	#region Target Variables
	public Vector3 targetPosition = Vector3.zero;
	#endregion

	#region Clamp Variables
	/// <summary>
	/// Bounds for targetPosition x and y; z is not clamped.
	/// </summary>
	public Vector2 minClamp = Vector2.zero;
	public Vector2 maxClamp = Vector2.zero;
	#endregion

	[SerializeField]
	private LayerMask cullingMask = default;

	#region Editor Getters
	public LayerMask CullinkMask
    {
        get
        {
			return cullingMask;
        }
    }
    #endregion

    #region Private Raycast Variables
    public float yOffset = -100.0f;

	public Vector3 startPosition = Vector3.zero;

	bool isMouseButtonDown = false;
    bool canDoRaycast = false;

	OvermapNode currentOvermapNodeSelected = null;
	OvermapNode previousOvermapNodeSelected = null;

	Vector3 currentInputPosition = Vector3.zero;
    Vector2 mouseDownPos = Vector2.zero;
    #endregion

    /// <summary>
    /// How many pixels the pointer may move between press and release and still count as a tap.
    /// </summary>
    public float dragThreshold = 32.0f;

    //Minimum distance the camera has been dragged in order to prevent selection.

    #region Getters / Setters
    public OvermapNode CurrentOvermapNodeSelected
	{ get { return currentOvermapNodeSelected; } }
	public OvermapNode PreviousOvermapNodeSelected
	{ get { return previousOvermapNodeSelected; } }
	#endregion

	#region Public Methods
	/// <summary>
	/// Clears only the current reference; the previous selection and all highlights stay as they
	/// are.
	/// </summary>
	public void ClearCurrentOvermapNodeSelected()
    {
		currentOvermapNodeSelected = null;
    }

	public void SetCurrentOvermapNodeSelected(OvermapNode newNode)
    {
		// The old node's highlight is turned off before the new node's is turned on, so selecting
		// the same node again leaves it highlighted.
		previousOvermapNodeSelected = currentOvermapNodeSelected;

		currentOvermapNodeSelected = newNode;

		OvermapManager.EnableOvermapNodeSelected(previousOvermapNodeSelected, false);
		OvermapManager.EnableOvermapNodeSelected(currentOvermapNodeSelected, true);
	}

    public void SetXYPosition(Vector2 newPosition)
	{
		// targetPosition is synced to the new position so that easing toward the old target does
		// not pull the camera back.
		this.transform.SetXYPosition(newPosition);
		targetPosition = this.transform.position;

    }

	public void ResetPosition()
    {
		// startPosition is applied as a local position, while the target takes the resulting world
		// position.
		this.transform.localPosition = startPosition;
		targetPosition = this.transform.position;
	}

	public void ProcessCameraUpdate()
    {
		UpdateFingerInput();

		UpdateInputSource();

		if (fingersTouch.IsGreaterThanZero())
        {
			ProcessRaycastInput();
        }
	}
	#endregion

	#region Helper Methods
	void UpdateInputSource()
	{
		currentInputPosition = Input.mousePosition;
	}

	void UpdateFingerInput()
    {
		List<LeanFinger> touches = LeanTouch.GetFingers(ignoreUI, 0, null);

		fingersTouch = new List<LeanFinger>();

		for (int i = 0; i < touches.Count; i++)
		{
            // The finger index is passed as the pointer id, so each touch is tested against UI on
            // its own.
            if (!EventSystem.current.IsPointerOverGameObject(touches[i].Index))
                fingersTouch.Add(touches[i]);
		}
	}


    void ProcessRaycastInput()
	{
        // The mouse-button checks below run only while the device reports at least one touch.
        if (Input.touchCount == 0)
            return;

		//Early out if we are touching a button or something
		if ((EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null && EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId))
			|| EventSystem.current.IsPointerOverGameObject(0) || EventSystem.current.IsPointerOverGameObject())
		{
			return;
		}

        //Cache down coords
        if (Input.GetMouseButtonDown(0))
        {
            // On press the start point is cached, and the gesture counts as a tap until movement
            // passes the threshold.
            mouseDownPos = Input.mousePosition;
            targetPosition = transform.position;
            isMouseButtonDown = true;
            canDoRaycast = true;
        }

        //Prevent raycast while dragging
        if (Input.GetMouseButton(0) && isMouseButtonDown)
        {
            // Example: with the default threshold of 32, a move of (20, 30) has a length of about
            // 36, so releasing will not select anything.
            if ((((Vector2)Input.mousePosition - mouseDownPos).magnitude > dragThreshold))
            {
                canDoRaycast = false;
            }
        }

        //Raycast on mouse up
        if (Input.GetMouseButtonUp(0) && canDoRaycast)
        {


            Ray ray = CameraManager.instance.ScreenPointToRay(currentInputPosition);

            float dist = 1000.0f;
            // dist is fixed at 1000, so the ray is 1000 units long.
            float realDist = dist < 0.0f ? 256 : dist;

            RaycastHit hitResult;

            if (Physics.Raycast(ray, out hitResult, realDist, Layer.defaultMask))
            {
                Debug.DrawLine(ray.origin, hitResult.point, Color.red);

                GameObject other = hitResult.collider.gameObject;

                Vector3 hitPosition = hitResult.point;

                OvermapRaycastObject overmapTouchable = other.GetComponent<OvermapRaycastObject>();

                // A hit on a disabled raycast object is ignored entirely.
                if (overmapTouchable != null && overmapTouchable.enabled)
                {

                    // Starts true, so a hit with no OvermapNode parent is still forwarded below.
                    bool didHitUnlocked = true;

                    OvermapNode newNode = overmapTouchable.GetComponentInParent<OvermapNode>();

                    if (newNode != null)
                    {
                        didHitUnlocked = newNode.IsUnlocked;

                        if (didHitUnlocked)
                        {
                            if (newNode.enabled)
                            {
                                newNode?.DisableOvermapNode();
                            }

                            // When nothing is selected yet, the home base node is selected first,
                            // so it becomes the previous selection once the new node is set.
                            if (currentOvermapNodeSelected == null)
                            {
                                SetCurrentOvermapNodeSelected(OvermapView.instance?.HomeBaseNode);
                            }

                            SetCurrentOvermapNodeSelected(newNode);
                        }
                        else
                        {
                            // A locked node only shows its popup; didHitUnlocked is false, so no
                            // hit event is sent.
                            newNode?.EnableOvermapPopupMessage(true);
                        }
                    }

                    //If it's not locked, pass it on.  Otherwise ignore it.
                    if (didHitUnlocked)
                    {
                        if (PersistantSingletonMonobehaviour<OvermapManager>.instance != null)
                        {
                            // Reset light data is cleared before the hit event is sent.
                            PersistantSingletonMonobehaviour<OvermapManager>.instance.ClearOvermapResetLightData();
                        }

                        overmapTouchable.SendRaycastHitEvent();
                    }
                }
            }
        }
    }

	void ProcessCameraMovementInput()
	{

		//Calculate position
		Vector3 translation = LeanGesture.GetScreenCenter(fingersTouch) - LeanGesture.GetLastScreenCenter(fingersTouch);


		//Limit target location
		if (translation.sqrMagnitude - 0.0f > 0.0f)
		{
			// Both axes of the screen delta are negated and scaled, so the target moves opposite
			// to the fingers' motion on screen.
			Vector3 translationDir = new Vector3(translation.x * -MobileCameraTweakables.ScrollScale * scrollMultiplier, -translation.y * MobileCameraTweakables.ScrollScale * scrollMultiplier, 0.0f);

			targetPosition += translationDir;

			//Clamp the location

			float clampedX = Mathf.Clamp(targetPosition.x, minClamp.x, maxClamp.x);
			float clampedY = Mathf.Clamp(targetPosition.y, minClamp.y, maxClamp.y);

			targetPosition = new Vector3(clampedX, clampedY, targetPosition.z);
		}

		// Easing that does not depend on frame rate. Example with sharpness 0.8: one frame at 30
		// fps gives tl 0.8, while at 60 fps each frame gives about 0.553, so two frames also close
		// 80% of the gap.
		float tl = 1.0f - Mathf.Pow(1.0f - sharpness, 30.0f * Time.deltaTime);

		transform.position = Vector3.Lerp(transform.position, targetPosition, tl);
	}

	enum InputState
	{
		None,
		Dragging,
		Selecting,
    }
    #endregion
}
