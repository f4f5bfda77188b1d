/*
 * Wraps Unity PlayerPrefs in static properties, so each preference, flag, counter and timestamp is
 * read and written under a fixed key, with a default that applies while the key is absent.
 * Booleans are kept in two forms, either the strings bool.TrueString/bool.FalseString or the ints
 * 1/0, so a key must be read in the form it was written. A few getters build defaults from the
 * logged-in user's creation time or the clock, dailyQuestDismissals mixes a stored count with
 * level limits from LoginManager.settingsRecord, and useRaceControls is served from a cache filled
 * in Awake. The Reset methods delete groups of keys so later reads fall back to the defaults.
 */
using System;
using UnityEngine;

public class SettingsManager : SingleMonoBehaviour<SettingsManager>
{
    private const string shadowsKey = "Shadows";
    private const string graphicsQualityKey = "GraphicsQuality";

    private const string muteMusicKey = "MuteMusic";
    private const string muteSoundKey = "MuteSound";
    private const string masterVolumeKey = "MasterVolume";
    private const string musicVolumeKey = "MusicVolume";
    private const string soundVolumeKey = "SoundVolume";

    private const string fullscreenKey = "FullscreenMode";
    private const string resolutionKey = "ResolutionWidth";
    private const string monitorKey = "UnitySelectMonitor";

    // Gameplay preferences

    private const string genderKey = "Gender";
    private const string movementModeKey = "MovementMode";
    private const string invertMouseXKey = "InvertMouseX";
    private const string invertMouseYKey = "InvertMouseY";
    private const string mouseSensitivityKey = "MouseSensitivity";
    private const string avatarItemArrayKey = "AvatarItemArray";
    private const string altMeshArrayKey = "AltMeshArray";
    private const string avatarColorArrayKey = "AvatarColorArray";
    private const string primaryDyeArrayKey = "PrimaryDyeArray";
    private const string teamColorArrayKey = "TeamColorArray";
    private const string teamDyeArrayKey = "TeamDyeArray";
    private const string skinDyeKey = "SkinDyeKey";
    private const string hairDyeKey = "HairDyeKey";
    private const string bodyTypeKey = "bodyTypeKey";
    private const string cachedBodyTypeKey = "cachedBodyTypeKey";
    private const string catalogItemsKey = "CatalogItemsKey";
    private const string persistentCatItemsKey = "PersistentCatItemsKey";
    private const string screenshotSavePathKey = "ScreenShotSavePath";
    private const string mobileQualitySettingsKey = "MobileQualitySettings";

    // controls

    private const string stickLinearKey = "StickLinear";
    private const string stickHideKey = "StickHide";
    private const string stickXSensitivityKey = "StickXSensitivity";
    private const string stickYSensitivityKey = "StickYSensitivity";
    private const string cameraXSensitivityKey = "CameraXSensitivity";
    private const string cameraYSensitivityKey = "CameraYSensitivity";
    private const string cameraInertiaKey = "CameraInertia";
    private const string cameraInvertXKey = "CameraInvertX";
    private const string cameraInvertYKey = "CameraInvertY";

    // checkboxes

    private const string toggleEnvLabelKey = "ToggleEnvLabel";
    private const string toggleFirstPersonKey = "ToggleFirstPerson";
    private const string toggleChatHUDKey = "ToggleChatHUD";
    private const string toggleControlsHUDKey = "ToggleControlsHUD";
    private const string toggleMatchHUDKey = "ToggleMatchHUD";
    private const string toggleInGameLabelsKey = "ToggleInGameLabels";
    private const string toggle3DMessagesKey = "Toggle3DMessages";
    private const string toggleWalletHUDKey = "ToggleWalletHUD";
    private const string toggleNotificationsKey = "ToggleNotifications";

    private const string toggleNameplatesKey = "ToggleNameplates";
    private const string ratingsMenuEnabledKey = "RatingsMenuEnabled";

    private const string ratingsMenuTimestampKey = "RatingsMenuTimestamp";

    private const string surveyEnabledKey = "SurveyEnabled";
    private const string surveyTimestampKey = "SurveyTimestamp";

    private const string eventBannerTimestampKey = "EventBannerTimestampKey";

    private const string resetSensitivityKey = "ResetSensitivty";
    //loadout memories
    private const string hammerLoadoutMemoryKey = "HammerLoadoutMemory";
    private const string potatoLoadoutMemoryKey = "PotatoLoadoutMemory";
    private const string rocketLoadoutMemoryKey = "RocketLoadoutMemory";
    private const string stunLoadoutMemoryKey = "StunLoadoutMemory";

    private const string infectionInstructionsSeenKey = "InfectionInstructionsSeen";
    private const string raceInstructionsSeenKey = "RaceInstructionsSeen";
    private const string keepAwayInstructionsSeenKey = "KeepAwayInstructionsSeen";
    private const string havePlayedRampageKey = "HavePlayedRampage";

    private const string currentGuestbookEntryKey = "currentGuestbookEntry";
    private const string currentGuestbookTimestampKey = "currentGuestbookTimestamp";

    /// <summary>
    /// One-day offset for the default ratings, survey and event-banner timestamps; hourInSeconds is
    /// the offset for the guestbook default.
    /// </summary>
    private const int dayInSeconds = 86401;
    private const int hourInSeconds = 3600;

    private const string dailyQuestDismissalsKey = "DailyQuestDismissals";
    private const string dailyQuestDismissalTimeKey = "DailyQuestDismissalTime";

    /// <summary>
    /// Copy of the "race_controls" entry, so useRaceControls needs no PlayerPrefs read per access;
    /// it holds the static default false until Awake loads it.
    /// </summary>
    private static bool cachedUseRaceControls;

    protected override void Awake()
    {
        base.Awake();
        // Loaded after base.Awake; any read of useRaceControls before a SettingsManager has awoken
        // returns false whatever is stored.
        cachedUseRaceControls = PlayerPrefs.GetInt("race_controls", 0) == 1;
    }

    public static int currentGuestbookTimestamp
    {
        get
        {
            const int unixTime = 1970;
            // Seconds from 1970-01-01 to the user's createdAt, truncated to int. Because GetInt's
            // default argument is built before the call, this needs LoginManager.user even when a
            // value is already stored.
            var tempUnixDate = (int)(LoginManager.user.createdAt - new DateTime(unixTime, 1, 1)).TotalSeconds;
            // Unset, the guestbook time is one hour after account creation: for createdAt
            // 1970-01-02 00:00 that is 86400 + 3600 = 90000.
            return PlayerPrefs.GetInt(currentGuestbookTimestampKey, tempUnixDate + hourInSeconds);
        }
        set
        {
            PlayerPrefs.SetInt(currentGuestbookTimestampKey, value);
        }
    }

    public static string currentGuestbookEntry
    {
        get
        {
            return PlayerPrefs.GetString(currentGuestbookEntryKey, "");
        }
        set
        {
            PlayerPrefs.SetString(currentGuestbookEntryKey, value);
        }
    }

    /// <summary>
    /// Each loadout memory reads as 1 until something is stored.
    /// </summary>
    public static int hammerLoadoutMemory
    {
        get => PlayerPrefs.GetInt(hammerLoadoutMemoryKey, 1);
        set => PlayerPrefs.SetInt(hammerLoadoutMemoryKey, value);
    }
    public static int potatoLoadoutMemory
    {
        get => PlayerPrefs.GetInt(potatoLoadoutMemoryKey, 1);
        set => PlayerPrefs.SetInt(potatoLoadoutMemoryKey, value);
    }
    public static int rocketLoadoutMemory
    {
        get => PlayerPrefs.GetInt(rocketLoadoutMemoryKey, 1);
        set => PlayerPrefs.SetInt(rocketLoadoutMemoryKey, value);
    }
    public static int stunLoadoutMemory
    {
        get => PlayerPrefs.GetInt(stunLoadoutMemoryKey, 1);
        set => PlayerPrefs.SetInt(stunLoadoutMemoryKey, value);
    }
    public static int forceFactorLevelCache
    {
        // These keys come from nameof, so the PlayerPrefs key is the property's own name; renaming
        // the property leaves earlier saved values under the old key.
        get => PlayerPrefs.GetInt(nameof(forceFactorLevelCache), 1);
        set => PlayerPrefs.SetInt(nameof(forceFactorLevelCache), value);
    }
    public static int raceAverageSpeed
    {
        get => PlayerPrefs.GetInt(nameof(raceAverageSpeed), 1);
        set => PlayerPrefs.SetInt(nameof(raceAverageSpeed), value);
    }
    public static int raceAverageCheckpointTime
    {
        get => PlayerPrefs.GetInt(nameof(raceAverageCheckpointTime), 1);
        set => PlayerPrefs.SetInt(nameof(raceAverageCheckpointTime), value);
    }
    public static int raceAveragePlace
    {
        get => PlayerPrefs.GetInt(nameof(raceAveragePlace), 1);
        set => PlayerPrefs.SetInt(nameof(raceAveragePlace), value);
    }
    public static bool hasPlayedRace
    {
        get => PlayerPrefs.GetInt(nameof(hasPlayedRace), 0) == 1;
        set => PlayerPrefs.SetInt(nameof(hasPlayedRace), value ? 1 : 0);
    }
    public static bool acceptedGameInvite
    {
        // Stored under "acceptedInstallInvite", not under the property name.
        get => PlayerPrefs.GetInt("acceptedInstallInvite", 0) == 1;
        set => PlayerPrefs.SetInt("acceptedInstallInvite", value ? 1 : 0);
    }
    public static bool hasEnteredForceFactor
    {
        get => PlayerPrefs.GetInt(nameof(hasEnteredForceFactor), 0) == 1;
        set => PlayerPrefs.SetInt(nameof(hasEnteredForceFactor), value ? 1 : 0);
    }
    public static bool hasSharedSelfie
    {
        get => PlayerPrefs.GetInt(nameof(hasSharedSelfie), 0) == 1;
        set => PlayerPrefs.SetInt(nameof(hasSharedSelfie), value ? 1 : 0);
    }
    public static bool hasEnteredFriends
    {
        get => PlayerPrefs.GetInt(nameof(hasEnteredFriends), 0) == 1;
        set => PlayerPrefs.SetInt(nameof(hasEnteredFriends), value ? 1 : 0);
    }
    public static bool hasInviteeAccepted
    {
        get => PlayerPrefs.GetInt("hasInviteeAccepted", 0) == 1;
        set => PlayerPrefs.SetInt("hasInviteeAccepted", value ? 1 : 0);
    }
    public static bool checkedActivityLog
    {
        // Unlike the neighbouring flags, this one reads as true when nothing is stored.
        get => PlayerPrefs.GetInt("checkedActivityLog", 1) == 1;
        set => PlayerPrefs.SetInt("checkedActivityLog", value ? 1 : 0);
    }
    public static bool hasEnteredMailbox
    {
        get => PlayerPrefs.GetInt(nameof(hasEnteredMailbox), 0) == 1;
        set => PlayerPrefs.SetInt(nameof(hasEnteredMailbox), value ? 1 : 0);
    }
    public static int mailboxEnterTimes
    {
        get => PlayerPrefs.GetInt(nameof(mailboxEnterTimes), 0);
        set => PlayerPrefs.SetInt(nameof(mailboxEnterTimes), value);
    }
    public static bool resetSensitivity
    {
        // bool.ToString yields exactly bool.TrueString or bool.FalseString, so the round trip is
        // exact; any other stored text reads as false.
        get => PlayerPrefs.GetString(resetSensitivityKey, bool.FalseString) == bool.TrueString;
        set => PlayerPrefs.SetString(resetSensitivityKey, value.ToString());
    }

    public static bool ratingsMenuEnabled
    {
        get
        {
            // Reads as true until explicitly set to false, as does surveyEnabled below.
            return PlayerPrefs.GetString(ratingsMenuEnabledKey, bool.TrueString) == bool.TrueString;
        }
        set
        {
            PlayerPrefs.SetString(ratingsMenuEnabledKey, value.ToString());
        }
    }
    public static bool surveyEnabled
    {
        get
        {
            return PlayerPrefs.GetString(surveyEnabledKey, bool.TrueString) == bool.TrueString;
        }
        set
        {
            PlayerPrefs.SetString(surveyEnabledKey, value.ToString());
        }
    }
    // tutorials
    public static bool infectionInstructionsSeen
    {
        get
        {
            // Each tutorial flag reads as false until its instructions are marked seen.
            return PlayerPrefs.GetString(infectionInstructionsSeenKey, bool.FalseString) == bool.TrueString;
        }
        set
        {
            PlayerPrefs.SetString(infectionInstructionsSeenKey, value.ToString());
        }
    }
    public static bool raceInstructionsSeen
    {
        get
        {
            return PlayerPrefs.GetString(raceInstructionsSeenKey, bool.FalseString) == bool.TrueString;
        }
        set
        {
            PlayerPrefs.SetString(raceInstructionsSeenKey, value.ToString());
        }
    }
    public static bool keepAwayInstructionsSeen
    {
        get
        {
            return PlayerPrefs.GetString(keepAwayInstructionsSeenKey, bool.FalseString) == bool.TrueString;
        }
        set
        {
            PlayerPrefs.SetString(keepAwayInstructionsSeenKey, value.ToString());
        }
    }
    public static bool havePlayedRampage
    {
        get
        {
            return PlayerPrefs.GetString(havePlayedRampageKey, bool.FalseString) == bool.TrueString;
        }
        set
        {
            PlayerPrefs.SetString(havePlayedRampageKey, value.ToString());
        }
    }
    // nux sets the state and target of the state machine
    internal static NUXState nUXState
    {
        get
        {
            // Stored as the enum's int value, so renumbering or reordering NUXState changes what
            // already-saved ints mean; NeverStarted applies while unset.
            return (NUXState)PlayerPrefs.GetInt("nUXState", (int)NUXState.NeverStarted);
        }
        set
        {
            PlayerPrefs.SetInt("nUXState", (int)value);
        }
    }

    internal static NUXTarget nUXTarget
    {
        get
        {
            return (NUXTarget)PlayerPrefs.GetInt("nUXTarget", (int)NUXTarget.GizmoTestDriveAssociation);
        }
        set
        {
            PlayerPrefs.SetInt("nUXTarget", (int)value);
        }
    }
    /// <summary>
    /// Reads the same "nUXTarget" key as the nUXTarget property but lets the caller choose the
    /// fallback; once a value is stored the argument has no effect.
    /// </summary>
    internal static NUXTarget GetNuxTarget(NUXTarget defaultTarget = NUXTarget.GizmoTestDriveAssociation)
    {
        return (NUXTarget)PlayerPrefs.GetInt("nUXTarget", (int)defaultTarget);
    }
    public static int ratingsMenuTimestamp
    {
        get
        {
            const int unixTime = 1970;
            var tempUnixDate = (int)(LoginManager.user.createdAt - new DateTime(unixTime, 1, 1)).TotalSeconds;
            // Unset, this is one dayInSeconds after account creation: for createdAt 1970-01-02
            // 00:00 that gives 86400 + 86401 = 172801. surveyTimestamp follows the same rule.
            return PlayerPrefs.GetInt(ratingsMenuTimestampKey, tempUnixDate + dayInSeconds);
        }
        set
        {
            PlayerPrefs.SetInt(ratingsMenuTimestampKey, value);
        }
    }
    public static int surveyTimestamp
    {
        get
        {
            const int unixTime = 1970;
            var tempUnixDate = (int)(LoginManager.user.createdAt - new DateTime(unixTime, 1, 1)).TotalSeconds;
            return PlayerPrefs.GetInt(surveyTimestampKey, tempUnixDate + dayInSeconds);
        }
        set
        {
            PlayerPrefs.SetInt(surveyTimestampKey, value);
        }
    }
    public static int eventBannerTimestamp
    {
        get
        {
            const int unixTime = 1970;
            // Built from the current UTC time, not from the user, so it needs no login.
            var tempUnixDate = (int)(DateTime.Now.ToUniversalTime() - new DateTime(unixTime, 1, 1)).TotalSeconds;
            // Unset, the value is dayInSeconds before the moment of the read, so the default moves
            // forward on every call until a value is stored.
            return PlayerPrefs.GetInt(eventBannerTimestampKey, tempUnixDate - dayInSeconds);
        }
        set
        {
            PlayerPrefs.SetInt(eventBannerTimestampKey, value);
        }
    }
    public static bool toggleNameplates
    {
        get
        {
            return PlayerPrefs.GetString(toggleNameplatesKey, bool.TrueString) == bool.TrueString;
        }
        set
        {
            PlayerPrefs.SetString(toggleNameplatesKey, value.ToString());
        }
    }

    public static bool toggleNotifications
    {
        get
        {
            return PlayerPrefs.GetString(toggleNotificationsKey, bool.TrueString) == bool.TrueString;
        }
        set
        {
            PlayerPrefs.SetString(toggleNotificationsKey, value.ToString());
        }
    }

    public static bool toggleWalletHUD
    {
        get
        {
            return PlayerPrefs.GetString(toggleWalletHUDKey, bool.TrueString) == bool.TrueString;
        }
        set
        {
            PlayerPrefs.SetString(toggleWalletHUDKey, value.ToString());
        }
    }

    public static bool toggleEnvLabel
    {
        get
        {
            return PlayerPrefs.GetString(toggleEnvLabelKey, bool.TrueString) == bool.TrueString;
        }
        set
        {
            PlayerPrefs.SetString(toggleEnvLabelKey, value.ToString());
        }
    }

    /// <summary>
    /// First person and chat HUD read as false when unset, while the other HUD and label toggles
    /// here read as true.
    /// </summary>
    public static bool toggleFirstPerson
    {
        get
        {
            return PlayerPrefs.GetString(toggleFirstPersonKey, bool.FalseString) == bool.TrueString;
        }
        set
        {
            PlayerPrefs.SetString(toggleFirstPersonKey, value.ToString());
        }
    }

    public static bool toggleChatHUD
    {
        get
        {
            return PlayerPrefs.GetString(toggleChatHUDKey, bool.FalseString) == bool.TrueString;
        }
        set
        {
            PlayerPrefs.SetString(toggleChatHUDKey, value.ToString());
        }
    }

    public static bool toggleControlsHUD
    {
        get
        {
            return PlayerPrefs.GetString(toggleControlsHUDKey, bool.TrueString) == bool.TrueString;
        }
        set
        {
            PlayerPrefs.SetString(toggleControlsHUDKey, value.ToString());
        }
    }
    public static bool toggleMatchHUD
    {
        get
        {
            return PlayerPrefs.GetString(toggleMatchHUDKey, bool.TrueString) == bool.TrueString;
        }
        set
        {
            PlayerPrefs.SetString(toggleMatchHUDKey, value.ToString());
        }
    }

    public static bool toggleInGameLabels
    {
        get
        {
            return PlayerPrefs.GetString(toggleInGameLabelsKey, bool.TrueString) == bool.TrueString;
        }
        set
        {
            PlayerPrefs.SetString(toggleInGameLabelsKey, value.ToString());
        }
    }

    public static bool toggle3DMessages
    {
        get
        {
            return PlayerPrefs.GetString(toggle3DMessagesKey, bool.TrueString) == bool.TrueString;
        }
        set
        {
            PlayerPrefs.SetString(toggle3DMessagesKey, value.ToString());
        }
    }

    public static bool invertFlight
    {
        get
        {
            // Stored under "invert_flight", a key with no matching constant above.
            return PlayerPrefs.GetString("invert_flight", bool.FalseString) == bool.TrueString;
        }
        set
        {
            PlayerPrefs.SetString("invert_flight", value.ToString());
        }
    }
    public static bool camereaInvertX
    {
        get
        {
            // The literal "CameraInvertX" is the same string as cameraInvertXKey, so
            // ResetCameraSettings clears this value; the same holds for "CameraInvertY".
            return PlayerPrefs.GetString("CameraInvertX", bool.FalseString) == bool.TrueString;
        }
        set
        {
            PlayerPrefs.SetString("CameraInvertX", value.ToString());
        }
    }
    public static bool camereaInvertY
    {
        get
        {
            return PlayerPrefs.GetString("CameraInvertY", bool.FalseString) == bool.TrueString;
        }
        set
        {
            PlayerPrefs.SetString("CameraInvertY", value.ToString());
        }
    }
    public static bool stickHide
    {
        get
        {
            // Stick and camera literals here match the stick and camera constants above, so a
            // change to one spelling must be copied to the other.
            return PlayerPrefs.GetString("StickHide", bool.FalseString) == bool.TrueString;
        }
        set
        {
            PlayerPrefs.SetString("StickHide", value.ToString());
        }
    }
    public static bool stickLinear
    {
        get
        {
            return PlayerPrefs.GetString("StickLinear", bool.TrueString) == bool.TrueString;
        }
        set
        {
            PlayerPrefs.SetString("StickLinear", value.ToString());
        }
    }
    public static int stickXSensitivity
    {
        get
        {
            // Stick sensitivities read as 4 and camera sensitivities as 3 when unset; all are
            // whole numbers, unlike the float mouseSensitivity.
            return PlayerPrefs.GetInt("StickXSensitivity", 4);
        }
        set
        {
            PlayerPrefs.SetInt("StickXSensitivity", value);
        }
    }
    public static int stickYSensitivity
    {
        get
        {
            return PlayerPrefs.GetInt("StickYSensitivity", 4);
        }
        set
        {
            PlayerPrefs.SetInt("StickYSensitivity", value);
        }
    }
    public static int cameraXSensitivity
    {
        get
        {
            return PlayerPrefs.GetInt("CameraXSensitivity", 3);
        }
        set
        {
            PlayerPrefs.SetInt("CameraXSensitivity", value);
        }
    }
    public static int cameraYSensitivity
    {
        get
        {
            return PlayerPrefs.GetInt("CameraYSensitivity", 3);
        }
        set
        {
            PlayerPrefs.SetInt("CameraYSensitivity", value);
        }
    }
    public static int cameraInertia
    {
        get
        {
            return PlayerPrefs.GetInt("CameraInertia", 1);
        }
        set
        {
            PlayerPrefs.SetInt("CameraInertia", value);
        }
    }
    public static bool showAdminToolLog
    {
        get => PlayerPrefs.GetInt("showAdminToolLog", 0) == 1;
        set => PlayerPrefs.SetInt("showAdminToolLog", value ? 1 : 0);
    }

    public static int dailyQuestDismissals
    {
        get
        {
            // TimeSpan.Days truncates, so this needs a full 24 hours since the last set. The
            // stored time is not updated here, so the zeroing repeats on each read until the
            // setter runs again.
            if ((DateTime.Now - dailyQuestDismissalTime).Days >= 1)
            {
                PlayerPrefs.SetInt(dailyQuestDismissalsKey, 0);
            }
            // Fallback limit used when the settings record has no level table or no entry matches.
            int maxDismissals = 3;
            if (LoginManager.settingsRecord.levelDismissalQuantities != null)
            {
                // Each entry whose key, parsed as a level, is at or below PlayerLevel overwrites
                // the limit, so the last match in enumeration order wins. For a player at level 12
                // with entries "1"→3 then "10"→5, the limit ends at 5. A non-numeric key makes
                // int.Parse throw.
                foreach (var dismissal in LoginManager.settingsRecord.levelDismissalQuantities)
                {
                    if (int.Parse(dismissal.Key) <= ProgressionDataManager.PlayerLevel)
                    {
                        maxDismissals = dismissal.Value;
                    }
                }
            }
            // Returns the number left: limit minus the stored count, with a negative stored count
            // treated as 0. With limit 5 and 2 stored this gives 3; a stored count above the limit
            // gives a negative result.
            return maxDismissals - Mathf.Max(PlayerPrefs.GetInt(dailyQuestDismissalsKey, 0), 0);
        }
        set
        {
            // Setting stamps the current time, so the 24-hour window counts from the latest write.
            dailyQuestDismissalTime = DateTime.Now;
            // The assigned number is stored as the count, not as the remaining value the getter
            // returns; negatives are clamped to 0.
            value = Mathf.Max(value, 0);
            PlayerPrefs.SetInt(dailyQuestDismissalsKey, value);
        }
    }

    public static DateTime dailyQuestDismissalTime
    {
        // ToString and Parse both use the current culture. The default, one day before now, loses
        // its fractional seconds when formatted, so with nothing stored the day check in
        // dailyQuestDismissals passes and the count resets.
        get => DateTime.Parse(PlayerPrefs.GetString(dailyQuestDismissalTimeKey, DateTime.Now.AddDays(-1).ToString()));
        set => PlayerPrefs.SetString(dailyQuestDismissalTimeKey, value.ToString());
    }

    // Shadows
    public static bool showShadows
    {
        get
        {
            return PlayerPrefs.GetString(shadowsKey, bool.TrueString) == bool.TrueString;
        }

        set
        {
            PlayerPrefs.SetString(shadowsKey, value.ToString());
        }
    }

    // Computer Performance options for rendering
    public static int quality
    {
        get
        {
            // Stored as a plain int; the QualitySetting.High value applies while unset.
            return PlayerPrefs.GetInt(graphicsQualityKey, (int)QualitySetting.High);
        }

        set
        {
            PlayerPrefs.SetInt(graphicsQualityKey, value);
        }
    }

    // MASTER VOLUME.
    public static float masterVolume
    {
        get
        {
            // Master, music and sound volumes are fractions that read as 0.75 when unset;
            // SoundManager multiplies soundVolume by masterVolume, giving 0.5625 at the defaults.
            return PlayerPrefs.GetFloat(masterVolumeKey, .75f);
        }

        set
        {
            PlayerPrefs.SetFloat(masterVolumeKey, value);
        }
    }

    // MUSIC VOLUME
    public static float musicVolume
    {
        get
        {
            return PlayerPrefs.GetFloat(musicVolumeKey, .75f);
        }

        set
        {
            PlayerPrefs.SetFloat(musicVolumeKey, value);
        }
    }

    // SOUND VOLUME
    public static float soundVolume
    {
        get
        {
            return PlayerPrefs.GetFloat(soundVolumeKey, .75f);
        }

        set
        {
            PlayerPrefs.SetFloat(soundVolumeKey, value);
        }
    }

    // MUTE MUSIC.
    public static bool isMusicMuted
    {
        get
        {
            // The mute flags use the 1/0 int form, not the string form used by the HUD toggles.
            return PlayerPrefs.GetInt(muteMusicKey, 0) == 1;
        }

        set
        {
            PlayerPrefs.SetInt(muteMusicKey, value ? 1 : 0);
        }       
    }

    // MUTE SOUND
    public static bool isSoundMuted
    {
        get
        {
            return PlayerPrefs.GetInt(muteSoundKey, 0) == 1;
        }

        set
        {
            PlayerPrefs.SetInt(muteSoundKey, value ? 1 : 0);
        }
    }

    public static bool isFullscreen
    {
        get
        {
            // Reads as fullscreen while nothing is stored.
            return PlayerPrefs.GetInt(fullscreenKey, 1) == 1;
        }

        set
        {
            PlayerPrefs.SetInt(fullscreenKey, value ? 1 : 0);
        }
    }

    public static Resolution resolution
    {
        get
        {
            // The fallback is the current screen resolution at the moment of the read, not a fixed
            // value.
            return PlayerPrefsX.GetResolution(resolutionKey, Screen.currentResolution);
        }

        set
        {
            PlayerPrefsX.SetResolution(resolutionKey, value);
        }
    }

    public static int monitor
    {
        get
        {
            return PlayerPrefs.GetInt(monitorKey, 0);
        }
        set
        {
            PlayerPrefs.SetInt(monitorKey, value);
        }
    }

    // Gender
    public static LoginManager.PlayerSex gender
    {
        get
        {
            // The enum goes through a byte cast on both read and write; an unset key reads as
            // male.
            return (LoginManager.PlayerSex)(byte)PlayerPrefs.GetInt(genderKey, (int)(byte)LoginManager.PlayerSex.male);
        }

        set
        {
            PlayerPrefs.SetInt(genderKey, (int)(byte)value);
        }
    }

    public static Config.MovementMode movementMode
    {
        get
        {
            // Stored as the enum's int value, with Flight applying while unset.
            return (Config.MovementMode)PlayerPrefs.GetInt(movementModeKey, (int)Config.MovementMode.Flight);
        }

        set
        {
            PlayerPrefs.SetInt(movementModeKey, (int)value);
        }
    }

    // Inverting X-axis mouse movement - false = normal, true = inverted.
    public static bool invertMouseX
    {
        get
        {
            return PlayerPrefs.GetString(invertMouseXKey, bool.FalseString) == bool.TrueString;
        }

        set
        {
            PlayerPrefs.SetString(invertMouseXKey, value.ToString());
        }
    }

    // Inverting Y-axis mouse movement - false = normal, true = inverted.
    public static bool invertMouseY
    {
        get
        {
            return PlayerPrefs.GetString(invertMouseYKey, bool.FalseString) == bool.TrueString;
        }

        set
        {
            PlayerPrefs.SetString(invertMouseYKey, value.ToString());
        }
    }

    // Mouse sensitivity.
    public static float mouseSensitivity
    {
        get
        {
            // A float, read as 3 when unset; ResetControlSettings deletes it along with both
            // invert flags.
            return PlayerPrefs.GetFloat(mouseSensitivityKey, 3f);
        }

        set
        {
            PlayerPrefs.SetFloat(mouseSensitivityKey, value);
        }
    }

    public static string screenshotSavePath
    {
        get
        {
            return PlayerPrefs.GetString(screenshotSavePathKey, "");
        }
        set
        {
            PlayerPrefs.SetString(screenshotSavePathKey, value);
        }
    }

    public static string[] recentEmotes
    {
        get
        {
            return PlayerPrefsX.GetStringArray("recentEmotes", null, 0);
        }

        set
        {
            PlayerPrefsX.SetStringArray("recentEmotes", value);
        }
    }

    public static QualitySetting mobileQualitySettings
    {
        // While unset, this follows whatever QualityManager.quality is at the time of the read;
        // after the first write it stays fixed.
        get => (QualitySetting)PlayerPrefs.GetInt(mobileQualitySettingsKey, (int)QualityManager.quality);
        set => PlayerPrefs.SetInt(mobileQualitySettingsKey, (int)value);
    }

    internal static bool allowFriendRequests
    {
        get => PlayerPrefs.GetInt("privacy_allow_friend_requests", 1) == 1;
        set => PlayerPrefs.SetInt("privacy_allow_friend_requests", value ? 1 : 0);
    }
    internal static bool allowCameraShake
    {
        get => PlayerPrefs.GetInt("camera_shake", 1) == 1;
        set => PlayerPrefs.SetInt("camera_shake", value ? 1 : 0);
    }
    internal static bool useRaceControls
    {
        get => cachedUseRaceControls;
        set
        {
            // Writes the stored value and the cache together; writing "race_controls" some other
            // way would leave the cache stale until the next Awake.
            PlayerPrefs.SetInt("race_controls", value ? 1 : 0);
            cachedUseRaceControls = value;
        }
    }
    internal static bool allowVibration
    {
        get => PlayerPrefs.GetInt("vibration", 1) == 1;
        set => PlayerPrefs.SetInt("vibration", value ? 1 : 0);
    }
    internal static bool showChat
    {
        get => PlayerPrefs.GetInt("privacy_show_chat", 1) == 1;
        set => PlayerPrefs.SetInt("privacy_show_chat", value ? 1 : 0);
    }
    internal static bool showJoystick
    {
        get => PlayerPrefs.GetInt("show_joystick", 1) == 1;
        set => PlayerPrefs.SetInt("show_joystick", value ? 1 : 0);
    }
    internal static PlayerGameStats persistentStats
    {
        get
        {
            string json = PlayerPrefs.GetString("stats", string.Empty);
            // An absent or empty entry yields a fresh PlayerGameStats instead of trying to parse
            // empty text.
            if (json == string.Empty)
            {
                return new PlayerGameStats();
            }
            // Each read builds a new instance from JSON, so changes to the returned object are
            // kept only when it is assigned back through the setter.
            return (PlayerGameStats)JsonUtility.FromJson(json, typeof(PlayerGameStats));
        }
        set => PlayerPrefs.SetString("stats", JsonUtility.ToJson(value));
    }

    // Functions
    public void ResetVideoSettings()
    {
        // Deleting the keys makes the next reads of these properties return their defaults.
        PlayerPrefs.DeleteKey(shadowsKey);
        PlayerPrefs.DeleteKey(graphicsQualityKey);
        PlayerPrefs.DeleteKey(fullscreenKey);
        PlayerPrefs.DeleteKey(resolutionKey);
        PlayerPrefs.DeleteKey(monitorKey);
    }

    public void ResetAudioSettings()
    {
        // masterVolume is not among these keys, so it keeps its stored value.
        PlayerPrefs.DeleteKey(musicVolumeKey);
        PlayerPrefs.DeleteKey(soundVolumeKey);
        PlayerPrefs.DeleteKey(muteMusicKey);
        PlayerPrefs.DeleteKey(muteSoundKey);
    }

    public void ResetControlSettings()
    {
        PlayerPrefs.DeleteKey(invertMouseXKey);
        PlayerPrefs.DeleteKey(invertMouseYKey);
        PlayerPrefs.DeleteKey(mouseSensitivityKey);
    }

    public void ResetCameraSettings()
    {
        // These constants match the literals read by camereaInvertX, camereaInvertY and the camera
        // sensitivity and inertia properties, so deleting them resets those properties.
        PlayerPrefs.DeleteKey(cameraInvertXKey);
        PlayerPrefs.DeleteKey(cameraInvertYKey);
        PlayerPrefs.DeleteKey(cameraXSensitivityKey);
        PlayerPrefs.DeleteKey(cameraYSensitivityKey);
        PlayerPrefs.DeleteKey(cameraInertiaKey);
    }

    public void ResetDevOptions()
    {
        // Only these six toggles are reset; toggleChatHUD, toggleInGameLabels, toggle3DMessages
        // and toggleNameplates keep their stored values.
        PlayerPrefs.DeleteKey(toggleControlsHUDKey);
        PlayerPrefs.DeleteKey(toggleMatchHUDKey);
        PlayerPrefs.DeleteKey(toggleNotificationsKey);
        PlayerPrefs.DeleteKey(toggleEnvLabelKey);
        PlayerPrefs.DeleteKey(toggleFirstPersonKey);
        PlayerPrefs.DeleteKey(toggleWalletHUDKey);
    }
}
