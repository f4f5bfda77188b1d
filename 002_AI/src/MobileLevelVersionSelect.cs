/*
 * The mobile version picker. It fills a pool of version rows from a level's published, pending or
 * rejected, and local versions. A separate autosave row appears when a backup file exists for the
 * level name. Filling the rows also sets the save manager's loadedWithBackup flag from whether
 * that backup file exists.
 */
using System.IO;
using UnityEngine;

public class MobileLevelVersionSelect : MonoBehaviour
{
    [SerializeField] private LevelVersionElement[] levelElements;
    [SerializeField] private LevelVersionElement autosaveElement;
    
    public void Open()
    {
        CanvasHider.Activate(GetComponent<CanvasGroup>());
    }

    public void Close()
    {
        CanvasHider.Deactivate(GetComponent<CanvasGroup>());
    }

    public void PopulateInfo(LevelGridElement menuItem, bool isBuildMode)
    {
        PopulateVersionElements(menuItem, isBuildMode);
    }

    private void PopulateVersionElements(LevelGridElement menuItem, bool isBuildMode)
    {
        //Turn them all off
        for (int i = 0; i < levelElements.Length; i++)
        {
            // All rows are hidden first so that only this level's versions end up shown.
            levelElements[i].gameObject.SetActive(false);
        }
        //Enable the ones we want
        int placeholder = 0;
        // Rows are taken in the order published, pending or rejected, then local, so the pool must
        // hold as many rows as versions present, up to three.
        if (menuItem.activated != null)
        {
            levelElements[placeholder].gameObject.SetActive(true);
            levelElements[placeholder++].PopulateActivatedInfo(menuItem, isBuildMode);
        }
        if (menuItem.unactivated != null)
        {
            levelElements[placeholder].gameObject.SetActive(true);
            if (menuItem.unactivated.isRejected)
                levelElements[placeholder++].PopulateRejectedInfo(menuItem, isBuildMode);
            else
                levelElements[placeholder++].PopulatePendingInfo(menuItem, isBuildMode);
        }
        if (menuItem.existsOffline)
        {
            levelElements[placeholder].gameObject.SetActive(true);
            levelElements[placeholder++].PopulateOfflineInfo(menuItem, isBuildMode);
        }

        var backupPath = FileLocations.LevelNameToBackupFilePath(menuItem.name);
        // The flag is set from whether the file exists at the moment the picker is filled, before
        // the user chooses any row.
        if (File.Exists(backupPath))
        {
            autosaveElement.gameObject.SetActive(true);
            autosaveElement.PopulateAutosaveInfo(menuItem, isBuildMode);
            SingleMonoBehaviour<SaveLoadManager>.instance.loadedWithBackup = true;
            return;
        }

        // Without a backup file, the autosave row is hidden and the flag is cleared.
        autosaveElement.gameObject.SetActive(false);
        SingleMonoBehaviour<SaveLoadManager>.instance.loadedWithBackup = false;
    }
}
