/*
 * Runs the lobby window. On enable it refreshes the header text, closes the settings panel and
 * shows the team select controller if one exists. The admin preview controls approve or reject the
 * level and then leave for the overmap, while the exit button asks for confirmation first.
 */
using Photon.Pun;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LobbyMenuController : SingleWindow<LobbyMenuController>
{
    #region UNITY INSPECTOR
    [SerializeField] GameObject settingsMenu;

    public TextMeshProUGUI primaryHeader;
    public TextMeshProUGUI subHeader;
    public TextMeshProUGUI matchStatus;
    [SerializeField] GameObject adminControls;
    [SerializeField] Color userColor = Color.white;
    [SerializeField] Color adminColor = Color.white;

    [SerializeField] Graphic exitButton;
    #endregion  

    #region PUBLIC METHODS

    public void ToggleSettingsMenu(bool isOpen) => settingsMenu.SetActive(isOpen);

    /// <summary>
    /// The room instance and the save name are the defaults; when an active level record exists,
    /// its title and owner name replace them.
    /// </summary>
    public void UpdateTextFields()
    {
        string matchType = " - Instance " + PhotonProps.GetInstance(PhotonNetwork.CurrentRoom);
        string levelName = SaveLoadManager.active.nameWithoutInst;
        string owner =  PlayerCharacter.localInstance?.GetName(); // the lobby opens before the avatar is made

        LevelRecord local = SaveLoadManager.instance.GetActiveLevelRecord();
        if(local != null)
        {
            levelName = local.title;
            owner = SaveLoadManager.instance.GetUserName(local.owner);
        }

        primaryHeader.SetText(levelName);
        subHeader.SetText(owner);
        matchStatus.SetText("Lobby" + matchType);

        // The layout is marked dirty now and again after the frame ends, so the sizes of the new
        // text are picked up.
        LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
        StartCoroutine(UpdateLayout());
    }

    public void ApproveLevel()
    {
        SaveLoadManager.instance.ApproveLevel();
        ExecuteExitToAdminIndex();
    }

    public void RejectLevel()
    {
        SaveLoadManager.instance.RejectLevel();
        ExecuteExitToAdminIndex();
    }
    public void RequestChanges()
    {
    }
    public void ExitToAdminIndex()
    {
        string warning = "Quit Preview and return to Level Index?";

        SingleModalContent<DialogBox>.instance.Open(
            warning
            , ExecuteExitToAdminIndex
            , "Yes");
    }

    /// <summary>
    /// Clears UGen.IsAdminPreview and returns to the overmap; approve and reject end here without a
    /// dialog.
    /// </summary>
    void ExecuteExitToAdminIndex()
    {
        UGen.IsAdminPreview = false;
        SingleMonoBehaviour<GameStateManager>.instance.ExitToOvermap();
    }

    /// <summary>
    /// Shows the admin controls and tints the panel and exit button with adminColor when approval
    /// is valid, otherwise with userColor.
    /// </summary>
    public void ToggleAdminControls(bool isApproveValid)
    {
        adminControls.SetActive(isApproveValid);

        if (isApproveValid)
        {
            GetComponent<Image>().color = adminColor;
            exitButton.color = adminColor;
        }
        else
        {
            GetComponent<Image>().color = userColor;
            exitButton.color = userColor;
        }
    }

    IEnumerator UpdateLayout()
    {
        yield return new WaitForEndOfFrame();
        LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
    }
    #endregion

    #region MENU CONTROLLER BEHAVIOUR
    protected override void OnEnable()
    {
        base.OnEnable();
        UpdateTextFields();
        settingsMenu.SetActive(false);

        SingleMonoBehaviour<TeamSelectController>.instance?.SetActive(true);
    }
    #endregion
}
