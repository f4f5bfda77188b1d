/*
 * Runs the HUD panel for picking emojis, emotes and stickers, with three tabs, a recents row and
 * Closed, Compact and Advanced states. Start builds the recents row from saved settings and one
 * button per collection entry on each tab; AddRecent updates the saved list and rebuilds the
 * recents row. State changes made by this class go through SetState, which tells the Wallet and
 * HUDBase instances and fires the matching event. SetState is locked by _data.changingState until
 * UE_FinishStateChange clears it. Each frame, a press outside the panel collapses Advanced to
 * Compact.
 */
using System.Collections.Generic;
using EvviNex.TRoutines;
using UnityEngine;
using UnityEngine.Events;


internal sealed class EmotePanel : HUDBehaviour<EmotePanel>
{
	private enum Tab
	{
		Emoji,
		Emote,
		Sticker
	}

	[System.Serializable]
	private class Components
	{
		[SerializeField] internal GameObject emojiTabSelected;
		[SerializeField] internal GameObject emojiTabContent;
		[SerializeField] internal GameObject emoteTabSelected;
		[SerializeField] internal GameObject emoteTabContent;
		[SerializeField] internal GameObject stickerTabSelected;
		[SerializeField] internal GameObject stickerTabContent;

		[SerializeField] internal GameObject container;
		[SerializeField] internal RectTransform recentsContainer;
		[SerializeField] internal RectTransform emojiContainer;
		[SerializeField] internal RectTransform emoteContainer;
		[SerializeField] internal RectTransform stickerContainer;

		/// <summary>
		/// These lists are filled at runtime by PopulatePages and PopulateRecent. They lack
		/// SerializeField, so Unity does not serialize them. recentButtons is cleared and rebuilt
		/// on every PopulateRecent.
		/// </summary>
		internal List<ChatEmoteButton> emojiButtons = new List<ChatEmoteButton>();
		internal List<ChatEmoteButton> emoteButtons = new List<ChatEmoteButton>();
		internal List<ChatEmoteButton> stickerButtons = new List<ChatEmoteButton>();
		internal List<ChatEmoteButton> recentButtons = new List<ChatEmoteButton>();
	}

	[System.Serializable]
	private class Prefabs
	{
		[SerializeField] internal ChatEmoteButton chatButtonPrefab;
	}

	[System.Serializable]
	private class Data
	{
		[SerializeField] internal EmojiActiveCollection emojis;
		[SerializeField] internal EmojiActiveCollection emotes;
		[SerializeField] internal EmojiActiveCollection stickers;
		[SerializeField] internal List<Emote> defaultRecents = new List<Emote>();

		/// <summary>
		/// Set by SetState and cleared only by UE_FinishStateChange. While it is set, SetState and
		/// TryCloseAdvanced return without acting.
		/// </summary>
		internal bool changingState;
		/// <summary>
		/// Holds recent names, most recent first. They are matched against each EmojiData.Type's
		/// ToString, and AddRecent caps the list at defaultRecents.Count entries.
		/// </summary>
		internal List<string> recentEmotes = new List<string>();
		internal EmotePanelState mode = EmotePanelState.Compact;
		internal string[] defaultRecentStrings
		{
			get
			{
				// Builds a fresh array from the Emote values' ToString on every read.
				List<string> defaultRecentStrings = new List<string>();
				foreach (Emote recent in defaultRecents)
				{
					defaultRecentStrings.Add(recent.ToString());
				}
				return defaultRecentStrings.ToArray();
			}
		}
	}

	[System.Serializable]
	private class Events
	{
		[SerializeField] internal UnityEvent onShowCompact;
		[SerializeField] internal UnityEvent onCompactToHide;
		[SerializeField] internal UnityEvent onCompactToAdvanced;
		[SerializeField] internal UnityEvent onAdvancedToCompact;
		[SerializeField] internal UnityEvent onReset;
	}

	[SerializeField] private Components _components;
	[SerializeField] private Prefabs     _prefabs;

	[SerializeField] private Data _data;

	[SerializeField] private Events _events;

	protected override GameObject container => _components.container;

	internal override void RefreshForContext()
	{
		// During an active match or either mini-game session the whole panel is hidden and reset,
		// and the method returns before any outpost logic.
		bool hideEverything = GameStateManager.isInActiveMatch || MiniGame.OutpostRace.SessionIsActive || BackyardBrawlMiniGame.SessionIsActive;
		container.SetActive(!hideEverything);

		if (hideEverything)
		{
			_events.onReset.Invoke();
			// HUDBase is told Compact to Closed directly, without going through SetState, so this
			// panel's mode and changingState are left unchanged.
			HUDBehaviour<HUDBase>.instance.SetEmotePanelState(
				EmotePanelState.Compact,
				EmotePanelState.Closed
			);

			return;
		}

		// The object itself is active only in an outpost or when isPersonalDaldatec is set, even
		// though the state calls below still run.
		this.gameObject.SetActive(GameStateManager.IsInOutpost || NetworkManager.isPersonalDaldatec);
		if (GameStateManager.IsCommonsOutpost || NetworkManager.currentOutpostType == OvermapOutpostType.Commons)
		{
			SetState(
				EmotePanelState.Closed,
				EmotePanelState.Compact
			);

			// HUDBase is called again after SetState, so it receives the new state even when
			// SetState returned early because a change was still in progress.
			HUDBehaviour<HUDBase>.instance.SetEmotePanelState(
				EmotePanelState.Closed,
				EmotePanelState.Compact
			);
			return;
		}

		SetState(
			EmotePanelState.Compact,
			EmotePanelState.Closed
		);

		HUDBehaviour<HUDBase>.instance.SetEmotePanelState(
			EmotePanelState.Compact,
			EmotePanelState.Closed
		);
	}

	internal override void Refresh() { }

	internal void SetVisible(bool value)
	{
		container.SetActive(value);
	}

	private void Start()
	{
		PopulateRecent();
		PopulatePages();
	}

	private void PopulatePages()
	{
		// Buttons are created in each collection's order and kept in per-tab lists, so
		// HideUnpurchasedEmojis can reach them later.
		foreach(EmojiData data in _data.emojis.emojiCollection)
		{
			ChatEmoteButton button = CreateButton(data, _components.emojiContainer);
			_components.emojiButtons.Add(button);
		}

		foreach (EmojiData data in _data.stickers.emojiCollection)
		{
			ChatEmoteButton button = CreateButton(data, _components.stickerContainer);
			_components.stickerButtons.Add(button);
		}

		foreach (EmojiData data in _data.emotes.emojiCollection)
		{
			ChatEmoteButton button = CreateButton(data, _components.emoteContainer);
			_components.emoteButtons.Add(button);
		}

		CanvasHider.UpdateCanvases(this.gameObject);
	}

	private void PopulateRecent()
	{
		// An empty saved list is replaced by the default recents and written back to settings, so
		// the defaults become the stored recents.
		if (SettingsManager.recentEmotes.Length == 0)
		{
			SettingsManager.recentEmotes = _data.defaultRecentStrings;
		}

		_data.recentEmotes = new List<string>(SettingsManager.recentEmotes);

		// Old buttons are destroyed and the list is cleared, so repeated calls from AddRecent do
		// not add duplicate buttons.
		foreach (Transform o in _components.recentsContainer)
		{
			Destroy(o.gameObject);
		}
		_components.recentButtons.Clear();

		// Only buttons whose type name appears in recentEmotes are created. They are created in
		// collection order (emojis, stickers, emotes), not in recents order.
		foreach (EmojiData data in _data.emojis.emojiCollection)
		{
			string type = data.Type.ToString();
			if (!_data.recentEmotes.Contains(type)) continue;

			ChatEmoteButton button = CreateButton(data, _components.recentsContainer);
			button.recent = true;
			_components.recentButtons.Add(button);
		}

		foreach (EmojiData data in _data.stickers.emojiCollection)
		{
			string type = data.Type.ToString();
			if (!_data.recentEmotes.Contains(type)) continue;

			ChatEmoteButton button = CreateButton(data, _components.recentsContainer);
			button.recent = true;
			_components.recentButtons.Add(button);
		}

		foreach (EmojiData data in _data.emotes.emojiCollection)
		{
			string type = data.Type.ToString();
			if (!_data.recentEmotes.Contains(type)) continue;

			ChatEmoteButton button = CreateButton(data, _components.recentsContainer);
			button.recent = true;
			_components.recentButtons.Add(button);
		}

		// Reorders the row to match recentEmotes: each name in turn moves its button to the end.
		// Example: recents [B, A] with buttons created as A, B. B moves last, giving A, B; then A
		// moves last, giving B, A.
		foreach (string recentName in _data.recentEmotes)
		{
			foreach (ChatEmoteButton recentButton in _components.recentButtons)
			{
				if (recentButton.EmojiData.Type.ToString() == recentName)
				{
					recentButton.transform.SetAsLastSibling();
				}
			}
		}
	}

	private ChatEmoteButton CreateButton(EmojiData emojiData, RectTransform container)
	{
		// Each copy is forced to unit scale and set active, whatever the prefab's state, before
		// Populate fills it.
		GameObject emojiContainerGameObject = Instantiate(_prefabs.chatButtonPrefab.gameObject, container);
		ChatEmoteButton button = emojiContainerGameObject.GetComponent<ChatEmoteButton>();
		emojiContainerGameObject.transform.localScale = Vector3.one;
		emojiContainerGameObject.SetActive(true);

		button.Populate(emojiData);

		return button;
	}

	internal void HideUnpurchasedEmojis(string[] available)
	{
		// Non-premium buttons are not touched. A premium button is shown only if its ServerName is
		// in available.
		foreach (ChatEmoteButton button in _components.emojiButtons)
		{
			EmojiData data = button.EmojiData;
			if (!data.Premium) continue;

			button.gameObject.SetActive(UGen.Contains(available, data.ServerName));
		}

		foreach (ChatEmoteButton button in _components.stickerButtons)
		{
			EmojiData data = button.EmojiData;
			if (!data.Premium) continue;

			button.gameObject.SetActive(UGen.Contains(available, data.ServerName));
		}

		foreach (ChatEmoteButton button in _components.emoteButtons)
		{
			EmojiData data = button.EmojiData;
			if (!data.Premium) continue;

			// Premium emotes, unlike emojis and stickers, also stay visible for admins.
			button.gameObject.SetActive(UGen.Contains(available, data.ServerName) || LoginManager.isAdmin);
		}
	}

	internal void AddRecent(Emote emote)
	{
		string emoteName = emote.ToString();
		// Moves the name to the front, then trims the list to the default count. Example with four
		// defaults: [a, b, c, d] plus c gives [c, a, b, d]; plus e gives [e, a, b, c, d], trimmed
		// to [e, a, b, c]. With no defaults the cap is zero and the list becomes empty.
		if (_data.recentEmotes.Contains(emoteName))
		{
			_data.recentEmotes.Remove(emoteName);
		}
		_data.recentEmotes.Insert(0, emoteName);
		if (_data.recentEmotes.Count > _data.defaultRecents.Count)
		{
			_data.recentEmotes = _data.recentEmotes.GetRange(0, _data.defaultRecents.Count);
		}
		// The list is saved before rebuilding because PopulateRecent reads recents back from
		// settings.
		SettingsManager.recentEmotes = _data.recentEmotes.ToArray();

		PopulateRecent();
	}

	private void SwitchTab(Tab tab)
	{
		// Exactly one tab's content and its selection marker are left active.
		_components.emojiTabContent.SetActive(tab == Tab.Emoji);
		_components.emojiTabSelected.SetActive(tab == Tab.Emoji);

		_components.emoteTabContent.SetActive(tab == Tab.Emote);
		_components.emoteTabSelected.SetActive(tab == Tab.Emote);

		_components.stickerTabContent.SetActive(tab == Tab.Sticker);
		_components.stickerTabSelected.SetActive(tab == Tab.Sticker);
	}

	private void SetState(EmotePanelState currentMode, EmotePanelState targetMode)
	{
		// The lock is released only by UE_FinishStateChange. A call made during a transition is
		// dropped entirely, including the mode change.
		if (_data.changingState) return;
		_data.changingState = true;

		// The mode changes and the lock is taken even for pairs that match none of the four events
		// below.
		_data.mode = targetMode;

		HUDBehaviour<Wallet>.instance.SetEmotePanelState(currentMode, targetMode);
		HUDBehaviour<HUDBase>.instance.SetEmotePanelState(currentMode, targetMode);

		if (currentMode == EmotePanelState.Advanced && targetMode == EmotePanelState.Compact) _events.onAdvancedToCompact.Invoke();
		else if (currentMode == EmotePanelState.Compact && targetMode == EmotePanelState.Closed) _events.onCompactToHide.Invoke();
		else if (currentMode == EmotePanelState.Compact && targetMode == EmotePanelState.Advanced) _events.onCompactToAdvanced.Invoke();
		else if (currentMode == EmotePanelState.Closed && targetMode == EmotePanelState.Compact) _events.onShowCompact.Invoke();
	}

	private void Update()
	{
		UpdateBoundsDismissal();
	}

	private void UpdateBoundsDismissal()
	{
		// Holding the left mouse button outside the container collapses the advanced view, and so
		// does any touch outside it. TryCloseAdvanced ignores these checks in every other mode.
		if (Input.GetMouseButton(0))
		{
			if (!RectTransformUtility.RectangleContainsScreenPoint(container.transform as RectTransform, Input.mousePosition, CameraManager.uiCamera))
			{
				TryCloseAdvanced();
			}
		}

		if (Input.touchCount > 0)
		{
			Touch[] touches = Input.touches;
			foreach (Touch touch in touches)
			{
				if (!RectTransformUtility.RectangleContainsScreenPoint(container.transform as RectTransform, touch.position, CameraManager.uiCamera))
				{
					TryCloseAdvanced();
					return;
				}
			}
		}
	}

	private void TryCloseAdvanced()
	{
		// Does nothing during a transition, while the object is inactive, or when the advanced
		// view is not open.
		if (_data.changingState) return;
		if (!this.gameObject.activeInHierarchy) return;
		if (_data.mode != EmotePanelState.Advanced) return;
		SetState(
			EmotePanelState.Advanced,
			EmotePanelState.Compact
		);
	}

	#region UNITY_EVENTS

	public void UE_ShowEmojis()
	{
		SwitchTab(Tab.Emoji);
	}

	public void UE_ShowStickers()
	{
		SwitchTab(Tab.Sticker);
	}

	public void UE_ShowEmote()
	{
		SwitchTab(Tab.Emote);
	}

	public void UE_SetStateAdvanced()
	{
		// Always passes Compact as the current mode, whatever _data.mode holds, so the
		// Compact-to-Advanced event fires.
		SetState(EmotePanelState.Compact, EmotePanelState.Advanced);
	}

	public void UE_StepState()
	{
		// Each check reads _data.mode, not target, so only one applies: Advanced goes to Compact,
		// Compact to Closed, and Closed to Compact.
		EmotePanelState target = _data.mode;

		if (_data.mode == EmotePanelState.Advanced) target = EmotePanelState.Compact;
		if (_data.mode == EmotePanelState.Compact) target = EmotePanelState.Closed;
		if (_data.mode == EmotePanelState.Closed) target = EmotePanelState.Compact;

		SetState(_data.mode, target);
	}

	public void UE_FinishStateChange()
	{
		// This must be called after each SetState, or every later SetState and TryCloseAdvanced is
		// ignored.
		_data.changingState = false;
	}

	#endregion
}
