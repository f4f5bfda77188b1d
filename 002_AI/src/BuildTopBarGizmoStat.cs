/*
 * Shows one stat as two fill meters plus a value label, or a missing-part alert in place of the
 * label. Populate stores the new target ratios and restarts a short animation, which Update steps
 * each frame until it finishes.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

internal sealed class BuildTopBarGizmoStat : MonoBehaviour {
	[SerializeField] private Components _components;
	[SerializeField] private Data _data;
	[SerializeField] private Events _events;

	internal const string MISSING_WHEEL_OR_PROPELLER_STRING = "MISSING WHEEL/PROPELLER";
	internal const string MISSING_STEERING_WHEEL_STRING = "MISSING STEERING WHEEL";
	internal const string MISSING_GUN_MOUNT_STRING = "MISSING GUN MOUNT";
	internal const string MISSING_ENGINE_STRING = "MISSING ENGINE";

	internal void Populate(float gainRatio, float deficitRatio, string valueText, bool missingVoxel, string missingText) {
		// deltaGain still holds the previous animation's start value at this point, so the event
		// fires when the new gain differs from it.
		if (gainRatio != _data.deltaGain) {
			_events.onValueChanged.Invoke();
		}
		// The new animation starts from the previous target, not from a mid-animation value, so an
		// interrupted animation jumps to its old target.
		_data.deltaGain = _data.currentGain;
		_data.deltaDeficit = _data.currentDeficit;
		_data.currentGain = gainRatio;
		_data.currentDeficit = deficitRatio;
		_components.valueLabel.text = valueText;
		_data.animationProgress = 0f;
		_data.animating = true;
		_components.valueLabel.gameObject.SetActive(!missingVoxel);
		// The alert and its label are touched only when an alert object is assigned.
		if (_components.missingVoxelAlert != null) {
			_components.missingVoxelAlert.SetActive(missingVoxel);
			_components.missingVoxelAlertLabel.text = missingText;
		}
	}

    private void Update() {
		UpdateAnimation();
	}

	private void UpdateAnimation() {
		if (!_data.animating) {
			return;
		}
		_data.animationProgress += Time.deltaTime;
		var animationDuration = 0.243f;
		// Mathf.Lerp clamps t to 0..1, so each meter rests at its target once progress passes
		// 0.243 s.
		var gainRatio = Mathf.Lerp(_data.deltaGain, _data.currentGain, _data.animationProgress / animationDuration);
		// fillScope maps a ratio onto the image fill; with scope (0.2, 0.8), a ratio of 0.25 gives
		// 0.2 + 0.6 × 0.25 = 0.35.
		_components.gainMeter.fillAmount = Mathf.Lerp(_data.fillScope.x, _data.fillScope.y, gainRatio);
		var deficitRatio = Mathf.Lerp(_data.deltaDeficit, _data.currentDeficit, _data.animationProgress / animationDuration);
		_components.deficitMeter.fillAmount = Mathf.Lerp(_data.fillScope.x, _data.fillScope.y, deficitRatio);
		if (_data.animationProgress >= animationDuration) {
			_data.animating = false;
		}
	}

	[System.Serializable]
	private class Components {
		[SerializeField] internal Image gainMeter;
		[SerializeField] internal Image deficitMeter;
		[SerializeField] internal TMPro.TextMeshProUGUI valueLabel;
		[SerializeField] internal GameObject missingVoxelAlert;
		[SerializeField] internal TMPro.TextMeshProUGUI missingVoxelAlertLabel;
	}

	[System.Serializable]
	private class Data {
		[SerializeField] internal Vector2 fillScope;
		internal float deltaGain;
		internal float deltaDeficit;
		internal float currentGain;
		internal float currentDeficit;
		internal float animationProgress;
		internal bool animating;
	}

	[System.Serializable]
	private class Events {
		[SerializeField] internal UnityEvent onValueChanged;
	}
}
