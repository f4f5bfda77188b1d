/*
 * Asset describing an event banner: its image, button text and layout, visibility flags and sort
 * priority, with the action it triggers held by the base class.
 */
using UnityEngine;
using Sirenix.OdinInspector;

[CreateAssetMenu(fileName = "EventBannerData", menuName = "UGenData/Objects/EventBannerData", order = 0)]
[System.Serializable]
public class EventBannerData : UGenBaseScriptableObject<EventBannerAction>
{
	/// <summary>
	/// Read-only view of the base class's type value.
	/// </summary>
	public EventBannerAction actionType => type;

	public int priorityOrder;

	public string buttonText;
	public int buttonFontsize;
	public Vector2 buttonPosition;
	public Vector2 buttonDims;
	public Color buttonColor;
	public Sprite bannerImage;
	public Texture bannerTexture;
	public bool showBannerButton;
	public bool showCloseButton;

	public EventBannerData(string debug, EventBannerAction defaultType) : base(debug, defaultType)
	{
	}
}
