/*
 * Shows the end-of-match overlay, and its buttons depend on NetworkManager.isMatch. In a match,
 * Continue opens the match-end display and the exit button is hidden. Otherwise Continue goes back
 * to the lobby, labelled "Play Again", and exit leads to the pre-lobby.
 */
using TMPro;
using UnityEngine;

public class MobileMatchEndOverlay : SingleMonoBehaviour<MobileMatchEndOverlay>
{
    public GameObject exitButton;
    public TextMeshProUGUI continueLabel;

    public void Continue()
    {
        if (NetworkManager.isMatch)
        {
            MatchEndController.instance.UE_Display();
        }
        else
        {
            GameStateManager.instance.SetGameStateFromMatchToLobby();
        }
    }

    public void ExitQuickmatchMatch()
    {
        GameStateManager.instance.ExitToPreLobby();
    }

    public void Configure()
    {
        if (NetworkManager.isMatch)
        {
            exitButton.SetActive(false);
            continueLabel.SetText("Continue");
        }
        else
        {
            exitButton.SetActive(true);
            continueLabel.SetText("Play Again");
        }
    }

    public void Hide()
    {
        CanvasHider.Deactivate(GetComponent<CanvasGroup>());
    }

    public void Show()
    {
        CanvasHider.Activate(GetComponent<CanvasGroup>());
        // Configure runs on every Show, so the buttons follow the current isMatch value.
        Configure();
    }
}
