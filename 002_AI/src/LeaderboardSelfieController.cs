/*
 * Runs a selfie window that captures a square screenshot of the local player and turns it into a
 * leaderboard portrait. The shot is taken either when the user presses capture or when a countdown
 * runs out. Push and Pop switch the camera's selfie mode on and off around the window's lifetime.
 * Update advances the countdown each frame while auto mode is on and a capture is still allowed.
 * Capturing clears that permission, so the timer stays stopped until Retake resets it. The
 * captured texture is held in the data block, so the preview, the upload and the leaderboard
 * sprite all use the same image.
 */
using UnityEngine;
using Util;
using EvviNex;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using TMPro;

internal sealed class LeaderboardSelfieController : SingleWindow<LeaderboardSelfieController>
{
    [SerializeField]
    private Components _components;

    [SerializeField]
    private Data _data;

    /// <summary>
    /// Inspector-assigned UI pieces: the countdown display, the validation screen with its avatar
    /// preview, the parent for emote buttons, the capture button and the four on/off visuals of the
    /// auto toggle.
    /// </summary>
    [System.Serializable]
    private class Components
    {
        [SerializeField]
        internal GameObject autoTimerContainer;

        [SerializeField]
        internal TextMeshProUGUI autoTimerCounterLabel;

        [SerializeField]
        internal GameObject validationScreenContainer;

        [SerializeField]
        internal RectTransform emoteContainer;

        [SerializeField]
        internal Image avatarImage;

        [SerializeField]
        internal GameObject captureButton;

        [SerializeField]
        internal GameObject autoOnActive;

        [SerializeField]
        internal GameObject autoOnInactive;

        [SerializeField]
        internal GameObject autoOffActive;

        [SerializeField]
        internal GameObject autoOffInactive;
    }

    [System.Serializable]
    private class Data
    {
        /// <summary>
        /// Seconds the auto countdown runs before it captures.
        /// </summary>
        [SerializeField]
        internal float countDownDuration;
        /// <summary>
        /// Seconds elapsed in the current countdown; ResetAuto and UE_SetAutoOn set it back to
        /// zero.
        /// </summary>
        internal float countDownProgress;
        /// <summary>
        /// Last screenshot, read by the preview sprite and by both uses in UE_UsePose; null until
        /// the first capture.
        /// </summary>
        internal Texture2D capturedImage;
        [SerializeField]
        internal EmoteData[] emoteData;

        /// <summary>
        /// Auto mode starts on, so a countdown begins with the first Update.
        /// </summary>
        internal bool usingAuto = true;

        /// <summary>
        /// Cleared whenever a capture happens so the countdown stops; only ResetAuto sets it again.
        /// </summary>
        internal bool allowAutoCapture = true;

    }

    [System.Serializable]
    private class Prefabs
    {
        [SerializeField]
        internal ChatEmoteButton emotePrefab;
    }

    [SerializeField]
    private Prefabs _prefabs;

    protected override void Awake()
    {
        base.Awake();

        // Emote buttons are built once per component lifetime here, not on every Push.
        LoadEmotes();
    }

    private void Update()
    {
        UpdateCountdown();
    }

    private void UpdateCountdown()
    {
        // Both flags must hold: usingAuto is the user's toggle, and allowAutoCapture stops repeat
        // captures after one has fired.
        if(_data.usingAuto
        && _data.allowAutoCapture)
        {
            _data.countDownProgress += Time.deltaTime;

            // Example: with a duration of 5 and progress of 3.2, CeilToInt(1.8) shows 2 until
            // another full second passes; the final frame usually shows 0.
            _components.autoTimerCounterLabel.text = Mathf.CeilToInt(_data.countDownDuration - _data.countDownProgress).ToString();

            if(_data.countDownProgress >= _data.countDownDuration)
            {
                _data.allowAutoCapture = false;
                Capture();
            }
        }
    }

    internal void Show()
    {
        Push();
    }

    /// <summary>
    /// Left empty so the back action does not close this window; within this class only UE_UsePose
    /// calls Pop.
    /// </summary>
    public override void OnEscapeBack() { }
    
    public override void Push(bool isModal = false)
    {
        base.Push(isModal);

        // Selfie camera mode is enabled after the base push and disabled after the base pop, so it
        // follows the window's visibility.
        CameraManager.instance.SetSelfieMode(true);
    }

    public override void Pop()
    {
        base.Pop();

        CameraManager.instance.SetSelfieMode(false);
    }

    private void Capture()
    {
        _data.allowAutoCapture = false;
        var players = FindObjectsOfType<PlayerCharacter>();
        foreach (var player in players)
        {
            // Only the local player stays active for the grab; the other players are hidden just
            // for the duration of the screenshot.
            player.gameObject.SetActive(PlayerHelpers.IsLocalPlayer(player));
        }

        _components.validationScreenContainer.SetActive(true);
        // Grabs a square region of screen height by screen height; Apply pushes the pixel data
        // before the texture becomes a sprite with a centred pivot.
        _data.capturedImage = Graphix.GrabPlayerScreenshot(Screen.height, Screen.height);
        _data.capturedImage.Apply();
        _components.avatarImage.sprite = MiscEx.ToSprite(_data.capturedImage, Vector2.one * 0.5f);

        // Every player found before the grab is switched back on.
        foreach (var player in players)
        {
            player.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Restarts the countdown and re-enables auto capture but leaves usingAuto alone, so with auto
    /// off nothing counts until UE_SetAutoOn.
    /// </summary>
    private void ResetAuto()
    {
        _data.countDownProgress = 0;
        _data.allowAutoCapture = true;
    }

    private void LoadEmotes()
    {
        // One emote button per configured entry, parented under emoteContainer and activated after
        // Populate.
        foreach (EmoteData emoteData in _data.emoteData)
        {
            GameObject uiEmoteGO = Instantiate(_prefabs.emotePrefab.gameObject, _components.emoteContainer.transform);
            uiEmoteGO.GetComponent<ChatEmoteButton>().Populate(emoteData);
            uiEmoteGO.SetActive(true);
        }
    }

    /// <summary>
    /// Shows the on visuals, zeroes progress and shows the timer; it leaves allowAutoCapture
    /// untouched, so after a capture the countdown stays paused until UE_Retake.
    /// </summary>
    public void UE_SetAutoOn()
    {
        _components.autoOnActive.SetActive(true);
        _components.autoOnInactive.SetActive(false);
        _components.autoOffActive.SetActive(false);
        _components.autoOffInactive.SetActive(true);

        _components.captureButton.SetActive(false);

        _data.usingAuto = true;
        _data.countDownProgress = 0;

        _components.autoTimerContainer.SetActive(true);
        _components.captureButton.SetActive(true);
    }

    /// <summary>
    /// Turning auto off freezes progress where it is; the timer display is hidden.
    /// </summary>
    public void UE_SetAutoOff()
    {
        _components.autoOnActive.SetActive(false);
        _components.autoOnInactive.SetActive(true);
        _components.autoOffActive.SetActive(true);
        _components.autoOffInactive.SetActive(false);

        _components.captureButton.SetActive(true);

        _data.usingAuto = false;

        _components.autoTimerContainer.SetActive(false);
        _components.captureButton.SetActive(true);
    }

    /// <summary>
    /// Manual capture works in either mode and also stops any running countdown.
    /// </summary>
    public void UE_Capture()
    {
        Capture();
    }

    /// <summary>
    /// Requires a prior capture, since capturedImage is read for the PNG upload and for the local
    /// leaderboard sprite.
    /// </summary>
    public void UE_UsePose()
    {
        //Upload and commit image for racechallenge
        u.BellaRenFirebase.UploadPortrait(LeaderboardManager.activeLevelSafeName, LoginManager.ugid, _data.capturedImage.EncodeToPNG());

        //Refresh active and local image in leaderboard legends
        _components.validationScreenContainer.SetActive(false);
        LeaderboardLegends.instance.SetImageForLocal(_data.capturedImage.ToSprite(UnityEngine.Vector2.one * 0.5f));

        //Close window
        Pop();
    }

    /// <summary>
    /// Hides the preview and restarts the countdown; the old capturedImage stays until the next
    /// capture replaces it.
    /// </summary>
    public void UE_Retake()
    {
        _components.validationScreenContainer.SetActive(false);
        ResetAuto();
    }
}
