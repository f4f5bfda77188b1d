/*
 * Fills a fixed pool of LevelVersionElement rows with the versions of one level and shows them in
 * a modal. PopulateBuildInfo and PopulatePlayInfo set the header and prompt for build or play
 * before filling the rows. PopulateInfo fills them without touching the header or prompt. While
 * the modal is enabled, the build index's canvas group is made non-interactive.
 */
using TMPro;
using UnityEngine;

public class LevelVersionSelectModal : SingleWindow<LevelVersionSelectModal>
{

    [SerializeField] private GameObject playHeader;
    [SerializeField] private GameObject buildHeader;
    [SerializeField] private TextMeshProUGUI levelVersionMsg;
    [SerializeField] private LevelVersionElement[] levelElements;

    public void PopulateBuildInfo(LevelGridElement menuItem)
    {
        playHeader.SetActive(false);
        buildHeader.SetActive(true);
        levelVersionMsg.SetText("Select a DALDATEC to Build from");
        PopulateVersionElements(menuItem, true);
    }

    public void PopulatePlayInfo(LevelGridElement menuItem)
    {
        playHeader.SetActive(true);
        buildHeader.SetActive(false);
        levelVersionMsg.SetText("Select a DALDATEC to Play");
        PopulateVersionElements(menuItem, false);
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
            // Hiding every row first keeps rows from an earlier level visible only when this level
            // actually uses them.
            levelElements[i].gameObject.SetActive(false);
        }
        //Enable the ones we want
        int placeholder = 0;
        // placeholder is the next free row. Rows are filled in the order published, pending or
        // rejected, then local, so levelElements needs as many entries as versions present, up to
        // three.
        if(menuItem.activated != null)
        {
            levelElements[placeholder].gameObject.SetActive(true);
            levelElements[placeholder++].PopulateActivatedInfo(menuItem, isBuildMode);
        }
        if(menuItem.unactivated != null)
        {
            levelElements[placeholder].gameObject.SetActive(true);
            if(menuItem.unactivated.isRejected)
                levelElements[placeholder++].PopulateRejectedInfo(menuItem, isBuildMode);
            else
                levelElements[placeholder++].PopulatePendingInfo(menuItem, isBuildMode);
        }
        if(menuItem.existsOffline)
        {
            levelElements[placeholder].gameObject.SetActive(true);
            levelElements[placeholder++].PopulateOfflineInfo(menuItem, isBuildMode);
        }
    }
    
    /// <summary>
    /// This modal spawns in as a child canvas of whatever window opens it!
    /// So these functions will hit the window that opens the modal.
    /// </summary>
    void OnEnable()
    {
        // Interaction is restored in OnDisable, so enables and disables must pair up for the index
        // to stay usable.
        BuildIndexController.instance.GetComponent<CanvasGroup>().interactable = false;
    }

    void OnDisable()
    {
        BuildIndexController.instance.GetComponent<CanvasGroup>().interactable = true;
    }

}
