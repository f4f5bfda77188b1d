/*
 * Lays out one team's block of per-player overlay elements and its header. UpdateOverlayFlag takes
 * each member's element from the shared TeamOverlay, re-parents it under this object, refreshes
 * its stats and tints it with teamColor. It then fixes the sibling order and requests layout
 * rebuilds. SetGameMode stores the mode and immediately picks the header text and icon, and
 * UpdateTeamPoints writes the count for teamID.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OverlayFlag : MonoBehaviour
{
	[SerializeField]
	private GameObject ctfTeamArea;

	[SerializeField]
	private Sprite[] gameTypeSprites;

	[SerializeField]
	private Image gameTypeIconImage;

	[SerializeField]
	private TextMeshProUGUI gameTypeText;

	[SerializeField]
	private TextMeshProUGUI ctfTeamPoints;

	[SerializeField]
	private Transform background;

	[SerializeField]
	private Color teamColor = Color.red;

	[SerializeField]
	private int teamID;

	private GameMode gameMode;

	private TeamOverlay teamOverlay => SingleMonoBehaviour<TeamOverlay>.instance;

	public void UpdateOverlayFlag(List<PlayerOrAi> teamMembers)
	{
		for (int i = 0; i < teamMembers.Count; i++)
		{
			if (teamMembers[i] == null)
			{
				for (int j = 0; j < teamMembers.Count; j++)
				{
					_ = teamMembers[j] == null;
				}
				continue;
			}
			OverlayFlagElement playerElement = teamOverlay.GetPlayerElement(teamMembers[i]);
			// Passing false keeps the element's local layout values instead of preserving its
			// world position.
			playerElement.transform.SetParent(base.transform, false);
			if (teamMembers[i] == PlayerCharacter.localInstance)
			{
				// This moves the whole team block, not the element, to the front, so the team
				// containing the local player is listed first.
				base.transform.SetAsFirstSibling();
			}
			playerElement.UpdateLiveStats();
			playerElement.UpdateColor(teamColor);
		}
		// The header area goes after all elements, and the background goes to the front so it
		// renders behind them.
		ctfTeamArea.transform.SetAsLastSibling();
		background.SetAsFirstSibling();
		// StartCoroutine needs an active GameObject, so an inactive flag skips both rebuild
		// requests.
		if (base.gameObject.activeInHierarchy)
		{
			LayoutRebuilder.MarkLayoutForRebuild(base.transform as RectTransform);
			StartCoroutine(UpdateLayout());
		}
	}

	private System.Collections.IEnumerator UpdateLayout()
	{
		// A second rebuild request after the frame catches size changes made during it.
		yield return new WaitForEndOfFrame();
		LayoutRebuilder.MarkLayoutForRebuild(base.transform as RectTransform);
	}

	public void SetGameMode(GameMode _gameMode)
	{
		gameMode = _gameMode;
		UpdateTeamLabel();
	}

	public void UpdateTeamLabel()
	{
		if (gameMode == GameMode.capture_the_flag || gameMode == GameMode.ai_capture_the_flag)
		{
			gameTypeText.SetText("Team Points Scored");
			// gameTypeSprites order: 0 flag modes, 1 kills, 2 daldatec ball; needs at least three
			// entries.
			gameTypeIconImage.overrideSprite = gameTypeSprites[0];
		}
		else if (gameMode == GameMode.daldatec_ball)
		{
			gameTypeText.SetText("Team Goals Scored");
			gameTypeIconImage.overrideSprite = gameTypeSprites[2];
		}
		else
		{
			gameTypeText.SetText("Team Kills");
			gameTypeIconImage.overrideSprite = gameTypeSprites[1];
		}
	}

	public void UpdateTeamPoints()
	{
		// teamPoints holds the flag points, goals or kills that the mode scores.
		ctfTeamPoints.SetText(Team.GetKillsForDeathMatch((byte)teamID).ToString());
	}
}
