/*
 * Shows one saved version of a level as a selectable row. Each Populate method stores a load
 * action in onSubmit for one version: the published record, the pending or rejected record, the
 * local file or the autosave backup. It then calls SetDetails to fill in the name, status icon,
 * label, date and game type. Submit, wired to the row's button, runs whichever action was stored
 * last, so pressing a row that was never populated does nothing. The buildMode flag is captured in
 * the action and passed both into the LevelRef and to the loader.
 */
using System;
using TMPro;
using UnityEngine;

public class LevelVersionElement : MonoBehaviour
{

    /// <summary>
    /// Indexed by the integer value of SubStatus, so the array order set in the inspector must
    /// match the enum's order.
    /// </summary>
    [SerializeField] GameObject[] statusIcons;
    [SerializeField] private TextMeshProUGUI statusLabel;
    [SerializeField] private TextMeshProUGUI levelName;
    [SerializeField] private TextMeshProUGUI levelVersion;
    [SerializeField] private TextMeshProUGUI levelType;
    [SerializeField] private TextMeshProUGUI statusDate;
    Action onSubmit = null;
    
    public void Submit()
    {
        onSubmit?.Invoke();
    }
    
    public void PopulateActivatedInfo(LevelGridElement levelInfo, bool buildMode)
    {
        // The lambda captures levelInfo, so its record is read when the row is pressed, not when
        // it is populated.
        onSubmit = () => {SingleMonoBehaviour<GameStateManager>
            .instance
            .LoadLevelFromCommons(new LevelRef(levelInfo.activated, null, buildMode), buildMode);};
        SetDetails(levelInfo, SubStatus.Published);
    }
    
    public void PopulatePendingInfo(LevelGridElement levelInfo, bool buildMode)
    {
        onSubmit = () => {SingleMonoBehaviour<GameStateManager>
            .instance
            .LoadLevelFromCommons(new LevelRef(levelInfo.unactivated, null, buildMode), buildMode);};
        SetDetails(levelInfo, SubStatus.Pending);
    }
    
    /// <summary>
    /// Rejected and pending rows load the same unactivated record; only the displayed status
    /// differs.
    /// </summary>
    public void PopulateRejectedInfo(LevelGridElement levelInfo, bool buildMode)
    {
        onSubmit = () => {SingleMonoBehaviour<GameStateManager>
            .instance
            .LoadLevelFromCommons(new LevelRef(levelInfo.unactivated, null, buildMode), buildMode);};
        SetDetails(levelInfo, SubStatus.Rejected);
    }
    
    public void PopulateOfflineInfo(LevelGridElement levelInfo, bool buildMode)
    {
        onSubmit = () => {SingleMonoBehaviour<GameStateManager>
            .instance
            .LoadLevelFromCommons(new LevelRef(levelInfo.name, 0, null, false, buildMode), buildMode);};
        SetDetails(levelInfo, SubStatus.InProgress);
    }

    /// <summary>
    /// Autosave rows use the backup loader with a name-based reference instead of a record.
    /// </summary>
    public void PopulateAutosaveInfo(LevelGridElement levelInfo, bool buildMode)
    {
        onSubmit = () =>  SingleMonoBehaviour<GameStateManager>
            .instance
            .LoadLevelFromBackup(new LevelRef(levelInfo.name, 0, null, false, buildMode), buildMode);
        SetDetails(levelInfo, SubStatus.Autosave);
    }

    public void SetDetails(LevelGridElement menuItem, SubStatus status)
    {
        if (status == SubStatus.Autosave)
        {
            levelName.SetText("[autosave] " + menuItem.name);
        }
        else
        {
            levelName.SetText(menuItem.name);
        }
        // Autosave rows leave the status icons as they were, and the switch below sets no game
        // type for them, so those parts keep whatever this element showed before.
        if(status != SubStatus.Autosave)
        {
            for(int i = 0; i < statusIcons.Length; i++)
            {
                statusIcons[i].SetActive(false);
            }
            statusIcons[(int)status].SetActive(true); 
        }
        var statusPreText = "";
        var statusPostText = "";
        switch(status)
        {
            case SubStatus.Autosave:
                statusLabel.SetText("Autosave");
                statusPreText = "Last Saved on ";
                // Dates are written as two-digit month, day and year separated by dots.
                statusPostText = menuItem.offlineCreationDate.ToString("MM.dd.yy");
                break;
            case SubStatus.InProgress:
                statusLabel.SetText("In Progress");
                statusPreText = "Last Saved on ";
                statusPostText = menuItem.offlineCreationDate.ToString("MM.dd.yy");
                SetGameType(menuItem.offlineGameMode);
                break;
            case SubStatus.Pending:
                statusLabel.SetText("Pending");
                // A pending record with no published record is a first submission and shows its
                // creation date. With a published record alongside, it counts as an update and
                // shows the pending record's update time.
                if (menuItem.activated == null)
                {
                    statusPreText = "Submitted on ";
                    statusPostText = menuItem.unactivated.createdAt.ToString("MM.dd.yy");
                }
                else
                {
                    statusPreText = "Update Submitted on ";
                    statusPostText = menuItem.unactivated.updatedAt.ToString("MM.dd.yy");
                }
                SetGameType(menuItem.unactivated.GetGameMode());
                break;
            case SubStatus.Published:
                // A published record whose update time is later than its creation time shows as an
                // update; equal times fall through to the original publish date.
                if (menuItem.activated.updatedAt > menuItem.activated.createdAt)
                {
                    statusPreText = "Update Submitted on ";
                    statusPostText = menuItem.activated.updatedAt.ToString("MM.dd.yy");
                }
                else
                {
                    statusPreText = "Published on ";
                    statusPostText = menuItem.activated.createdAt.ToString("MM.dd.yy");
                }
                statusLabel.SetText("Published");
                SetGameType(menuItem.activated.GetGameMode());
                break;
            case SubStatus.Rejected:
                statusLabel.SetText("Rejected");
                statusPreText = "Submitted on ";
                statusPostText = menuItem.unactivated.createdAt.ToString("MM.dd.yy");
                SetGameType(menuItem.unactivated.GetGameMode());
                break;
        }
        // For example, a rejected row ends up as "Submitted on " followed by the record's
        // formatted creation date.
        statusDate.SetText(statusPreText + statusPostText);
    }

    private void SetGameType(GameMode gameType)
    {
        string typeStr = "Gametype: ";
        // aiTest and any value not listed here both show "Unspecified".
        switch(gameType)
        {
            case GameMode.capture_the_flag:
                typeStr += "Capture the Flag";
                break;
            case GameMode.death_match:
                typeStr += "Deathmatch";
                break;
            case GameMode.destruction:
                typeStr += "Sandbox";
                break;
            case GameMode.daldatec_ball:
                typeStr += "Sportsball";
                break;
            case GameMode.aiTest:
            default:
                typeStr += "Unspecified";
                break;
        }

        // The type label is optional; rows without one skip it.
        if(levelType != null)
            levelType.SetText(typeStr);
    }

    private void SetGameType(string type)
    {
        // Names not among GameMode's members, as checked by UGen.Contains, map to aiTest and so
        // display "Unspecified". The check keeps Enum.Parse, which throws on unknown names, from
        // being reached.
        if(!UGen.Contains(Enum.GetNames(typeof(GameMode)), type))
        {
            SetGameType(GameMode.aiTest);
            return;
        }
        SetGameType((GameMode)Enum.Parse(typeof(GameMode), type));
    }

}
