/*
 * Drives the settings window. On Start each control gets a default, is filled from SettingsManager
 * and is bound to a handler that saves the change or passes it to the quality, sound, music, chat
 * or HUD systems. Push and Pop bracket each opening: Push logs analytics and refreshes the age and
 * account-link rows, and Pop closes the document panels and logs the Commons exit. Restoring
 * defaults goes through a confirmation dialog, then asks each control to reapply its stored
 * default. The public UE_ methods open and close panels, other windows and external links, and
 * Update keeps a nested scroll view from overscrolling on its own.
 */
using System;
using TMPro;
using UI.Systems.Social.Chat;
using UI.Systems.Social.Privacy;
using UnityEngine;
using UnityEngine.UI;

internal class OptionsManager : SingleWindow<OptionsManager>
{
    [SerializeField]
    Components _components;
    /// <summary>
    /// Sprites and labels for the native-account row, picked in UpdateNativePlatformData.
    /// </summary>
    [SerializeField]
    Data _data;

    /// <summary>
    /// Binding happens once, here. PopulateAndBindSettings attaches handlers with +=, so a second
    /// call would attach a second handler to every control.
    /// </summary>
    void Start()
    {
        PopulateAndBindSettings();
    }

    /// <summary>
    /// Runs every frame, so an overscrolled inner list keeps moving the outer view for as long as
    /// it stays overscrolled.
    /// </summary>
    void Update()
    {
        UpdateChildScroll();
    }

    /// <summary>
    /// The age and account-link rows are not bound like the settings controls, so they are
    /// refreshed from LoginManager on every open.
    /// </summary>
    public override void Push(bool isModal = false)
    {
        base.Push(isModal);
        UGen.GALogEvent("Set_Enter", AnalyticsEventFlags.None);
        // The cohort enter event is recorded only in the Commons outpost, and Pop pairs it with a
        // timed exit event.
        if (NetworkManager.currentOutpostType == OvermapOutpostType.Commons)
        {
            UGen.GALogCohortEvent("MiscEnterCommons", true);
        }
        SetAgeVerifiedState(LoginManager.player.isApproved);
        SetNativeLinkedState(LoginManager.linkedToNativeAccount);
    }

    /// <summary>
    /// Every document panel is hidden so that the next Push opens with none of them left showing.
    /// </summary>
    public override void Pop()
    {
        base.Pop();
        // close any opened windows
        UE_HideEULA();
        UE_HideParentsGuide();
        UE_HidePrivacyPolicy();
        UE_HideHelpAndSupport();
        // The exit event is logged only when an enter time was recorded (GetEventTime above zero),
        // so a Pop with no matching Commons enter logs nothing.
        if (NetworkManager.currentOutpostType == OvermapOutpostType.Commons
            && UGen.GetEventTime("MiscEnterCommons", true) > 0)
        {
            UGen.GALogTimedEvent("MiscExitCommons", "MiscEnterCommons", false);
        }
    }

    /// <summary>
    /// Always passes true, so UpdateNativePlatformData picks the Google sprite and label and shows
    /// the vibration toggle.
    /// </summary>
    void SetPlatformDependantComponents()
    {
        UpdateNativePlatformData(true);
    }

    /// <summary>
    /// Each reference is null-checked here, so a missing icon, label or vibration control is
    /// skipped instead of throwing.
    /// </summary>
    void UpdateNativePlatformData(bool isGoogleNativePlatform)
    {
        if (_components != null)
        {
            if (_components.linkNativePlatformIcon != null)
            {
                _components.linkNativePlatformIcon.sprite = isGoogleNativePlatform ? _data.linkGoogleIconSprite : _data.linkGameCenterSprite;
            }
            if (_components.linkNativePlatformText != null)
            {
                _components.linkNativePlatformText.SetText(isGoogleNativePlatform ? _data.linkGoogleText : _data.linkGameCenterText);
            }
            if (_components.vibration != null && _components.vibration.gameObject != null)
            {
                _components.vibration.gameObject.SetActive(isGoogleNativePlatform);
            }
        }
    }

    /// <summary>
    /// When the inner list's content is pulled below its top (anchored y under zero), that
    /// overscroll is passed to the outer view as a fraction of the outer content height. Example: y
    /// = -40 with outer content 800 tall gives moveAmt -0.05, so the outer
    /// verticalNormalizedPosition rises by 0.05 and the view moves toward its top.
    /// </summary>
    void UpdateChildScroll()
    {
        if (_components.childScrollRect.content.anchoredPosition.y < 0.0f)
        {
            float moveAmt = _components.childScrollRect.content.anchoredPosition.y / _components.scrollRect.content.sizeDelta.y;
            _components.scrollRect.verticalNormalizedPosition -= moveAmt;
        }
    }

    /// <summary>
    /// Every control follows the same order: SetDefault stores the value that Restore will use,
    /// Populate shows the current saved value, and only then is a change handler attached.
    /// </summary>
    void PopulateAndBindSettings()
    {
        // The old-settings header and the admin button show only for admins.
        _components.showOldSettingsHeader.SetActive(LoginManager.isAdmin);
        _components.showAdminButton.SetActive(LoginManager.isAdmin);
        _components.graphics.SetDefault(3);
        // The Admin quality entry is dropped unless LoginManager.isAdminOrEditor, and it is
        // dropped before Populate builds the list from the enum.
        if (!LoginManager.isAdminOrEditor)
        {
            _components.graphics.Ignore(QualitySetting.Admin.ToString());
        }
        _components.graphics.Populate(typeof(QualitySetting), (int)SettingsManager.mobileQualitySettings);
        // The handler gets the selected int and casts it back to QualitySetting.
        _components.graphics.onValueChanged += (value) =>
        {
            QualityManager.SetQuality((QualitySetting)value);
        };

        _components.masterVolume.SetDefault(0.75f);
        _components.masterVolume.Populate(SettingsManager.masterVolume);
        // The master volume handler writes the value to SettingsManager itself and then refreshes
        // sound and music. The music and effects handlers instead hand their value to their
        // managers.
        _components.masterVolume.onValueChanged += (value) =>
        {
            SettingsManager.masterVolume = value;
            SoundManager.UpdateVolume();
            MusicManager.instance.UpdateVolume();
        };

        _components.musicVolume.SetDefault(0.75f);
        _components.musicVolume.Populate(SettingsManager.musicVolume);
        _components.musicVolume.onValueChanged += (value) =>
        {
            MusicManager.instance.SetVolume(value);
        };

        _components.soundEffects.SetDefault(0.75f);
        _components.soundEffects.Populate(SettingsManager.soundVolume);
        _components.soundEffects.onValueChanged += (value) =>
        {
            SoundManager.SetVolume(value);
        };

        _components.invertCameraX.SetDefault(false);
        _components.invertCameraX.Populate(SettingsManager.camereaInvertX);
        _components.invertCameraX.onValueChanged += (value) =>
        {
            SettingsManager.camereaInvertX = value;
        };

        _components.invertCameraY.SetDefault(false);
        _components.invertCameraY.Populate(SettingsManager.camereaInvertY);
        _components.invertCameraY.onValueChanged += (value) =>
        {
            SettingsManager.camereaInvertY = value;
        };

        _components.invertFlight.SetDefault(false);
        _components.invertFlight.Populate(SettingsManager.invertFlight);
        _components.invertFlight.onValueChanged += (value) =>
        {
            SettingsManager.invertFlight = value;
        };

        _components.cameraSensitivityX.SetDefault(3.0f);
        _components.cameraSensitivityX.Populate(SettingsManager.cameraXSensitivity);
        // Sensitivity and inertia changes go to the HUD instance rather than straight to
        // SettingsManager.
        _components.cameraSensitivityX.onValueChanged += (value) =>
        {
            HUDBehaviour<HUDBase>.instance.SetCameraSensitivityX(u.FloatN.RoundToInt(value));
        };

        _components.cameraSensitivityY.SetDefault(4.0f);
        _components.cameraSensitivityY.Populate(SettingsManager.cameraYSensitivity);
        _components.cameraSensitivityY.onValueChanged += (value) =>
        {
            HUDBehaviour<HUDBase>.instance.SetCameraSensitivityY(u.FloatN.RoundToInt(value));
        };

        _components.cameraInertia.SetDefault(1.0f);
        _components.cameraInertia.Populate(SettingsManager.cameraInertia);
        _components.cameraInertia.onValueChanged += (value) =>
        {
            HUDBehaviour<HUDBase>.instance.SetCameraInertia(u.FloatN.RoundToInt(value));
        };

        _components.cameraShake.SetDefault(true);
        _components.cameraShake.Populate(SettingsManager.allowCameraShake);
        _components.cameraShake.onValueChanged += (value) =>
        {
            SettingsManager.allowCameraShake = value;
        };

        _components.useRaceControls.SetDefault(false);
        _components.useRaceControls.Populate(SettingsManager.useRaceControls);
        _components.useRaceControls.onValueChanged += (value) =>
        {
            SettingsManager.useRaceControls = value;
        };

        _components.vibration.SetDefault(true);
        _components.vibration.Populate(SettingsManager.allowVibration);
        _components.vibration.onValueChanged += (value) =>
        {
            SettingsManager.allowVibration = value;
        };

        // The hide-chat, deny-friend-requests and hide-joystick toggles show the inverse of their
        // stored setting. For that reason each is filled with the negated value, and each handler
        // stores !value.
        _components.hideChatWindow.SetDefault(false);
        _components.hideChatWindow.Populate(!SettingsManager.showChat);
        _components.hideChatWindow.onValueChanged += (value) =>
        {
            // ?. skips the widget when it is null, but the setting below is still saved.
            SingleWindow<ChatManager>.instance.contextualChatWidget?.TrySetActive(!value);
            SettingsManager.showChat = !value;
        };

        _components.denyAllFriendRequests.SetDefault(false);
        _components.denyAllFriendRequests.Populate(!SettingsManager.allowFriendRequests);
        _components.denyAllFriendRequests.onValueChanged += (value) =>
        {
            SettingsManager.allowFriendRequests = !value;
        };

        _components.hideMovementJoystick.SetDefault(false);
        _components.hideMovementJoystick.Populate(!SettingsManager.showJoystick);
        _components.hideMovementJoystick.onValueChanged += (value) =>
        {
            SettingsManager.showJoystick = !value;
        };

        // The username and version labels are filled once, here at Start.
        DisplayUsername();
        DisplayVersion();
    }

    /// <summary>
    /// Called only after the user confirms in UE_RestoreDefaults. Each control reapplies its stored
    /// default, and an OptionsValue also fires onValueChanged, so the handlers above push that
    /// default into the game.
    /// </summary>
    void RestoreDefaults()
    {
        _components.graphics.Restore();
        _components.masterVolume.Restore();
        _components.musicVolume.Restore();
        _components.soundEffects.Restore();
        _components.invertCameraX.Restore();
        _components.invertCameraY.Restore();
        _components.cameraSensitivityX.Restore();
        _components.cameraSensitivityY.Restore();
        _components.cameraInertia.Restore();
        _components.cameraShake.Restore();
        _components.vibration.Restore();
        _components.useRaceControls.Restore();
        _components.hideChatWindow.Restore();
        _components.denyAllFriendRequests.Restore();
        _components.hideMovementJoystick.Restore();
    }

    /// <summary>
    /// Exactly one of the button and the checkmark is active: an unverified player sees the button,
    /// a verified one sees the checkmark.
    /// </summary>
    internal void SetAgeVerifiedState(bool value)
    {
        _components.ageVerifiedButton.SetActive(!value);
        _components.ageVerifiedCheckmark.SetActive(value);
    }

    /// <summary>
    /// The same button/checkmark swap for the account link, followed by a refresh of the platform
    /// icon and label.
    /// </summary>
    void SetNativeLinkedState(bool value)
    {
        _components.linkGoogleButton.SetActive(!value);
        _components.linkGoogleCheckmark.SetActive(value);
        SetPlatformDependantComponents();
    }

    internal void DisplayUsername()
    {
        // A null player leaves only the prefix, because ?. yields null and string concatenation
        // treats null as empty.
        _components.usernameText.text = "Username: " + LoginManager.player?.name;
    }

    void DisplayVersion()
    {
        _components.versionText.text = "Version: " + CurrentVersion.version;
    }

    /// <summary>
    /// Opens the privacy manager's own window rather than a panel inside this one.
    /// </summary>
    public void UE_ShowBlocked()
    {
        SingleWindow<PrivacyManager>.instance.UE_Show();
    }

    /// <summary>
    /// Each show/hide pair below only toggles its container, and Pop hides all four.
    /// </summary>
    public void UE_ShowPrivacyPolicy()
    {
        _components.privacyPolicyContainer.SetActive(true);
    }

    public void UE_HidePrivacyPolicy()
    {
        _components.privacyPolicyContainer.SetActive(false);
    }

    public void UE_ShowEULA()
    {
        _components.eulaContainer.SetActive(true);
    }

    public void UE_HideEULA()
    {
        _components.eulaContainer.SetActive(false);
    }

    public void UE_ShowParentsGuide()
    {
        _components.parentsGuideContainer.SetActive(true);
    }

    public void UE_HideParentsGuide()
    {
        _components.parentsGuideContainer.SetActive(false);
    }

    public void UE_ShowHelpAndSupport()
    {
        _components.helpAndSupportContainer.SetActive(true);
    }

    public void UE_HideHelpAndSupport()
    {
        _components.helpAndSupportContainer.SetActive(false);
    }

    /// <summary>
    /// Opens a mail draft through the platform's URL handler.
    /// </summary>
    public void UE_OpenParentHotlineEmail()
    {
        Application.OpenURL("mailto:ParentHotline@studio.example");
    }

    public void UE_OpenDaldatecWebsite()
    {
        Application.OpenURL("https://game.example");
    }

    public void UE_OpenSupportURL()
    {
        // The [USERNAME] token in the form link is replaced with the player's name before the link
        // is opened.
        Application.OpenURL("https://docs.google.com/forms/d/e/FORM_ID_PLACEHOLDER/viewform?usp=pp_url&entry.ENTRY_ID_PLACEHOLDER=[USERNAME]"
            .Replace("[USERNAME]", LoginManager.player.name));
    }

    public void UE_OpenSupportEmail()
    {
        Application.OpenURL("mailto:support@studio.example");
    }

    public void UE_ShowAgeVerification()
    {
        // The age row here is refreshed by SetAgeVerifiedState, which Push calls on the next
        // opening.
        SingleWindow<YoungUserProtectionManager>.instance.Push();
    }

    public void UE_LinkNativeAccount()
    {
        // The row is shown as linked before the coroutine starts, and the delegate passed as the
        // coroutine's second argument sets it back to unlinked. The first argument is null, and
        // the trailing true goes to TRoutine.Start.
        SetNativeLinkedState(true);
        EvviNex.TRoutines.TRoutine.Start(SingleMonoBehaviourAuto<LoginManager>.instance.NativeAccountLinkCoroutine(null, () =>
        {
            SetNativeLinkedState(false);
        }), true);
    }

    public void UE_RestoreDefaults()
    {
        // RestoreDefaults runs only from the YES callback. NO passes null, so declining changes
        // nothing.
        SingleModalContent<DialogBox>.instance.Open("Would you like to restore your settings?", () =>
        {
            RestoreDefaults();
        }, "YES", null, "NO", false, null);
    }

    public void UE_ReportAnIssue()
    {
        // Pop runs first, so this window closes, its panels hide and any Commons exit is logged
        // before the report window shows.
        Pop();
        SingleWindow<ReportManager>.instance.Show();
    }

    public void UE_SocialAdmin()
    {
        // Follows the same pattern: this window closes before the admin tool is pushed.
        Pop();
        SingleWindow<AdminTool>.instance.Push();
    }

    /// <summary>
    /// References wired in the Inspector. Only UpdateNativePlatformData checks them for null, so
    /// every field the other methods use must be assigned.
    /// </summary>
    [Serializable]
    class Components
    {
        [SerializeField]
        internal TextMeshProUGUI versionText;
        [SerializeField]
        internal TextMeshProUGUI usernameText;
        [SerializeField]
        internal GameObject showOldSettingsHeader;
        [SerializeField]
        internal GameObject showAdminButton;
        [SerializeField]
        internal OptionsEnum graphics;
        [SerializeField]
        internal OptionsValue masterVolume;
        [SerializeField]
        internal OptionsValue musicVolume;
        [SerializeField] 
        internal OptionsValue soundEffects;
        [SerializeField]
        internal OptionsBool raceCamera;
        [SerializeField]
        internal OptionsBool invertFlight;
        [SerializeField]
        internal OptionsBool useRaceControls;
        [SerializeField]
        internal OptionsBool invertCameraY;
        [SerializeField]
        internal OptionsBool invertCameraX;
        [SerializeField]
        internal OptionsBool cameraShake;
        [SerializeField]
        internal OptionsValue cameraSensitivityX;
        [SerializeField]
        internal OptionsValue cameraSensitivityY;
        [SerializeField]
        internal OptionsValue cameraInertia;
        [SerializeField]
        internal OptionsBool vibration;
        [SerializeField]
        internal ScrollRect scrollRect;
        [SerializeField]
        internal ScrollRect childScrollRect;
        [SerializeField]
        internal OptionsBool hideMovementJoystick;
        [SerializeField]
        internal OptionsBool hideChatWindow;
        [SerializeField]
        internal OptionsBool denyAllFriendRequests;
        [SerializeField]
        internal GameObject ageVerifiedButton;
        [SerializeField]
        internal GameObject ageVerifiedCheckmark;
        [SerializeField]
        internal GameObject linkGoogleParentGameObject;
        [SerializeField]
        internal GameObject linkGoogleButton;
        [SerializeField]
        internal GameObject linkGoogleCheckmark;
        [SerializeField]
        internal Image linkNativePlatformIcon;
        [SerializeField]
        internal TextMeshProUGUI linkNativePlatformText;
        [SerializeField]
        internal GameObject privacyPolicyContainer;
        [SerializeField]
        internal GameObject eulaContainer;
        [SerializeField]
        internal GameObject parentsGuideContainer;
        [SerializeField]
        internal GameObject helpAndSupportContainer;
    }

    /// <summary>
    /// The two label strings keep these defaults unless they are overridden in the Inspector.
    /// </summary>
    [Serializable]
    class Data
    {
        [SerializeField]
        internal Sprite linkGoogleIconSprite;
        [SerializeField]
        internal Sprite linkGameCenterSprite;
        [SerializeField]
        internal string linkGoogleText = "Google Play Account";
        [SerializeField]
        internal string linkGameCenterText = "Game Center Account";
    }
}
