/*
 * Menu button handlers. Exit returns to the pre-lobby through the game state manager, and during
 * the tutorial it first sends a tutorial-exit analytics event. Login forwards to the login
 * manager.
 */
using EvviNex;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MenuWindow : Window
{
    public void ExitToCommons()
    {
        if (NetworkManager.isTutorial)
        {
            BellaRenAnalytics.Dispatch(BellaRenAnalytics.Trigger.TutorialExitMenu);
        }

        SingleMonoBehaviour<GameStateManager>.instance.ExitToPreLobby();
    }

    public void LoginSubmit()
    {
        LoginManager.instance.OnSubmit();
    }
}
