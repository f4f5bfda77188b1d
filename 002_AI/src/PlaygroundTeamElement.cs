/*
 * Colors one team-list entry for one of three states, or turns it into an empty slot. Active and
 * waiting recolor the nameplate background and portrait frame and hide the tagged indicator. SetIt
 * also shows the indicator and tints every graphic in taggedItComponents, which the other two
 * setters leave at their last color.
 */
using Photon.Realtime;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Photon.Pun;

public class PlaygroundTeamElement : MatchFlowTeamElement
{
	[SerializeField] private Color activeColor = Color.blue;
	[SerializeField] private Color waitingColor = Color.black;
	[SerializeField] private Color itColor = Color.red;
	[SerializeField] private Graphic nameplateBG = default;
	[SerializeField] private Graphic portraitFrame = default;
	[SerializeField] private GameObject taggedItIndicator = default;
	[SerializeField] private Graphic[] taggedItComponents = default;

	public void SetPortraitColorActive()
	{
		nameplateBG.color = activeColor;
		portraitFrame.color = activeColor;
		taggedItIndicator.SetActive(false);
	}
	
	public void SetPortraitColorWaiting()
	{
		nameplateBG.color = waitingColor;
		portraitFrame.color = waitingColor;
		taggedItIndicator.SetActive(false);
	}
	
	public void SetIt()
	{
		nameplateBG.color = itColor;
		portraitFrame.color = itColor;
		taggedItIndicator.SetActive(true);

		for (int graphicIndex = 0; graphicIndex < taggedItComponents.Length; graphicIndex++)
			taggedItComponents[graphicIndex].color = itColor;
	}

	public void MakeOpen()
	{
		this.Show();
		// The portrait background, portrait and join text are optional and skipped when unset. The
		// button and name label, inherited like them, must be assigned.
		if (portraitBG != null)
			portraitBG.gameObject.SetActive(false);
		if (playerPortrait != null)
			playerPortrait.gameObject.SetActive(false);
		if (joinText != null)
			joinText.gameObject.SetActive(false);
		button.interactable = false;
		playerName.SetText("OPEN PLAYER SPOT");
	}
}
