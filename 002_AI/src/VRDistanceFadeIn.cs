/*
 * Fades a UI graphic by its distance to the camera: transparent beyond outerFadeInDistance, opaque
 * within innerFadeInDistance, and linear in between.
 */
using UnityEngine;
using UnityEngine.UI;

public class VRDistanceFadeIn : MonoBehaviour
{
	public Graphic graphic;
	public float outerFadeInDistance;
	public float innerFadeInDistance;
	private float colorAlpha = float.NaN;
	public float fadeInRange => outerFadeInDistance - innerFadeInDistance;
	private void Update()
	{
		var cameraObject = CameraManager.instance.gameObject;
		// Dividing by the camera's lossyScale.x measures distance in the camera's own units, so
		// the thresholds hold when the camera rig is scaled.
		float distance = UGen.Distance(transform.position, cameraObject.transform.position) / cameraObject.transform.lossyScale.x;
		if (distance > outerFadeInDistance)
		{
			this.SetColorAlpha(0);
		}
		else if (distance > innerFadeInDistance)
		{
			// Example: inner 2, outer 4, distance 3 gives progress (3-2)/2=0.5 and alpha 0.5.
			float fadeProgress = (distance - innerFadeInDistance) / this.fadeInRange;
			this.SetColorAlpha(1 - fadeProgress);
		}
		else
		{
			this.SetColorAlpha(1);
		}
	}
	private void SetColorAlpha(float alpha)
	{
		// colorAlpha starts as NaN, so the first requested alpha is always applied.
		if (colorAlpha == alpha)
		{
			return;
		}
		colorAlpha = alpha;
		Color color = graphic.color;
		graphic.color = new Color(color.r, color.g, color.b, alpha);
	}
}
