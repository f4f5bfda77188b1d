/*
 * Runs the save dialog for a level: Initialize fills the name field and selects the game-mode
 * toggle from the active level's archive, and GameModeSelected sets the pending mode and its
 * description. On save, offline players write straight to file, while logged-in players pass a
 * local overwrite check, an optional confirmation and a server name check before the level is
 * saved or renamed. isInSaveProcess spans this asynchronous path and blocks a second save until it
 * ends or is cancelled. OnEnable shows the admin and builder mode toggles and sets the layout
 * pivot.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.IO;

public class SaveOptionsMenuController : SingleWindow<SaveOptionsMenuController>
{
    #region unity
    [SerializeField] private Button m_saveButton;
    [SerializeField] private RectTransform layoutGroup;
    [SerializeField] private TMP_InputField m_inputField;
    [SerializeField] private TextMeshProUGUI gameTypeDescription;

    [SerializeField] private GameObject[] otherGameModes;
    [SerializeField] private GameObject[] builderGameModes;

    /// <summary>
    /// Indexed by SetGameType in a fixed order, so the inspector order must match it, and 13
    /// entries are needed to cover every mode listed there.
    /// </summary>
    [SerializeField] private Toggle[] gameTypeToggles;

    //VRONTOGGLES and VROFFTOGGLES

    [SerializeField] GameObject[] vrOnToggles;
    [SerializeField] GameObject[] vrOffToggles;
    #endregion

    /// <summary>
    /// Decides whether a confirmed save renames the current level instead of writing a new file;
    /// Initialize overwrites this default with its argument, which itself defaults to false.
    /// </summary>
    private bool canRename = true;

    /// <summary>
    /// Mode handed to ScoreManager on save; stays death_match until GameModeSelected reports
    /// another mode.
    /// </summary>
    GameMode gameModeToSubmit = GameMode.death_match;

    private bool vrModeON = false;
    /// <summary>
    /// Set only on the logged-in path and cleared by the Cancel button, a taken name, or a finished
    /// save or rename.
    /// </summary>
    private bool isInSaveProcess = false;
    private bool isBuilderBuild = false;

    /// <summary>
    /// Takes the mode carried by the toggle's ToggleFilter and updates both the pending mode and
    /// the description text.
    /// </summary>
    public void GameModeSelected(ToggleFilter toggleFilter)
    {
        gameModeToSubmit = toggleFilter.gameMode;
        UpdateDescription(toggleFilter.gameMode);
    }

    public void Initialize(bool rename = false)
    {
        canRename = rename;
        var levelName = SaveLoadManager.active.nameWithoutInst;
        // Only the game mode is kept from the archive; the other two outputs are discarded.
        GameArchive.ConvertFromFileArchiveToVoxelsAndImageAndGameMode(levelName, out _, out _, out GameMode gameMode);
        SetGameType(gameMode);
        // The placeholder names "New" and SaveLoadManager.newLevelString leave the field empty,
        // which also keeps the save button disabled through Update.
        m_inputField.text = levelName.Equals("New") || levelName.Equals(SaveLoadManager.newLevelString) ? "" : levelName;
    }

    public void ClickedSaveButton()
    {
        if (isInSaveProcess)
        {
            return; //DONT SAVE IF THERE IS ALREADY A SAVE IN PROCESS
        }

        // The mode is applied before any branch, so it takes effect even if the user later cancels
        // the overwrite dialog.
        SingleMonoBehaviour<ScoreManager>.instance.ChooseGameMode(gameModeToSubmit);
        // Offline saves skip the overwrite check, the server name check and the isInSaveProcess
        // flag, and close the window before writing.
        if (!LoginManager.isLoggedIn)
        {
            Pop();
            SingleMonoBehaviour<SaveLoadManager>.instance.SaveLevelToFile(m_inputField.text);
            return;
        }

        isInSaveProcess = true;

        var willOverwrite = false;

        var levelToSave = m_inputField.text;
        // Keeping the active level's exact name counts as a plain resave; any other name is
        // compared case-insensitively against decoded offline file names, so typing "arena" when
        // an "Arena" file exists asks for confirmation.
        if (levelToSave != SaveLoadManager.active.name)
        {
            var localLevels = FileLocations.GetOfflineLevels();

            foreach (var file in localLevels)
            {
                var localLevelName = FileLocations.Decode(Path.GetFileNameWithoutExtension(file.Name));
                if (string.Compare(levelToSave, localLevelName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    willOverwrite = true;
                    break;
                }
            }
        }

        if (willOverwrite)
        {
            //Warn User That This Level Will Overwrite
            string dialogMessage = "Would you like to overwrite " + levelToSave + "?";
            // Yes continues with the same rename mode; Cancel only releases the save lock and
            // leaves the window open.
            SingleModalContent<DialogBox>.instance.Open(dialogMessage, () =>
            {
                ClickedSaveButtonContinue(canRename);
            }, "Yes", () =>
            {
                isInSaveProcess = false;
            }, "Cancel");

            return;
        }

        ClickedSaveButtonContinue(canRename);
    }

    public void TurnOnVRThings()
    {
    }

    public void TurnOffVRThings()
    {
    }

    private void UpdateDescription(GameMode mode)
    {
        // Kept for modes with no case here, such as bowling, tag or coin_ai, which also log an
        // error.
        var descriptionStr = "Unknown game mode!";
        switch (mode)
        {
            case GameMode.death_match:
                descriptionStr = "Deathmatch is defined as last player standing wins.\nDefault is 3 lives per player and may be played PVP or Co-op.";
                break;
            case GameMode.capture_the_flag:
                descriptionStr = "In CTF players fight over flags and return them to control points.\nDefault is 3 points to win and may be played PVP or Co-op.";
                break;
            case GameMode.daldatec_ball:
                descriptionStr = "Each team gains points by throwing the ball into the opponent's goal.\nDefault is 3 points to win and may be played PVP or Co-op.";
                break;
            case GameMode.destruction:
                descriptionStr = "Sandbox mode has no structured rules or time limits.\n";
                break;
            case GameMode.rampage:
                descriptionStr =
                    "In Rampage, you score points by destroying blocks, collecting energy,\n" +
                    "or knocking out players from the opposing team.\n" +
                    "The team with the most points wins the match.";
                break;
            case GameMode.race:
                descriptionStr = "Race Mode description!";
                break;
            case GameMode.aiTest:
                descriptionStr = "AI Test level.";
                break;
            default:
                Debug.LogError("Couldn't find valid game mode associated with: " + mode);
                break;
        }
        gameTypeDescription.SetText(descriptionStr);
    }

    private void ClickedSaveButtonContinue(bool rename)
    {
        string levelName = m_inputField.text;
        // The coroutine runs on SaveLoadManager, so popping this window does not stop it, and its
        // callback still clears isInSaveProcess.
        SingleMonoBehaviour<SaveLoadManager>.instance.StartCoroutine(SingleMonoBehaviour<SaveLoadManager>.instance.CheckIfLevelNameIsFree(levelName, (bool isFree) =>
        {
            if (!isFree)
            {
                // A taken name blocks the save unless the user is an admin holding Shift, in which
                // case the save goes ahead over it.
                if (!LoginManager.isAdmin || !UGen.IsShiftPressed())
                {
                    Debug.LogError("Level is not available");
                    string dialogMessage = "DALDATEC Name is already in use!";
                    SingleModalContent<DialogBox>.instance.OpenNotification(dialogMessage, SingleModalContent<DialogBox>.instance.Pop, "");
                    isInSaveProcess = false;
                    return;
                }
            }
            // Renames the current level when the dialog was initialized for renaming; otherwise
            // saves under the typed name.
            if (rename)
            {
                SingleMonoBehaviour<SaveLoadManager>.instance.RenameLevel(levelName);
            }
            else
            {
                SingleMonoBehaviour<SaveLoadManager>.instance.SaveLevelToFile(levelName);
            }
            Pop();
            isInSaveProcess = false;
        }));
    }

    private void SetGameType(GameMode gameMode)
    {
        switch (gameMode)
        {
            case GameMode.death_match:
                gameTypeToggles[0].isOn = true;
                break;
            case GameMode.capture_the_flag:
                gameTypeToggles[1].isOn = true;
                break;
            case GameMode.destruction:
                gameTypeToggles[2].isOn = true;
                break;
            case GameMode.bowling:
                gameTypeToggles[3].isOn = true;
                break;
            case GameMode.coin_ai:
                gameTypeToggles[4].isOn = true;
                break;
            case GameMode.daldatec_ball:
                gameTypeToggles[5].isOn = true;
                break;
            case GameMode.deathmatch_tutorial:
                gameTypeToggles[6].isOn = true;
                break;
            case GameMode.capture_the_flag_tutorial:
                gameTypeToggles[7].isOn = true;
                break;
            case GameMode.tutorial_intro:
                gameTypeToggles[8].isOn = true;
                break;
            case GameMode.rampage:
                gameTypeToggles[9].isOn = true;
                break;
            case GameMode.tag:
                gameTypeToggles[10].isOn = true;
                break;
            case GameMode.race:
                gameTypeToggles[11].isOn = true;
                break;
            case GameMode.aiTest:
                gameTypeToggles[12].isOn = true;
                break;
            default:
                Debug.LogError("Missing game mode toggle: " + gameMode);
                break;
        }
    }

    #region MenuStuff

    protected override void PushInternal(bool isReplace, bool forceMenusOn, bool isModal)
    {
        base.PushInternal(isReplace, forceMenusOn, isModal);

        // The field is replaced only when the server reports this name as available; otherwise its
        // earlier text stays.
        string name = SingleMonoBehaviour<SaveLoadManager>.instance.GetLevelNameWithoutInst();
        SingleMonoBehaviour<SaveLoadManager>.instance.IsNameAvailable(name, (b) =>
        {
            if (b)
            {
                m_inputField.text = name;
            }
        });
    }

    public override void Push(bool isModal = false)
    {
        base.Push(isModal);
    }

    public override void Pop()
    {
        base.Pop();
    }

    #endregion

    #region Unity

    protected override void OnEnable()
    {
        for (int i = 0; i < otherGameModes.Length; i++)
        {
            // Extra modes are shown to admins and hidden from everyone else each time the menu is
            // enabled.
            otherGameModes[i].SetActive(LoginManager.isAdmin);
        }
        if (LoginManager.isBuilder)
        {
            for (int i = 0; i < builderGameModes.Length; i++)
            {
                // Builder modes are only switched on here, never off, so for non-builders they
                // keep whatever state they already had.
                builderGameModes[i].SetActive(true);
            }
        }
        // With extra toggles visible the layout is pivoted on its left edge; otherwise it is
        // centered.
        if (LoginManager.isAdmin || (LoginManager.isBuilder && isBuilderBuild))
        {
            layoutGroup.pivot = new Vector2(0f, 0.5f);
        }
        else
        {
            layoutGroup.pivot = new Vector2(0.5f, 0.5f);
        }
    }

    void Update()
    {
        // Checked every frame, so clearing the name field disables saving at once.
        m_saveButton.interactable = !string.IsNullOrEmpty(m_inputField.text);
    }
    #endregion
}
