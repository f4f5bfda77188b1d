/*
 * Each frame copies the reference RectTransform's width and/or height into this object's
 * sizeDelta, keeping its own value on axes not mirrored.
 */
using UnityEngine;
using UnityEngine.UI;

public class RectTransformMirror : MonoBehaviour
{
	public RectTransform referenceTransform;

	[Header("Configuration")]
	public bool mirrorWidth = false;
	public bool mirrorHeight = false;

	private RectTransform rectTransform => (RectTransform) this.transform;

	void Update()
	{
		float newWidth = mirrorWidth ? this.referenceTransform.rect.width : rectTransform.sizeDelta.x;
		float newHeight = mirrorHeight ? this.referenceTransform.rect.height : rectTransform.sizeDelta.y;

		// only perform the layout rebuild if necessary
		if (rectTransform.sizeDelta.x != newWidth || rectTransform.sizeDelta.y != newHeight)
		{
			// The parent is marked for rebuild only when a size changes, and this cast needs the
			// parent to be a RectTransform.
			LayoutRebuilder.MarkLayoutForRebuild((RectTransform) this.transform.parent);
			rectTransform.sizeDelta = new Vector2(newWidth, newHeight);
		}
	}
}
