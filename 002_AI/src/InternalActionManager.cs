/*
 * Static registry that maps string ids to parameterless actions, so content data can trigger game
 * behaviour by name. The static constructor builds the default table through AutoRegister on first
 * use. Invoke runs the action for an id and silently does nothing for unknown ids. Register adds
 * an entry or replaces an existing one. PushWindowByName searches every WindowLoader's window
 * parent, including inactive children, and pushes the first window whose name matches. If none
 * matches, it does nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

internal static class InternalActionManager {

	static private Dictionary<string,Action> _idActionMap;

	static InternalActionManager() {
		_idActionMap = new Dictionary<string, Action>();
		// The group registrations use Dictionary.Add, so an id repeated in any group would throw
		// inside the static constructor.
		AutoRegister();
	}

	internal static void Invoke(string id){
		if (!_idActionMap.ContainsKey(id)){
			return;
		}
		_idActionMap[id].Invoke();
	}

	internal static void PushWindowByName(string value){
		var windowLoaders = UnityEngine.Object.FindObjectsOfType<WindowLoader>();
		foreach(WindowLoader windowLoader in windowLoaders){
			Window[] windows = windowLoader.windowParent.GetComponentsInChildren<Window>(true);
			foreach(Window window in windows){
				// Matching is by exact GameObject name. The return stops the search across all
				// loaders after the first match.
				if(window.name == value){
					window.Push(false);
					return;
				}
			}
		}
	}

	internal static void Register(string id, Action action){
		if (!_idActionMap.ContainsKey(id)){
			_idActionMap.Add(id, action);
			return;
		}
		// A later registration under an existing id replaces the earlier action, including the
		// defaults.
		_idActionMap[id] = action;
	}

	private static void AutoRegister() {
		// Clear comes first, so the default table contains only the ids added below.
		_idActionMap.Clear();
        Register_TestActions();
        Register_QuestActions();
        Register_UINavigationActions();
        Register_ContextChangeActions();
    }

	private static void Register_TestActions(){
		_idActionMap.Add("test", () => {
			Debug.Log("Test action invoked in InternalActionManager, things appear to be in working order...");
		});

		_idActionMap.Add("finders_falls_exchange_bees", () => {
			HUDBehaviour<HUDFindersFalls>.instance.UE_TurnInBees();
		});
	}

	private static void Register_UINavigationActions(){
		_idActionMap.Add("ui_open_overmap", () => {
			HUDBehaviour<NavigationPanel>.instance.UE_OpenOvermap();
		});

		_idActionMap.Add("ui_open_friends", () => {
            HUDBehaviour<NavigationPanel>.instance.UE_OpenFriends();
		});

		_idActionMap.Add("ui_open_inventory", () => {
            HUDBehaviour<NavigationPanel>.instance.UE_OpenInventory();
		});

		_idActionMap.Add("ui_open_quests", () => {
            HUDBehaviour<NavigationPanel>.instance.UE_OpenQuests();
		});

		_idActionMap.Add("ui_open_avatar", () => {
            HUDBehaviour<NavigationPanel>.instance.UE_OpenAvatar();
		});

		_idActionMap.Add("ui_open_build", () => {
            HUDBehaviour<NavigationPanel>.instance.UE_OpenBuild();
		});

		_idActionMap.Add("ui_open_mail", () => {
            HUDBehaviour<NavigationPanel>.instance.UE_OpenMail();
		});
	}

	private static void Register_ContextChangeActions(){
		_idActionMap.Add("goto_gizmo_build", () => {
		});
	}

	private static void Register_QuestActions() {
        _idActionMap.Add("start_quest", () => {
            SingleWindow<QuestView>.instance.StartMasterQuest();
            // After the master quest starts, an analytics event is logged for it.
            UGen.GALogEvent("MasterQuestAccepted", AnalyticsEventFlags.None);
        });

        _idActionMap.Add("tutorial_indicate_map", () => {
            // Each tutorial_indicate id shows the HUD director slide of the matching name.
            SingleMonoBehaviour<HUDDirector>.instance.Show(HUDDirectorSlide.Overmap);
        });
        _idActionMap.Add("tutorial_indicate_play", () => {
            SingleMonoBehaviour<HUDDirector>.instance.Show(HUDDirectorSlide.Play);
        });
        _idActionMap.Add("tutorial_indicate_build_gizmo", () => {
            SingleMonoBehaviour<HUDDirector>.instance.Show(HUDDirectorSlide.BuildGizmo);
        });
        _idActionMap.Add("tutorial_indicate_exit_gizmo", () => {
            SingleMonoBehaviour<HUDDirector>.instance.Show(HUDDirectorSlide.ExitGizmo);
        });
        _idActionMap.Add("tutorial_indicate_friends", () => {
            SingleMonoBehaviour<HUDDirector>.instance.Show(HUDDirectorSlide.Friends);
        });
        _idActionMap.Add("tutorial_indicate_inventory", () => {
            SingleMonoBehaviour<HUDDirector>.instance.Show(HUDDirectorSlide.Inventory);
        });
        _idActionMap.Add("tutorial_indicate_quests", () => {
            SingleMonoBehaviour<HUDDirector>.instance.Show(HUDDirectorSlide.Quests);
        });
        _idActionMap.Add("tutorial_indicate_mail", () => {
            SingleMonoBehaviour<HUDDirector>.instance.Show(HUDDirectorSlide.Mail);
        });
        _idActionMap.Add("tutorial_indicate_avatar", () => {
            SingleMonoBehaviour<HUDDirector>.instance.Show(HUDDirectorSlide.Avatar);
        });
        _idActionMap.Add("tutorial_indicate_options", () => {
            SingleMonoBehaviour<HUDDirector>.instance.Show(HUDDirectorSlide.Options);
        });
        _idActionMap.Add("tutorial_indicate_build", () => {
            SingleMonoBehaviour<HUDDirector>.instance.Show(HUDDirectorSlide.Build);
        });
    }
}
