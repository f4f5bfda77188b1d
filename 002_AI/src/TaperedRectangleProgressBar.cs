using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[ExecuteInEditMode]
internal sealed class TaperedRectangleProgressBar : MonoBehaviour
{
	[Range(0, 1)]
	[SerializeField]
	internal float value;
	private float _animatedValue;
	[SerializeField]
	private float _animationRate;
	[SerializeField]
	private RectTransform _background;
	[SerializeField]
	private RectTransform _progress;
	[SerializeField]
	private float _hideWidthFloor;
	[SerializeField]
	private ProgressGraphics[] _progressGraphics;
	[SerializeField]
	private UnityEvent _onComplete;

	private void Update()
	{
		if (UpdateAnimatedValue())
		{
			DisplayValue(_animatedValue);
		}
	}

	private void DisplayValue(float value)
	{
		if (_background == null || _progress == null)
		{
			return;
		}
		// The bar grows from the left edge; its centre sits half its width in from the
		// background's left side.
		float num = _background.sizeDelta.x * value;
		float num2 = num / 2f;
		float num3 = _background.sizeDelta.x / 2f;
		_progress.sizeDelta = new Vector2(num, _background.sizeDelta.y);
		_progress.anchoredPosition = new Vector2(_background.anchoredPosition.x - num3 + num2, _background.anchoredPosition.y);
		// Below _hideWidthFloor the bar is hidden, so very thin slivers do not show.
		_progress.gameObject.SetActive(num > _hideWidthFloor);
	}

	private bool UpdateAnimatedValue()
	{
		bool result = false;
		if (value > _animatedValue)
		{
			// Moves toward value at _animationRate per second without overshooting and stays
			// within 0 to 1, so a rate of 2 goes from empty to full in 0.5 seconds.
			float num = _animatedValue + Time.deltaTime * _animationRate;
			if (num > value)
			{
				_animatedValue = value;
			}
			else
			{
				_animatedValue = Mathf.Min(num, 1f);
			}
			result = true;
		}
		else if (value < _animatedValue)
		{
			float num2 = _animatedValue - Time.deltaTime * _animationRate;
			if (num2 < value)
			{
				_animatedValue = value;
			}
			else
			{
				_animatedValue = Mathf.Max(num2, 0f);
			}
			result = true;
		}
		if (result)
		{
			bool flag = _animatedValue == 1f;
			SetProgressGraphics(flag);
			// _onComplete fires on each step that ends at exactly 1, and never in edit mode.
			if (flag && Application.isPlaying)
			{
				_onComplete.Invoke();
			}
		}
		return result;
	}

	private void SetProgressGraphics(bool complete)
	{
		ProgressGraphics[] progressGraphics = _progressGraphics;
		foreach (ProgressGraphics progressGraphics2 in progressGraphics)
		{
			progressGraphics2.graphic.color = (complete ? progressGraphics2.completeColor : progressGraphics2.incompleteColor);
		}
	}
	[System.Serializable]
	private class ProgressGraphics
	{
		[SerializeField]
		internal Color incompleteColor;
		[SerializeField]
		internal Color completeColor;
		[SerializeField]
		internal Graphic graphic;
	}
}
