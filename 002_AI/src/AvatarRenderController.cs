/*
 * Assigns a render texture as the main texture of the attached UI Image's material, then switches
 * the Image off and back on.
 */
using UnityEngine;
using UnityEngine.UI;

public class AvatarRenderController : MonoBehaviour
{
	public Image RenderImage { get => renderImage; }

	Image renderImage => GetComponent<Image>();

	public void SetRenderTexture(RenderTexture rt)
	{
		renderImage.material.SetTexture("_MainTex", rt);
		renderImage.enabled = false;
		renderImage.enabled = true;
	}
}
