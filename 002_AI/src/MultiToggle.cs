/*
 * Cycles through a list of sprite and event pairs, one step per pointer click. A shared index
 * names the entry to apply next. Clicks show that entry's sprite, fire its event and advance with
 * wraparound, while SetIndex jumps to an entry and shows only its sprite.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MultiToggle : MonoBehaviour, IPointerClickHandler
{
	[SerializeField]
	private Image toggleImage;
	[SerializeField]
	private List<EventSprite> toggleEventSprites = new List<EventSprite>();

	[System.Serializable]
	public struct EventSprite
	{
		public Sprite toggleGraphic;
		public UnityEvent toggleEvent;
	}

	private Toggle toggle;

	private int toggleIndex;

	public void OnPointerClick(PointerEventData eventData)
	{
		if (toggleIndex >= toggleEventSprites.Count)
			return;

		EventSprite eventSprite = toggleEventSprites[toggleIndex];

		if (eventSprite.toggleGraphic != null)
		{
			toggleImage.sprite = eventSprite.toggleGraphic;
		}

		if (eventSprite.toggleEvent != null)
		{
			eventSprite.toggleEvent.Invoke();
		}

		// With three entries, clicks apply 0, 1, 2, then wrap back to 0.
		toggleIndex++;

		if (toggleIndex >= toggleEventSprites.Count)
			toggleIndex = 0;
	}

	public void SetIndex(int index)
	{
		if (toggleEventSprites.Count == 0)
			return;

		// Out-of-range input is clamped: 5 with three entries becomes 2, and the increment below
		// leaves the next click on the entry after it.
		toggleIndex = Mathf.Clamp(index, 0, toggleEventSprites.Count - 1);

		if (toggleIndex >= toggleEventSprites.Count)
			return;

		EventSprite eventSprite = toggleEventSprites[toggleIndex];

		if (eventSprite.toggleGraphic != null)
		{
			toggleImage.sprite = eventSprite.toggleGraphic;
		}

		toggleIndex++;

		if (toggleIndex >= toggleEventSprites.Count)
			toggleIndex = 0;
	}
}
