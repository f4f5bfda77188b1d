/*
 * Holds main-menu actions wired to the UI. It exposes the GameObjects of several singleton panels
 * and, at start, activates its first child canvas and registers it with the VR controller input.
 * Quit, login, sound and exit requests are forwarded to the managers that handle them.
 */
using System;
using DarkTonic.MasterAudio;
using TMPro;
using u;
using EvviNex;
using UnityEngine;

public class MainMenuManager : SingleMonoBehaviour<MainMenuManager>
{
    public TextMeshProUGUI version;

    public GameObject toolbarPrefab;

    public static GameObject levelSelectPanel
    {
        get
        {
            return SingleWindow<LevelSelectPanelController>.instance.gameObject;
        }
    }

    public static GameObject playIndexPanel
    {
        get { return SingleWindow<GalleryMenuController>.instance.gameObject; }
    }

    public static GameObject buildIndexPanel
    {
        get { return SingleWindow<BuildIndexController>.instance.gameObject; }
    }

    public static GameObject adminIndexPanel
    {
        get { return SingleWindow<AdminIndexController>.instance.gameObject; }
    }

    /// <summary>
    /// Assumes the menu canvas is the first child of this object.
    /// </summary>
    private GameObject canvas => transform.GetChild(0).gameObject;

    protected override void Awake()
    {
        base.Awake();
        
        Debug.Log("Version: " + CurrentVersion.version);
    }

    private void Start()
    {
        var theCanvas = canvas;
        theCanvas.SetActive(true);
        ViveControllerInput.UpdateCanvases(theCanvas);
    }

    /// <summary>
    /// Only reactivates this GameObject; Start does not run again, so the canvas setup is not
    /// repeated.
    /// </summary>
    public void Restart()
    {
        gameObject.SetActive(true);
    }

    public void QuitGame()
    {
        StatisticsManager.Quit();
    }

    public static void PlayGameSelectSound()
    {
        // Fire-and-forget sound, so nothing is kept to stop it later.
        MasterAudio.PlaySoundAndForget("gameSelect");
    }

    public void LoginSubmit()
    {
        SingleMonoBehaviourAuto<LoginManager>.instance.OnSubmit();
    }

    public void ExitToCommons()
    {
        // Tutorial exits are reported to analytics before leaving for the pre-lobby.
        if(NetworkManager.isTutorial)
        {
            BellaRenAnalytics.Dispatch(BellaRenAnalytics.Trigger.TutorialExitMenu);
        }

        GameStateManager.instance.ExitToPreLobby();
    }
}
