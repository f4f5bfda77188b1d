/*
 * Shows one calendar reward day as a title, description and image, and forwards its claim button
 * to a callback. Scene-assigned UnityEvents apply the visual state chosen by SetState.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Daldatec.UI.Calendar
{
	internal sealed class CalendarRewardableDisplay : MonoBehaviour
	{
		[SerializeField]
		private UnityEngine.Events.UnityEvent _onClaimable;

		[SerializeField]
		private UnityEngine.Events.UnityEvent _onClaimed;

		[SerializeField]
		private UnityEngine.Events.UnityEvent _onNotReady;

		[SerializeField]
		private UnityEngine.Events.UnityEvent _onAvailableTomorrow;

		[SerializeField]
		private TextMeshProUGUI _titleText;

		[SerializeField]
		private TextMeshProUGUI _descriptionText;

		[SerializeField]
		private Image _image;

		private UnityEngine.Events.UnityAction _claimCallback;

		internal void Populate(string title, string text, Sprite sprite, UnityEngine.Events.UnityAction claimCallback)
		{
			_claimCallback = claimCallback;
			_titleText.text = title;
			_descriptionText.text = text;
			_image.sprite = sprite;
		}

		public void UE_Claim()
		{
			// Does nothing until Populate has supplied a callback.
			_claimCallback?.Invoke();
		}

		internal void SetState(bool availableToday, bool proceedingDay, bool availableTomorrow)
		{
			// Priority runs from today to tomorrow to proceedingDay, and then to claimed. For
			// example, availableToday=false, availableTomorrow=true and proceedingDay=true gives
			// the tomorrow state. All three false counts as claimed.
			if (availableToday)
			{
				_onClaimable.Invoke();
			}
			else if (availableTomorrow)
			{
				_onAvailableTomorrow.Invoke();
			}
			else if (proceedingDay)
			{
				_onNotReady.Invoke();
			}
			else
			{
				_onClaimed.Invoke();
			}
		}
	}
}
