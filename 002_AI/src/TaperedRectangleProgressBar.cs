/*
 * Draws a left-anchored progress bar inside a background rectangle, easing the shown fill toward
 * value at _animationRate per second, also in edit mode. When the fill reaches 1, the graphics
 * switch to their complete colors. In play mode only, _onComplete then fires.
 */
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
		// With a 200-wide background at x 0 and value 0.25, the width is 50 and the bar sits at x
		// -75, flush with the left edge. The bar hides at widths up to _hideWidthFloor.
		float width = _background.sizeDelta.x * value;
		float halfWidth = width / 2f;
		float halfBackgroundWidth = _background.sizeDelta.x / 2f;
		_progress.sizeDelta = new Vector2(width, _background.sizeDelta.y);
		_progress.anchoredPosition = new Vector2(_background.anchoredPosition.x - halfBackgroundWidth + halfWidth, _background.anchoredPosition.y);
		_progress.gameObject.SetActive(width > _hideWidthFloor);
	}

	private bool UpdateAnimatedValue()
	{
		bool changed = false;
		// Steps toward value without overshooting, clamped to 0..1; if already equal, nothing is
		// redrawn.
		if (value > _animatedValue)
		{
			float next = _animatedValue + Time.deltaTime * _animationRate;
			if (next > value)
			{
				_animatedValue = value;
			}
			else
			{
				_animatedValue = Mathf.Min(next, 1f);
			}
			changed = true;
		}
		else if (value < _animatedValue)
		{
			float next = _animatedValue - Time.deltaTime * _animationRate;
			if (next < value)
			{
				_animatedValue = value;
			}
			else
			{
				_animatedValue = Mathf.Max(next, 0f);
			}
			changed = true;
		}
		if (changed)
		{
			// Change stops once the target is reached, so completion fires once per arrival at 1.
			bool complete = _animatedValue == 1f;
			SetProgressGraphics(complete);
			if (complete && Application.isPlaying)
			{
				_onComplete.Invoke();
			}
		}
		return changed;
	}

	private void SetProgressGraphics(bool complete)
	{
		foreach (ProgressGraphics progressGraphic in _progressGraphics)
		{
			progressGraphic.graphic.color = (complete ? progressGraphic.completeColor : progressGraphic.incompleteColor);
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
