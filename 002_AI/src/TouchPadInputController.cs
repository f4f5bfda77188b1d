/*
 * Turns an NVRHand's touch pad state into calls on the current menu each frame, including at most
 * one left or right swipe per touch. The component runs only when its GameObject has an NVRHand
 * and UIManager's simulateVR flag is set.
 */
using NewtonVR;
using UnityEngine;

public class TouchPadInputController : MonoBehaviour
{
	public float swipeDistanceThreshold;

	public float swipeCutoffTime;

	private Vector2 touchStartPosition;

	private float timeSinceTouch;

	private bool hasSwiped;

	private NVRHand m_hand;

	private ITouchPadMenu m_menu;

	public NVRHand hand => m_hand;

	public ITouchPadMenu menu => m_menu;

	/// <summary>
	/// Re-enables the component under the same conditions Start checks.
	/// </summary>
	public void SetMenu(ITouchPadMenu _menu)
	{
		m_menu = _menu;
		if (hand != null && SingleMonoBehaviour<UIManager>.instance.simulateVR)
		{
			base.enabled = true;
		}
	}

	private void Start()
	{
		m_hand = base.gameObject.GetComponent<NVRHand>();
		if (hand == null || !SingleMonoBehaviour<UIManager>.instance.simulateVR)
		{
			base.enabled = false;
		}
	}

	private void Update()
	{
		if (menu == null)
		{
			return;
		}
		TouchPadEventData eventData = new TouchPadEventData(this, hand);
		// The menu is cast to each handler interface before it is called, so it must implement
		// every interface whose event fires.
		if (hand.IsTouchPadTouched())
		{
			((ITouchPadTouchHandler)menu).OnTouchPadTouch(eventData);
			if (hand.IsTouchPadTouchDown())
			{
				touchStartPosition = hand.GetTouchPad();
			}
			// A swipe counts only once per touch and only within swipeCutoffTime seconds of the
			// touch start. The distance is start x minus current x, so moving from 0.6 to -0.1
			// gives 0.7, which with a threshold of 0.5 is an RTL swipe.
			if (!hasSwiped && timeSinceTouch < swipeCutoffTime)
			{
				Vector2 touchPad = hand.GetTouchPad();
				float swipeDistance = touchStartPosition.x - touchPad.x;
				if (Mathf.Abs(swipeDistance) >= swipeDistanceThreshold)
				{
					if (Mathf.Sign(swipeDistance) == 1f)
					{
						((ISwipeRTLHandler)menu).OnSwipeRTL(eventData);
					}
					else
					{
						((ISwipeLTRHandler)menu).OnSwipeLTR(eventData);
					}
					hasSwiped = true;
				}
			}
			timeSinceTouch += 1f * Time.deltaTime;
		}
		else
		{
			// Lifting the finger resets the start point, the timer and the swipe flag for the next
			// touch.
			touchStartPosition = Vector2.zero;
			timeSinceTouch = 0f;
			hasSwiped = false;
		}
		if (hand.IsTouchPadDown())
		{
			((ITouchPadDownHandler)menu).OnTouchPadDown(eventData);
		}
		if (hand.IsTouchPadUp())
		{
			((ITouchPadUpHandler)menu).OnTouchPadUp(eventData);
		}
		if (hand.IsTouchPadTouchDown())
		{
			((ITouchPadTouchDownHandler)menu).OnTouchPadTouchDown(eventData);
		}
		if (hand.IsTouchPadTouchUp())
		{
			((ITouchPadTouchUpHandler)menu).OnTouchPadTouchUp(eventData);
		}
		if (hand.IsTouchPadPressed())
		{
			((ITouchPadPressHandler)menu).OnTouchPadPress(eventData);
		}
	}
}
