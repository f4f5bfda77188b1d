/*
 * Shows a team overlay panel with one flag per team and one element per player. ConfigureOverlay
 * subscribes to team and score change events, sets up the flags for the team count and builds an
 * element for each player. Each later event calls UpdateOverlay, which drops the elements of
 * destroyed players and refreshes the flags of teams that have members. Player elements sit in
 * teamElements while in use and move to inactiveElements when removed, so AddPlayerElement can
 * reuse them; CleanPlayers destroys both sets. The panel slides in and out with LeanTween, between
 * a hidden position and an open position derived from the screen height.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TeamOverlay : SingleMonoBehaviour<TeamOverlay>
{
	[SerializeField]
	private GameObject overlayParent;

	[SerializeField]
	private GameObject overlayElementPrefab;

	[SerializeField]
	private List<OverlayFlag> overlayFlags = new List<OverlayFlag>();

	/// <summary>
	/// Player elements currently in use, keyed by player. Add throws on a duplicate key, so an
	/// entry is moved between this dictionary and inactiveElements, never held in both.
	/// </summary>
	private Dictionary<PlayerOrAi, OverlayFlagElement> teamElements = new Dictionary<PlayerOrAi, OverlayFlagElement>();

	/// <summary>
	/// Removed elements, kept hidden so ReactivatePlayer can reuse them instead of instantiating
	/// new ones.
	/// </summary>
	private Dictionary<PlayerOrAi, OverlayFlagElement> inactiveElements = new Dictionary<PlayerOrAi, OverlayFlagElement>();

	private LevelRecord levelRecord;

	/// <summary>
	/// One player list per team, indexed like overlayFlags. UpdateOverlay refreshes it from
	/// Team.GetTeamLists.
	/// </summary>
	private List<PlayerOrAi>[] teams;

	private float transitionTime = 0.15f;

	public bool IsOn { get; private set; }

	/// <summary>
	/// Static read for callers that hold no reference; it returns false when no instance exists.
	/// </summary>
	internal static bool isOn
	{
		get
		{
			if (instance != null)
			{
				return instance.IsOn;
			}
			return false;
		}
	}

	private RectTransform rectTransform => base.transform as RectTransform;

	public void OpenOverlay()
	{
		IsOn = true;
		Resolution currentResolution = Screen.currentResolution;
		// Starts half a screen below the anchor and slides up to a tenth of the screen height in
		// transitionTime seconds. At a height of 1080 that is from -540 to 108.
		rectTransform.anchoredPosition = new Vector2(0f, (float)(-currentResolution.height) * 0.5f);
		overlayParent.SetActive(true);
		LeanTween.moveY(rectTransform, (float)currentResolution.height * 0.1f, transitionTime);
	}

	public void CloseOverlay()
	{
		IsOn = false;
		Resolution currentResolution = Screen.currentResolution;
		rectTransform.anchoredPosition = new Vector2(0f, (float)currentResolution.height * 0.1f);
		// Reverses OpenOverlay. overlayParent is hidden only in OnClose, after the slide ends, so
		// the panel stays drawn while it moves out.
		LeanTween.moveY(rectTransform, (float)(-currentResolution.height) * 0.5f, transitionTime).setOnComplete(OnClose);
	}

	private void OnClose()
	{
		overlayParent.SetActive(false);
	}

	/// <summary>
	/// Shows or hides at once with no slide, snapping to the open position. Tutorial levels never
	/// show the overlay, whatever isOn is. IsOn is not changed here; callers set it.
	/// </summary>
	public void ToggleOverlay(bool isOn)
	{
		Resolution currentResolution = Screen.currentResolution;
		if (rectTransform)
		{
			rectTransform.anchoredPosition = new Vector2(0f, (float)currentResolution.height * 0.1f);
		}
		if (isOn && !ScoreManager.isTutorialLevel)
		{
			overlayParent.SetActive(true);
			UpdateOverlay();
		}
		else
		{
			overlayParent.SetActive(false);
		}
	}

	public void ToggleOverlay()
	{
		// The assignment flips IsOn and passes the new value on.
		ToggleOverlay(IsOn = !IsOn);
	}

	public void ConfigureOverlay()
	{
		// Removing each handler before adding it keeps repeated calls from subscribing it twice.
		Team.teamChanged -= OnTeamChanged;
		Team.teamChanged += OnTeamChanged;
		ScoreManager.scoreOrLivesChanged -= OnTeamChanged;
		ScoreManager.scoreOrLivesChanged += OnTeamChanged;
		levelRecord = SingleMonoBehaviour<SaveLoadManager>.instance.GetActiveLevelRecord();
		ConfigureFlags(Team.GetMarkers().Length);
		teams = Team.GetTeamLists();
		CreatePlayers();
		// Setup always leaves the overlay hidden, with IsOn false.
		ToggleOverlay(IsOn = false);
	}

	public void CleanOverlay()
	{
		CleanPlayers();
	}

	/// <summary>
	/// Creates or reuses an element when the player has none, then makes sure it is active before
	/// returning it.
	/// </summary>
	public OverlayFlagElement GetPlayerElement(PlayerOrAi playerData)
	{
		if (!teamElements.ContainsKey(playerData))
		{
			AddPlayerElement(playerData);
		}
		teamElements[playerData].gameObject.SetActive(true);
		return teamElements[playerData];
	}

	public void AddPlayerElement(PlayerOrAi playerData)
	{
		if (inactiveElements.ContainsKey(playerData))
		{
			ReactivatePlayer(playerData);
		}
		else
		{
			CreateNewPlayer(playerData);
		}
	}

	/// <summary>
	/// Players with no element in use are ignored.
	/// </summary>
	public void RemovePlayerElement(PlayerOrAi playerData)
	{
		if (teamElements.ContainsKey(playerData))
		{
			DeactivatePlayer(playerData);
		}
	}

	/// <summary>
	/// Destroys every element, in use or pooled, so the next setup starts from nothing.
	/// </summary>
	private void OnDisable()
	{
		CleanOverlay();
	}

	private void OnEnable()
	{
		// Rebuilds only when there is no GameStateManager or the game state is destruction, and
		// never in the pre-lobby. Otherwise nothing is rebuilt here.
		if ((SingleMonoBehaviour<GameStateManager>.instance != null && GameStateManager.gameState != GameState.destruction) || NetworkManager.isPreLobby)
		{
			return;
		}
		CleanOverlay();
		ConfigureOverlay();
		OnTeamChanged();
	}

	private void Start()
	{
		overlayParent.SetActive(value: false);
	}

	private void OnTeamChanged()
	{
		// A destroyed Unity object compares equal to null. A handler still subscribed after
		// destruction therefore removes itself from both static events instead of touching the
		// panel.
		if (this == null)
		{
			Team.teamChanged -= OnTeamChanged;
			ScoreManager.scoreOrLivesChanged -= OnTeamChanged;
			return;
		}
		// Changes that arrive while the panel is inactive in the hierarchy are not applied.
		if (base.gameObject.activeInHierarchy)
		{
			UpdateOverlay();
		}
	}

	public void UpdateOverlay()
	{
		// Elements whose player object has been destroyed are destroyed too. The survivors are
		// re-keyed through element.player and hidden until a flag shows them.
		teams = Team.GetTeamLists();
		List<OverlayFlagElement> liveElements = new List<OverlayFlagElement>(teamElements.Count);
		foreach (KeyValuePair<PlayerOrAi, OverlayFlagElement> teamElement in teamElements)
		{
			if (teamElement.Key == null)
			{
				Object.Destroy(teamElement.Value.gameObject);
			}
			else
			{
				liveElements.Add(teamElement.Value);
			}
		}
		teamElements.Clear();
		foreach (OverlayFlagElement element in liveElements)
		{
			teamElements.Add(element.player, element);
			element.gameObject.SetActive(value: false);
		}
		float tallestHeight = 0f;
		// Only teams with at least one member get a visible flag, filled from that team's list and
		// points.
		for (int i = 0; i < overlayFlags.Count; i++)
		{
			if (teams[i].Count > 0)
			{
				overlayFlags[i].gameObject.SetActive(value: true);
				overlayFlags[i].UpdateOverlayFlag(teams[i]);
				overlayFlags[i].UpdateTeamPoints();
				if (((RectTransform)overlayFlags[i].transform).sizeDelta.y > tallestHeight)
				{
					tallestHeight = ((RectTransform)overlayFlags[i].transform).sizeDelta.y;
				}
			}
			else
			{
				overlayFlags[i].gameObject.SetActive(value: false);
			}
		}
		// Every flag, hidden ones included, gets the tallest shown flag's height as its minimum,
		// so the shown flags line up. With heights 120 and 80, both get a minimum of 120. When no
		// team is shown, the minimum is 0.
		for (int j = 0; j < overlayFlags.Count; j++)
		{
			overlayFlags[j].GetComponent<LayoutElement>().minHeight = tallestHeight;
		}
	}

	private void ConfigureFlags(int teamCount)
	{
		// Each flag is hidden first, and only the first teamCount flags are shown again.
		for (int i = 0; i < overlayFlags.Count; i++)
		{
			overlayFlags[i].gameObject.SetActive(value: false);
			if (i < teamCount)
			{
				overlayFlags[i].gameObject.SetActive(value: true);
				// The game mode is passed only when the active level record exists and has a kind.
				if (levelRecord != null && levelRecord.kind != null)
				{
					overlayFlags[i].SetGameMode(levelRecord.GetGameMode());
				}
			}
		}
	}

	private void CreatePlayers()
	{
		// Clearing first keeps Add from throwing on duplicate keys. Both teamElements and
		// inactiveElements are cleared.
		CleanPlayers();
		for (int i = 0; i < PlayerOrAi.all.Count; i++)
		{
			CreateNewPlayer(PlayerOrAi.all[i]);
		}
	}

	private void CleanPlayers()
	{
		foreach (KeyValuePair<PlayerOrAi, OverlayFlagElement> teamElement in teamElements)
		{
			Object.Destroy(teamElement.Value.gameObject);
		}
		teamElements.Clear();
		foreach (KeyValuePair<PlayerOrAi, OverlayFlagElement> inactiveElement in inactiveElements)
		{
			Object.Destroy(inactiveElement.Value.gameObject);
		}
		inactiveElements.Clear();
	}

	private void CreateNewPlayer(PlayerOrAi playerData)
	{
		// The element is instantiated with no parent here. It goes into teamElements already
		// active.
		GameObject elementObject = Object.Instantiate(overlayElementPrefab);
		OverlayFlagElement element = elementObject.GetComponent<OverlayFlagElement>();
		element.RegisterPlayerData(playerData);
		teamElements.Add(playerData, element);
		elementObject.SetActive(value: true);
	}

	/// <summary>
	/// Moves a pooled element back into use. The player must not already be in teamElements, or Add
	/// throws.
	/// </summary>
	private void ReactivatePlayer(PlayerOrAi playerData)
	{
		OverlayFlagElement element = inactiveElements[playerData];
		teamElements.Add(playerData, element);
		inactiveElements.Remove(playerData);
		element.gameObject.SetActive(value: true);
	}

	/// <summary>
	/// Hides the element and keeps it for reuse instead of destroying it.
	/// </summary>
	private void DeactivatePlayer(PlayerOrAi playerData)
	{
		OverlayFlagElement element = teamElements[playerData];
		inactiveElements.Add(playerData, element);
		teamElements.Remove(playerData);
		element.gameObject.SetActive(value: false);
	}
}
