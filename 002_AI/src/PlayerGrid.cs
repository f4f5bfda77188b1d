/*
 * Fills a fixed array of PlayerGridItem slots with the match's players whenever the team setup
 * changes. OnEnable clears every slot, subscribes to Team.teamChanged and fills the slots at once;
 * OnDisable unsubscribes. Each refresh clears the map and the slots, fills them either with one
 * player per team or as team groups, and then moves the local player's slot to the front. The map
 * holds only the local team's players and is what FocusLocal searches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

internal sealed class PlayerGrid : MonoBehaviour
{
	[Serializable]
	private class Components
	{
		[SerializeField]
		internal RectTransform secondRowContainer;
	}

	[SerializeField]
	private Components _components;

	[SerializeField]
	private PlayerGridItem[] _playerElements;

	private Dictionary<PlayerOrAi, PlayerGridItem> _playerTeamGridElementMap = new Dictionary<PlayerOrAi, PlayerGridItem>();

	private void OnEnable()
	{
		for (int i = 0; i < _playerElements.Length; i++)
		{
			_playerElements[i].Clear();
		}
		// Removing before adding keeps a single subscription even if OnEnable runs twice without
		// OnDisable.
		Team.teamChanged -= OnTeamChanged;
		Team.teamChanged += OnTeamChanged;
		OnTeamChanged();
	}

	private void OnDisable()
	{
		Team.teamChanged -= OnTeamChanged;
	}

	private void OnTeamChanged()
	{
		// With no local player, in pre-lobby, or in construction state, the slots are left as they
		// are.
		if (!(PlayerCharacter.localInstance == null) && !NetworkManager.isPreLobby && !GameStateManager.isStateConstruction)
		{
			_playerTeamGridElementMap.Clear();
			for (int i = 0; i < _playerElements.Length; i++)
			{
				_playerElements[i].Clear();
			}
			if (Team.isFreeForAll)
			{
				PopulateAsFFA();
			}
			else
			{
				PopulateAsTeams();
			}
			FocusLocal();
			LayoutRebuilder.MarkLayoutForRebuild(base.transform as RectTransform);
		}
	}

	private void PopulateAsFFA()
	{
		// Here uiTeam, not team, decides which team's player goes into the map.
		byte uiTeam = PlayerCharacter.localInstance.uiTeam;
		List<PlayerOrAi>[] teamLists = Team.GetTeamLists();
		int slot = 0;
		for (byte teamIndex = 0; teamIndex < Team.Count; teamIndex++)
		{
			List<PlayerOrAi> teamPlayers = teamLists[teamIndex];
			// Takes only the first player of each team, each into the next slot.
			for (int i = 0; i < 1; i++)
			{
				PlayerOrAi playerOrAi = teamPlayers[i];
				PlayerGridItem playerGridItem = _playerElements[slot];
				if (teamIndex == uiTeam)
				{
					_playerTeamGridElementMap.Add(playerOrAi, playerGridItem);
				}
				playerGridItem.gameObject.SetActive(value: true);
				playerGridItem.SetPlayer(playerOrAi);
				slot++;
			}
		}
	}

	private void PopulateAsTeams()
	{
		// Reordering this list leaves the array returned by Team.GetTeamLists unchanged.
		List<List<PlayerOrAi>> teamLists = new List<List<PlayerOrAi>>(Team.GetTeamLists());
		byte team = PlayerCharacter.localInstance.team;
		foreach (List<PlayerOrAi> teamList in teamLists)
		{
			if (teamList.Contains(PlayerCharacter.localInstance))
			{
				// The loop breaks right after changing the list, so the enumerator is never
				// advanced over the modified list.
				teamLists.Remove(teamList);
				teamLists.Insert(0, teamList);
				break;
			}
		}
		for (byte teamIndex = 0; teamIndex < Team.Count; teamIndex++)
		{
			List<PlayerOrAi> teamPlayers = teamLists[teamIndex];
			int playerCount = Mathf.Min(teamPlayers.Count, Team.matchMaxPlayersPerTeam);
			int startSlot;
			// Start slots are 0 for the local team, 4 for the next, 6 for the third and 2 for any
			// later team; with two players per team, the first team fills slots 0 and 1 and the
			// second fills 4 and 5.
			switch (teamIndex)
			{
			case 0:
				startSlot = 0;
				break;
			case 1:
				startSlot = 4;
				break;
			case 2:
				startSlot = 6;
				break;
			default:
				startSlot = 2;
				break;
			}
			int slot = startSlot;
			for (int i = 0; i < playerCount; i++)
			{
				PlayerOrAi playerOrAi = teamPlayers[i];
				PlayerGridItem playerGridItem = _playerElements[slot];
				// The local team was moved to position 0.
				if (teamIndex == 0)
				{
					_playerTeamGridElementMap.Add(playerOrAi, playerGridItem);
				}
				playerGridItem.gameObject.SetActive(value: true);
				playerGridItem.SetPlayer(playerOrAi);
				slot++;
			}
		}
	}

	private void FocusLocal()
	{
		// Moving to first sibling changes only the draw and layout order, not the slot's index in
		// _playerElements.
		if (_playerTeamGridElementMap.TryGetValue(PlayerCharacter.localInstance, out var value))
		{
			value.transform.SetAsFirstSibling();
		}
	}
}
