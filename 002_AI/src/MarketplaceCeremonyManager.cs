/*
 * Shows a purchase ceremony with an item sprite and the purchased quantity. It then fires either
 * the coin or the crystal UnityEvent so the scene can play the matching presentation. UE_Complete
 * is meant to be called from scene events and fires onComplete.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class MarketplaceCeremonyManager : SingleMonoBehaviour<MarketplaceCeremonyManager>
{
	[System.Serializable]
	private class Components
	{
		[SerializeField]
		internal Image image;

		[SerializeField]
		internal TextMeshProUGUI text;
	}

	[System.Serializable]
	private class Events
	{
		[SerializeField]
		internal UnityEvent onShowEither;

		[SerializeField]
		internal UnityEvent onShowCoin;

		[SerializeField]
		internal UnityEvent onShowCrystal;

		[SerializeField]
		internal UnityEvent onComplete;
	}

	[SerializeField]
	private Components _components;

	[SerializeField]
	private Events _events;

	public void UE_Complete()
	{
		_events.onComplete.Invoke();
	}

	internal void ShowPurchase(Sprite sprite, int quanity, bool crystals)
	{
		_components.image.sprite = sprite;
		// Sets the quantity as a plain integer string, with no separators.
		_components.text.text = quanity.ToString();
		// When crystals is false the coin event is fired.
		if (crystals)
		{
			_events.onShowCrystal.Invoke();
		}
		else
		{
			_events.onShowCoin.Invoke();
		}
	}
}
