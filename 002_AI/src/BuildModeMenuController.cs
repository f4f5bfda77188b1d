/*
 * Handles the build mode menu for the level or gizmo described by SaveLoadManager.active. Save and
 * exit paths branch three ways: gizmos go through SubmitGizmo, new levels open the save options
 * window, and existing levels are written with SaveLevelToFile. Submitting reads the stored
 * archive to refuse the destruction game mode and passes the young user guard. It then checks on a
 * SaveLoadManager coroutine that the name is free before opening the submission window. OnEnable
 * resets the Save button and sets labels and buttons for new versus existing, and level versus
 * gizmo.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BuildModeMenuController : SingleWindow<BuildModeMenuController>
{
  [SerializeField] GameObject saveAsButton;
  [SerializeField] GameObject publishButton;
  [SerializeField] GameObject[] optionsButtons;
  [SerializeField] TextMeshProUGUI daldatecName;
  [SerializeField] TextMeshProUGUI headerLabel;
  [SerializeField] TextMeshProUGUI exitLabel;
  public TextMeshProUGUI saveLabel;
  /// <summary>
  /// Set while the name check coroutine runs; each branch of its callback clears it again.
  /// </summary>
  bool isSubmiting;
  private string saveName;

  public void OnClickSubmit ()
  {
    // Captured at click time; the coroutine callback later reads this field, not the active level.
    saveName = SaveLoadManager.active.nameWithoutInst;

    byte[] voxelData;
    byte[] thumbnailData;
    GameMode gameMode;

    // Reads the saved archive named saveName, not the editor state, so the game mode checked is
    // the one last saved.
    GameArchive.ConvertFromFileArchiveToVoxelsAndImageAndGameMode( saveName, out voxelData, out thumbnailData, out gameMode );
    if( gameMode == GameMode.destruction )
    {
      string dialogMessageText = "We accidentally pushed out the 'Sandbox' game mode before it was ready - sorry about that! Could you please press the 'Save As' button and save your DALDATEC as a different game type? Thanks!";
      SingleModalContent<DialogBox>.instance.OpenNotification( dialogMessageText );
    }
    else
    {
      // The submit step runs only when SafeGuard invokes this delegate.
      SingleWindow<YoungUserProtectionManager>.instance.SafeGuard (delegate ()
      {
        ExecuteClickSubmit ();
      });
    }
  }

  private void ExecuteClickSubmit ()
  {
    // do not do stuff if we are already submitting it - this should prevent multiple allocations 
    // of submit->Level saving / resource load windows
    if( isSubmiting )
    {
      return;
    }

    isSubmiting = true;
    // The coroutine is hosted on SaveLoadManager, so it keeps running if this menu's object is
    // deactivated.
    SingleMonoBehaviour<SaveLoadManager>.instance.StartCoroutine (SingleMonoBehaviour<SaveLoadManager>.instance.CheckIfLevelNameIsFree (saveName, delegate (bool isFree)
    {
      if( !isFree )
      {
        string dialogMessageText = "The QUIRKS's name is already in use.\nPlease save your DALDATEC to a unique name.";
        // A level still named "New" has never been saved, so it gets a save-first message instead
        // of the name clash one.
        if( saveName == "New" )
        {
          dialogMessageText = "You must save your DALDATEC\nbefore you can submit!";
        }
        SingleModalContent<DialogBox>.instance.OpenNotification( dialogMessageText, SingleModalContent<DialogBox>.instance.Pop );
        isSubmiting = false;
      }
      else
      {
        // The level is written to file before the submission window gets its name.
        SingleMonoBehaviour<SaveLoadManager>.instance.SaveLevelToFile (saveName);
        // Call the submit process depending on the platform type.
        if( SingleWindow<MobileSubmissionController>.instance )
        {
          MobileSubmissionController submitController = SingleWindow<MobileSubmissionController>.instance;
          submitController.daldatecName = saveName;
          submitController.Open ();
        }
        else
        {
          DaldatecSubmissionMenuController submitController = SingleMonoBehaviour<DaldatecSubmissionMenuController>.instance;
          submitController.daldatecName = saveName;
          submitController.Open ();
        }
        isSubmiting = false;
      }
    }));
  }

  public void OpenOptionsMenu()
  {
    SingleWindow<OptionsManager>.instance?.Push(false);
  }

  public void OpenSaveLevelOptions ()
  {
    SaveLevelOptions (false);
  }

  public void SaveLevel ()
  {
    // Gizmos are checked first, so a gizmo never reaches the new level or file save path.
    if( SaveLoadManager.isLevelGizmo )
    {
      SaveGizmo();
      return;
    }

    if( SaveLoadManager.isLevelNew )
    {
      SaveLevelOptions ();
    }
    else
    {
      SingleMonoBehaviour<SaveLoadManager>.instance.SaveLevelToFile (SaveLoadManager.active.nameWithoutInst);
      // OnEnable sets the label back to "Save" and re-enables the button.
      saveLabel.SetText ("Save Complete");
      //disable the save button after clicking it
      saveLabel.transform.parent.GetComponent<Button> ().interactable = false;
    }
  }

  public void SaveAndExit ()
  {
    if( SaveLoadManager.isLevelGizmo )
    {
      SaveGizmoAndExit();
      return;
    }

    if( SaveLoadManager.isLevelNew )
    {
      // For a new level nothing is saved or exited; the save options window takes over.
      SaveLevelOptions ();
    }
    else
    {
      byte[] voxelData;
      byte[] thumbnailData;
      GameMode gameMode;

      GameArchive.ConvertFromFileArchiveToVoxelsAndImageAndGameMode(SaveLoadManager.active.nameWithoutInst, out voxelData, out thumbnailData, out gameMode );
      // When the stored mode is destruction, nothing is saved. The dialog's accept opens save
      // options instead of exiting.
      if( gameMode == GameMode.destruction )
      {
        string dialogMessageText = "We accidentally pushed out the 'Sandbox' game mode before it was ready - sorry about that! Could you please save your DALDATEC as a different game type? Thanks!";
        SingleModalContent<DialogBox>.instance.OpenNotification( dialogMessageText, delegate ()
        {
          SaveLevelOptions();
        } );
      }
      else
      {
        SingleMonoBehaviour<SaveLoadManager>.instance.SaveLevelToFile (SaveLoadManager.active.nameWithoutInst);
        ExitToPreLobby ();
      }
    }
  }

  public void UE_PreviewMode ()
  {
    SingleMonoBehaviour<GameStateManager>.instance.SetGamestatePreviewWrapper ();
  }

  public void SaveLevelOptions (bool rename = false)
  {
    // The window is pushed before Initialize receives the rename flag.
    SingleWindow<SaveOptionsMenuController>.instance.Push ();
    SingleWindow<SaveOptionsMenuController>.instance.Initialize (rename);
  }

  public void OpenConfirmDelete()
  {
    // The level is deleted before the exit, and only if the user confirms.
    System.Action removeBehavior = delegate ()
    {
      SingleMonoBehaviour<SaveLoadManager>.instance.DeleteCurrentLevel ();
      ExitToPreLobby ();
    };

    string removeMsg = "Are you sure that you want to delete this level?";
    // With a null reject callback and an empty label, DialogBox shows "No", and that button only
    // closes the dialog.
    SingleModalContent<DialogBox>.instance.Open(removeMsg, removeBehavior, "Yes", null, "");
  }

  public void ExitToIndex()
  {
    // if there have not been any changes, then don't bother prompting the user
    if (!SingleMonoBehaviour<SaveLoadManager>.instance.LevelHasChanges)
    {
      Discard();
      return;
    }

    string exitMsg = SaveLoadManager.isLevelGizmo ? "Save changes to your Gizmo before exiting?" : "Save changes to your DALDATEC before exiting?";
    // "Yes" runs SaveAndExit, which for a new level opens save options instead of exiting. "No"
    // runs Discard.
    SingleModalContent<DialogBox>.instance.Open(exitMsg, SaveAndExit, "Yes", Discard, "No");
  }

  /// <summary>
  /// Discard changes to map made in editor (exit to Pre Lobby)
  /// </summary>
  public void Discard()
  {
    // The backup is deleted only when the level was not loaded from a backup.
    if( !SingleMonoBehaviour<SaveLoadManager>.instance.loadedWithBackup )
    {
      // going to build mode from level index, delete backup
      SingleMonoBehaviour<SaveLoadManager>.instance.DeleteLevelBackup ();
    }
    SingleMonoBehaviour<GameStateManager>.instance.ExitToPreLobby ();
  }

  void SaveGizmo()
  {
    SingleMonoBehaviour<SaveLoadManager>.instance.SubmitGizmo(SaveLoadManager.active.id);
    saveLabel.SetText("Save Complete");
    //disable the save button after clicking it
    saveLabel.transform.parent.GetComponent<Button>().interactable = false;
  }

  void SaveGizmoAndExit()
  {
    byte[] voxelData;
    byte[] thumbnailData;
    GameMode gameMode;

    GameArchive.ConvertFromFileArchiveToVoxelsAndImageAndGameMode(SaveLoadManager.active.nameWithoutInst, out voxelData, out thumbnailData, out gameMode);
    // The gizmo is submitted by its id, then the menu exits.
    SingleMonoBehaviour<SaveLoadManager>.instance.SubmitGizmo(SaveLoadManager.active.id);
    ExitToPreLobby();
  }

  void OnEnable()
  {
    saveLabel.SetText ("Save");
    //enable the save button after opening the build mode menu
    saveLabel.transform.parent.GetComponent<Button> ().interactable = true;

    // Without a SaveLoadManager instance, only the Save button reset above applies.
    if( SingleMonoBehaviour<SaveLoadManager>.instance != null )
    {
      if( SaveLoadManager.isLevelOrGizmoNew )
      {
        if( daldatecName != null )
          daldatecName.SetText( "Unnamed DALDATEC" );

        // Null entries in optionsButtons are skipped. New levels or gizmos hide every options
        // button; saved ones show them all.
        for( int i = 0; i < optionsButtons.Length; i++ )
        {
          if( optionsButtons[i] != null )
            optionsButtons[i].SetActive( false );
        }
      }
      else
      {
        if( daldatecName != null )
          daldatecName.SetText( SaveLoadManager.active.name );

        for( int i = 0; i < optionsButtons.Length; i++ )
        {
          if( optionsButtons[i] != null )
            optionsButtons[i].SetActive( true );
        }
      }

      // Gizmos hide Save As and Publish and relabel the header and exit text.
      if( SaveLoadManager.isLevelGizmo )
      {
        headerLabel.SetText("Gizmo");
        exitLabel.SetText("Exit Gizmo Builder");
        saveAsButton.SetActive(false);
        publishButton.SetActive(false);
      }
      else
      {
        headerLabel.SetText("Build");
        exitLabel.SetText("Exit Build Mode");
        saveAsButton.SetActive(true);
        publishButton.SetActive(true);
      }
    }
  }
}
