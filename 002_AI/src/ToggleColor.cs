using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class ToggleColor : MonoBehaviour
{
	[SerializeField]
	private ImageGroup[] toggleGraphics;

	private Toggle toggle;

	/// <summary>
	/// When on, each group takes the colorMap colour for its key; when off, it takes its baseColor.
	/// </summary>
	public void OnChange(bool isOn)
	{
        for (int i = 0; i < toggleGraphics.Length; i++)
        {
			ImageGroup imageGroup = toggleGraphics[i];
			// An unknown key stops the whole loop, so any later groups keep their old colours.
			if (!ColorManager.colorMap.ContainsKey(imageGroup.colorKey))
			{
				Debug.LogError("incorrect color key!");
				return;
			}

			Color colorVal = imageGroup.baseColor;
			if (isOn)
			{
				colorVal = ColorManager.colorMap[imageGroup.colorKey];
			}

			for (int j = 0; j < imageGroup.graphics.Length; j++)
			{
				imageGroup.graphics[j].color = colorVal;
			}
		}
	}

	// Awake is called when the script instance is being loaded
	void Awake()
	{
		toggle = GetComponent<Toggle>();
	}

	// Start is called before the first frame update
	void Start()
	{
		//Set default color to selected
		OnChange(toggle.isOn);

		//Add listener mechanism to fire functionality when the user toggles this object
		toggle.onValueChanged.AddListener(OnChange);
	}
}
