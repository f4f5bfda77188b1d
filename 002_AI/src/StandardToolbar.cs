/*
 * Drives a toolbar's dismiss and menu buttons: Initialize shows or hides each button and stores
 * the dismiss callback, and Dismiss runs that callback while a local player exists, otherwise
 * leaving for the pre-lobby from the early menus.
 */
using System;
using UnityEngine;

public class StandardToolbar : MonoBehaviour
{
    public GameObject dismissButton;
    public GameObject menuButton;

    Action localDismiss;

    public void Dismiss()
    {
        if (PlayerCharacter.localInstance != null)
        {
            // A null callback, or Dismiss called before Initialize, does nothing here.
            if (localDismiss != null)
            {
                localDismiss();
            }
        }
        else
        {
            // Without a local player and outside earlyMenus, Dismiss does nothing.
            if (GameStateManager.gameState == GameState.earlyMenus)
            {
                ExitToCommons();
            }
        }
    }

    public void Initialize(Action onDismiss, bool hasDismiss, bool hasMenu)
    {
        dismissButton.SetActive(hasDismiss);
        menuButton.SetActive(hasMenu);

        localDismiss = onDismiss;
    }

    void ExitToCommons()
    {
        if (NetworkManager.isTutorial)
        {
            BellaRenAnalytics.Dispatch(BellaRenAnalytics.Trigger.TutorialExitMenu);
        }

        SingleMonoBehaviour<GameStateManager>.instance.ExitToPreLobby();
    }
}
