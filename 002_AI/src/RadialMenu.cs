/*
 * Routes touchpad input to the items of a radial menu. Start fills the item list from child
 * RadialMenuItem components, and each touch maps the pad position to an angular slice through
 * GetItem; that item becomes selectedItem. Each handler forwards its event first to other
 * components on this GameObject and then to components under the selected item. A change of
 * selection is shown by sending pointer exit and enter events to the old and new item. Only
 * OnTouchPadTouch updates selectedItem, so every other event goes to the item picked by the latest
 * touch.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class RadialMenu : MonoBehaviour, ITouchPadMenu, ITouchPadTouchHandler, ITouchPadTouchDownHandler, ITouchPadTouchUpHandler, ITouchPadDownHandler, ITouchPadUpHandler, ITouchPadPressHandler, ISwipeBTTHandler, ISwipeTTBHandler, ISwipeLTRHandler,
	ISwipeRTLHandler
{
	/// <summary>
	/// Runtime-only selection state; NonSerialized keeps it out of serialized scene data.
	/// </summary>
	[System.NonSerialized]
	public RadialMenuItem selectedItem;
	[System.NonSerialized]
	public RadialMenuItem prevSelectedItem;
	protected List<RadialMenuItem> m_items;
	public List<RadialMenuItem> items
	{
		get
		{
			return m_items;
		}
	}
	public void OnTouchPadTouch(TouchPadEventData data)
	{
		selectedItem = GetItem(data.position);
		// Enter and exit are sent only when the selection changes, so a finger resting inside one
		// slice does not retrigger hover visuals.
		if (selectedItem != prevSelectedItem)
		{
			// Hover is faked through Unity UI pointer enter/exit so exitHandler visuals react without a
			// real pointer.
			PointerEventData pointerEventData = new PointerEventData(EventSystem.current);
			if (prevSelectedItem != null)
			{
				foreach (IPointerExitHandler exitHandler in prevSelectedItem.GetComponentsInChildren<IPointerExitHandler>())
				{
					exitHandler.OnPointerExit(pointerEventData);
				}
			}
			foreach (IPointerEnterHandler enterHandler in selectedItem.GetComponentsInChildren<IPointerEnterHandler>()) 
			{
				enterHandler.OnPointerEnter(pointerEventData);
			}
			prevSelectedItem = selectedItem;
		}
		// The handler != this check stops this method from calling itself through GetComponents.
		// Every handler below follows the same order: sibling components first, then the selected
		// item's children.
		foreach (ITouchPadTouchHandler handler in GetComponents<ITouchPadTouchHandler>())
		{
			if (handler != this)
			{
				handler.OnTouchPadTouch(data);
			}
		}
		if (selectedItem != null && selectedItem != null)
		{
			foreach (ITouchPadTouchHandler itemHandler in selectedItem.GetComponentsInChildren<ITouchPadTouchHandler>())
			{
				itemHandler.OnTouchPadTouch(data);
			}
		}
	}
	/// <summary>
	/// No selection is computed here; it uses the item from the last OnTouchPadTouch, so a
	/// touch-down before any touch reaches no item.
	/// </summary>
	public void OnTouchPadTouchDown(TouchPadEventData data)
	{
		foreach (ITouchPadTouchDownHandler handler in GetComponents<ITouchPadTouchDownHandler>())
		{
			if (handler != this)
			{
				handler.OnTouchPadTouchDown(data);
			}
		}
		if (selectedItem != null)
		{
			foreach (ITouchPadTouchDownHandler itemHandler in selectedItem.GetComponentsInChildren<ITouchPadTouchDownHandler>())
			{
				itemHandler.OnTouchPadTouchDown(data);
			}
		}
	}
	public void OnTouchPadTouchUp(TouchPadEventData data)
	{
		foreach (ITouchPadTouchUpHandler handler in GetComponents<ITouchPadTouchUpHandler>())
		{
			if (handler != this)
			{
				handler.OnTouchPadTouchUp(data);
			}
		}
		if (selectedItem != null)
		{
			foreach (ITouchPadTouchUpHandler itemHandler in selectedItem.GetComponentsInChildren<ITouchPadTouchUpHandler>())
			{
				itemHandler.OnTouchPadTouchUp(data);
			}
		}
	}
	public void OnTouchPadDown(TouchPadEventData data)
	{
		foreach (ITouchPadDownHandler handler in GetComponents<ITouchPadDownHandler>())
		{
			if (handler != this)
			{
				handler.OnTouchPadDown(data);
			}
		}
		if (selectedItem != null)
		{
			foreach (ITouchPadDownHandler itemHandler in selectedItem.GetComponentsInChildren<ITouchPadDownHandler>())
			{
				itemHandler.OnTouchPadDown(data);
			}
		}
	}
	public void OnTouchPadUp(TouchPadEventData data)
	{
		foreach (ITouchPadUpHandler handler in GetComponents<ITouchPadUpHandler>())
		{
			if (handler != this)
			{
				handler.OnTouchPadUp(data);
			}
		}
		if (selectedItem != null)
		{
			foreach (ITouchPadUpHandler itemHandler in selectedItem.GetComponentsInChildren<ITouchPadUpHandler>())
			{
				itemHandler.OnTouchPadUp(data);
			}
		}
	}
	public void OnTouchPadPress(TouchPadEventData data)
	{
		foreach (ITouchPadPressHandler handler in GetComponents<ITouchPadPressHandler>())
		{
			if (handler != this)
			{
				handler.OnTouchPadPress(data);
			}
		}
		if (selectedItem != null)
		{
			foreach (ITouchPadPressHandler itemHandler in selectedItem.GetComponentsInChildren<ITouchPadPressHandler>())
			{
				itemHandler.OnTouchPadPress(data);
			}
		}
	}
	public void OnSwipeLTR(TouchPadEventData data)
	{
		foreach (ISwipeLTRHandler handler in GetComponents<ISwipeLTRHandler>())
		{
			if (handler != this)
			{
				handler.OnSwipeLTR(data);
			}
		}
		if (selectedItem != null)
		{
			foreach (ISwipeLTRHandler itemHandler in selectedItem.GetComponentsInChildren<ISwipeLTRHandler>())
			{
				itemHandler.OnSwipeLTR(data);
			}
		}
	}
	public void OnSwipeRTL(TouchPadEventData data)
	{
		foreach (ISwipeRTLHandler handler in GetComponents<ISwipeRTLHandler>())
		{
			if (handler != this)
			{
				handler.OnSwipeRTL(data);
			}
		}
		if (selectedItem != null)
		{
			foreach (ISwipeRTLHandler itemHandler in selectedItem.GetComponentsInChildren<ISwipeRTLHandler>())
			{
				itemHandler.OnSwipeRTL(data);
			}
		}
	}
	public void OnSwipeBTT(TouchPadEventData data)
	{
		foreach (ISwipeBTTHandler handler in GetComponents<ISwipeBTTHandler>())
		{
			if (handler != this)
			{
				handler.OnSwipeBTT(data);
			}
		}
		if (selectedItem != null)
		{
			foreach (ISwipeBTTHandler itemHandler in selectedItem.GetComponentsInChildren<ISwipeBTTHandler>())
			{
				itemHandler.OnSwipeBTT(data);
			}
		}
	}
	public void OnSwipeTTB(TouchPadEventData data)
	{
		foreach (ISwipeTTBHandler handler in GetComponents<ISwipeTTBHandler>())
		{
			if (handler != this)
			{
				handler.OnSwipeTTB(data);
			}
		}
		if (selectedItem != null)
		{
			foreach (ISwipeTTBHandler itemHandler in selectedItem.GetComponentsInChildren<ISwipeTTBHandler>())
			{
				itemHandler.OnSwipeTTB(data);
			}
		}
	}
	void Start()
	{
		RefreshItemsList();
	}
	/// <summary>
	/// The existing list instance is reused rather than replaced, so a list already read from items
	/// shows the refreshed contents. The order in which GetComponentsInChildren returns the items
	/// fixes which slice each one covers.
	/// </summary>
	public void RefreshItemsList()
	{
		if (items == null)
		{
			m_items = new List<RadialMenuItem>();
		}
		else
		{
			items.Clear();
		}
		items.AddRange(gameObject.GetComponentsInChildren<RadialMenuItem>());
		if (m_items.Count == 0)
		{
			Debug.LogError("Radial menu items not found!");
		}
	}
	/// <summary>
	/// Turns a pad position into a slice index running clockwise from the top, with slice 0 centred
	/// on straight up; 57.29578 converts radians to degrees. With 4 items (90° slices), (1,0) gives
	/// atan2(0,-1)=180°, (630+180)%360=90, +45=135, /90=1.5, so index 1. (0,1) gives 90°,
	/// 720%360=0, +45=45, /90=0.5, so index 0. The final % count wraps the far half of the last
	/// slice back to 0. Needs a non-empty items list.
	/// </summary>
	protected RadialMenuItem GetItem(Vector2 position)
	{
		int count = items.Count;
		float sliceAngle = 360f / count;
		int index = (int)(((630f + Mathf.Atan2(position.y, 0f - position.x) * 57.29578f) % 360f + sliceAngle / 2f) / sliceAngle % count);
		return items[index];
	}
	/// <summary>
	/// Returns early when the state already matches, so items are only toggled on a real change.
	/// Items receive the new state before this component does.
	/// </summary>
	public void SetEnabled(bool isEnabled)
	{
		if (isEnabled == base.enabled)
		{
			return;
		}
		foreach (RadialMenuItem item in items)
		{
			item.enabled = isEnabled;
		}
		base.enabled = isEnabled;
	}
}
