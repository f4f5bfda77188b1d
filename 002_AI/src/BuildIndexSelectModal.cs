/*
 * Drives the per-level action modal of the mobile build index. Configure stores the chosen grid
 * element and counts how many saved versions of it exist. Build and Play use that count to either
 * load the single version straight away or hand off to the version picker in
 * MobileBuildIndexWindows. Publish goes through a young-user safeguard before opening the
 * submission window, and Delete asks for confirmation first, with DeleteLevel as the confirmed
 * callback. Configure must run before any action, since every action reads menuItem.
 */
using TMPro;
using UnityEngine;

public class BuildIndexSelectModal : MonoBehaviour
{
    public TextMeshProUGUI levelLabel;

    LevelGridElement menuItem;

    int versionCount;

    public void Open()
    {
        CanvasHider.Activate(GetComponent<CanvasGroup>());
    }

    public void Close()
    {
        CanvasHider.Deactivate(GetComponent<CanvasGroup>());
    }

    public void Configure(LevelGridElement _menuItem)
    {
        menuItem = _menuItem;
        levelLabel.SetText(menuItem.name);

        // Counts one each for the published record, the pending or rejected record, the local file
        // and the autosave backup file, so the result ranges from 0 to 4. For example, a level
        // saved locally with an autosave backup counts 2, which makes Build and Play open the
        // version picker.
        versionCount = 0;
        versionCount += menuItem.activated == null ? 0 : 1;
        versionCount += menuItem.unactivated == null ? 0 : 1;
        versionCount += menuItem.existsOffline ? 1 : 0;
        string backupPath = FileLocations.LevelNameToBackupFilePath(menuItem.name);
        versionCount += System.IO.File.Exists(backupPath) ? 1 : 0;
    }


    public void Build()
    {
        MainMenuManager.PlayGameSelectSound();
        // The flag is cleared here; the version picker sets it again when a backup file exists for
        // the level.
        SingleMonoBehaviour<SaveLoadManager>.instance.loadedWithBackup = false;

        if(versionCount > 1)
        {
            SingleMonoBehaviour<MobileBuildIndexWindows>.instance.OpenVersionSelect(menuItem, true);
            return;
        }

        // With one version or none, Build prefers the local file, then the pending or rejected
        // record, then the published one, which is a different order from Play.
        SingleMonoBehaviour<GameStateManager>.instance.LoadLevelFromCommons(menuItem.existsOffline 
            ? new LevelRef(menuItem.name, 0, null, false, true)
            : menuItem.unactivated != null 
            ? new LevelRef(menuItem.unactivated, null, true)
            : new LevelRef(menuItem.activated, null, true), true);
    }

    public void Play()
    {
        MainMenuManager.PlayGameSelectSound();
        SingleMonoBehaviour<SaveLoadManager>.instance.loadedWithBackup = false;

        if(versionCount > 1)
        {
            SingleMonoBehaviour<MobileBuildIndexWindows>.instance.OpenVersionSelect(menuItem, false);
            return;
        }

        // Play prefers the published record, then the local file, then the pending or rejected
        // record.
        LevelRef levelRef;
        if(menuItem.activated != null)
            levelRef = new LevelRef(menuItem.activated, null, false);
        else if(menuItem.existsOffline)
            levelRef = new LevelRef(menuItem.name, 0, null, false, false);
        else
            levelRef = new LevelRef(menuItem.unactivated, null, false);
        
        // AI-test levels go through a separate loader; every other mode uses the regular one, both
        // with build mode off.
        if(menuItem.GameMode == GameMode.aiTest)
            SingleMonoBehaviour<GameStateManager>.instance.LoadAiTestFromCommons(levelRef, false);
        else
            SingleMonoBehaviour<GameStateManager>.instance.LoadLevelFromCommons(levelRef, false);
    }

    public void Publish()
    {
        SingleWindow<YoungUserProtectionManager>.instance.SafeGuard(() => ExecutePublish());
    }

    private void ExecutePublish()
    {
        GameArchive.ConvertFromFileArchiveToVoxelsAndImageAndGameMode(
            menuItem.name, out var voxelsToSave, out var imageData, out var gameMode);
        // Levels saved in destruction mode stop here with a notification and never reach the
        // submission window.
        if (gameMode == GameMode.destruction)
        {
            string msg = "We accidentally pushed out the 'Sandbox' game mode before it was ready - sorry about that! Could you please open Build Mode and save your DALDATEC as a different game type? Thanks!";
            SingleModalContent<DialogBox>.instance.OpenNotification(msg);
            return;
        }

        // The submission window reads daldatecName when it opens, so the name has to be set before
        // Open.
        var submissionController = SingleWindow<MobileSubmissionController>.instance;
        submissionController.daldatecName = menuItem.name;
        submissionController.Open();
    }

    public void Info()
    {
        Debug.LogError("Not yet implemented!");
    }

    public void Delete()
    {
        SingleMonoBehaviour<MobileBuildIndexWindows>.instance.OpenConfirmDelete(DeleteLevel);
    }

    public void DeleteLevel()
    {
        //DELETE FROM FILE SYSTEM
        string LPath = FileLocations.LevelNameToFilePath(menuItem.name, false);
        Debug.Log("Delete Level " + LPath);
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("deleteLevel");
        // Each stored copy is removed on its own terms: the local file only when it exists, the
        // published record only when its feature field is null or empty, and the pending or
        // rejected record whenever present. The server removals run as coroutines on this
        // component.
        if (menuItem.existsOffline)
        {
            System.IO.File.Delete(LPath);
        }
        if(menuItem.activated != null)
        {
            if(menuItem.activated.feature == null || menuItem.activated.feature.Length == 0)
                StartCoroutine(SingleMonoBehaviour<SaveLoadManager>.instance.DeleteOrRejectLevel(new LevelId(menuItem.activated)));
        }
        if(menuItem.unactivated != null)
        {
            StartCoroutine(SingleMonoBehaviour<SaveLoadManager>.instance.DeleteOrRejectLevel(new LevelId(menuItem.unactivated)));
        }
        // The grid switches to the offline view and refreshes right away, without waiting for the
        // delete coroutines to finish.
        BuildIndexController.instance.gridView.ViewOfflineLevels();
        BuildIndexController.instance.gridView.ForceRefresh();
    }
}
