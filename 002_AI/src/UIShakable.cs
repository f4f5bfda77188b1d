/*
 * Offsets a UI element by the camera shake it is handed, and stays registered with CameraManager
 * for the object's lifetime.
 */
using UnityEngine;

public class UIShakable : MonoBehaviour
{
	private Vector2 _deltaShake;

	private RectTransform _rectTransform;

	private void Awake()
	{
		_rectTransform = (RectTransform)base.transform;
		SingleMonoBehaviour<CameraManager>.instance.RegisterUIShakable(this);
	}

	internal void Shake(Vector2 value)
	{
		// With a window open, any current offset is only removed.
		if (WindowManager.hasOpenWindow)
		{
			if (u.Geometry.IsShakeRelevant(_deltaShake))
			{
				_rectTransform.anchoredPosition -= _deltaShake;
				_deltaShake = Vector2.zero;
			}
			return;
		}
		// The previous offset is taken off before the new one is added, so the offsets never pile
		// up.
		if (u.Geometry.IsShakeRelevant(_deltaShake))
		{
			_rectTransform.anchoredPosition -= _deltaShake;
		}
		_deltaShake = value;
		if (u.Geometry.IsShakeRelevant(_deltaShake))
		{
			_rectTransform.anchoredPosition += _deltaShake;
		}
	}

	private void OnDestroy()
	{
		if (SingleMonoBehaviour<CameraManager>.instance != null)
		{
			SingleMonoBehaviour<CameraManager>.instance.UnregisterUIShakable(this);
		}
	}
}
