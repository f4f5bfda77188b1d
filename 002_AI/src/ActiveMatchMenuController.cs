/*
 * Drives the in-match menu. Each time it is enabled it fills the level and instance labels and
 * decides which return buttons to show from Photon and game-state flags. Exit actions open a
 * DialogBox confirmation that carries an action, and ExitFromInGame builds the prompt text from
 * the entry mode, preview mode and tutorial state before ExecuteExitFromInGame leads to
 * ExitToPreLobby.
 */
using Photon.Pun;
using TMPro;
using UnityEngine;

public class ActiveMatchMenuController : SingleWindow<ActiveMatchMenuController>
{

    #region Class Members

    /// <summary>
    /// Groups the inspector-assigned UI references in one serialized field.
    /// </summary>
    [System.Serializable]
    private class Components
    {
        [SerializeField] internal TextMeshProUGUI instanceLabel = default;

        [SerializeField] internal TextMeshProUGUI levelNameLabel = default;

        [SerializeField] internal TextMeshProUGUI levelAuthorLabel = default;

        [SerializeField] internal TextMeshProUGUI exitButtonLabel = default;

        [SerializeField] internal GameObject returnToLobbyButton = default;

        [SerializeField] internal GameObject returnToBuildButton = default;
    }
    [SerializeField] private ActiveMatchMenuController.Components _components = default;

    #endregion

    #region Mono Behaviour

    protected override void OnEnable()
    {
        // The labels and buttons are rebuilt on every enable, so they reflect the current room and
        // mode.
        base.OnEnable();
        RefreshLabels();
        RefreshButton();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
    }

    #endregion

    public override void OnEscapeBack()
    {
        base.OnEscapeBack();
    }

    public override void ExitFromInGame()
    {
        // This is the default prompt. " Outpost?" is appended when the current commons is not an
        // outpost, and "?" alone when it is.
        string confirmPrompt = 
            "Quit match and return to " + GameStateManager.CurrentCommonsName + (!GameStateManager.IsCommonsOutpost ? " Outpost?" : "?");

        // The checks run in priority order: personal entry mode wins over preview mode, which wins
        // over tutorial.
        if (NetworkManager.lastEntryMode == StartMode.personalDaldatec)
        {
            confirmPrompt = "Quit match and return to Home Base?";
        }
        else if (GameStateManager.isPreviewMode)
        {
            confirmPrompt = "Quit Build mode and return to " + GameStateManager.CurrentCommonsName + " Outpost?";
        }
        else if (NetworkManager.isPreTutorial || ScoreManager.isTutorialLevel)
        {
            confirmPrompt = "Quit tutorial and return to " + GameStateManager.CurrentCommonsName + (!GameStateManager.IsCommonsOutpost ? " Outpost?" : "?");
        }
        // ExecuteExitFromInGame is passed to the dialog as its action, with the button label
        // "Yes".
        SingleModalContent<DialogBox>.instance.Open(confirmPrompt, ExecuteExitFromInGame, "Yes", null);
    }

    public override void ExecuteExitFromInGame()
    {
        ExitToPreLobby();
    }

    public override void Init()
    {
        base.Init();
    }

    public override void PushThenSetMenuOn()
    {
        base.PushThenSetMenuOn();
    }

    #region Core

    private void RefreshButton()
    {
        // The master client only counts outside the pre-lobby.
        bool masterClient = PhotonNetwork.IsMasterClient && !NetworkManager.isPreLobby;
        bool playTutOrMatch = NetworkManager.isPlayTutorial || NetworkManager.isMatch;
        bool isPreview = GameStateManager.isPreviewMode;

        // Because isPreview picks between the two buttons, at most one of them is shown. Both are
        // hidden during tutorial play or a match.
        _components.returnToLobbyButton.SetActive(masterClient && !isPreview && !playTutOrMatch);
        _components.returnToBuildButton.SetActive(masterClient && isPreview && !playTutOrMatch);
    }

    public void RefreshLabels()
    {
        // The labels are cleared first so old text does not stay when no level record is found.
        _components.levelNameLabel.text = string.Empty;
        _components.levelAuthorLabel.text = string.Empty;

        // In preview mode the author is the local player, the instance label is hidden, and the
        // method returns before the room-based path.
        if (GameStateManager.isPreviewMode)
        {
            _components.levelNameLabel.text = SaveLoadManager.active.nameWithoutInst;
            _components.levelAuthorLabel.text = PlayerCharacter.localInstance.GetName();
            _components.instanceLabel.gameObject.SetActive(false);
            _components.exitButtonLabel.text = "Exit Build Mode";
            return;
        }

        // If any of these three conditions fails, the name and author labels stay empty and the
        // instance and exit labels are left as they were.
        if (PhotonNetwork.InRoom && SaveLoadManager.active != null && PlayerCharacter.localInstance)
        {
            LevelRecord levelRecord = SaveLoadManager.instance.GetActiveLevelRecord();
            if (levelRecord != null)
            {
                _components.levelNameLabel.text = levelRecord.title;
                _components.levelAuthorLabel.text = SaveLoadManager.instance.GetUserName(levelRecord.owner);
            }
            _components.instanceLabel.gameObject.SetActive(true);
            _components.instanceLabel.text = "INSTANCE: " + PhotonProps.GetInstance(PhotonNetwork.CurrentRoom);
            _components.exitButtonLabel.text = "Abandon Match";
        }
    }

    #endregion

    #region UI

    public void UE_ReturnToBuild()
    {
        SingleMonoBehaviour<GameStateManager>.instance.SetGamestateFromPreviewToBuildWrapper();
    }

    public void UE_ReturnToLobby()
    {
        SingleModalContent<DialogBox>.instance.Open("End the match and return to match setup?", SingleMonoBehaviour<GameStateManager>.instance.SetGamestateLobbyWrapper, "Yes", null);
    }

    public void UE_ExitToIndex()
    {
        SingleModalContent<DialogBox>.instance.Open("Leave the match and return to the Outpost?", ExitToPreLobby, "Yes", null);
    }

    public void UE_OpenOptions()
    {
        // When no OptionsManager instance exists, the null-conditional makes this call do nothing.
        OptionsManager.instance?.Push(false);
    }

    public void UE_ExitGame()
    {
        ExitFromInGame();
    }

    #endregion

}
