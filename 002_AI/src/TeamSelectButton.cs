/*
 * Lets the local player choose team targetTeam. Hover or selection paints the icon and flag
 * borders in the team's light colour, and exit or deselection paints them dark. A click sets and
 * broadcasts the team, then moves the player near flag 0.
 */
using Photon.Pun.UtilityScripts;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TeamSelectButton : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
	public byte targetTeam;

	public TeamSelectButtonComponents components;

	TeamColor teamColor;

	/// <summary>
	/// Gates only pointer events; OnSelect and OnDeselect from other sources recolour regardless.
	/// </summary>
	bool isEnabled => GameStateManager.isStateConstructionOrLobby && !NetworkManager.isTimeTrialOrAi;

	void InitTeamColor()
	{
		teamColor = Team.GetTeamColor(targetTeam);
	}

	public void OnDisable()
	{
		// Resets to dark so a button hidden while highlighted reappears unhighlighted.
		OnDeselect(null);
	}

	public void OnSelect(BaseEventData eventData)
	{
		// The colour is resolved on first use, in whichever handler runs first.
		if (teamColor == null)
		{
			InitTeamColor();
		}

		components.iconBorder.color = teamColor.light;
		components.flagBorder.color = teamColor.light;
	}

	public void OnDeselect(BaseEventData eventData)
	{
		if (teamColor == null)
		{
			InitTeamColor();
		}

		components.iconBorder.color = teamColor.dark;
		components.flagBorder.color = teamColor.dark;
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		if (isEnabled)
		{
			OnSelect(eventData);
		}
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		if (GameStateManager.IsQuitting()) return;

		if (isEnabled)
		{
			OnDeselect(eventData);
		}
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (isEnabled)
		{
			SetPlayerTeam();
		}
	}

	public void SetPlayerTeam()
	{
		// Requires PlayerCharacter.localInstance to exist.
		PlayerCharacter.localInstance.SetTeamAndBroadCast(targetTeam);
		GameStateManager.PlacePlayerNearFlag(0);
	}
}
