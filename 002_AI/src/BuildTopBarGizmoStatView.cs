/*
 * Turns aggregate gizmo stats into six top-bar meters, each a ratio of a value to its maximum,
 * with an alert wherever the block a stat needs is missing.
 */
using UnityEngine;

internal sealed class BuildTopBarGizmoStatView : MonoBehaviour {
	[SerializeField] private Components _components;

	internal void Populate(u.GizmoAggregateStats stats) {
		var maxMass = stats.SupportedMass;
		var curMass = stats.Mass;
		// Mass at or over the supported amount shows an empty gain meter and a full deficit meter.
		// For example, 150/100 gives gain 0 and deficit 1, while 40/100 gives gain 0.4 and deficit
		// 0. With SupportedMass 0 and non-negative mass this branch is taken, so no division by
		// zero occurs.
		var overloaded = curMass >= maxMass;
		_components.weightStat.Populate(overloaded ? 0f : curMass / maxMass, overloaded ? 1f : 0, $"{Mathf.RoundToInt(curMass)}/{Mathf.RoundToInt(maxMass)}", !stats.HasEngineBlock, BuildTopBarGizmoStat.MISSING_ENGINE_STRING);
		_components.durabilityStat.Populate(stats.Durability.Value / stats.Durability.Max, 0f, $"{Mathf.RoundToInt(stats.Durability.Value)}", false, string.Empty);
		_components.mightStat.Populate(stats.Might.Value / stats.Might.Max, 0f, $"{Mathf.RoundToInt(stats.Might.Value)}", !stats.HasGunMountBlock, BuildTopBarGizmoStat.MISSING_GUN_MOUNT_STRING);
		// For movement stats the deficit meter shows the unencumbered value over the maximum, next
		// to the current value.
		_components.accelerationStat.Populate(stats.Acceleration.Value / stats.Acceleration.Max, stats.Acceleration.Unencumbered / stats.Acceleration.Max, $"{Mathf.RoundToInt(stats.Acceleration.Value)}", !stats.HasWheelOrPropeller, BuildTopBarGizmoStat.MISSING_WHEEL_OR_PROPELLER_STRING);
		_components.topSpeedStat.Populate(stats.TopSpeed.Value / stats.TopSpeed.Max, stats.TopSpeed.Unencumbered / stats.TopSpeed.Max, $"{Mathf.RoundToInt(stats.TopSpeed.Value)}", !stats.HasWheelOrPropeller, BuildTopBarGizmoStat.MISSING_WHEEL_OR_PROPELLER_STRING);
		_components.handlingStat.Populate(stats.Handling.Value / stats.Handling.Max, stats.Handling.Unencumbered / stats.Handling.Max, $"{Mathf.RoundToInt(stats.Handling.Value)}", !stats.HasSteeringWheelBlock, BuildTopBarGizmoStat.MISSING_STEERING_WHEEL_STRING);
	}

	[System.Serializable]
	private class Components {
		[SerializeField] internal BuildTopBarGizmoStat durabilityStat;
		[SerializeField] internal BuildTopBarGizmoStat mightStat;
		[SerializeField] internal BuildTopBarGizmoStat accelerationStat;
		[SerializeField] internal BuildTopBarGizmoStat topSpeedStat;
		[SerializeField] internal BuildTopBarGizmoStat handlingStat;
		[SerializeField] internal BuildTopBarGizmoStat weightStat;
	}
}
