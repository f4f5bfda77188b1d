/*
 * Runs the selfie camera window. Push switches CameraManager into selfie mode, hides nameplates,
 * resets the view and zoom, and restarts an entry zoom that Update plays along a curve; Pop undoes
 * these steps. Pinches move the zoom slider, scroll events call ZoomSelfie, and ExpandHandle and
 * ContractHandle show an enlarged handle with a percentage until 0.243 s pass without input.
 * UE_TakePhoto grabs a square screenshot, closes this window and hands the texture to
 * SelfieEditor, which can call back into Push and TryShowVanitySquareReward.
 */
using System.Linq;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using TMPro;
using EvviNex;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;
using MiniGame;
using static PlayerCharacter;

class SelfieCameraController : SingleWindow<SelfieCameraController>
{
    [System.Serializable]
    class Components
    {
        [SerializeField] internal float pinchZoomScale;
        [SerializeField] internal GameObject container;
        [SerializeField] internal GameObject emoteContainer;
        [SerializeField] internal GameObject filterButton;
        [SerializeField] internal RectTransform zoomHandle;
        [SerializeField] internal RectTransform zoomScrollPercentageContainer;
        [SerializeField] internal TextMeshProUGUI zoomScrollPercentageText;
        [SerializeField] internal Slider zoomSlider;
        [SerializeField] internal GameObject viewToggleOne;
        [SerializeField] internal GameObject viewToggleTwo;
        [SerializeField] internal GameObject toggleContainer;
        [SerializeField] internal TouchPad touchPad;

        internal List<ChatEmoteButton> chatEmoteButtons = new List<ChatEmoteButton>();
    }

    [System.Serializable]
    class Dynamics
    {
        /// <summary>
        /// Starts true, meaning third person; SetViewToggleState keeps it in step with
        /// CameraManager.SelfieThirdPerson.
        /// </summary>
        internal bool viewToggleState = true;
    }

    [System.Serializable]
    class Prefabs
    {
        [SerializeField] internal ChatEmoteButton emotePrefab;
    }


    [System.Serializable]
    class Data
    {
        [SerializeField] internal EmoteData[] emoteData;
        [SerializeField] internal AnimationCurve entryZoomOverDuration;
        [SerializeField] internal float entryZoomDuration;

        /// <summary>
        /// Seconds since Push reset it to 0; the entry animation stops once it exceeds
        /// entryZoomDuration.
        /// </summary>
        internal float entryZoomProgress;
    }

    /// <summary>
    /// Static, so OnPinch can tell whether the window is open; Push sets it and Pop clears it.
    /// </summary>
    static internal bool selfieModeActive;

    [SerializeField] Components _components;
    [SerializeField] Dynamics _dynamics;
    [SerializeField] Prefabs _prefabs;
    [SerializeField] Data _data;

    /// <summary>
    /// Time.time after which Update contracts the handle; each ExpandHandle pushes it 0.243 s
    /// ahead.
    /// </summary>
    float _hideScrollerTime;
    bool _scrolling;
    /// <summary>
    /// Set when a photo unlocks the selfie node, and cleared by TryShowVanitySquareReward.
    /// </summary>
    bool _showVanitySquareReward;


    /// <summary>
    /// Always false, so the base window's freezePlayer behaviour is skipped for this window.
    /// </summary>
    protected override bool freezePlayer {
        get
        {
            return false;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        // Emote buttons are built once here, not on every Push.
        LoadEmotes();

        _components.touchPad.onPinch += OnPinch;
    }

    protected override void OnEnable() {
        // Takes a square screen-height by screen-height screenshot whose result is not kept.
        Util.Graphix.GrabScreenshotSynchronous(Screen.height, Screen.height, false);
    }

    public override void Push(bool isModal = false)
    {
        base.Push(isModal);
        
        selfieModeActive = true;

		// Hides every player's and proxy's healthbar for the length of selfie mode; Pop restores
		// them.
		SetNameplateStates(false);
		// Forces third person, which also sets the slider and the camera zoom to 0.5.
		SetViewToggleState(true);
        CameraManager.instance.SetSelfieMode(true);
        _components.zoomSlider.value = 0.5f;
        ContractHandle();

        // Restarts the entry animation, so for entryZoomDuration seconds Update overrides the 0.5
        // zoom set above.
        _data.entryZoomProgress = 0;

        // GA Events below  -----------------------------------------

        BellaRenAnalytics.SendCohortEvent("EntryInSelfie", true);
        UGen.GALogScreen("Selfie", UGen.ScreenOperation.transition, true);

        if ( LoginManager.IsD0 ) {
            BellaRenAnalytics.SendCohortEvent("D0EntryInSelfie", true );
        }

        if ( NetworkManager.currentOutpostType == OvermapOutpostType.Commons ) {
            UGen.GALogCohortEvent("MiscEnterCommons", true);
        }
        // GA Events above  -----------------------------------------

        _components.emoteContainer.SetActive(!SaveLoadManager.isLevelGizmo);
        // In level-gizmo mode this hides the emote row even though SetViewToggleState just showed
        // it, so this order matters.
        _components.toggleContainer.SetActive(!SaveLoadManager.isLevelGizmo);

    }

    public override void Pop()
    {
        base.Pop();

        selfieModeActive = false;

        SetFilterToggle(false);

        SetNameplateStates(true);
        CameraManager.instance.SetSelfieMode(false);
        ContractHandle();

        UGen.GaLogScreenCommons();

        // MiscExitCommons is logged only if a MiscEnterCommons start time was recorded.
        if (NetworkManager.currentOutpostType == OvermapOutpostType.Commons && UGen.GetEventTime("MiscEnterCommons", true) > 0 )
        {
            UGen.GALogTimedEvent("MiscExitCommons", "MiscEnterCommons", false);
        }
    }

    public void UE_Show()
    {
        // Selfies stay locked until the player has played at least one match.
        if ( LoginManager.player.matches > 0 ) { Push(); }
        else { GenericNotificationManager.instance.Show("To unlock Selfies", "Play a Match"); }
    }

    public void UE_Hide()
    {
        if ( SaveLoadManager.isLevelGizmo ) { GizmoAssemblyManager.instance.Unpause(); }
        Pop();
        if (_showVanitySquareReward)
        {
            TryShowVanitySquareReward();
        }
    }

    public void UE_ToggleView()
    {
        SetViewToggleState(!_dynamics.viewToggleState);
    }

    private void Update()
    {
        if (_scrolling && Time.time > _hideScrollerTime)
        {
            ContractHandle();
        }

        UpdateZoomAnimation();
    }

    private void UpdateZoomAnimation()
    {
        // With an entryZoomDuration of 0, the first frame computes 0/0; Mathf.Min(NaN, 1) returns
        // 1, so the curve end is applied once and the next frame stops.
        if (_data.entryZoomProgress > _data.entryZoomDuration) { return; }

        // For example, a duration of 0.5 s at progress 0.25 s samples the curve at 0.5.
        var zoomLevel = _data.entryZoomOverDuration.Evaluate(Mathf.Min(_data.entryZoomProgress / _data.entryZoomDuration, 1f));
        CameraManager.instance.ZoomSelfie( zoomLevel );

        // Advanced after sampling, so the first frame always samples the curve at 0.
        _data.entryZoomProgress += Time.deltaTime;
    }

    private void OnPinch(float ratio)
    {
        if (!selfieModeActive) { return; }

        var value = _components.zoomSlider.value;
        // The ratio is added straight to the 0..1 value, so 0.4 plus a ratio of 0.8 clamps to 1.
        value += ratio;
        value = Mathf.Clamp(value, 0, 1);
        // OnPinch never calls ZoomSelfie itself; it only moves the slider.
        _components.zoomSlider.value = value;
    }

    public void UE_OnHandleUp()
    {
        ContractHandle();
    }

    public void UE_ZoomScroll(float value)
    {
        ExpandHandle();
        CameraManager.instance.ZoomSelfie(value);
    }

    public void UE_OnHandleDown()
    {
        ExpandHandle();
    }

    public void UE_ToggleFilter()
    {
        SetFilterToggle(!localInstance.GetFilterState());
    }

    private void ExpandHandle()
    {
        _hideScrollerTime = Time.time + 0.243f;
        _scrolling = true;
        // For example, a slider value of 0.456 shows as 46%.
        _components.zoomScrollPercentageText.text = Mathf.RoundToInt(_components.zoomSlider.value * 100) + "%";
        _components.zoomHandle.localScale = Vector3.one * 2f;
        _components.zoomScrollPercentageContainer.gameObject.SetActive(true);
    }

    private void ContractHandle()
    {
        _scrolling = false;
        _components.zoomHandle.localScale = Vector3.one;
        _components.zoomScrollPercentageContainer.gameObject.SetActive(false);
    }

    private void SetViewToggleState(bool value)
    {
        CameraManager.instance.SelfieThirdPerson(value);
        _dynamics.viewToggleState = value;

        // The filter is only kept in third person; switching away turns it off.
        if (!_dynamics.viewToggleState)
        {
            SetFilterToggle(false);
        }

        _components.emoteContainer.SetActive(_dynamics.viewToggleState);
        _components.viewToggleOne.SetActive(_dynamics.viewToggleState);
        _components.viewToggleTwo.SetActive(!_dynamics.viewToggleState);

        // Every view switch resets the zoom to the midpoint on both the slider and the camera.
        _components.zoomSlider.value = 0.5f;
        CameraManager.instance.ZoomSelfie(0.5f);
    }

    internal void TryShowVanitySquareReward()
    {
        if (!_showVanitySquareReward) { return; }

        // Clearing the flag makes repeated calls, here or from SelfieEditor.UE_Exit, act only once
        // per unlock.
        _showVanitySquareReward = false;
    }

    public void UE_TakePhoto()
    {
        // Only a photo taken outside NUX and level-gizmo mode, while the selfie node is still
        // locked, unlocks it.
        if (!PersistantSingletonMonobehaviour<NUXManager>.instance.isActive && !OvermapView.instance.SelfieNode.IsUnlocked && !SaveLoadManager.isLevelGizmo)
        {
            _showVanitySquareReward = true;

            OvermapView.instance.SelfieNode.UnlockOvermapNode();
            OutpostPortalBlock.RefreshAllLockStatus( true );
        }

        MasterAudio.PlaySoundAndForget("SelfieCamera");
        var texture2D = Util.Graphix.GrabScreenshotSynchronous(Screen.height, Screen.height, true);

        // Apply uploads the pixel data before SelfieEditor turns the texture into sprites.
        texture2D.Apply();

        // Selfie mode is switched off before the editor window opens.
        Pop();

        SelfieEditor.instance.PopulateAndShow(texture2D);


        // GA Events below  -----------------------------------------

        UGen.GALogEvent("SelfieTaken");

        BellaRenAnalytics.SendCohortEvent("ActivityInCommons", true);
        // GA Events above  -----------------------------------------

        ProgressionDataManager.SyncAggregateMetricWithServer(ProgressionMetric.SelfiesTaken, 1);
    }

    void LoadEmotes()
    {
        foreach (EmoteData uiEmote in _data.emoteData)
        {
            // Buttons are parented under emoteContainer, so hiding that container hides every
            // emote.
            var emoteObject = Instantiate(_prefabs.emotePrefab.gameObject, _components.emoteContainer.transform);
            var emote      = emoteObject.GetComponent<ChatEmoteButton>();

            emote.Populate(uiEmote);
            // Activated explicitly, so the button shows even if the prefab asset is inactive.
            emoteObject.SetActive(true);
        }
    }

    internal void HideUnpurchasedEmojis(string[] available)
    {
        foreach (ChatEmoteButton emote in _components.chatEmoteButtons)
        {
            var data = emote.EmojiData;
            if (data.Premium)
            {
                // Only premium emotes change: each is shown if its ServerName is in available or
                // the user is an admin.
                emote.gameObject.SetActive(available.Contains(data.ServerName) || LoginManager.isAdmin);
            }
        }
    }

    void SetFilterToggle(bool state)
    {
        // The filter state is stored on the local player, not in this window.
        localInstance.SetFilterState(state);
    }

    void SetNameplateStates(bool value)
    {
        // local player and proxies can have nameplates. no one else should be rendering them...
        foreach (var player in allPlayers) { player.healthbar?.gameObject.SetActive(value); }
        // The null-conditional calls skip players and proxies that have no healthbar.
        foreach (AvatarProxy proxy in u.BellaRenChat.proxies) { proxy.Healthbar?.gameObject.SetActive(value); }
    }
}
