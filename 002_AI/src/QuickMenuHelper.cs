using UnityEngine;

/// <summary>
/// We need this script because UI cannot invoke an UE_ button method on a singleMonobehaviour recursively.
/// </summary>
internal sealed class QuickMenuHelper : PersistantSingletonMonobehaviour<QuickMenuHelper>
{
	[SerializeField]
	internal UI.Generic.Collections.VisibilityControlledList visibilityControlledList;

	/// <summary>
	/// Logs the quick-play event, marks the game-mode node as last selected so the map reopens
	/// there, then opens the play terminal.
	/// </summary>
	public void UE_QuickPlay()
	{
 		UGen.GALogEvent("QMenu_QP");
 		PersistantSingletonMonobehaviour<OvermapManager>.instance?.UpdateLastNodeSelected(OvermapNodeType.GameMode);
		PlayTerminal.instance.OpenFromQuickMenu();
	}

	public void UE_CancelQuick()
	{
		if (!WindowManager.hasAnyOpenWindow)
		{
			_ = OvermapManager.IsOverMapVisible;
		}
	}

	public void UE_ShowOvermap()
	{
		// Opening the map from the quick menu ends the startup state, so a later return to outpost
		// goes to the pre-lobby instead of the commons.
		if (OvermapManager.IsStartup)
		{
			OvermapManager.IsStartup = false;
		}
		UGen.GALogEvent("QMenu_MAP");
		// This second event is logged only when the login manager reports IsD0.
		UGen.GALogEventWithCondition("D0QMenu_MAP", LoginManager.IsD0);
		// Show comes before Open; both calls are skipped when no overmap manager instance exists.
		PersistantSingletonMonobehaviour<OvermapManager>.instance?.Show();
		PersistantSingletonMonobehaviour<OvermapManager>.instance?.Open();
	}

	void HideAndCloseOvermap()
	{
		PersistantSingletonMonobehaviour<OvermapManager>.instance?.HideAndClose();
	}

	void HideOvermap()//was added because we need hide map, but map always start loading data, so we can not use HideAndClose
	{
		PersistantSingletonMonobehaviour<OvermapManager>.instance?.Hide();
	}

	public void UE_ShowHomeBase()
	{
		// The map is hidden and closed before the home base node is recorded and the personal
		// daldatec loads.
		HideAndCloseOvermap();

		PersistantSingletonMonobehaviour<OvermapManager>.instance?.UpdateLastNodeSelected(OvermapNodeType.HomeBase);
		
		GameStateManager.LoadPersonalDaldatec();
	}

	public void UE_ReturnToOutpost()
	{
		// Only the first return after startup goes to the commons outpost and clears the flag;
		// every later call exits to the pre-lobby.
		if (OvermapManager.IsStartup)
		{
			OvermapManager.IsStartup = false;
			SingleMonoBehaviour<GameStateManager>.instance.ExitToOutpost(OvermapOutpostType.Commons);
		}
		else
		{
			SingleMonoBehaviour<GameStateManager>.instance.ExitToPreLobby();
		}
	}

	public void UE_ShowOptions()
	{
		SingleWindow<OptionsManager>.instance.Push();
	}

	public void UE_ShowTinkering()
	{
		UGen.GALogEvent("QMenu_TK");
		// Hide rather than HideAndClose, so the map keeps its loaded data while tinkering is
		// shown.
		HideOvermap();
		SingleMonoBehaviour<GameStateManager>.instance.ExitToTinkeringMenu();
	}

	public void UE_ShowGallery()
	{
		HideAndCloseOvermap();
		SingleWindow<GalleryMenuController>.instance.Push();
	}

	public void UE_ShowAvatar()
	{
		UGen.GALogEvent("QMenu_AV");
		HideOvermap();
		SingleMonoBehaviour<GameStateManager>.instance.ExitToSettingsMenu();
	}

	public void UE_ShowBuild()
	{
		SingleWindow<BuildIndexController>.instance.Push();
	}

	public void UE_ShowGizmos()
	{
		SingleWindow<InventoryMenuController>.instance.PushGizmosView();
	}
}
