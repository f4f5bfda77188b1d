/*
 * Base for singleton windows. SetupInstance runs from both Awake and Init; the first object claims
 * the static instance and any second one is logged. OnDestroy clears the instance only for its
 * owner. The other methods are button handlers that forward to the game state manager, the report
 * manager or the confirm dialog, or open help pages in the browser. BuildSupportString assembles a
 * support URL from device details.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Generic parent class for menus
/// </summary>
public class SingleWindow<T> : Window where T : SingleWindow<T>
{
    public static T instance;

    const string supportString =
        "https://docs.google.com/forms/d/e/FORM_ID/viewform?usp=pp_url&entry.FIELD_ID=PLAYERNAME";

    /// <summary>
    /// Each support query pair is built as prefix, a field key, suffix, then the value.
    /// </summary>
    const string prefix = "&uw_";
    const string suffix = "=";
    const string supportURL = "https://support.studio.example/hc/en-us?";
    const string appVersion = "114101452012";
    const string deviceModel = "114101448792";
    const string deviceOS = "114101452032";
    const string uGenID = "114101529411";

    protected override void Awake()
    {
        SetupInstance();
    }

    protected override void OnDestroy()
    {
        // Destroying a duplicate leaves the owner's instance in place.
        if (this != instance)
        {
            Debug.LogError("Singleton not single: " + this + " != " + instance);
            return;
        }
        instance = null;
    }

    public virtual void CloseIfOpen()
    {
        // Pops only when this window is in the window stack, so calling it on a closed window does
        // nothing.
        if (WindowManager.stack.Contains(this))
        {
            Pop();
        }
    }

    public virtual void CloseAll()
    {
        PopAll();
    }

    public virtual void ExecuteExitFromInGame()
    {
        ExitToPreLobby();
    }

    public virtual void ExitFromInGame()
    {
        // The message is chosen by mode: preview wins over tutorial, and tutorial wins over the
        // default; choosing Yes runs ExecuteExitFromInGame.
        string dialog = "Quit match and return to the Outpost?";
        
        if (GameStateManager.isPreviewMode)
        {
            dialog = "Quit Build mode and return to the Outpost?";
        }
        else if (NetworkManager.isPreTutorial || ScoreManager.isTutorialLevel)
        {
            dialog = "Quit tutorial and return to the Outpost?";
        }

        DialogBox.instance.Open(dialog, ExecuteExitFromInGame, "Yes");
        
    }

    public override void Init()
    {
        // Whichever of Init and Awake runs second finds instance already equal to this and does
        // nothing.
        SetupInstance();
    }

    public SingleWindow()
        : base()
    {
    }

    private void SetupInstance()
    {
        if (instance == null)
        {
            instance = (T)this;
        }       
        else if (instance != this)
        {
            Debug.LogError("Singleton is not Single: " + this);
        }
    }

    public void OpenSupportMenu()
    {
        ReportManager.instance.Show();
        
    }

    public void ExitToPreLobby()
    {
        SingleMonoBehaviour<GameStateManager>.instance.ExitToPreLobby();
    }

    public void StartPVP()
    {
        SingleMonoBehaviour<GameStateManager>.instance.SetGamestateDestructionWrapper();
    }

    public void StartCoop()
    {
        SingleMonoBehaviour<GameStateManager>.instance.SetGamestateDestructionAIWrapper();
    }

    public void LoadPreviewMode()
    {
        SingleMonoBehaviour<GameStateManager>.instance.SetGamestatePreviewWrapper();
    }

    public void TurnOffMenus()
    {
        SingleMonoBehaviour<GameStateManager>.instance.TurnOffMenus();
    }

    // opens the FAQ help page
    public void LaunchZendeskFAQLink()
    {
        Application.OpenURL("https://support.studio.example/hc/en-us/sections/115002238187-FAQ");
    }

    public void LaunchZendeskSupportLink()
    {
        Application.OpenURL("https://support.studio.example");
    }

    public void LaunchZendeskPatchNotesLink()
    {
        Application.OpenURL("https://support.studio.example/hc/en-us/sections/115002415147-Patch-Notes");
    }

    string BuildSupportString()
    {
        SupportDetails deets = SupportInfo.GetInfo();
        string model = prefix + deviceModel + suffix + deets.deviceModel;
        string os = prefix + deviceOS + suffix + deets.deviceOS;
        string version = prefix + appVersion + suffix + deets.appVersion;
        string id = prefix + uGenID + suffix + deets.uGenID;

        // The result is supportURL followed by the model, OS, version and id pairs in that order,
        // for example supportURL then &uw_, a key, = and the model. The values are appended
        // without URL escaping, and the first pair keeps its leading ampersand.
        string parsedURL = supportURL + model + os + version + id;
        Debug.Log("Zendesk constructed URL: " + parsedURL);

        return parsedURL;
    }
}
