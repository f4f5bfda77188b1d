/*
 * Drives a pulsing radial selector. A looping yoyo tween moves the RadialLayout radius from its
 * current distance up by radiusPulseOffset and back again. The routine running that tween is
 * paused whenever the canvas group is hidden or the component is disabled. Components are fetched
 * on first use and cached in private fields.
 */
using UnityEngine;
using UnityEngine.UI.Extensions;
using EvviNex;
using EvviNex.TRoutines;
using TRoutine = EvviNex.TRoutines.TRoutine;
using Tween = EvviNex.TRoutines.Tween;

public class OvermapNodeSelector : MonoBehaviour
{
	[SerializeField] private float radiusPulseOffset = 0.2f;
	[SerializeField] private float radiusPulseTime = 1f;
	public RadialLayout RadialLayout => this.GetComponentIfNull(ref radialLayout);
	public CanvasGroup CanvasGroup => this.GetComponentIfNull(ref canvasGroup);
	public RectTransform RectTransform => this.GetComponentIfNull(ref rectTransform);

	private RadialLayout radialLayout = null;
	private CanvasGroup canvasGroup = null;
	private RectTransform rectTransform = null;

	private TRoutine pulseOvermapSelectorTRoutine = TRoutine.Null;

	protected void Start()
    {
		StartPulse();
		// The routine starts paused if the canvas group is already hidden, so an invisible
		// selector does not pulse.
		pulseOvermapSelectorTRoutine.Pause(!CanvasGroup.AlphaToBool());
	}

	public void EnableCanvasGroup(bool enabled)
    {
		CanvasGroup.BoolToAlpha(enabled);
		pulseOvermapSelectorTRoutine.Pause(!enabled);
    }

	public void StartPulse()
	{
		float startRadius = RadialLayout.fDistance;
		// With the default offset, a distance of 1 pulses between 1 and 1.2, using a tween time of
		// 1 second.
		float endRadius = RadialLayout.fDistance + radiusPulseOffset;
		float pulseTime = radiusPulseTime;
		Tween pulseOvermapSelectorTween = Tween.Value(startRadius, endRadius, (f) => RadialLayout.UpdateRadial(f), Mathf.Lerp, pulseTime);
		pulseOvermapSelectorTween.YoyoLoop(false);
		pulseOvermapSelectorTween.Ease(Curve.InOutQuad);

		// The routine is stored so later Pause calls from enable and visibility changes act on it.
		pulseOvermapSelectorTRoutine = pulseOvermapSelectorTRoutine.Restart(this, pulseOvermapSelectorTween);
	}

	private void OnEnable()
	{
		pulseOvermapSelectorTRoutine.Pause(enabled == false);
	}

	private void OnDisable()
	{
		pulseOvermapSelectorTRoutine.Pause();
	}
}
