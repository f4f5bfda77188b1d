/*
 * Shows a spinning indicator with an optional animated message while a network problem is
 * reported. StartProblem and EndProblem set the static wantActive flag. StartProblem starts
 * LoopSpinner only when coroutineActive says no loop is running. The loop spins until the flag is
 * cleared or about 30 seconds pass, then hides everything and resets its own state.
 */
using System.Collections;
using TMPro;
using EvviNex;
using UnityEngine;

public class NetworkConnectivityView : SingleMonoBehaviour<NetworkConnectivityView>
{
    [SerializeField] private GameObject networkConnectivityCanvas = default;
    [SerializeField] private GameObject networkConnectivitySpinnerPanel = default;
    [SerializeField] private RectTransform networkConnectivitySpinner = default;
    [SerializeField] private TextMeshProUGUI networkConnectivityMessage = default;

    private const float maxWaitTime = 30.0f;
    private readonly string[] networkConnectivityMessageStringAnimation = {string.Empty, ".", "..", "..." };
    private string networkConnectivityMessageString = null;

    /// <summary>
    /// These are static so EndProblem can be called without an instance; together the two flags
    /// keep a single spinner loop running at a time.
    /// </summary>
    private static bool wantActive;
    private static bool coroutineActive;

    //
    // Public Methods
    //

    internal bool isVisible { get { return networkConnectivityCanvas.activeSelf; } }

    //
    // Messages
    //

    protected void OnEnable()
    {
        // Both panels are hidden whenever the view is enabled; only LoopSpinner shows them.
        // Disabling the view stops any running loop, so none is running at this point.
        coroutineActive = false;
        EnableNetworkConnectivityCanvas(false);
        EnableNetworkConnectivitySpinnerPanel(false);
    }

    //
    // Hooked Up Methods
    //

    public static void StartProblem(string message = null)
    {
        // Calls made before an instance exists are dropped.
        if (SingleMonoBehaviour<NetworkConnectivityView>.instance)
        {
            SingleMonoBehaviour<NetworkConnectivityView>.instance._StartProblem(message);
        }
    }

    void _StartProblem(string message)
    {
        // A null message keeps any current message. A new one replaces it at once, even while the
        // loop is already running.
        if (message != null)
        {
            networkConnectivityMessageString = message;
            EnableNetworkConnectionMessage(true);
        }

        bool wasActive = coroutineActive;
        wantActive = true;
        // A repeat call while the loop runs only re-asserts wantActive; it does not restart the 30
        // second limit.
        if (!wasActive)
        {
            StartCoroutine(LoopSpinner());
        }
    }

    public static void EndProblem()
    {
        // The loop sees this at its next check, up to 0.33 s later.
        wantActive = false;
    }

    //
    // Other Methods
    //

    void EnableNetworkConnectivityCanvas(bool enabled)
    {
        networkConnectivityCanvas?.SetActive(enabled);

        UIManager.Refresh();
    }

    void EnableNetworkConnectivitySpinnerPanel(bool enabled)
    {
        networkConnectivitySpinnerPanel?.gameObject.SetActive(enabled);

        UIManager.Refresh();
    }

    void UpdateNetworkConnectivityMessageStringAnimation(ref int animationIndex)
    {
        if (networkConnectivityMessageString != null)
        {
            animationIndex = animationIndex.WrapIndex(networkConnectivityMessageStringAnimation);
            // Appends the entry at animationIndex and then advances it. WrapIndex is applied
            // before each lookup against the four-entry array of empty, one, two and three dots.
            networkConnectivityMessage?.SetText(networkConnectivityMessageString + networkConnectivityMessageStringAnimation[animationIndex++]);
        }
    }

    IEnumerator LoopSpinner()
    {
        coroutineActive = true;
        EnableNetworkConnectivityCanvas(true);
        EnableNetworkConnectivitySpinnerPanel(true);
        float delay = 0.33f;
        float t = maxWaitTime;
        int animationIndex = 0;
        // Each pass waits 0.33 s and subtracts that from t, so the loop ends after 91 passes
        // (about 30 s) even if EndProblem is never called. At -60 degrees per tick, the icon makes
        // one full turn every 6 ticks, about 2 s.
        while (wantActive && t > 0.0f)
        {
            RotateSpinnerIcon();
            UpdateNetworkConnectivityMessageStringAnimation(ref animationIndex);
            yield return new WaitForSeconds(delay);
            t -= delay;
        }
        EnableNetworkConnectivitySpinnerPanel(false);
        EnableNetworkConnectivityCanvas(false);
        // Rotation and message are reset so the next run starts upright with no message.
        networkConnectivitySpinner?.SetLocalEulerAngleZ(0.0f);
        networkConnectivityMessageString = null;
        EnableNetworkConnectionMessage(false);
        coroutineActive = false;
    }

    void RotateSpinnerIcon()
    {
        networkConnectivitySpinner?.Rotate(0, 0, -60.0f);
    }

    void EnableNetworkConnectionMessage(bool enabled)
    {
        networkConnectivityMessage?.gameObject.SetActive(enabled);
    }
}
