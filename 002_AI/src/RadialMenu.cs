using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class RadialMenu : MonoBehaviour, ITouchPadMenu, ITouchPadTouchHandler, ITouchPadTouchDownHandler, ITouchPadTouchUpHandler, ITouchPadDownHandler, ITouchPadUpHandler, ITouchPadPressHandler, ISwipeBTTHandler, ISwipeTTBHandler, ISwipeLTRHandler,
	ISwipeRTLHandler
{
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
	/// <summary>
	/// Each touch reselects the item under the finger. The press, swipe and touch-up handlers reuse
	/// that choice, so before any touch they reach no item.
	/// </summary>
	public void OnTouchPadTouch(TouchPadEventData data)
	{
		selectedItem = GetItem(data.position);
		if (selectedItem != prevSelectedItem)
		{
			// Hover is faked through Unity UI pointer enter/exit so item visuals react without a
			// real pointer.
			PointerEventData pointerEventData = new PointerEventData(EventSystem.current);
			if (prevSelectedItem != null)
			{
				foreach (IPointerExitHandler item in prevSelectedItem.GetComponentsInChildren<IPointerExitHandler>())
				{
					item.OnPointerExit(pointerEventData);
				}
			}
			foreach (IPointerEnterHandler item2 in selectedItem.GetComponentsInChildren<IPointerEnterHandler>()) 
			{
				item2.OnPointerEnter(pointerEventData);
			}
			prevSelectedItem = selectedItem;
		}
		// Other handlers on this object get the event first. Skipping this one stops the forward
		// from calling itself forever.
		foreach (ITouchPadTouchHandler item3 in GetComponents<ITouchPadTouchHandler>())
		{
			if (item3 != this)
			{
				item3.OnTouchPadTouch(data);
			}
		}
		if (selectedItem != null && selectedItem != null)
		{
			foreach (ITouchPadTouchHandler item4 in selectedItem.GetComponentsInChildren<ITouchPadTouchHandler>())
			{
				item4.OnTouchPadTouch(data);
			}
		}
	}
	public void OnTouchPadTouchDown(TouchPadEventData data)
	{
		foreach (ITouchPadTouchDownHandler item in GetComponents<ITouchPadTouchDownHandler>())
		{
			if (item != this)
			{
				item.OnTouchPadTouchDown(data);
			}
		}
		if (selectedItem != null)
		{
			foreach (ITouchPadTouchDownHandler item2 in selectedItem.GetComponentsInChildren<ITouchPadTouchDownHandler>())
			{
				item2.OnTouchPadTouchDown(data);
			}
		}
	}
	public void OnTouchPadTouchUp(TouchPadEventData data)
	{
		foreach (ITouchPadTouchUpHandler item in GetComponents<ITouchPadTouchUpHandler>())
		{
			if (item != this)
			{
				item.OnTouchPadTouchUp(data);
			}
		}
		if (selectedItem != null)
		{
			foreach (ITouchPadTouchUpHandler item2 in selectedItem.GetComponentsInChildren<ITouchPadTouchUpHandler>())
			{
				item2.OnTouchPadTouchUp(data);
			}
		}
	}
	public void OnTouchPadDown(TouchPadEventData data)
	{
		foreach (ITouchPadDownHandler item in GetComponents<ITouchPadDownHandler>())
		{
			if (item != this)
			{
				item.OnTouchPadDown(data);
			}
		}
		if (selectedItem != null)
		{
			foreach (ITouchPadDownHandler item2 in selectedItem.GetComponentsInChildren<ITouchPadDownHandler>())
			{
				item2.OnTouchPadDown(data);
			}
		}
	}
	public void OnTouchPadUp(TouchPadEventData data)
	{
		foreach (ITouchPadUpHandler item in GetComponents<ITouchPadUpHandler>())
		{
			if (item != this)
			{
				item.OnTouchPadUp(data);
			}
		}
		if (selectedItem != null)
		{
			foreach (ITouchPadUpHandler item2 in selectedItem.GetComponentsInChildren<ITouchPadUpHandler>())
			{
				item2.OnTouchPadUp(data);
			}
		}
	}
	public void OnTouchPadPress(TouchPadEventData data)
	{
		foreach (ITouchPadPressHandler item in GetComponents<ITouchPadPressHandler>())
		{
			if (item != this)
			{
				item.OnTouchPadPress(data);
			}
		}
		if (selectedItem != null)
		{
			foreach (ITouchPadPressHandler item2 in selectedItem.GetComponentsInChildren<ITouchPadPressHandler>())
			{
				item2.OnTouchPadPress(data);
			}
		}
	}
	public void OnSwipeLTR(TouchPadEventData data)
	{
		foreach (ISwipeLTRHandler item in GetComponents<ISwipeLTRHandler>())
		{
			if (item != this)
			{
				item.OnSwipeLTR(data);
			}
		}
		if (selectedItem != null)
		{
			foreach (ISwipeLTRHandler item2 in selectedItem.GetComponentsInChildren<ISwipeLTRHandler>())
			{
				item2.OnSwipeLTR(data);
			}
		}
	}
	public void OnSwipeRTL(TouchPadEventData data)
	{
		foreach (ISwipeRTLHandler item in GetComponents<ISwipeRTLHandler>())
		{
			if (item != this)
			{
				item.OnSwipeRTL(data);
			}
		}
		if (selectedItem != null)
		{
			foreach (ISwipeRTLHandler item2 in selectedItem.GetComponentsInChildren<ISwipeRTLHandler>())
			{
				item2.OnSwipeRTL(data);
			}
		}
	}
	public void OnSwipeBTT(TouchPadEventData data)
	{
		foreach (ISwipeBTTHandler item in GetComponents<ISwipeBTTHandler>())
		{
			if (item != this)
			{
				item.OnSwipeBTT(data);
			}
		}
		if (selectedItem != null)
		{
			foreach (ISwipeBTTHandler item2 in selectedItem.GetComponentsInChildren<ISwipeBTTHandler>())
			{
				item2.OnSwipeBTT(data);
			}
		}
	}
	public void OnSwipeTTB(TouchPadEventData data)
	{
		foreach (ISwipeTTBHandler item in GetComponents<ISwipeTTBHandler>())
		{
			if (item != this)
			{
				item.OnSwipeTTB(data);
			}
		}
		if (selectedItem != null)
		{
			foreach (ISwipeTTBHandler item2 in selectedItem.GetComponentsInChildren<ISwipeTTBHandler>())
			{
				item2.OnSwipeTTB(data);
			}
		}
	}
	void Start()
	{
		RefreshItemsList();
	}
	/// <summary>
	/// Clears and refills the same list, so a list read from items stays current.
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
	/// Maps a touchpad position to an item. Items sit clockwise from the top, in the order
	/// RefreshItemsList found them, each owning a 360/count degree slice centred on it. Needs at
	/// least one item.
	/// </summary>
	protected RadialMenuItem GetItem(Vector2 position)
	{
		int count = items.Count;
		float num = 360f / count;
		// 630 = 360 + 270 turns Atan2(y, -x) into degrees clockwise from the top, and adding half
		// a slice centres each slice on its item. With 4 items, (0,1) gives 0 and index 0, (1,0)
		// gives 90 and index 1, and 350 degrees gives 395/90 % 4 = 0.
		int index = (int)(((630f + Mathf.Atan2(position.y, 0f - position.x) * 57.29578f) % 360f + num / 2f) / num % count);
		return items[index];
	}
	public void SetEnabled(bool isEnabled)
	{
		// Returns early when nothing changes, so items are only toggled together with the menu.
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
