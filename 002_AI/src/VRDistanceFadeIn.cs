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
		var cameraTransform = CameraManager.instance.gameObject;
		// Dividing by the camera's world scale keeps the fade distances in the rig's own units
		// when the player is scaled.
		float num = UGen.Distance(transform.position, cameraTransform.transform.position) / cameraTransform.transform.lossyScale.x;
		if (num > outerFadeInDistance)
		{
			this.SetColorAlpha(0);
		}
		else if (num > innerFadeInDistance)
		{
			// With outer 10 and inner 4, a distance of 7 gives (7 - 4) / 6 = 0.5, so alpha is 0.5.
			float num2 = (num - innerFadeInDistance) / this.fadeInRange;
			this.SetColorAlpha(1 - num2);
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
