using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fills fixed grid slots with players per team; only the local team's slots are mapped, for
/// focusing.
/// </summary>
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
		// Remove then add keeps a single subscription across repeated enables.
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
		// Only repopulates in a match with a local player; not in pre-lobby or construction.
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
		byte uiTeam = PlayerCharacter.localInstance.uiTeam;
		List<PlayerOrAi>[] teamLists = Team.GetTeamLists();
		int num = 0;
		for (byte b = 0; b < Team.Count; b++)
		{
			List<PlayerOrAi> list = teamLists[b];
			// Takes only the first player of each team, each into the next slot.
			for (int i = 0; i < 1; i++)
			{
				PlayerOrAi playerOrAi = list[i];
				PlayerGridItem playerGridItem = _playerElements[num];
				if (b == uiTeam)
				{
					_playerTeamGridElementMap.Add(playerOrAi, playerGridItem);
				}
				playerGridItem.gameObject.SetActive(value: true);
				playerGridItem.SetPlayer(playerOrAi);
				num++;
			}
		}
	}

	private void PopulateAsTeams()
	{
		// Copy of the team lists, reordered so the local team is first and drawn in slots 0-3.
		List<List<PlayerOrAi>> list = new List<List<PlayerOrAi>>(Team.GetTeamLists());
		byte team = PlayerCharacter.localInstance.team;
		foreach (List<PlayerOrAi> item in list)
		{
			if (item.Contains(PlayerCharacter.localInstance))
			{
				// Safe to change the list here because the loop breaks right after.
				list.Remove(item);
				list.Insert(0, item);
				break;
			}
		}
		for (byte b = 0; b < Team.Count; b++)
		{
			List<PlayerOrAi> list2 = list[b];
			// At most four players per team get a slot.
			int num = Mathf.Min(list2.Count, 4);
			int num2;
			// Start slots per position: 0, 4, 6, else 2; five or more teams or large teams 2 and 3
			// reuse slots.
			switch (b)
			{
			case 0:
				num2 = 0;
				break;
			case 1:
				num2 = 4;
				break;
			case 2:
				num2 = 6;
				break;
			default:
				num2 = 2;
				break;
			}
			int num3 = num2;
			for (int i = 0; i < num; i++)
			{
				PlayerOrAi playerOrAi = list2[i];
				PlayerGridItem playerGridItem = _playerElements[num3];
				// The local team was moved to position 0.
				if (b == 0)
				{
					_playerTeamGridElementMap.Add(playerOrAi, playerGridItem);
				}
				playerGridItem.gameObject.SetActive(value: true);
				playerGridItem.SetPlayer(playerOrAi);
				num3++;
			}
		}
	}

	private void FocusLocal()
	{
		if (_playerTeamGridElementMap.TryGetValue(PlayerCharacter.localInstance, out var value))
		{
			value.transform.SetAsFirstSibling();
		}
	}
}
