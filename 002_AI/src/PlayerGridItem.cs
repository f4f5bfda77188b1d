/*
 * Shows one player slot in the grid: portrait, team color, and an icon for a kill or an infection.
 * Clear resets the slot to its defaults and re-subscribes to the network's player-left event.
 * SetPlayer then binds a player, subscribes to its HP changes and infection, and sets the color.
 * The HP and infection callbacks switch the action icon afterwards.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

internal sealed class PlayerGridItem : MonoBehaviour
{
	[Serializable]
	private class Components
	{
		[SerializeField]
		internal Image actionIcon;

		[SerializeField]
		internal Graphic teamColorGraphic;

		[SerializeField]
		internal Image portraitImage;
	}

	[Serializable]
	private class Data
	{
		[SerializeField]
		internal Color fFAColor;

		[SerializeField]
		internal Color infectedColor;

		[SerializeField]
		internal Sprite killedSprite;

		[SerializeField]
		internal Sprite infectedSprite;

		[SerializeField]
		internal Sprite disconnectedSprite;

		[SerializeField]
		internal Sprite defaultPortrait;

		/// <summary>
		/// True after SetPlayer, even with a null player; false after Clear.
		/// </summary>
		internal bool set;
	}

	private enum MethodIconType
	{
		Killed,
		Infected,
		Disconnected
	}

	[SerializeField]
	private Components _components;

	[SerializeField]
	private Data _data;

	private PlayerOrAi _player;

	/// <summary>
	/// _player is kept across Clear, so binding the same player again afterwards skips
	/// resubscribing.
	/// </summary>
	internal void Clear()
	{
		_data.set = false;
		_components.actionIcon.gameObject.SetActive(value: false);
		_components.portraitImage.sprite = _data.defaultPortrait;
		_components.teamColorGraphic.color = _data.fFAColor;
		NetworkManager.instance.onPlayerLeftRoom -= PlayerLeftRoom;
		NetworkManager.instance.onPlayerLeftRoom += PlayerLeftRoom;
	}

	public void SetPlayer(PlayerOrAi player)
	{
		_data.set = true;
		if (player == null)
		{
			return;
		}
		// Subscribes only when the player changes; the earlier player's infection handler is detached first.
		bool samePlayer = _player == player;
		if (!samePlayer && _player != null)
		{
			_player.onInfected -= OnInfected;
		}
		_player = player;
		if (!samePlayer)
		{
			_player.SubscribeOnHPChanged(OnHPChangedBinding);
			_player.onInfected += OnInfected;
		}
		_player.playerAvatar.AddPortraitToImage(_components.portraitImage);
		// The FFA color or the team's primary color is applied first, and cyan then overrides
		// either for the local player.
		if (Team.isFreeForAll)
		{
			_components.teamColorGraphic.color = _data.fFAColor;
		}
		else
		{
			TeamColor teamColor = Team.GetTeamColor(player.team);
			_components.teamColorGraphic.color = teamColor.primary;
		}
		if (player == PlayerCharacter.localInstance)
		{
			_components.teamColorGraphic.color = Color.cyan;
		}
	}

	private void OnHPChangedBinding()
	{
		// Any HP at or below zero shows the killed icon; positive HP hides the icon, which also
		// hides an infected icon.
		if (_player.hp <= 0f)
		{
			SetActionImage(MethodIconType.Killed);
		}
		else
		{
			_components.actionIcon.gameObject.SetActive(value: false);
		}
	}

	private void OnInfected()
	{
		SetActionImage(MethodIconType.Infected);
		// The infection color replaces the team or local color until SetPlayer runs again.
		_components.teamColorGraphic.color = _data.infectedColor;
	}

	private void PlayerLeftRoom(Photon.Realtime.Player player = null)
	{
		// Detaches only for a slot marked set that has no player bound; otherwise the subscription
		// stays.
		if (_player == null && _data.set)
		{
			NetworkManager.instance.onPlayerLeftRoom -= PlayerLeftRoom;
		}
	}

	private void SetActionImage(MethodIconType methodIconType)
	{
		_components.actionIcon.gameObject.SetActive(value: true);
		switch (methodIconType)
		{
		case MethodIconType.Killed:
			_components.actionIcon.sprite = _data.killedSprite;
			break;
		case MethodIconType.Infected:
			_components.actionIcon.sprite = _data.infectedSprite;
			break;
		case MethodIconType.Disconnected:
			_components.actionIcon.sprite = _data.disconnectedSprite;
			break;
		}
	}
}
