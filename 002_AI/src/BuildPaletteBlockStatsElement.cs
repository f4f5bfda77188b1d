/*
 * Shows one signed stat value and greys the row unless the value is positive.
 */
using EvviNex;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BuildPaletteBlockStatsElement : MonoBehaviour
{
	[SerializeField]
	TextMeshProUGUI statValueLabel;

	[SerializeField]
	Image underLine;

	[SerializeField]
	GameObject fadeCover;

	Color orangeColor {
		get {
			return ColorEx.HexToColor("FF8000");
		}
	}

	Color grayColor {
		get {
			return ColorEx.HexToColor("CCCCCC");
		}
	}

	public void SetStatValue(float val){
		// Prints the sign explicitly: -3 gives "-3", 0 gives "+0" greyed, and 2.5 gives "+2.5"
		// underlined in orange.
		string s = val < 0f ? "-" : "+";
		statValueLabel.SetText(s + Mathf.Abs(val));
		Enable(val > 0f);
	}

	public void Enable(bool state){
		underLine.color = state? orangeColor : grayColor;
		fadeCover.SetActive(!state);
	}
}
