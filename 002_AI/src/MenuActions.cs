/*
 * Maps menu action names to static handlers. Each handler forwards to GameStateManager or
 * MatchEndController, so an action can be run by looking up its string key in actionsMap.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public static class MenuActions
{
    /// <summary>
    /// A key that is not present makes the dictionary indexer throw KeyNotFoundException.
    /// </summary>
    public static Dictionary <string, Action> actionsMap = new Dictionary <string, Action>
    {
        { "ExitLevel",              ExitLevel   },
        { "StartNewMatch",          StartNewMatch },
        { "ContinuePlaying",        ContinuePlaying },
        { "OpenMatchEndRewards",    OpenMatchEndRewards }
    };

    public static void ExitLevel()
    {
        GameStateManager.instance.ExitToPreLobby();
    }

    public static void StartNewMatch()
    {
        GameStateManager.instance.SetGameStateFromMatchToLobby();
    }

    public static void ContinuePlaying()
    {
        GameStateManager.instance.TurnOffMenus();
    }

    public static void OpenMatchEndRewards()
    {
        // Opens the end-of-match display through the MatchEndController instance.
        MatchEndController.instance.UE_Display();
    }
}
