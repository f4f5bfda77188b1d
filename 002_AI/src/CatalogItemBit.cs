/*
 * Shows either a text label or an image on a tile; each setter hides both children before enabling
 * its own, so only one is visible after a set.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CatalogItemBit : MonoBehaviour
{
	[SerializeField] TextMeshProUGUI text;
	[SerializeField] Image image;

	bool isReady;

	LTDescr ltDescr;

	public bool isActive { get => gameObject.activeSelf; }
	Rect rect => (transform as RectTransform).rect;

	void Awake()
	{
		ltDescr = new LTDescr();
		isReady = true;
	}

	public void SetText(string value)
	{
		HideDisplays();

		text.text = value;
		text.gameObject.SetActive(true);
	}

	public void SetImage(Sprite sprite)
	{
		HideDisplays();

		image.overrideSprite = sprite;
		image.gameObject.SetActive(true);
	}

	public void SetColor(Color c)
	{
		image.color = c;
	}

	void HideDisplays()
	{
		text.gameObject.SetActive(false);
		image.gameObject.SetActive(false);
	}

	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public void Clear()
	{
		// isReady is set only in Awake, so Clear does nothing until the object has awoken.
		if (!isReady)
		{
			return;
		}

		HideDisplays();
		image.transform.localScale = Vector3.one;
	}
}
