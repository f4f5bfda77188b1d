/*
 * Shows one build-mode tutorial page at a time and keeps the build palette switched off while a
 * page is up. Finish adds a tag to the user's meta, saves it through the login manager, hides the
 * tutorial, and brings back the palette in its hidden state along with the top bar's buttons.
 */
using UnityEngine;

public class BuildTutorialController : SingleMonoBehaviour<BuildTutorialController>
{

    [SerializeField] private GameObject[] tutorialPages;

    /// <summary>
    /// True only while an instance exists and its own GameObject is active, whatever its parents
    /// are doing.
    /// </summary>
    public static bool IsActive
    {
        get { return instance != null && instance.gameObject.activeSelf; }
    }

    public void Finish()
    {
        LoginManager.user.meta.Add("TUT2");
        SingleMonoBehaviourAuto<LoginManager>.instance.UpdateUserMeta();
        gameObject.SetActive(false);
        if (BuildPaletteController.instance != null)
        {
            BuildPaletteController.instance.gameObject.SetActive(true);
            BuildPaletteController.instance.HidePalette(0f);
        }
        BuildTopBar.instance.SetHambergerAndTutorialVisible(true);
    }

    public void Init()
    {
        ShowPage(0);
    }

    public void ShowPage(int index)
    {
        // HideAllPages switches the palette back on, so the deactivation below has to come after
        // it; an index past the array throws before that.
        HideAllPages();
        tutorialPages[index].SetActive(true);
        if (BuildPaletteController.instance != null)
        {
            BuildPaletteController.instance.gameObject.SetActive(false);
        }
    }

    private void HideAllPages()
    {
        for (int i = 0; i < tutorialPages.Length; i++)
        {
            tutorialPages[i].SetActive(false);
        }
        if (BuildPaletteController.instance != null)
        {
            BuildPaletteController.instance.gameObject.SetActive(true);
        }
    }
}
