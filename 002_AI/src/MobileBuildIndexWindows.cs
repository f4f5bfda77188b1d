/*
 * Holds the three mobile build-index modals and opens each with its data. The delete confirmation
 * gets its callback, the version picker gets the level and mode, and the select menu is configured
 * before it is shown. CloseAll hides all three, and the delete confirmation calls it after its
 * action.
 */
using System;
using UnityEngine;

public class MobileBuildIndexWindows : SingleMonoBehaviour<MobileBuildIndexWindows>
{
    public MobileConfirmDelete confirmDelete;
    public MobileLevelVersionSelect versionSelect;
    public BuildIndexSelectModal selectModal;

    public void OpenConfirmDelete(Action onDelete)
    {
        confirmDelete.SetOnClick(onDelete);
        confirmDelete.Open();
    }

    public void OpenVersionSelect(LevelGridElement menuItem, bool isBuildMode)
    {
        versionSelect.PopulateInfo(menuItem, isBuildMode);
        versionSelect.Open();
    }

    public void OpenSelectMenu(LevelGridElement menuItem)
    {
        selectModal.Configure(menuItem);
        selectModal.Open();
    }

    public void CloseAll()
    {
        confirmDelete.Close();
        versionSelect.Close();
        selectModal.Close();
    }
}
