/*
 * Runs the client's startup sign-in and keeps the signed-in session as static state. Start
 * launches DoInit. DoInit waits for remote config, applies the version and maintenance gates and
 * the remote tunables, and fetches an init token with retries. It then calls Authenticate, which
 * chooses a device-hash sign-in when a stored id exists and a silent Google sign-in otherwise;
 * Game Center, Steam-ticket and email/password paths also exist. SetToken writes the bearer token
 * into both shared header dictionaries, and the sign-in coroutines wait for that token before
 * posting. Successful sign-ins hand the parsed flatbuffer reply to GetUserAndCharacterRecord,
 * while the state, permission, A/B group and streak helpers read the static user, player and
 * character records.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using AI.Core;
using DarkTonic.MasterAudio;
using Firebase.Analytics;
using Firebase.Crashlytics;
using Firebase.Database;
using Firebase.Extensions;
using Firebase.Messaging;
using FlatBuffers;
using Google;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Photon.Pun;
using Photon.Realtime;
using Daldatec;
using Sirenix.OdinInspector;
using Unity.Mathematics;
using u;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

public partial class LoginManager : SingleMonoBehaviourAuto<LoginManager>
{
    /// <summary>
    /// PlayerPrefs key that mirrors the id kept in the id file. DeletePlayerPrefsOtherThanUUID
    /// carries this key through a full preference wipe.
    /// </summary>
    public const string uuidPrefs = "uuid";
    /// <summary>
    /// File holding the device id. Its mere existence makes UUIDExists true, which sends DoInit
    /// down the hash sign-in path instead of Google, and its text is posted as the hash.
    /// </summary>
    public static string idPath => Application.persistentDataPath + "/id.txt";

    /// <summary>
    /// Stores a newly minted id in both the file and PlayerPrefs. It calls PlayerPrefs.Save
    /// explicitly, so the key is flushed even if the app stops before its normal save point.
    /// </summary>
    static void SaveUuid(string uuid)
    {
        if (!File.Exists(idPath)) File.Create(idPath).Dispose();
        File.WriteAllText(idPath, uuid);
        File.WriteAllText(idPath, uuid);
        PlayerPrefs.SetString(uuidPrefs, uuid);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Wipes every PlayerPrefs key except the id and the Game Center flag, both of which are read
    /// before DeleteAll. The id is written back only if it existed. The Game Center value is always
    /// written back, but a missing one comes back as -1, which IsAlreadyAuthenticatedWithGameCenter
    /// still reads as not authenticated.
    /// </summary>
    public static void DeletePlayerPrefsOtherThanUUID()
    {
        int           gameCenterAuthKey = PlayerPrefs.GetInt(gameCenterPrefKey, -1);
        string        uuid = PlayerPrefs.GetString(uuidPrefs, null);
        PlayerPrefs.DeleteAll();
        if (uuid != null) PlayerPrefs.SetString(uuidPrefs, uuid);
        // Runs after DeleteAll and before Save, so nothing it sets is lost in the wipe and it is
        // flushed together with the restored keys.
        AssetBundleDownloadManager.ResetIsReturningUserKey();
        PlayerPrefs.SetInt(gameCenterPrefKey, gameCenterAuthKey);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Longest session length in seconds. FireBaseSetMaxSessionDuration reports nothing while it is
    /// zero or negative.
    /// </summary>
    internal static int maxDuration;
    [UnityEngine.SerializeField] private int abTestingGroupId = -1;

    /// <summary>
    /// Inspector-only value read through ABTestingGroupVersionInEditor; -1 is its default.
    /// </summary>
    [UnityEngine.SerializeField]
    private int abTestingGroupVersionInEditor = -1;

    /// <summary>
    /// The existence of the SaveLoadManager singleton is the signal used here for "main scene
    /// loaded".
    /// </summary>
    internal bool mainSceneLoaded => UGen.IsNotNull(SingleMonoBehaviour<SaveLoadManager>.instance);
    /// <summary>
    /// Session thresholds in seconds: 480 (8 minutes) here and 1620 (27 minutes) on the next line.
    /// </summary>
    internal const int durationThreshold1 = 60 * 8;
    internal const int durationThreshold2 = 60 * 27;
    /// <summary>
    /// 960 seconds (16 minutes). A session at least this long marks the user as a long-session user
    /// and also selects bucket "2" below.
    /// </summary>
    private const float longSessionDuration = 60f * 16f;
    internal static string maxDurationPath => Application.persistentDataPath + "/duration.txt";

    /// <summary>
    /// PlayerPrefs int key for the Game Center flag; -1 (or absent) means never authenticated.
    /// </summary>
    const string gameCenterPrefKey = "GCAuthKey";
    public static bool IsAlreadyAuthenticatedWithGameCenter => PlayerPrefs.GetInt(gameCenterPrefKey, -1) != -1;

    /// <summary>
    /// Starts as TRoutine.Null and is replaced by the handle returned from each
    /// RegisterForceFactorLogin call.
    /// </summary>
    EvviNex.TRoutines.TRoutine routine = EvviNex.TRoutines.TRoutine.Null;
    public const bool forceUnlock = false;

    internal static float lastInputTime;

    /// <summary>
    /// Inspector id written to the id file by the spoof buttons. SetupRallerelSpoofId acts only
    /// when this field equals one specific literal.
    /// </summary>
    [Space(20)]
    [SerializeField]
    string _localSpoofID;

    /// <summary>
    /// When non-empty, this overrides the id file entirely: UUIDExists reports true and
    /// GetExistingUUID returns it without reading the file.
    /// </summary>
    [SerializeField] string _testSpoofID;

    /// <summary>
    /// Reports the longest session as a bucket property and as raw seconds. For example, 300 s
    /// gives "0", 600 s gives "1" (at least 480 but under 960), and 1000 s gives "2". The
    /// long-session flag is set, saved and logged only while IsLongSessionUser is false, so the
    /// event fires once per saved user meta.
    /// </summary>
    internal static void FireBaseSetMaxSessionDuration()
    {
        if (!UGen.firebaseDisabled)
        {
            if (maxDuration > 0)
            {
                FirebaseAnalytics.SetUserProperty("MaxSessionDuration",
                                                  maxDuration < durationThreshold1
                                                      ? "0"
                                                      : maxDuration < longSessionDuration
                                                          ? "1"
                                                          : "2"
                                                 );

                FirebaseAnalytics.SetUserProperty("MaxSessionDurationSec", maxDuration.ToString());
                // user.meta is checked first, because this can run before a user record has been
                // loaded.
                if (user.meta != null && maxDuration >= longSessionDuration && !user.meta.IsLongSessionUser())
                {
                    user.meta.SetLongSessionUser();
                    user.meta.Save();
                    UGen.GALogEvent("LongSession", AnalyticsEventFlags.shareWithAppFlyer);
                }
            }
        }
    }

    const bool ForceEmailLogin = false;

    public static bool linkedToNativeAccount;

    public const int beginnerPlayCount = 0;

    public static bool isNewUserPendingCommonsEnter;

    public static int wwwsInFlight;

    /// <summary>
    /// Slot numbers 1 to 4 for the custom dimensions named after each constant.
    /// </summary>
    const int googleAnalyticsCustomDimensionIsDeveloper = 1;
    const int googleAnalyticsCustomDimensionIsVr        = 2;
    const int googleAnalyticsCustomDimensionGender      = 3;
    const int googleAnalyticsCustomDimensionIsSupport   = 4;

    /// <summary>
    /// Sets the "nue" user property to D plus the day count. For example, an account created two
    /// calendar days ago gives "D2".
    /// </summary>
    internal static void FireBaseDeltaDays()
    {
        int nue = GetDays();
        string nueN = $"D{nue}";


        FirebaseAnalytics.SetUserProperty("nue", nueN);
    }

    /// <summary>
    /// Each of these reads PlayerPrefs and the clock again on every access; nothing is cached.
    /// </summary>
    internal static bool IsD0 => GetDays() == 0;
    internal static bool IsD1 => GetDays() == 1;

    internal static bool IsD7 => GetDays() == 7;
    internal static bool IsD15 => GetDays() == 15;


    /// <summary>
    /// Counts whole local calendar days since the "createdAt" pref that UpdateCreatedAt writes, and
    /// returns 0 when the pref is missing. Both ends are cut back to midnight first, so an account
    /// created at 23:50 counts as 1 day old at 00:10 the next morning.
    /// </summary>
    internal static int GetDays()
    {
        int days;
        int createdAt = PlayerPrefs.GetInt("createdAt", 0);
        if (createdAt == 0) days = 0;
        else
        {
            DateTime t0     = new SmallTime(createdAt).dateTime.ToLocalTime();
            DateTime now    = DateTime.Now;
            var      nowDay = now.Date;
            // Both operands are local midnights, so TotalSeconds is normally a whole multiple of
            // 86400 and the integer cast yields the day difference.
            days = (int) ((nowDay - t0.Date).TotalSeconds / 86400);
        }

        return days;
    }

    /// <summary>
    /// Writes the inspector id to disk only for one specific value. After an IOException it tries
    /// the write exactly once more; a second failure propagates to the caller.
    /// </summary>
    void SetupRallerelSpoofId()
    {
        if (_localSpoofID == "rallerel")
        {
            try
            {
                SetSpoofIDDirect();
            }
            catch (IOException)
            {
                SetSpoofIDDirect();
            }
        }
    }

    /// <summary>
    /// Static accessor that goes through the singleton instance, so it needs a live LoginManager.
    /// </summary>
    [UsedImplicitly]
    public static int ABTestingGroupVersionInEditor => instance.abTestingGroupVersionInEditor;

    /// <summary>
    /// Inspector button: wipes all local data, including the id file via ClearSpoofId, then creates
    /// a fresh id. A random int is turned into text, hashed with MD5, and the 32-character
    /// lowercase hex digest becomes the new id in both the field and the id file. The PlayerPrefs
    /// mirror key is not written here.
    /// </summary>
    [Sirenix.OdinInspector.Button("Generate And Set Spoof ID", ButtonSizes.Large)]
    void GenerateSpoofId()
    {
        DeleteAllLocalDataForNewAccountInEditor();

        // The int overload of Random.Range excludes its upper bound, so Int32.MaxValue itself
        // never comes up.
        string spoofId = UnityEngine.Random.Range(Int32.MinValue, Int32.MaxValue).ToString();


// use input string to calc key

        MD5 md5 = System.Security.Cryptography.MD5.Create();
        byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(spoofId);
        byte[] hash = md5.ComputeHash(inputBytes);

        // step 2, convert byte array to hex string
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < hash.Length; i++)
        {
            // "x2" gives two lowercase hex digits per byte, so the 16-byte MD5 hash becomes 32
            // characters.
            sb.Append(hash[i].ToString("x2"));
        }

        _localSpoofID = $"{sb}";

        // File.WriteAllText creates the file if it is absent, or overwrites it if it exists.
        File.WriteAllText(idPath, $"{sb}");

        AssetBundleDownloadManager.ResetIsReturningUserKey();
    }

    /// <summary>
    /// Writes the inspector id verbatim. An empty field leaves an empty id file, which
    /// SignInWithoutGoogle treats as an empty hash: it logs an error and replaces it with a new
    /// UniqueID.
    /// </summary>
    [Sirenix.OdinInspector.Button("Set Spoof ID Direct", ButtonSizes.Large)]
    void SetSpoofIDDirect()
    {
        if (!File.Exists(idPath)) File.Create(idPath).Dispose();
        File.WriteAllText(idPath, _localSpoofID);
    }

    /// <summary>
    /// Removing this key makes GetDays, and so the D0 to D15 checks, report day 0 until
    /// UpdateCreatedAt runs again.
    /// </summary>
    [HorizontalGroup("OINK")]
    [Sirenix.OdinInspector.Button("ClearCreatedAt", ButtonSizes.Large)]
    void ClearCreatedAt()
    {
        PlayerPrefs.DeleteKey("createdAt");
    }


    /// <summary>
    /// Deleting the file makes UUIDExists false unless _testSpoofID is set, so the next DoInit goes
    /// through Authenticate(false) and the Google path.
    /// </summary>
    [HorizontalGroup("OINK")]
    [Sirenix.OdinInspector.Button("Clear Spoof ID", ButtonSizes.Large)]
    void ClearSpoofId()
    {
        if (File.Exists(idPath))
        {
            File.Delete(idPath);
        }

        _localSpoofID = string.Empty;
        AssetBundleDownloadManager.SaveIsReturningUser();
    }

    static bool IsSpoofIdActive()
    {
        if (!File.Exists(idPath)) return false;

        return UGen.IsNullOrEmpty(File.ReadAllText(idPath));
    }

    /// <summary>
    /// Same wipe as DeletePlayerPrefsOtherThanUUID but without keeping the id key. The id file on
    /// disk is left alone, so the hash sign-in still finds it.
    /// </summary>
    [PropertySpace(20)]
    [HorizontalGroup("WOOF")]
    [Sirenix.OdinInspector.Button("Delete PlayerPrefs", ButtonSizes.Large)]
    void DeletePlayerPrefs()
    {
        int gameCenterAuthKey = PlayerPrefs.GetInt(gameCenterPrefKey, -1);

        PlayerPrefs.DeleteAll();

        AssetBundleDownloadManager.ResetIsReturningUserKey();
        PlayerPrefs.SetInt(gameCenterPrefKey, gameCenterAuthKey);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Marks the session as tied to a platform account. It is called after a Google silent sign-in
    /// succeeds, after Game Center returns an identifier, and after a Google link succeeds.
    /// </summary>
    static void SetLinked()
    {
        linkedToNativeAccount = true;
        AssetBundleDownloadManager.SaveIsReturningUser();
    }

    [PropertySpace(20)]
    [HorizontalGroup("WOOF")]
    [Sirenix.OdinInspector.Button("Delete Local Asset Bundles Cache", ButtonSizes.Large)]
    void DeleteLocalAssetBundlesCache()
    {
        AssetBundleCacheManager.ClearAllBundleCaches();
    }

    /// <summary>
    /// Full local reset that leaves the id file, so the next run signs in with the same device hash
    /// against empty prefs and caches. It also blanks _testSpoofID, so the override no longer masks
    /// the file.
    /// </summary>
    [PropertySpace(20)]
    [HorizontalGroup("MEOW")]
    [Sirenix.OdinInspector.Button("NUKE ALL, EXCEPT ID FILE!!!", ButtonSizes.Large), GUIColor(1f, 0.4117647f, 0.7058824f, 1f)]
    void DeleteAllLocalDatExceptIdFileForNewAccountInEditor()
    {
        ClearCreatedAt();

        DeletePlayerPrefs();
        DeleteLocalAssetBundlesCache();

        _testSpoofID = "";

        Debug.LogError("** CONGRATS!!! YOU DUKE NUKED 'EM!!! HOW DO YOU LIKE THE PUNS? **");
    }

    /// <summary>
    /// Same reset plus ClearSpoofId, which deletes the id file; the next launch therefore has no
    /// stored id and starts from the Google path.
    /// </summary>
    [PropertySpace(20)]
    [HorizontalGroup("MEOW")]
    [Sirenix.OdinInspector.Button("NUKE IT ALL!!! (Delete all relevant data for new account)", ButtonSizes.Large), GUIColor(0.9490196f,0.14117648f, 0.23529412f, 1f)]
    void DeleteAllLocalDataForNewAccountInEditor()
    {
        ClearCreatedAt();
        
        ClearSpoofId();

        DeletePlayerPrefs();
        DeleteLocalAssetBundlesCache();

        _testSpoofID = "";
        Debug.LogError("** CONGRATS!!! YOU DUKE NUKED 'EM!!! HOW DO YOU LIKE THE PUNS? **");
    }


    public static bool isNewUserSession = false;

    private static int cachedLevel = -1;

    /// <summary>
    /// A player with zero or fewer matches counts as a beginner.
    /// </summary>
    public static bool isBeginner => player.matches <= 0;

    public static bool playerIsLoaded => player != null;

    /// <summary>
    /// These window and field lookups run on every access. The field properties find children by
    /// hierarchy path, so renaming objects in the login window breaks them.
    /// </summary>
    GameObject createAccountPanel => SingleMonoBehaviour<AccountCreationController>.instance.gameObject;

    Window authPanel => SingleWindow<LoginMenuController>.instance;

    static GoogleAccountCreation googleAccountCreationPanel => SingleWindow<GoogleAccountCreation>.instance;

    [UsedImplicitly]
    TMPro.TMP_InputField emailField => pcEmailField;

    TMPro.TMP_InputField vrEmailField => authPanel.transform.Find("VR/email").GetComponent<TMPro.TMP_InputField>();

    TMPro.TMP_InputField pcEmailField => authPanel.transform.Find("PC/Content/Form/Email/InputComponents/Input")
                                                  .GetComponent<TMPro.TMP_InputField>();

    [UsedImplicitly]
    TMPro.TMP_InputField passwordField => pcPasswordField;

    TMPro.TMP_InputField vrPasswordField => authPanel.transform.Find("VR/password").GetComponent<TMPro.TMP_InputField>();

    TMPro.TMP_InputField pcPasswordField => authPanel.transform.Find("PC/Content/Form/Password/InputComponents/Input")
                                                     .GetComponent<TMPro.TMP_InputField>();


    public static string tokenPath => Application.persistentDataPath + "/token";

    public static string emailPath => Application.persistentDataPath + "/email";

    public static string xpPath => Application.persistentDataPath + "/xp";

    /// <summary>
    /// Holds three space-separated numbers, "dayOfYear matchesToday streakLength", read and
    /// rewritten by GetStreakAndMatchInfoAtEndOfMatch.
    /// </summary>
    public static string streakPath => Application.persistentDataPath + "/streak";

    /// <summary>
    /// Only the first entry of the characters list is used.
    /// </summary>
    public static void SetCharacter(Daldatec.Characters _characters) { SetCharacter(_characters.Chars(0).Value); }

    /// <summary>
    /// Wraps the record together with its numeric id, then derives the packed appearance through
    /// CharacterHasBeenSet.
    /// </summary>
    public static void SetCharacter(Daldatec.Character _character)
    {
        character = new Character(_character, (int)_character.Id);


        CharacterHasBeenSet();
    }

    /// <summary>
    /// Gives a character with no outfit, or an outfit without item ids, the default outfit, then
    /// packs it into the appearance bytes. ApplyPlayerRecord later publishes those bytes on the
    /// local Photon player, so this has to run first.
    /// </summary>
    public static void CharacterHasBeenSet()
    {
        if ((character.appearance == null) || UGen.IsNullOrEmpty(character.appearance.itemIDs))
        {
            character.appearance = new AvatarOutfitData();
            character.appearance.SetDefaults();
        }

        appearance = character.appearance.PackData();
    }

    /// <summary>
    /// Each permission is a string lookup in userPermissions. ApplyPlayerRecord refills that list
    /// only when the reply carries an "actions" list; until then every flag here is false.
    /// </summary>
    public static bool canLogIn => userPermissions.Contains("play");

    public static bool canMakeDLCPurchases => userPermissions.Contains("dlc-purchase");

    public static bool canCreateGizmos => userPermissions.Contains("create-gizmo");

    public static bool canModerateGizmos => userPermissions.Contains("moderate-gizmo");

    public static bool isBuilder => userPermissions.Contains("build-special");

    /// <summary>
    /// These return false until a user is signed in and the SaveLoadManager singleton exists,
    /// whatever states are stored.
    /// </summary>
    public static bool hasSavedGizmo => isLoggedInAndIsSceneLoaded && HasPlayerState(PlayerState.SavedGizmo);

    public static bool hasDeployedGizmo => isLoggedInAndIsSceneLoaded && HasPlayerState(PlayerState.DeployedGizmo);

    public static bool hasBrawled => isLoggedInAndIsSceneLoaded && HasPlayerState(PlayerState.CompletedABrawl);

    public static bool isAdminOrEditor => isAdmin;

    /// <summary>
    /// A ugid of 0 counts as signed out.
    /// </summary>
    public static bool isLoggedIn => user.ugid != 0;

    public static bool isLoggedInAndIsSceneLoaded => (user.ugid != 0) && (SingleMonoBehaviour<SaveLoadManager>.instance != null);

    public static bool IsLoggedInAndIsSceneLoaded()
    {
        return ((user.ugid != 0) && (SingleMonoBehaviour<SaveLoadManager>.instance != null));
    }

    public static bool isLoggedInAndActivated => user.isActivated;

    /// <summary>
    /// Device-hash sign-in. It reuses the stored id (or the test override) when one exists, and
    /// otherwise mints and saves a new UniqueID; an empty stored id is reported and replaced. It
    /// waits for the init token, then posts create=true. Failures are retried every 2 s: failCount
    /// is compared before it is incremented, so attempts 1 to 4 retry and the fifth failure shows
    /// the quit dialog, for five attempts in all.
    /// </summary>
    IEnumerator SignInWithoutGoogle(bool uuidExists)
    {
        UGen.GALogEvent("SigninWithoutGoogle");
        string location      = idPath;
        string uuid;
        if (uuidExists)
        {
            uuid = GetExistingUUID(location);
            if (UGen.IsNullOrEmpty(uuid))
            {
                RollbarNotifier.ErrorMsg("hashCacheEmpty");
                Debug.LogError("Hash empty!");
                uuid = UniqueID();
                SaveUuid(uuid);
            }
            else PlayerPrefs.SetString(uuidPrefs, uuid);
        }
        else
        {
            uuid = UniqueID();
            SaveUuid(uuid);
        }

        while (token == null) yield return null;

        // The token comes from DoInit's init reply. SetToken has already placed it in
        // flatBufferHeaders, which the request below sends.
        WWWForm form = new WWWForm();
        form.AddField("service", "google");
        form.AddField("method", "hash");
        form.AddField("create", "true");
        form.AddField("hash",   uuid);

        int failCount = 0;
        WWW www;
        while (true)
        {
            www = new WWW(Server.auth + "auth", form.data, UGen.flatBufferHeaders);
            yield return www;
            if (UGen.IsNullOrEmpty(www.error)) break;

            UGen.GALogEvent("AuthServerError");
            if (failCount++ >= 4)
            {
                RollbarNotifier.ErrorMsg("ServerAuthError " + www.error);
                SingleModalContent<DialogBox>.instance.OpenErrorNotification("Lost connection to server. Please try again.",
                () => StatisticsManager.Quit(), "Okay");
                yield break;
            }

            yield return new WaitForSeconds(2.0f);
        }

        // Only a successful reply reaches this line, because every error path above either retries
        // or breaks out of the coroutine.
        var response = Daldatec.HTTPResponse.GetRootAsHTTPResponse(new ByteBuffer(www.bytes));

        OnNativeAccountLoginSuccess(response);
    }

    /// <summary>
    /// A non-empty test override always takes precedence over the file contents.
    /// </summary>
    string GetExistingUUID(string fileName)
    {
        if (!UGen.IsNullOrEmpty(_testSpoofID)) return _testSpoofID;
        return File.ReadAllText(fileName);
    }


    /// <summary>
    /// Two-step dialog with the dismiss button hidden, so the player has to choose. "Yes"
    /// (previously linked) offers a Google retry through Authenticate(false) or quitting. "No" goes
    /// straight to a new device-hash account.
    /// </summary>
    void GoogleCheckFailed()
    {
        SingleModalContent<DialogBox>.instance.Open("Have you previously linked your account?",
        () =>
        {
            SingleModalContent<DialogBox>.instance.OpenErrorDialog("Google could not be reached, try again?",
            () => Authenticate(false), "Yes",
            () => StatisticsManager.Quit(), "Quit",
            false
            );
        }, "Yes",
        () => { StartCoroutine(SignInWithoutGoogle(false)); },
        "No"
        );

        SingleWindow<ModalWindow>.instance.HideDismissButton();
    }

    /// <summary>
    /// A stored id always wins over Google, so once an id file exists, startup never tries the
    /// Google silent sign-in.
    /// </summary>
    void Authenticate(bool uuidExists)
    {
        if (uuidExists)
            StartCoroutine(SignInWithoutGoogle(true));
        else StartCoroutine(AndroidAuthenticate());
    }

    /// <summary>
    /// Silent Google sign-in that falls back to a brand-new device-hash account. The fallback
    /// happens on an exception from SignInSilently, a 20 s wait, InvalidAccount, any status other
    /// than InternalError or NetworkError, or a second retryable failure. For example, a first
    /// NetworkError sets failCount to 1 and retries after 2 s; a second one reaches 2 and falls
    /// back.
    /// </summary>
    IEnumerator AndroidAuthenticate()
    {
        int failCount = 0;
        Google.Future<GoogleSignInUser> future;
        while (true)
        {
            try { future = GoogleSignIn.DefaultInstance.impl.SignInSilently(); }
            catch (Exception)
            {
                StartCoroutine(SignInWithoutGoogle(false));
                yield break;
            }

            // Real-time clock, so a zero timeScale cannot stretch the 20 s limit.
            float google = Time.realtimeSinceStartup;
            while (future.Pending)
            {
                if (Time.realtimeSinceStartup - google >= 20f)
                {
                    RollbarNotifier.ErrorMsg("SilentAuthHardfailed");
                    UGen.GALogEvent("SilentAuthHardfailed");
                    StartCoroutine(SignInWithoutGoogle(false));
                    yield break;
                }

                yield return null;
            }

            if (future.Status == GoogleSignInStatusCode.Success || future.Status == GoogleSignInStatusCode.SuccessCached)
                break;

            if (future.Status == GoogleSignInStatusCode.InvalidAccount
                || ++failCount >= 2
                || (future.Status != GoogleSignInStatusCode.InternalError && future.Status != GoogleSignInStatusCode.NetworkError))
            {
                StartCoroutine(SignInWithoutGoogle(false));
                yield break;
            }

            yield return new WaitForSeconds(2);
        }

        // The session is marked linked before the server exchange, so it stays marked even if the
        // request below fails.
        SetLinked();
        BellaRenAnalytics.Dispatch(BellaRenAnalytics.Trigger.AuthGoogleSuccess);
        // The Google auth code is posted as a ticket with create set to false, unlike the hash and
        // Steam paths.
        string code = future.Result.AuthCode;
        while (token == null)
        {
            yield return null;
        }

        WWWForm form = new WWWForm();
        form.AddField("ticket",  code);
        form.AddField("service", "google");
        form.AddField("method",  "ticket");
        form.AddField("create",  "false");


        WWW wwwLogin = new WWW(Server.auth + "auth", form.data, UGen.flatBufferHeaders);
        yield return wwwLogin;
        // A server error here offers only quitting; there is no retry.
        if (!UGen.IsNullOrEmpty(wwwLogin.error))
        {
            Debug.Log("Error " + wwwLogin.error);

            string ab = wwwLogin.error;
            SingleModalContent<DialogBox>.instance.OpenErrorNotification("Login Error " + ab + " ",
            () => StatisticsManager.Quit(), "Okay");


            yield break;
        }


        // Waits inside this coroutine until the user and character records have loaded.
        yield return StartCoroutine(
           GetUserAndCharacterRecord(Daldatec.HTTPResponse.GetRootAsHTTPResponse(new ByteBuffer(wwwLogin.bytes))));
    }

    /// <summary>
    /// Skill rating. A non-zero override wins, and zero kill points gives minSkill (0.125).
    /// Otherwise the rating is kills to the power 1.5 divided by (kills + deaths): for 16 kills and
    /// 16 deaths that is 16*4/32 = 2, and for 4 kills and 0 deaths it is 4*2/4 = 2.
    /// </summary>
    internal static float GetSkill()
    {
        if (skillOverride != 0) return skillOverride;
        int kp = player.meta.GetKillPoints();
        if (kp == 0) return minSkill;

        float kill  = kp;
        float death = player.meta.GetDeathPoints();
        return kill * math.sqrt(kill) / (kill + death);
    }


    internal const float minSkill = 1.0f / 8f;
    internal static float skillOverride;

    const bool isAndroid = true;

    /// <summary>
    /// Without the saved Game Center flag, the state is forced to FailedAuthentication, so the wait
    /// loop ends at once. IdentifierRetrieved leads to the server post; any other final state falls
    /// back to a new device-hash account.
    /// </summary>
    IEnumerator iOSAuthenticate()
    {
        if (!IsAlreadyAuthenticatedWithGameCenter)
            GameCenterAuth.AuthenticationData.AuthState = GameCenterSignatureData.GameCenterAuthState.FailedAuthentication;
        else GameCenterAuth.Authenticate();


        while (GameCenterAuth.AuthenticationData.AuthState == GameCenterSignatureData.GameCenterAuthState.NoData) yield return null;

        if (GameCenterAuth.AuthenticationData.AuthState == GameCenterSignatureData.GameCenterAuthState.IdentifierRetrieved)
        {
            SetLinked();
            WWWForm form      = CreateGameCenterWWWForm(false);
            WWW     wwwLogin  = new WWW(Server.auth + "auth", form.data, UGen.flatBufferHeaders);
            yield return wwwLogin;
            if (!UGen.IsNullOrEmpty(wwwLogin.error))
            {
                string aa = wwwLogin.error;
                SingleModalContent<DialogBox>.instance.OpenErrorNotification("Login Error " + aa + " ",
                () => StatisticsManager.Quit(), "Okay");


                yield break;
            }

            yield return StartCoroutine(
               GetUserAndCharacterRecord(Daldatec.HTTPResponse.GetRootAsHTTPResponse(new ByteBuffer(wwwLogin.bytes))));
        }
        else StartCoroutine(SignInWithoutGoogle(false));
    }

    UnityEngine.WWWForm CreateGameCenterWWWForm(bool isCreateAccount)
    {
        return new WWWForm();
    }

    IEnumerator GameCenterLinkCoroutine(Action onSucceeded, Action onFailed)
    {
        yield break;
    }


    /// <summary>
    /// D02 pads ugid to at least two digits: 7 becomes "HomeBase07" and 123 stays "HomeBase123".
    /// </summary>
    internal static string HomeBaseTitle() { return $"HomeBase{ugid:D02}"; }

    /// <summary>
    /// Signs out of Google, then reruns the silent Google path, ignoring any stored id.
    /// </summary>
    public void RetryAuth()
    {
        GoogleSignIn.DefaultInstance.SignOut();
        Authenticate(false);
    }

    void OnEnable()
    {
    }

    /// <summary>
    /// Pushes the same login window as TurnOnAuthPanel and differs only in the analytics it sends.
    /// The activeSelf check keeps the window from being pushed twice.
    /// </summary>
    void TurnOnCreateAccountPanel()
    {
        SingleMonoBehaviour<SplashScreen>.instance.FadeOut();
        if (!authPanel.gameObject.activeSelf) WindowManager.WindowPush(authPanel);


        BellaRenAnalytics.Dispatch(BellaRenAnalytics.Trigger.ShowRegistrationForm);
        UGen.GALogCohortEventWithCondition("D0ShowRegistrationForm", LoginManager.IsD0);
    }

    void TurnOnAuthPanel()
    {
        SingleMonoBehaviour<SplashScreen>.instance.FadeOut();
        if (!authPanel.gameObject.activeSelf) WindowManager.WindowPush(authPanel);
    }

    /// <summary>
    /// Pops only while the window is shown, which keeps the push and pop calls balanced.
    /// </summary>
    void TurnOffAuthPanel()
    {
        if (authPanel.gameObject.activeSelf) WindowManager.WindowPop(authPanel);
    }


    void AuthFailed()
    {
        const string authFailed =
            "We are having trouble authenticating with Google. Please exit and restart the app.";
        SingleModalContent<DialogBox>.instance.OpenErrorNotification(authFailed,
        () => StatisticsManager.Quit(), "Quit");
    }


    /// <summary>
    /// Shared success hook for the hash sign-in: records the login and starts loading the user and
    /// character records without waiting for them.
    /// </summary>
    void OnNativeAccountLoginSuccess(Daldatec.HTTPResponse loginResponse)
    {
        BellaRenAnalytics.Dispatch(BellaRenAnalytics.Trigger.LoginSuccess);
        StartCoroutine(GetUserAndCharacterRecord(loginResponse));
    }

    /// <summary>
    /// Logs the code and message to the console and to Crashlytics, then leaves quitting as the
    /// only option.
    /// </summary>
    void OnNativeAccountLoginFail(int code, string error)
    {
        Debug.LogError($"Login Failed: {code} {error}");
        UGen.LogCrashlytics($"Login Failed: {code} {error}");
        BellaRenAnalytics.Dispatch(BellaRenAnalytics.Trigger.AuthNoBellaRenAccount);
        SingleModalContent<DialogBox>.instance.OpenErrorNotification("Lost connection to server. Please try again.",
        () => StatisticsManager.Quit(), "Okay");
    }


    /// <summary>
    /// Records a state in three places: player.states, player.meta.states and a PlayerPrefs flag.
    /// It then pushes the meta to the server. The Contains checks skip duplicates, and nothing is
    /// recorded if the player or its state list has not loaded.
    /// </summary>
    public static void AddPlayerState(PlayerState state)
    {
        if (player == null || player.states == null)
        {
            Debug.LogError("player or player states not initialized yet; can't add player state!");
            return;
        }

        if (!player.states.Contains((int)state)) UGen.Add(ref player.states, (int)state);

        if (player.meta == null) player.meta = new ServerPlayer.Meta();
        if (!player.meta.states.Contains((int)state)) UGen.Add(ref player.meta.states, (int)state);

        // The key uses the enum's text, such as "playerStateKeySavedGizmo"; the int overload below
        // builds it from the number, such as "playerStateKey3".
        PlayerPrefs.SetInt("playerStateKey" + state, 1);

        Server.UpdateMeta(player, ugid);
    }

    public static void AddPlayerState(int state)
    {
        if (player == null || player.states == null)
        {
            Debug.LogError("player or player states not initialized yet; can't add player state!");
            return;
        }

        if (!player.states.Contains(state)) UGen.Add(ref player.states, state);

        if (player.meta == null) player.meta = new ServerPlayer.Meta();

        if (!player.meta.states.Contains(state)) UGen.Add(ref player.meta.states, state);

        PlayerPrefs.SetInt("playerStateKey" + state, 1);

        Server.UpdateMeta(player, ugid);
    }

    /// <summary>
    /// Falls back to the PlayerPrefs flag, so a state recorded on this device counts even when the
    /// loaded player lacks it. Before the player loads, it returns false even if the flag is set.
    /// </summary>
    public static bool HasPlayerState(PlayerState state)
    {
        if (player == null || player.states == null) return false;

        if (player.states.Contains((int)state)) return true;

        return PlayerPrefs.GetInt("playerStateKey" + state, 0) > 0;
    }

    /// <summary>
    /// Checks only the loaded player's list and never the PlayerPrefs flag.
    /// </summary>
    public static bool HasPlayerState(int state) { return player.states.Contains(state); }

    /// <summary>
    /// Besides the window push, sends the registration-form event and a D0 event whose condition is
    /// IsD0.
    /// </summary>
    public void TurnOnMobileCreationPanel()
    {
        SingleMonoBehaviour<SplashScreen>.instance.FadeOut();
        BellaRenAnalytics.Dispatch(BellaRenAnalytics.Trigger.ShowRegistrationForm);
        UGen.GALogEventWithCondition("D0ShowRegistrationForm", LoginManager.IsD0);
        if (!googleAccountCreationPanel.gameObject.activeSelf) WindowManager.WindowPush(googleAccountCreationPanel);
    }

    /// <summary>
    /// Updates the daily match count and the streak from the file. For example, with "100 2 5" on
    /// disk: on day 100 the result is 3 and 5; on day 101 it is 1 and 6; on day 103 it is 1 and 1.
    /// With no file the result is 1 and 1. AddDays(-1) makes January 1 see December 31 as
    /// yesterday. A parse or IO error is only logged, and any values already parsed stay in the
    /// outputs.
    /// </summary>
    public static void GetStreakAndMatchInfoAtEndOfMatch(out int matchesToday, out int streakLength)
    {
        int daldatecStartDay = DateTime.Now.DayOfYear;
        int yesterday     = DateTime.Now.AddDays(-1).DayOfYear;
        matchesToday = 0;
        streakLength = 1;
        try
        {
            if (File.Exists(streakPath))
            {
                string[] datum      = File.ReadAllText(streakPath).Split(' ');
                int      lastDayRan = int.Parse(datum[0]);
                matchesToday = int.Parse(datum[1]);
                streakLength = int.Parse(datum[2]);

                // bonus reset if you didn't run daldatec yesterday
                if (lastDayRan != daldatecStartDay)
                {
                    matchesToday = 0; // reset daily bonus walk

                    // continue or reset streak
                    if (lastDayRan == yesterday) streakLength += 1;
                    else streakLength = 1; // reset streak!
                }
            }


            matchesToday += 1; // already ran one match!
            File.WriteAllText(streakPath, $"{daldatecStartDay} {matchesToday} {streakLength}");
        }
        catch
        {
            Debug.LogError("IO error");
        }
    }

    /// <summary>
    /// Moves focus to the password field when email has it, and otherwise to email.
    /// </summary>
    void SelectNextField()
    {
        if (emailField.isFocused)
        {
            passwordField.Select();
        }
        else
        {
            emailField.Select();
        }
    }


    void Start() { StartCoroutine(DoInit()); }

    /// <summary>
    /// Picks the remote-config key for the version check from the application identifier.
    /// </summary>
    static string remoteConfigVersion =>
        Application.identifier.Contains("com.bellaren.playquirkNA") ? "currentVersionNA" : "currentVersionPH";

    /// <summary>
    /// Acts as a gate. When the remote version is newer, it shows an update dialog and calls
    /// DoUpdate after 20 one-second waits. When serverMaintenance is above 0, it shows the message
    /// and quits after 16 s. Both loops never end, so DoInit never gets past this call in those
    /// cases; otherwise the tunables below are applied.
    /// </summary>
    internal static IEnumerator CheckClientVersionAndServerMaintenanceAndUpdateRemoteConfigVars()
    {
        if (new DaldatecVersion(u.BellaRenFirebase.ConfigGetString(remoteConfigVersion, "0")).AmINewer(
               CurrentVersion.version))
        {
            UGen.GALogEvent("VersionUpdate");
            SingleMonoBehaviour<SplashScreen>.instance.FadeOut();
            SingleModalContent<DialogBox>.instance.OpenErrorNotification(
               "There is a new version of Daldatec, please update", () => DoUpdate(), "Update");
            SingleWindow<ModalWindow>.instance.HideDismissButton();
            for (int x = 0; ; x++)
            {
                if (x == 20) DoUpdate();
                yield return UGen.waitFor1Second;
            }
        }

        DialogBox.serverMaintMsg = u.BellaRenFirebase.ConfigGetString("maintMsg", "");
        // Maintenance end is today's midnight plus maintTime hours, so 14 gives 14:00 today. The
        // default of -1 gives 23:00 the previous day.
        DialogBox.maintEndTime   = DateTime.Today + TimeSpan.FromHours(u.BellaRenFirebase.ConfigGetInt("maintTime", -1));


        if (u.BellaRenFirebase.ConfigGetInt("serverMaintenance", -1) > 0)
        {
            // The config text stores line breaks as a backslash followed by n. {0} and {1} become
            // the end time and the end of the time range.
            string adjustedMsgText = DialogBox.serverMaintMsg
                                              .Replace("\\n", "\n")
                                              .Replace("{0}", DialogBox.maintEndTime.ToShortTimeString())
                                              .Replace("{1}", DialogBox.maintEndTimeRange.ToShortTimeString());
            SingleModalContent<DialogBox>.instance.OpenNotification(adjustedMsgText,
            () => StatisticsManager.Quit(), "Quit");
            for (int x = 0; ; x++)
            {
                if (x == 16) StatisticsManager.Quit();
                yield return UGen.waitFor1Second;
            }
        }

        // The second argument of each ConfigGet call is the default value passed in.
        Config.levelCap                = u.BellaRenFirebase.ConfigGetInt("levelCap", 20);
        Config.useLocalProfanityFilter = u.BellaRenFirebase.ConfigGetInt("useLocalProfanityFilter", -1);
        Config.starterGizmoBlocks = u.BellaRenFirebase.ConfigGetString("starterGizmoBlocks",
        @"{""b110006v2"": 1, ""b110008v2"": 4, ""b110010v2"": 1, ""b110012"": 1}");


        // The int-to-byte cast keeps only the low 8 bits, so 300 would become 44.
        NetworkManager.battleTierCount =
            (byte)u.BellaRenFirebase.ConfigGetInt("matchTierCount", 0);
        NetworkManager.maxPlayersInLobby =
            u.BellaRenFirebase.ConfigGetInt("commonsMaxPlayers", 8);
        NetworkManager.maxPlayersInPvPLobby =
            u.BellaRenFirebase.ConfigGetInt("commonsPvPMaxPlayers", 8);
        AIManager.maxAis         = u.BellaRenFirebase.ConfigGetInt("maxWanderingAis", 2);
        AiWander.gizmoSpawnProbability =
            u.BellaRenFirebase.ConfigGetFloat("AiGizmoSpawnProbability", 0.5f);
        PregameMultiplayer.minPlayersToMatchMake =
            u.BellaRenFirebase.ConfigGetInt("mmMinPlayers", 4);
        PregameMultiplayer.minPlayersToMatchMakeRace =
            u.BellaRenFirebase.ConfigGetInt("mmMinPlayersRace", 4);
        PregameMultiplayer.minTimeToReady =
            u.BellaRenFirebase.ConfigGetInt("mmMinTimeToReady", 10);
        NetworkManager.maxTimeToMatchMake =
            u.BellaRenFirebase.ConfigGetInt("mmMaxTime", 30);
        NetworkManager.maxTimeToMatchMakeRace =
            u.BellaRenFirebase.ConfigGetInt("mmMaxTimeRace", 60);
        NetworkManager.joinInProgressCutoffRatio = u.BellaRenFirebase.ConfigGetFloat("mmJoinInProgressCutoff",
           0.75f);
    }

    /// <summary>
    /// Asks Android's GoogleApiAvailability through JNI; a result of 0 means success. It only works
    /// on Android, where these Java classes exist.
    /// </summary>
    public bool IsPlayServicesAvailable()
    {
        AndroidJavaClass  googleApiAvailability      = new AndroidJavaClass("com.google.android.gms.common.GoogleApiAvailability");
        AndroidJavaObject googleApiAvailabilityObject =
            googleApiAvailability.CallStatic<AndroidJavaObject>("getInstance");

        AndroidJavaClass  unityPlayer           = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivityObject = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

        int result = googleApiAvailabilityObject.Call<int>("isGooglePlayServicesAvailable", currentActivityObject);

        return result == 0;
    }

    /// <summary>
    /// Chooses a store page from the application identifier, then quits. The longer identifier
    /// check has to stay ahead of the shorter one, because any identifier containing the longer
    /// string also contains the shorter one.
    /// </summary>
    static void DoUpdate()
    {
        if (Application.identifier.Contains("ios"))
        {
            Application.OpenURL("itms://itunes.apple.com/us/app/apple-store/id1449649186?mt=8");
        }
        else if (Application.identifier.Contains("com.bellaren.playquirkNA"))
        {
            Application.OpenURL("https://play.google.com/store/apps/details?id=com.bellaren.playquirkNA");
        }
        else if (Application.identifier.Contains("com.bellaren.playquirk"))
        {
            Application.OpenURL("https://play.google.com/store/apps/details?id=com.bellaren.playquirk");
        }
        else
        {
            Application.OpenURL("https://store.steampowered.com/app/577210/DALDATEC/");
        }


        StatisticsManager.Quit();
    }

    /// <summary>
    /// Waits for remote config, runs the gates, then fetches the init reply. failCount is compared
    /// before it is incremented, so failures 1 to 5 retry after 2 s and the sixth shows the dialog.
    /// UUIDExists is sampled only on the first attempt.
    /// </summary>
    IEnumerator DoInit()
    {
        int  failCount  = 0;
        bool uuidExists = false;
        WWW www;
        // The version and maintenance gates and the remote tunables come first; a gate never continues.
        while (!u.BellaRenFirebase.remoteConfigInitialized) yield return null;
        yield return CheckClientVersionAndServerMaintenanceAndUpdateRemoteConfigVars();
        while (true)
        {
            Debug.Log("Major version: " + CurrentVersion.version);
            www = new WWW($"{Server.auth}init?signature=DALDATEC@v{CurrentVersion.version}", null, UGen.flatBufferHeaders);
            if (failCount == 0) uuidExists = UUIDExists();
            yield return www;
            if (UGen.IsNullOrEmpty(www.error)) break;

            Debug.LogError("Init Error");
            UGen.LogWww(www);
            if (failCount++ >= 5)
            {
                SingleModalContent<DialogBox>.instance.OpenErrorNotification(
                   "We had trouble connecting you. Please check your internet connection and try again in a few minutes.",
                () => StatisticsManager.Quit(), "Okay");
                RollbarNotifier.InfoMsg("Init " + www.error);
                yield break;
            }

            yield return new WaitForSeconds(2.0f);
        }

        var response = Daldatec.HTTPResponse.GetRootAsHTTPResponse(new ByteBuffer(www.bytes));


        var dataLength = response.BodyLength;
        // Each String entry in the body is taken as the token, so the last one wins. If there is
        // none, the token stays null and the sign-in coroutines keep waiting for it. tokenRaw is
        // not set here.
        for (int i = 0; i < dataLength; i++)
        {
            var data   = response.Body(i).GetValueOrDefault();
            var type   = data.BodyType;
            switch (type)
            {
                case Daldatec.Model.String:
                    SetToken(data.Body<Daldatec.String>().GetValueOrDefault().Value, false);
                    break;
            }
        }

        BellaRenAnalytics.Dispatch(BellaRenAnalytics.Trigger.AuthStart);
        Authenticate(uuidExists);
    }

    /// <summary>
    /// True when the test override is set or the id file exists, even if the file is empty.
    /// </summary>
    bool UUIDExists()
    {
        return !UGen.IsNullOrEmpty(_testSpoofID) || File.Exists(idPath);
    }

    /// <summary>
    /// Steam-ticket sign-in with create=true. Unlike the other paths, a failure opens the
    /// registration window instead of offering to quit.
    /// </summary>
    public IEnumerator GetAuthTokenAndUserDataFromSteamTicket(string steamTicketAsHex)
    {
        WWWForm form = new WWWForm();
        form.AddField("service", "steam");
        form.AddField("method",  "ticket");
        form.AddField("create",  "true");
        form.AddField("ticket",  steamTicketAsHex);
        
        WWW wwwLogin = new WWW(Server.auth + "auth", form.data, UGen.flatBufferHeaders);
        yield return wwwLogin;
        if (!UGen.IsNullOrEmpty(wwwLogin.error))
        {
            UGen.LogWww(wwwLogin);
            Debug.Log("Error " + wwwLogin.error);
            SingleMonoBehaviour<SplashScreen>.instance.FadeOut();
            TurnOnCreateAccountPanel();
            yield break;
        }

        BellaRenAnalytics.Dispatch(BellaRenAnalytics.Trigger.LoginSuccess, "method", "steam");
        yield return StartCoroutine(
            GetUserAndCharacterRecord(Daldatec.HTTPResponse.GetRootAsHTTPResponse(new ByteBuffer(wwwLogin.bytes))));
    }

    /// <summary>
    /// The email is trimmed but the password is sent exactly as typed.
    /// </summary>
    public void OnSubmit()
    {
        var email    = emailField;
        var password = passwordField;
        StartCoroutine(GetAuthTokenAndUserData(email.text.Trim(), password.text));
    }

    /// <summary>
    /// Email and password login against the versioned login endpoint. It sends garmerioHeaders, and
    /// it stores the email in emailPath only after the server accepts the login.
    /// </summary>
    public IEnumerator GetAuthTokenAndUserData(string email, string password)
    {
        string path = Server.auth + "login?signature=DALDATEC@v" + CurrentVersion.version;


        bool steam = Config.steamLogin;

        WWWForm form = new WWWForm();
        form.AddField("email", email);
        form.AddField("pass",  password);
        WWW wwwLogin = new WWW(path, form.data, UGen.garmerioHeaders);
        yield return wwwLogin;
        if (!UGen.IsNullOrEmpty(wwwLogin.error))
        {
            Debug.Log("Error " + wwwLogin.error);

            string ab = wwwLogin.error;

            SingleModalContent<DialogBox>.instance.OpenErrorNotification("Login Error " + ab + " ",
            () => StatisticsManager.Quit(), "Okay");

            yield break;
        }

        File.WriteAllText(emailPath, email);

        yield return StartCoroutine(
           GetUserAndCharacterRecord(Daldatec.HTTPResponse.GetRootAsHTTPResponse(new ByteBuffer(wwwLogin.bytes))));
    }

    /// <summary>
    /// Posts the user meta as JSON and pushes the player meta, each only when dirty. Dirty is
    /// cleared before sending, so changes made afterwards mark it again for the next flush. Pushing
    /// the player meta also refreshes the "skill" property with two decimals.
    /// </summary>
    public static void FlushUserMeta()
    {
        if ((user.meta != null) && user.meta.dirty)
        {
            user.meta.dirty = false;
            WWWForm form = new WWWForm();
            string  json = JsonConvert.SerializeObject(user.meta);
            form.AddField("meta", json);
            Server.Post("user", form, null, null, ServerFlags.auth);
        }

        if ((player != null) && player.meta.dirty)
        {
            player.meta.dirty = false;
            Server.UpdateMeta(player, ugid);
            if (!UGen.firebaseDisabled) FirebaseAnalytics.SetUserProperty("skill", GetSkill().ToString("N2"));
        }
    }

    /// <summary>
    /// Employee, Developer and Admin all need isAdmin; every other role returns true.
    /// </summary>
    public bool HasRole(UserRole role)
    {
        
        switch (role)
        {
            case UserRole.Employee:
            case UserRole.Developer:
            case UserRole.Admin:
                if (isAdmin) return true;

                return false;
            default:
                return true;
        }
    }

    /// <summary>
    /// Applies the player part of the login reply. With no player, it installs a placeholder
    /// record. Otherwise it publishes appearance, ugid and portrait on Photon and replaces an empty
    /// name with "Pending". It then replaces permissions, caches token records and starts the
    /// calendar, each only when the reply has that section. It reads character and appearance, so
    /// SetCharacter must already have run.
    /// </summary>
    void ApplyPlayerRecord(HTTPResponse http)
    {
        Server.RefreshPlayer(http);


        if (player == null)
        {
            // The placeholder keeps the signed-in ugid, so checks on player.ugid still match the
            // user.
            player      = new ServerPlayer();
            player.ugid = user.ugid;
            player.name = "Legacy Server";
            PhotonNetwork.NickName = "Player Missing";
        }
        else
        {
            if (!UGen.firebaseDisabled)
                FirebaseAnalytics.SetUserProperty("matches", player.matches.ToString());


            PhotonProps.SetAppearance(PhotonNetwork.LocalPlayer, appearance);
            PhotonNetwork.LocalPlayer.SetUGID(player.ugid);
            PhotonProps.SetPortraitUrl(PhotonNetwork.LocalPlayer, character.avatar_url);


            if (UGen.IsNullOrEmpty(player.name))
            {
                UGen.GALogEvent("InvalidPlayerName");
                player.name = "Pending";
            }

            PhotonNetwork.NickName = player.name;
            if (!UGen.firebaseDisabled)
            {
                FirebaseAnalytics.SetUserProperty("TKL1", player.Country);
                FirebaseAnalytics.SetUserProperty("dname", player.name);

                Crashlytics.SetCustomKey("region", player.Region);
                Crashlytics.SetCustomKey("country", player.Country);
            }
        }


        Daldatec.Strings? actions = http.GetN<Daldatec.Strings>("actions");
        if (actions is { } actionsS)
        {
            // Cleared only when an actions list is present, so a reply without one keeps the
            // earlier permissions.
            userPermissions.Clear();
            for (int i = 0; i < actionsS.RecordsLength; i++) userPermissions.Add(actionsS.Records(i));
        }


        Daldatec.PlayerTokens? tokenData = http.GetN<Daldatec.PlayerTokens>();
        if (tokenData is { } tokens)

        {
            TokenRecord[] tra = new TokenRecord[tokens.RecordsLength];
            for (int i = 0; i < tra.Length; i++) tra[i] = new TokenRecord(tokens.Records(i).GetValueOrDefault());

            TokenRecord.SetStartupCache(tra);
        }


        Daldatec.DailyTracks? weekData = http.GetN<Daldatec.DailyTracks>();
        if (weekData is { } data)
        {
            StartCoroutine(ProcessStreakAndCalender(data));
        }
    }

    /// <summary>
    /// JSON-shaped init reply. DoInit parses the flatbuffer reply rather than this struct.
    /// </summary>
    [System.Serializable]
    public struct InitData
    {
        public int     status;
        public Data    data;
        [System.Serializable]
        public struct Data
        {
            public ClientResponse.Client[] clients;
            public string                  token;
        }
    }

    [System.Serializable]
    [ResponseAuth]
    public class UserData
    {
        public string        token;
        public UserRecord    user;
        public SettingsRecord settings;
    }

    [System.Serializable]
    public struct AuthTokenReponse
    {
        public int       status;
        public ErrorMap  errors;
        public UserData  data;
    }

    public static int ugid => user.ugid;

    public static void SaveUserMetaData()
    {
        if (user.meta != null)
        {
            user.meta.Save();
        }
    }

    public void UpdateUserMeta()
    {
        user.meta.dirty = true;
    }

    /// <summary>
    /// Returns -1 until a user meta exists.
    /// </summary>
    public static int ABTestingGroupId
    {
        get
        {
            if (user.meta == null) return -1;

            return user.meta.ABTestingGroupId;
        }
    }

    static int ABTestingGroupVersion => user.meta == null ? -1 : user.meta.ABTestingGroupVersion;

    public static ABTestingGroup ABTestingGroup => GetABTestingGroupId();

    /// <summary>
    /// Any id that is not a defined enum value, including -1 when there is no meta, maps to
    /// OldUsers.
    /// </summary>
    static ABTestingGroup GetABTestingGroupId()
    {
        return !Enum.IsDefined(typeof(ABTestingGroup), ABTestingGroupId)
                   ? ABTestingGroup.OldUsers
                   : (ABTestingGroup)ABTestingGroupId;
    }


    /// <summary>
    /// The one flag behind most staff checks below, the admin push topic and the camera mask in
    /// DoSessionStartup.
    /// </summary>
    public static bool isAdmin;

    const string adminTopic = "/topics/admin";
    /// <summary>
    /// DoSessionStartup replaces 0 with long.MaxValue.
    /// </summary>
    static ulong   joinLobbyRequested;


    string steamTicket;

    /// <summary>
    /// Set by SetToken; a null value blocks the sign-in coroutines.
    /// </summary>
    public static string     token;
    public static byte[]     tokenRaw;
    [NonSerialized] public static UserRecord        user;
    [NonSerialized] public static SettingsRecord    settingsRecord;
    public static                 Character          character;
    public static                 ServerPlayer       player;
    /// <summary>
    /// One shared list that is cleared and refilled in place, so references to it stay valid.
    /// </summary>
    public static                 List<string>       userPermissions = new List<string>();
    public static readonly        int                levelCount      = 10;
    public static                 byte[]             appearance;
    public static                 bool               gameHasFocus    = true;

    /// <summary>
    /// Converts the account creation time to seconds, stores it for GetDays, and refreshes "nue".
    /// PlayerPrefs.Save is not called here.
    /// </summary>
    static void UpdateCreatedAt(UserRecord _user)
    {
        int createdAt = new SmallTime(_user.createdAt).seconds;
        PlayerPrefs.SetInt("createdAt", createdAt);
        FireBaseDeltaDays();
    }

    /// <summary>
    /// After 3 s, adds one to the DaysLoggedIn metric. Each call passes the previous handle back
    /// into Restart.
    /// </summary>
    internal void RegisterForceFactorLogin()
    {
        routine = EvviNex.TRoutines.TRoutineEx.Restart(routine, WaitForContextConnection(), false);
    }

    IEnumerator WaitForContextConnection()
    {
        yield return new WaitForSeconds(3f);
        ProgressionDataManager.SyncAggregateMetricWithServer(ProgressionMetric.DaysLoggedIn, 1, null);
        yield return null;
    }

    /// <summary>
    /// Polls once a second until the marketplace has its sku records, then fills the login calendar
    /// from the first daily track. It does nothing if no calendar window exists.
    /// </summary>
    public static IEnumerator ProcessStreakAndCalender(Daldatec.DailyTracks data)
    {
        while (SingleMonoBehaviour<MarketplaceController>.instance.skuRecords == null) yield return UGen.waitFor1Second;

        if (SingleWindow<LoginCalendar>.instance)
            SingleWindow<LoginCalendar>.instance.Populate(new LoginCalendarResponse(data.Records(0).Value));
    }

    /// <summary>
    /// Disabling the component stops its Unity update callbacks but not coroutines already running.
    /// Admins join the push topic and the result is discarded; ads initialise after 16 s.
    /// </summary>
    void AuthFinished()
    {
        enabled = false;
        if (SingleWindow<LoginMenuController>.instance && authPanel.gameObject.activeSelf) TurnOffAuthPanel();

        if (!Config.serverOffline && isLoggedIn)
        {
            if (!UGen.firebaseDisabled && isAdmin)
                FirebaseMessaging.SubscribeAsync(adminTopic).ContinueWith(task => { });

            UGen.GALogScreen("Launch", UGen.ScreenOperation.transition);
        }

        DoSessionStartup();
        if (SingleMonoBehaviour<AdManager>.instance)
            EvviNex.TRoutines.TRoutine.WaitSecondsThenExecute(16f, SingleMonoBehaviour<AdManager>.instance.Init);
    }

    /// <summary>
    /// Routes the session by NetworkManager's start mode, logging screens and opening the right
    /// window or level. Modes that fail to load a level call ExitToLastMode and return before the
    /// admin camera mask.
    /// </summary>
    public void DoSessionStartup()
    {
        // Zero is replaced by long.MaxValue; any other value is kept.
        if (joinLobbyRequested == 0) joinLobbyRequested = (ulong)long.MaxValue;

        bool failed = false;

        if (NetworkManager.isPreLobby)
        {
            StartCoroutine(PlayMusicDeferred(MusicManager.Song.lobby));
            UGen.GaLogScreenCommons();
        }
        else if (NetworkManager.isMatch)
        {
            if (ScoreManager.isRace || NetworkManager.isRace)
                UGen.GALogScreen("Race", UGen.ScreenOperation.transition);
            else if (NetworkManager.isPlayground)
                UGen.GALogScreen("Playground", UGen.ScreenOperation.transition);
            else if (ScoreManager.isDeathMatchAny || NetworkManager.isTimeTrial || NetworkManager.isTimeTrialAi)
            {
                if (NetworkManager.soloPlay) UGen.GALogScreen("BattleAI", UGen.ScreenOperation.transition);
                else                         UGen.GALogScreen("Battle",   UGen.ScreenOperation.transition);
            }
            else if (!ScoreManager.isKeepAway && !ScoreManager.isInfection && !ScoreManager.isRampage)
                UGen.GALogScreen("Play", UGen.ScreenOperation.transition);
        }
        else if (NetworkManager.isAvatarCustomization)
        {
            UGen.GALogScreen("Avatar", UGen.ScreenOperation.transition);
            UGen.GALogEvent("AvatarEnter");
            SingleWindow<AvatarCustomizationController>.instance.Push(false);
            MasterAudio.PlaySoundAndForget("EnterAvatarShop");
        }
        else if (NetworkManager.isOvermap) PersistantSingletonMonobehaviour<OvermapManager>.instance?.ShowOnStartup();
        else if (NetworkManager.isAdminIndex) SingleWindow<AdminIndexController>.instance.Push(false);
        else if (NetworkManager.isJoinLevel)
        {
        }
        else if (NetworkManager.isMenuToLevel)
        {
            // The ref is cleared from NetworkManager before SelectLevel, and the local variable
            // keeps it for the call.
            var level = NetworkManager.MenuToLevelRef;
            if (UGen.IsNull(level)) failed = true;
            else
            {
                UGen.GALogCohortEventWithCondition("MapBuild", NetworkManager.menuToLevelIsConstruction && !level.isPersonalDaldatec);

                NetworkManager.ClearMenuToLevelRef();
                failed = !SaveLoadManager.instance.SelectLevel(level, true, NetworkManager.menuToLevelIsConstruction);
            }
        }
        else if (NetworkManager.isRaceChallenge || NetworkManager.isAiTest)
        {
            var level = NetworkManager.MenuToLevelRef;
            failed = UGen.IsNull(level) ||
                     !SaveLoadManager.instance.SelectLevel(level, true, NetworkManager.menuToLevelIsConstruction);
        }
        else if (NetworkManager.isMenuToGizmo)
        {
            UGen.GALogScreen("Gizmo", UGen.ScreenOperation.transition);
            NetworkManager.menuToLevelIsConstruction = true;
            var levelID = NetworkManager.MenuToGizmoRef;
            failed = UGen.IsNull(levelID) || !SaveLoadManager.instance.SelectGizmo(new LevelRef(levelID, null, true, true));
        }
        else if (!NetworkManager.isPersonalDaldatec)
        {
            if (GameStateManager.IsBuildOutpost)
                BellaRenAnalytics.SendCohortEvent("BlockParty");
            else
            {
                Debug.LogError($"Unknown start mode {NetworkManager.startMode}");
            }
        }

        // Reset on every path, so the construction flag only reaches the start that consumed it.
        NetworkManager.menuToLevelIsConstruction = false;
        if (failed)
        {
            NetworkManager.instance.ExitToLastMode();
            return;
        }

        if (isAdmin)
            SingleMonoBehaviour<CameraManager>.instance?.SetMask(22, SettingsManager.toggleNameplates);
    }

    /// <summary>
    /// The do-while yields at least one frame before checking, then waits for the music singleton
    /// to exist.
    /// </summary>
    IEnumerator PlayMusicDeferred(MusicManager.Song music)
    {
        do { yield return null; } while (SingleMonoBehaviour<MusicManager>.instance == null);

        SingleMonoBehaviour<MusicManager>.instance.Play(music);
    }

    public static bool IsPlayerQA()
    {
        return false;
    }

    public static bool IsPlayerAdmin()
    {
        return isAdmin;
    }

    public static bool IsPlayerBuilder()
    {
        return isBuilder;
    }

    public static bool IsPlayerAdminOrExployee()
    {
        return isAdmin;
    }

    public static bool IsPlayerModeratorOrHigher()
    {
        return isAdmin;
    }

    public static bool IsPlayerBuilderOrHigher()
    {
        return isAdmin || isBuilder;
    }

    public static bool IsPlayerAdminOrBuilding()
    {
        return isAdmin;
    }

    /// <summary>
    /// Admin (111) is checked before builder (91); everyone else gets 25.
    /// </summary>
    public static int GetPlayerAccessLevel()
    {
        if (IsPlayerAdmin())
            return AdminAccessLevel;

        if (IsPlayerBuilder())
            return BuilderAccessLevel;

        return PublicAccessLevel;
    }

    public static int AdminAccessLevel   = 111;
    public static int BuilderAccessLevel = 91;
    public static int PublicAccessLevel  = 25;


    /// <summary>
    /// Losing focus unlocks the mouse; the flag records the current focus state.
    /// </summary>
    void OnApplicationFocus(bool hasFocus)
    {
        gameHasFocus = hasFocus;
        if (!hasFocus) CameraManager.LockMouse(false);
    }

    /// <summary>
    /// Builds "epochSeconds:x1:x2", where each x is a non-negative random int from the
    /// cryptographic generator.
    /// </summary>
    internal static string UniqueID()
    {
        DateTime epochStart   = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        int      currentEpoch = (int)(DateTime.UtcNow - epochStart).TotalSeconds;
        int      x1           = SecureRandomInt();
        int      x2           = SecureRandomInt();
        return $"{currentEpoch}:{x1}:{x2}";
    }

    static int SecureRandomInt()
    {
        byte[] bytes = new byte[4];
        using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) rng.GetBytes(bytes);
        // Masking off the top bit keeps the result non-negative: bytes giving 0xFFFFFFFF become
        // 2147483647.
        return (int)(BitConverter.ToUInt32(bytes, 0) & int.MaxValue);
    }

    /// <summary>
    /// Account linking always goes through Google here.
    /// </summary>
    public IEnumerator NativeAccountLinkCoroutine(Action OnSuccess, Action OnFail = null)
    {
        yield return GoogleLinkCoroutine(OnSuccess, OnFail);
    }


    /// <summary>
    /// isQuitting makes repeat calls return at once, so the dialog button and the 12 s timer end up
    /// quitting only once. Application.Quit runs after Kill returns or throws.
    /// </summary>
    static void DoHardQuit()
    {
        if (StatisticsManager.isQuitting) return;
        StatisticsManager.isQuitting      = true;
        StatisticsManager.allowQuitting   = true;
        try { Process.GetCurrentProcess().Kill(); }
        catch (Exception) { }

        Application.Quit();
    }

    /// <summary>
    /// Interactive Google sign-in with up to three tries, a Disconnect and a 1 s wait between
    /// tries, then a link request with the auth code. If the server returns a different ugid, the
    /// Google account already has one. The id, id pref and createdAt are then removed and the app
    /// quits, so the next launch has no stored id and reaches that account through Google.
    /// </summary>
    IEnumerator GoogleLinkCoroutine(Action OnSuccess, Action OnFail = null)
    {
        int  tryCount = 0;
        Google.Future<GoogleSignInUser> future;
        while (true)
        {
            future = GoogleSignIn.DefaultInstance.impl.SignIn();

            while (future.Pending) { yield return null; }


            if (future.Status == GoogleSignInStatusCode.Success ||
                future.Status == GoogleSignInStatusCode.SuccessCached)
                break;

            UGen.GALogEvent("AuthFailed1" + future.Status);
            GoogleSignIn.DefaultInstance.Disconnect();
            if (++tryCount >= 3)
            {
                string errorMsg = "Failed to authenticate with Google.";
                SingleModalContent<DialogBox>.instance.OpenNotification(errorMsg, null, "");

                OnFail?.Invoke();
                yield break;
            }

            yield return UGen.waitFor1Second;
        }

        BellaRenAnalytics.Dispatch(BellaRenAnalytics.Trigger.AuthGoogleRegisterStage0);
        WWWForm form = new WWWForm();
        form.AddField("ticket",  future.Result.AuthCode);
        form.AddField("service", "google");
        WWW www = new WWW(Server.auth + "link", form.data, UGen.garmerioHeaders);
        yield return www;
        if (!UGen.IsNullOrEmpty(www.error) || UGen.IsNullOrEmpty(www.text))
        {
            UGen.GALogEvent("AuthFailedServer");
            UGen.LogWww(www);
            SingleModalContent<DialogBox>.instance.OpenNotification("Server Error, please try again later");
            OnFail?.Invoke();
        }
        else
        {
            // The link reply is JSON read with JsonUtility, unlike the flatbuffer sign-in replies.
            LinkAccountResponse response = JsonUtility.FromJson<LinkAccountResponse>(www.text);
            UGen.GALogEvent("LinkGoogleAccount");
            if (user.ugid != response.data.ugid)
            {
                File.Delete(idPath);
                PlayerPrefs.DeleteKey(uuidPrefs);
                PlayerPrefs.DeleteKey("createdAt");
                PlayerPrefs.Save();
                UGen.GALogEvent("LinkExistingGoogleAccount");
                NUXManager.isReturningUser = true;

                SingleModalContent<DialogBox>.instance.OpenErrorNotification(
                   "Account found.  Please restart DALDATEC to continue", DoHardQuit, "Okay");
                yield return new WaitForSeconds(12);
                DoHardQuit();
            }
            else
            {
                // Adopts the token from the link reply and also stores its UTF-8 bytes, which the
                // init path skips.
                SetToken(response.data.token, true);
                SingleModalContent<DialogBox>.instance.OpenNotification(
                   "Congratulations, you have linked your account with Google!");

                SetLinked();
                user.meta.AddLinkedToGoogle();
                user.meta.Save();
                OnSuccess?.Invoke();
            }
        }
    }

    /// <summary>
    /// Both header dictionaries get the same bearer value, so the flatbuffer and garmerio requests
    /// stay authorised together.
    /// </summary>
    public static void SetToken(string _token, bool setTokenRaw)
    {
        LoginManager.token     = _token;
        if (setTokenRaw) tokenRaw     = System.Text.Encoding.UTF8.GetBytes(_token);
        UGen.garmerioHeaders["Authorization"]     = "Bearer " + _token;
        UGen.flatBufferHeaders["Authorization"] = "Bearer " + _token;
    }

    /// <summary>
    /// Stored as a byte: female is 0, male 1, unknown 2.
    /// </summary>
    public enum PlayerSex : byte
    {
        female,
        male,
        unknown
    }
}
