/*
 * Shows one currency amount, counting toward each new value and easing its width to fit the
 * rendered text. SetValue and each tween step re-arm the width correction, which Update runs until
 * the width settles. _exponentValue is the amount currently displayed and _targetValue the amount
 * being moved toward.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class WalletItemDisplay : MonoBehaviour
{
	[System.Serializable]
	private class Components
	{
		[SerializeField]
		internal TMPro.TextMeshProUGUI countText;
	}

	[System.Serializable]
	private class Events
	{
		[SerializeField]
		internal UnityEvent onValueIncreased;
	}

	public CurrencyData currency;

	[SerializeField]
	private Components _components;

	[SerializeField]
	private Events _events;

	private bool _updateWidthCorrection;

	[SerializeField]
	private float _widthAdditive;

	[SerializeField]
	private float _widthCorrectionRate;

	[SerializeField]
	[HideLabel]
	[InlineProperty]
	[BoxGroup("Text Tween", true, false, 0)]
	private TweenParams _textTween;

	private int _targetValue;

	private int _exponentValue;

	private const string TEXT_FORMAT = "N0";

	private void Start()
	{
		_updateWidthCorrection = true;
		SingleMonoBehaviour<MarketplaceController>.instance.Register(this);
	}

	private void Update()
	{
		UpdateWidthCorrection();
	}

	private void UpdateWidthCorrection()
	{
		if (_updateWidthCorrection)
		{
			RectTransform rectTransform = base.transform as RectTransform;
			Vector2 sizeDelta = rectTransform.sizeDelta;
			sizeDelta.x = _components.countText.renderedWidth + _widthAdditive;
			// The width moves toward the text width plus _widthAdditive at _widthCorrectionRate
			// units per second and stops once the two match.
			rectTransform.sizeDelta = Vector2.MoveTowards(rectTransform.sizeDelta, sizeDelta, Time.deltaTime * _widthCorrectionRate);
			if (Mathf.Approximately(sizeDelta.x, rectTransform.sizeDelta.x))
			{
				_updateWidthCorrection = false;
			}
		}
	}

	internal void SetValue(int value, bool useAnimation = true)
	{
		_updateWidthCorrection = true;
		_targetValue = value;
		// The increase event compares against the displayed amount, so setting the same value
		// twice fires it at most once.
		if (_targetValue > _exponentValue)
		{
			_events.onValueIncreased.Invoke();
		}
		// Without animation, or while the object is inactive, the text jumps straight to the
		// value. N0 formats it with group separators and no decimals.
		if (_textTween.isEnabled & useAnimation && base.gameObject.activeSelf)
		{
			AnimateText();
		}
		else
		{
			_components.countText.text = _targetValue.ToString("N0");
			_exponentValue = _targetValue;
		}
		LayoutRebuilder.ForceRebuildLayoutImmediate(base.transform as RectTransform);
	}

	private void AnimateText()
	{
		// LeanTween calls SetText with each interpolated value, running from the displayed amount
		// to the target.
		TweenUtils.setEase(LeanTween.value(base.gameObject, SetText, _exponentValue, _targetValue, _textTween.duration), _textTween).setDelay(_textTween.delay);
	}

	private void SetText(float value)
	{
		_updateWidthCorrection = true;
		_exponentValue = u.FloatN.FloorToInt(value);
		_components.countText.text = _exponentValue.ToString("N0");
	}

	public void UE_Open()
	{
		SingleMonoBehaviour<MarketplaceController>.instance.OpenCurrencyPurchaseModal(currency);
	}
}
