/*
 * Runs the login window. Its buttons forward to LoginManager and StatisticsManager, OpenAppListing
 * opens the store page on Android, and Update resizes the content panel while the on-screen
 * keyboard is shown.
 */
using UnityEngine;

public class LoginMenuController : SingleWindow<LoginMenuController>
{
    #region UNITY EDITOR
    [SerializeField]
    RectTransform contentFields;

    float closedHeight = 800;
    float openHeight = 1800;
    float targetHeight;
    #endregion

    #region MEMBERS

    /// <summary>
    /// Picks one of two store listing URIs depending on whether the app identifier contains the
    /// regional package name.
    /// </summary>
    static string marketUri => Application.identifier.Contains("com.bellaren.playquirkNA") ?
        "market://details?id=com.bellaren.playquirkNA" :
        "market://details?id=com.bellaren.playquirk";
    #endregion

    #region PUBLIC METHODS

    /// <summary>
    /// Builds an Android ACTION_VIEW intent for marketUri and starts it from Unity's current
    /// activity; the using blocks release each Java reference.
    /// </summary>
    public void OpenAppListing()
    {
        using (AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent"))
        {
            using (AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri"))
            using (AndroidJavaObject uri = uriClass.CallStatic<AndroidJavaObject>("parse", System.Uri.EscapeUriString(marketUri)))
            using (AndroidJavaObject app = new AndroidJavaObject("android.content.Intent", intentClass.GetStatic<string>("ACTION_VIEW"), uri))
            {
                using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                using (AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    activity.Call("startActivity", app);
                }
            }
        }
    }

    public void Retry()
    {
        LoginManager.instance.RetryAuth();
    }

    public void Quit()
    {
        StatisticsManager.Quit();
    }

    public void LoginSubmit() => LoginManager.instance.OnSubmit();

    public void OpenCreateAccountWindow()
    {
    }
    #endregion

    #region MENU CONTROLLER BEHAVIOUR
    void Update()
    {
        // Eases the panel height toward 1800 while the keyboard is visible and 800 otherwise,
        // covering Time.deltaTime*10 of the gap each frame. At 60 fps that is about a sixth, so
        // the first frame from 800 reaches about 967.
        targetHeight = (TouchScreenKeyboard.visible) ? openHeight : closedHeight;
        
        Vector2 moveTarget = contentFields.sizeDelta;
        moveTarget.y = Mathf.Lerp(moveTarget.y, targetHeight, Time.deltaTime * 10);

        contentFields.sizeDelta = moveTarget;
    }
    #endregion
}
