/*
 * Fetches, filters, downloads and parses the avatar and voxel asset bundles listed by the server,
 * and publishes progress through static done flags that other code polls. ResetDownloadingState
 * decides from PlayerPrefs whether this is a new user and clears the flags; GetAllAssetBundleUrls
 * then asks the server for this platform's bundle list. The success callback narrows that list by
 * type, version and mode, and sets aside the default avatar bundle. When a new user gets that
 * default bundle, the main download is deferred to onStartupDownloadAssetBundlesEvent, which runs
 * after GetDefaultAvatarItemsAssetBundlesRoutine; otherwise it starts at once. Each downloaded
 * bundle is dispatched by type to a parser; the voxel bundle's prefabs are extracted later by
 * SetupVoxelMetadataFromAssetBundle.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Daldatec.Catalog;
using EvviNex;
using EvviNex.TRoutines;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;

// Handles Caching, Downloading, Parsing, and Initializing our asset bundles.
public class AssetBundleDownloadManager : SingleMonoBehaviour<AssetBundleDownloadManager>
{
    /// <summary>
    /// Selects which bundle types are requested and kept; NoBundles skips the server call entirely,
    /// while NoVoxels and NoAvatar drop one family of types.
    /// </summary>
    [SerializeField]
    private AssetBundleMode assetBundleMode;

    /// <summary>
    /// Holds the DefaultAvatarItems bundle once parsed, and is nulled again when it is unloaded
    /// from memory.
    /// </summary>
    private AssetBundle defaultAvatarItemsAssetBundle;
    private AssetBundle avatarItemsAssetBundle;        // Avatar Body Items.
    private AssetBundle voxelMetadataAssetBundle;        // Blocks.

    // Checks that assets needed are done downloading. If you create a new one add it to the Is Ready to Load check in LoadingManager.
    public static bool isDoneDownloadingVoxelMetadata;
    /// <summary>
    /// Like the voxel flag, the avatar flags are set true up front for modes that skip those
    /// bundles, so pollers do not wait on bundles that will never come.
    /// </summary>
    public static bool isDoneDownloadingAvatarItems;
    public static bool isDoneDownloadingDefaultAvatarItems;
    /// <summary>
    /// Set only at the end of GetAllAssetBundlesRoutine, or immediately in NoBundles mode.
    /// </summary>
    public static bool isDoneDownloading;
    public static bool isReadyToDownload;
    /// <summary>
    /// Static, so the one-time unload in UnloadBundlesOnStartup happens once per run even if both
    /// download routines call it.
    /// </summary>
    private static bool isStartupBundlesUnloaded;

    /// <summary>
    /// Distinct URL strings of the kept bundles; GetAllAssetBundlesRoutine uses only its count to
    /// decide whether to download anything.
    /// </summary>
    private List<string> assetBundleUrls = new List<string>();
    /// <summary>
    /// The kept bundle entries, default avatar entry excluded; these are what the parallel download
    /// iterates.
    /// </summary>
    private List<AssetsBundleUrlResponse.AssetBundleUrl> assetBundleUrlResponses = new List<AssetsBundleUrlResponse.AssetBundleUrl>();
    private List<AssetBundle> downloadedAssetBundles = new List<AssetBundle>();

    /// <summary>
    /// Stored so that GetAllAssetBundles restarts this same handle rather than creating an
    /// independent routine on every call.
    /// </summary>
    private TRoutine downloadAllAssetBundlesTRoutine = TRoutine.Null;

    // Default Avatar Item Bundle.
    private const string defaultAvatarItemsTag = "DefaultAvatarItems";
    /// <summary>
    /// Copied from IsNewUser in ResetDownloadingState, so it stays fixed for the session even after
    /// SaveIsReturningUser changes the stored key.
    /// </summary>
    private static bool IsDefaultAvatarItemsRequired = false;

    /// <summary>
    /// PlayerPrefs int key: a missing key or -1 means a new user, and 0 means a returning user.
    /// </summary>
    private const string newUserKey = "abNewUser";
    public const string defaultVersion = "99.99.9999"; // This is 9999 not 999. Max value that our server can understand is 1000 something. Don't put 99.99 for default version because it sorts some weird patches screwup.

    public AssetBundleMode AssetBundleMode => assetBundleMode;

    /// <summary>
    /// Both mode checks read the singleton instance, so they require the manager to exist before
    /// they are called.
    /// </summary>
    public static bool IsUsingAvatarBundles => SingleMonoBehaviour<AssetBundleDownloadManager>.instance.AssetBundleMode.IsNotEqualToOneOfThese(AssetBundleMode.NoBundles, AssetBundleMode.NoAvatar);
    public static bool IsUsingVoxelBundles => SingleMonoBehaviour<AssetBundleDownloadManager>.instance.AssetBundleMode.IsNotEqualToOneOfThese(AssetBundleMode.NoBundles, AssetBundleMode.NoVoxels);

    /// <summary>
    /// Set to GetAllAssetBundles only when a default avatar bundle must be fetched first; it is
    /// invoked at the end of GetDefaultAvatarItemsAssetBundlesRoutine.
    /// </summary>
    public static System.Action onStartupDownloadAssetBundlesEvent;

    public AssetBundle DefaultAvatarItemsAssetBundle => defaultAvatarItemsAssetBundle;
    public AssetBundle AvatarItemsAssetBundle => avatarItemsAssetBundle;
    public AssetBundle VoxelMetadataAssetBundle => voxelMetadataAssetBundle;

    /// <summary>
    /// Non-null only for a new user whose filtered server list contained a DefaultAvatarItems
    /// entry.
    /// </summary>
    private static AssetsBundleUrlResponse.AssetBundleUrl defaultAvatarItemsUrlResponse;

    public static bool IsReadyToUnloadDefaultAvatarItemsAssetBundle => GetIsReadyToUnloadDefaultAvatarItemsAssetBundle();
    private static bool GetIsReadyToUnloadDefaultAvatarItemsAssetBundle()
    {
        // Requires both an activated login and a finished avatar items parse.
        return LoginManager.user.isActivated && isDoneDownloadingAvatarItems;
    }

    public static bool IsNewUserForAssetBundles => IsDefaultAvatarItemsRequired;
    private static bool IsNewUser => GetIsNewUser();

    private static bool GetIsNewUser()
    {
         // GetInt returns the -1 fallback when the key was never saved, so a first install counts
         // as new.
         return PlayerPrefs.GetInt(newUserKey, -1) == -1;
    }

    public static void SaveIsReturningUser()
    {
        PlayerPrefs.SetInt(newUserKey, 0);
        PlayerPrefs.Save();
    }

    public static void ResetIsReturningUserKey()
    {
        PlayerPrefs.SetInt(newUserKey, -1);
        PlayerPrefs.Save();
    }

    public override bool isDebug => false;

    /// <summary>
    /// The body is empty, so every progress message passed here produces no output.
    /// </summary>
    public void AssetBundleLog(string message, Color color)
    {
    }

    private void SetupDefaultAvatarItemsAssetBundles()
    {
        // Also clears the deferred event, so a later call cannot run a GetAllAssetBundles left
        // over from an earlier request.
        defaultAvatarItemsAssetBundle = null;
        onStartupDownloadAssetBundlesEvent = null;
        defaultAvatarItemsUrlResponse = null;
    }

    public static void ResetDownloadingState()
    {
        // Reads PlayerPrefs once here; all later new-user branches use this cached value.
        IsDefaultAvatarItemsRequired = IsNewUser;

        AssetBundleCacheManager.SetupDefaultSettings();
        SetDownloadingState(false);
        isReadyToDownload = false;
    }

    private void SetDownloadingStateForNoBundles()
    {
        SetDownloadingState(true);
        isReadyToDownload = true;
    }

    private static void SetDownloadingState(bool isDone)
    {
        isDoneDownloadingDefaultAvatarItems = isDone;
        isDoneDownloadingVoxelMetadata = isDone;
        isDoneDownloadingAvatarItems = isDone;
        isDoneDownloading = isDone;
    }

    public void GetAllAssetBundleUrls()
    {
        SetupDefaultAvatarItemsAssetBundles();

        // Returning users never download the default bundle, so its flag is marked done up front.
        if (!IsDefaultAvatarItemsRequired)
        {
            isDoneDownloadingDefaultAvatarItems = true;
        }

        if (assetBundleMode == AssetBundleMode.NoBundles)
        {
            // All flags become true and the server is never asked, so nothing downloads in this
            // mode.
            SetDownloadingStateForNoBundles();
            return;
        }

        if (assetBundleMode == AssetBundleMode.NoVoxels)
        {
            isDoneDownloadingVoxelMetadata = true;
        }

        else if (assetBundleMode == AssetBundleMode.NoAvatar)
        {
            isDoneDownloadingDefaultAvatarItems = true;
            isDoneDownloadingAvatarItems = true;
        }

        UGen.GALogEvent("BundleGetURLs");

        // The request names only the current platform's build target; results arrive
        // asynchronously through the two callbacks.
        u.Server.GetAssetBundles(new string[]
            {
                BellaRenGlobalConsts.GetCurrentPlatformBuildTargetName()
            },
            OnGetAssetBundleUrlsSucceeded,
            OnGetAssetBundleUrlsFailed);
    }

    private void RemoveTypeFiltersBasedOnAssetBundleMode(ref AssetBundleType[] filterByTypeArray)
    {
        // Runs only for non-Default modes; Dev keeps every type.
        switch (assetBundleMode)
        {
            default:
            case AssetBundleMode.Default:
            case AssetBundleMode.Dev:
                break;

            case AssetBundleMode.NoBundles:
                filterByTypeArray = null;
                break;

            case AssetBundleMode.NoVoxels:
                // The null-conditional leaves a null array as null; otherwise a new array without
                // VoxelMetadata is built.
                filterByTypeArray = filterByTypeArray?.Where(i => i != AssetBundleType.VoxelMetadata).ToArray();
                break;

            case AssetBundleMode.NoAvatar:
                filterByTypeArray = filterByTypeArray?.
                    Where(i => i != AssetBundleType.AvatarItem && i != AssetBundleType.DefaultAvatarItems)
                    .ToArray();
                break;
        }
    }

    private void FilterBasedOnAssetBundleMode(ref List<AssetsBundleUrlResponse.AssetBundleUrl> filteredUrlResponses)
    {
        // Per-bundle mode filtering happens only in Default and Dev; NoVoxels and NoAvatar already
        // removed their types in the type filter.
        switch (assetBundleMode)
        {
            default:
            case AssetBundleMode.NoVoxels:
            case AssetBundleMode.NoAvatar:
                break;

            // Filter all to nothing.
            case AssetBundleMode.NoBundles:
                filteredUrlResponses = null;
                break;

            // Filter out all bundles to match mode. If there's no bundle in the particular mode, then the model or item will just be a missing pink cube.
            case AssetBundleMode.Default:
            case AssetBundleMode.Dev:
                // Keeps only entries whose metadata mode equals the current mode, so a Dev build
                // never picks up Default bundles and vice versa.
                filteredUrlResponses = filteredUrlResponses?.Where(i => i.meta.Mode == AssetBundleMode).ToList();
                break;
        }
    }

    private void FilterBasedOnVersion(ref List<AssetsBundleUrlResponse.AssetBundleUrl> filteredUrlResponses)
    {
        // Prefers entries matching the running app version exactly.
        var filteredResponses =
            filteredUrlResponses.Where(v => v.version == CurrentVersion.version).ToArray();

        // If no entry carries the running version, only entries tagged defaultVersion survive; if
        // there are none of those either, the list ends up empty and nothing downloads.
        if (filteredResponses.IsNullOrEmpty())
        {
            filteredUrlResponses = filteredUrlResponses.Where(v => v.version == defaultVersion).ToList();
        }
        else
        {
            filteredUrlResponses = filteredResponses.ToList();
        }
    }

    private void OnGetAssetBundleUrlsSucceeded(AssetsBundleUrlResponse response)
    {
        AssetBundleLog($"OnGetAssetBundleUrlsSucceeded: {response}", EvviNex.ColorEx.white);
        AssetBundleLog($"AssetsBundleUrlResponse is Null: {response == null}", EvviNex.ColorEx.white);

        if (response != null)
        {
            // This loop and the other log calls only enumerate for logging and change no state.
            response.bundles?
                .For((i, item) => 
                {
                    if (item != null)
                    {
                        AssetBundleLog($"1-{i}) AB Urls: {item.asset}", EvviNex.ColorEx.cyan);
                    }
                });

            // Starts from all three bundle types; modes other than Default may narrow this array.
            AssetBundleType[] filterByTypeArray = {AssetBundleType.DefaultAvatarItems, AssetBundleType.AvatarItem, AssetBundleType.VoxelMetadata };
            if (assetBundleMode != AssetBundleMode.Default)
            {
                RemoveTypeFiltersBasedOnAssetBundleMode(ref filterByTypeArray);
            }

            // Secondary sort key: for new users it is the combined AvatarItem and VoxelMetadata
            // value, otherwise VoxelMetadata alone. OrderBy on a bool puts false first, so
            // DefaultAvatarItems leads and entries equal to this key come next; for example, a
            // returning user's Voxel, Default and Avatar entries end up ordered Default, Voxel,
            // Avatar.
            AssetBundleType sortFilterForNormalBundles = IsDefaultAvatarItemsRequired ? AssetBundleType.AvatarItem | AssetBundleType.VoxelMetadata: AssetBundleType.VoxelMetadata;

            // First filter by type array and if there's a collision, then get the earliest versions only.
            var tempAssetUrls =
                response?.bundles?.Where(b =>
                    b != null && !b.asset.IsNullOrEmpty() && b.meta.bundle_type.IsEqualToOneOfThese(filterByTypeArray))
                    .OrderBy(y => y.meta.bundle_type != AssetBundleType.DefaultAvatarItems)
                    .ThenBy(y => y.meta.bundle_type != sortFilterForNormalBundles)
                    .ToList() ?? new List<AssetsBundleUrlResponse.AssetBundleUrl>();

            // Version filtering runs before mode filtering, so the defaultVersion fallback applies
            // only when no entry of any mode matches the running version.
            FilterBasedOnVersion(ref tempAssetUrls);
            FilterBasedOnAssetBundleMode(ref tempAssetUrls);

            // FindIndex assumes tempAssetUrls is not null, so the mode must not be
            // NoBundles. Because of the sort, the default
            // avatar bundle, if present, is at index 0.
            int defaultAvatarItemIndex = tempAssetUrls.FindIndex(0, f => f.meta.bundle_type == AssetBundleType.DefaultAvatarItems);
            if (defaultAvatarItemIndex > -1)
            {
                // The default entry is removed from the regular list even for returning users; it
                // is kept only when IsDefaultAvatarItemsRequired is true.
                defaultAvatarItemsUrlResponse = !IsDefaultAvatarItemsRequired ? null : tempAssetUrls[defaultAvatarItemIndex];
                tempAssetUrls.RemoveAt(defaultAvatarItemIndex);
            }

            assetBundleUrls.AddRange(tempAssetUrls?
                .Select(x =>
                x.asset));

            // Removes duplicate URLs in the string list only; assetBundleUrlResponses is built
            // from tempAssetUrls and is not deduplicated.
            assetBundleUrls = assetBundleUrls.Distinct().ToList();
            assetBundleUrls?
                .ForEach((i, item) =>
                {
                    AssetBundleLog($"2-{i}) Final AB Urls: {item}", EvviNex.ColorEx.orange);
                });

            assetBundleUrlResponses = tempAssetUrls.ToList();

            if (defaultAvatarItemsUrlResponse != null)
            {
                AssetBundleLog($"3-Default Avatar Item AB Url: {defaultAvatarItemsUrlResponse.asset}", EvviNex.ColorEx.orange);
            }
            AssetBundleLog($"4-IsNewUser: {IsDefaultAvatarItemsRequired}", EvviNex.ColorEx.orange);

            // ParseAndRun the default avatar assetbundle first.

            if (defaultAvatarItemsUrlResponse != null)
            {
                // Defers the main download until the default bundle routine finishes and invokes
                // this event, so the default avatar bundle is loaded before the rest.
                onStartupDownloadAssetBundlesEvent = GetAllAssetBundles;
            }
            else
            {
               GetAllAssetBundles();
            }
        }

        // Set even when the response is null, in which case no download is started here.
        isReadyToDownload = true;
        AssetBundleLog("Is Ready to download Asset Bundle binaries.", EvviNex.ColorEx.green);
    }

    private void OnGetAssetBundleUrlsFailed(ErrorMap error)
    {
        // Any failure to fetch the list is fatal; there is no retry.
        DialogBox.Fatal("There was an error\ndownloading new content.\nPlease restart DALDATEC.");
    }

    public void GetAllAssetBundles()
    {
        // Restart is called on the stored handle with a fresh enumerator, so repeated calls keep
        // one handle for the latest run.
        downloadAllAssetBundlesTRoutine = downloadAllAssetBundlesTRoutine.Restart(GetAllAssetBundlesRoutine());
    }

    public IEnumerator GetDefaultAvatarItemsAssetBundlesRoutine()
    {
        // With no default entry, this only waits one frame, marks the flag and fires the event.
        if (defaultAvatarItemsUrlResponse != null)
        {
            AssetBundleLog($"1 - About to download DefaultAvatarItems!!!", EvviNex.ColorEx.green);
            // Runs before the default bundle loads so the one-time unload of all bundles cannot
            // later discard it.
            UnloadBundlesOnStartup();
            yield return TRoutine.Start(DownloadAssetBundleFromUrlRoutine(defaultAvatarItemsUrlResponse)).Wait();
        }

        yield return null;

        AssetBundleLog($"DefaultAvatarItems isDoneDownloading!!!", EvviNex.ColorEx.green);
        isDoneDownloadingDefaultAvatarItems = true;

        // For new users this starts GetAllAssetBundles; for others the event was cleared earlier
        // and nothing runs.
        onStartupDownloadAssetBundlesEvent?.Invoke();
    }

    public void UnloadDefaultAvatarItemsAssetBundleFromMemory()
    {
        if (defaultAvatarItemsAssetBundle != null)
        {
            // Unload(true) also destroys objects already loaded from the bundle, so anything still
            // using them loses its references.
            defaultAvatarItemsAssetBundle.Unload(true);
            defaultAvatarItemsAssetBundle = null;
        }
    }

    // Waits until the avatar items are set up, then unloads the default avatar items bundle and refreshes the outfit.
    private IEnumerator UnloadDefaultAvatarAssetBundlesFromMemoryRoutine()
    {
        // Polls once per frame until the regular avatar bundle has been parsed, so the outfit can
        // switch to those items before the default ones are destroyed.
        while (!isDoneDownloadingAvatarItems)
        {
            yield return null;
        }

        AssetBundleLog("UnloadDefaultAvatarAssetBundlesFromMemory 2", EvviNex.ColorEx.cyan);
        if (defaultAvatarItemsAssetBundle != null)
        {
            UnloadDefaultAvatarItemsAssetBundleFromMemory();

            var avatarCustomizationController = SingleWindow<AvatarCustomizationController>.instance;
            avatarCustomizationController.UpdateOutfitForAssetBundles();

            AssetBundleLog("UnloadDefaultAvatarAssetBundlesFromMemory 3 (Unloaded)", EvviNex.ColorEx.cyan);
        }
    }

    public void UseHighPriorityLoadingOnNewUser()
    {
        AssetBundleLog("UseHighPriorityLoadingOnNewUser 1", EvviNex.ColorEx.cyan);
        TRoutine.Start(UseHighPriorityLoadingOnNewUserRoutine());
    }

    private IEnumerator UseHighPriorityLoadingOnNewUserRoutine()
    {
        // Loops only while default items are not required and downloading is unfinished; for a new
        // user the loop body never runs and it switches straight to low priority.
        while (!IsDefaultAvatarItemsRequired && !isDoneDownloading)
        {
            LoadingManager.UseHighPriorityLoading();
            yield return null; // every frame keep calling it until done. (Just outputting a bool to a flag.)
        }

        AssetBundleLog("UseHighPriorityLoadingOnNewUser 2", EvviNex.ColorEx.cyan);
        LoadingManager.UseLowPriorityLoading();
    }

    private void UnloadBundlesOnStartup()
    {
        // Guarded by the static flag, so whichever of the two download routines runs first does
        // the unload and the other skips it.
        if(!isStartupBundlesUnloaded)
        {
            isStartupBundlesUnloaded = true;
            // Passing true destroys loaded objects as well as the bundles themselves.
            AssetBundle.UnloadAllAssetBundles(true);

            if(IsNewUserForAssetBundles)
            {
                // New users also have every cached bundle version cleared before downloading.
                AssetBundleCacheManager.ClearAllBundleCaches();
            }
        }
    }

    // Downloading all our asset bundles.

    public IEnumerator GetAllAssetBundlesRoutine()
    {
        // Downloads wait for the cache layer to initialise, since cached versions are checked per
        // bundle.
        yield return AssetBundleCacheManager.WaitForCachingToInitialize();

        // Moved here to ensure all text asset bundles are loaded and cache is initialized.
        UnloadBundlesOnStartup();

        if (assetBundleUrls.IsGreaterThanZero())
        {
            UGen.GALogEvent("BundleStartDL");

            // Every kept entry downloads in parallel and this waits for all of them, including
            // their parsing, before marking done.
            yield return TRoutine.ForEachParallel(assetBundleUrlResponses, DownloadAssetBundleFromUrlRoutine);
        }

        AssetBundleLog("AssetBundleController isDoneDownloading!!!", EvviNex.ColorEx.green);
        // Set even if some downloads failed or none ran.
        isDoneDownloading = true;

        UGen.GALogScreen("BundleAllDLParsed");
    }

    private IEnumerator DownloadAssetBundleFromUrlRoutine(AssetsBundleUrlResponse.AssetBundleUrl urlResponse)
    {
        // The cache manager returns the version hash for this entry, which the request uses to
        // match a cached copy.
        Hash128 hash128 = AssetBundleCacheManager.ClearCachedVersions(IsNewUserForAssetBundles, urlResponse);

        // Passing a hash and the metadata CRC lets Unity load a cached copy with that hash and
        // check content integrity against the CRC.
        UnityWebRequest www = UnityWebRequestAssetBundle.GetAssetBundle(urlResponse.asset, hash128, urlResponse.meta.crc);
        www.method = "GET";
        yield return www.SendWebRequest();

        AssetBundleLog($"Finished DownloadAssetBundleFromUrl: {urlResponse.asset}", EvviNex.ColorEx.green);

        string coolLogMessage = "Successs!";
        int responseCode = (int)www.responseCode;

        // Code 200 is counted as a network download; the extra "R" event is logged only for
        // returning users.
        if (www.responseCode == 200) // this means it's downloading 
        {
            UGen.GALogScreen("BundleDL" + urlResponse.meta.bundle_type);
            UGen.GALogEventWithCondition("BundleDL" + urlResponse.meta.bundle_type + "R", !IsDefaultAvatarItemsRequired);
        }
        else if (www.responseCode == 0) // this means it is already Cached.
        {
            coolLogMessage = "Loaded From AssetBundle Cache!";
            UGen.GALogScreen("BundleLoc" + urlResponse.meta.bundle_type);
        }
        else // this means there's an error.
        {
            coolLogMessage = "Error!";
            UGen.GALogScreen("BundleErr" + urlResponse.meta.bundle_type);
        }

        AssetBundleLog($"Response Code: {www.responseCode}, {coolLogMessage}", EvviNex.ColorEx.green);

        // Only network and HTTP errors are fatal; other non-200, non-zero codes still fall through
        // to GetContent.
        if (www.isNetworkError || www.isHttpError)
        {
            DialogBox.Fatal("Error: " + www.error + "\nThere was an error\ndownloading new content.\nPlease restart DALDATEC.");
        }
        else
        {
            AssetBundle downloadedBundle = null;

            // An exception from GetContent is logged and swallowed, leaving downloadedBundle null
            // so parsing is skipped without setting any done flag.
            try
            {
                // Get downloaded asset bundle
                downloadedBundle = DownloadHandlerAssetBundle.GetContent(www);
            }
            catch (System.Exception)
            {
                // Something bad happened like space is out and we couldn't load the bundle.
                UGen.GALogScreen("BundleLoadFailed");
            }

            if (downloadedBundle != null)
            {
                // Contains prevents adding the same bundle object twice.
                if (!downloadedAssetBundles.Contains(downloadedBundle))
                {
                    downloadedAssetBundles.Add(downloadedBundle);
                }

                AssetBundleLog($"About to Parse and Setup Bundle {downloadedBundle.name}", EvviNex.ColorEx.cyan);
                // Downloads are awaited through parsing, so the parallel wait in
                // GetAllAssetBundlesRoutine covers parsing too.
                yield return ParseAndSetupDownloadedAssetBundle(urlResponse.meta.bundle_type, downloadedBundle, responseCode);
            }
        }

        // Dispose www.
        www.downloadHandler?.Dispose();
        // The handler and request are disposed on every path, after the bundle content has been
        // taken.
        www.downloadHandler = null;
        www.Dispose();
    }

    public IEnumerator ParseAndSetupDownloadedAssetBundle(AssetBundleType type, AssetBundle bundle, int bundleResponseLoadCode)
    {
        AssetBundleLog($"ParseAndSetupDownloadedAssetBundle: {type}, bundleResponseLoadCode: {bundleResponseLoadCode}", EvviNex.ColorEx.cyan);

        // Types outside the three handled ones are ignored.
        switch (type)
        {
            case AssetBundleType.AvatarItem:
                yield return ParseAndSetupAvatarItemsFromAssetBundle(bundle);
                break;

            case AssetBundleType.DefaultAvatarItems:
                yield return ParseAndSetupAvatarItemsFromAssetBundle(bundle, true);
                break;

            case AssetBundleType.VoxelMetadata:
                yield return ParseAndSetupVoxelMetadataFromAssetBundle(bundle);
                break;

            default:
                break;
        }
    }

    // Deserialise Objects
    private IEnumerator ParseAndSetupAvatarItemsFromAssetBundle(AssetBundle bundle, bool isDefaultAvatarItems = false)
    {
        AssetBundleLog($"ParseAndSetupAvatarItemsFromAssetBundle: isDefaultAvatarItems: {isDefaultAvatarItems}", EvviNex.ColorEx.cyan);

        // The default bundle also overwrites avatarItemsAssetBundle, so that property holds
        // whichever avatar bundle was parsed last.
        avatarItemsAssetBundle = null;
        avatarItemsAssetBundle = bundle;

        if(isDefaultAvatarItems)
        {
            defaultAvatarItemsAssetBundle = bundle;
        }

        // Waits frame by frame until the item manager singleton exists before handing it the
        // bundle.
        while (SerializedSingleMonoBehaviour<AvatarItemManager>.instance == null)
        {
            yield return null;
        }
        SerializedSingleMonoBehaviour<AvatarItemManager>.instance.ParseDataFromAssetBundle(bundle);

        AssetBundleLog($"Finished ParseAndSetupAvatarItemsFromAssetBundle", EvviNex.ColorEx.green);

        if (isDefaultAvatarItems)
        {
            UGen.GALogScreen("BundleDefaultParsed");
        }
        else
        {
            UGen.GALogScreen("BundleAvatarParsed");
        }

        // The default bundle never sets the avatar done flag. For a new user, a regular avatar
        // bundle sets it only if the default bundle is already loaded; for a returning user it
        // always does.
        if(!isDefaultAvatarItems)
        {
            if(IsDefaultAvatarItemsRequired)
            {
                if (defaultAvatarItemsAssetBundle != null)
                {
                    isDoneDownloadingAvatarItems = true;
                }
            }
            else
            {
                isDoneDownloadingAvatarItems = true;
            }
        }
    }

    private IEnumerator ParseAndSetupVoxelMetadataFromAssetBundle(AssetBundle bundle)
    {
        AssetBundleLog($"ParseAndSetupVoxelMetadataFromAssetBundle", EvviNex.ColorEx.cyan);

        // Only stores the bundle; prefab extraction is left to SetupVoxelMetadataFromAssetBundle,
        // and the voxel done flag is not set here.
        voxelMetadataAssetBundle = bundle;

        AssetBundleLog($"Before Yield ParseAndSetupVoxelMetadataFromAssetBundle", EvviNex.ColorEx.green);

        // Waits until both the prefab loader and the save manager singletons exist before
        // returning.
        while (SingleMonoBehaviour<PrefabLoader>.instance == null || SingleMonoBehaviour<SaveLoadManager>.instance == null)
        {
            yield return null;
        }

        AssetBundleLog($"After Yield ParseAndSetupVoxelMetadataFromAssetBundle", EvviNex.ColorEx.green);
        UGen.GALogScreen("BundleBlocksParsed");
    }

    public IEnumerator SetupVoxelMetadataFromAssetBundle()
    {
        // Blocks until the voxel bundle has been stored by the parse step.
        while (SingleMonoBehaviour<AssetBundleDownloadManager>.instance.voxelMetadataAssetBundle == null)
        {
            yield return null;
        }

        AssetBundleLog($"SetupVoxelMetadataFromAssetBundle: IsUsingVoxelBundles: {IsUsingVoxelBundles}", EvviNex.ColorEx.cyan);

        // Exits without setting isDoneDownloadingVoxelMetadata; modes without voxels set that flag
        // in GetAllAssetBundleUrls instead.
        if (!IsUsingVoxelBundles)
        {
            yield break;
        }

        // Loads the named collection with its sub-assets and takes the first match, or null if
        // there is none.
        VoxelPrefabCollection tmpCollection = voxelMetadataAssetBundle.LoadAssetWithSubAssets<VoxelPrefabCollection>("VoxelPrefabCollection").FirstOrDefault();

        // Unload(false) frees the bundle's data but keeps the just-loaded collection and its
        // prefabs alive.
        voxelMetadataAssetBundle.Unload(false);
        MemoryManager.CollectGarbageOnlyIfLowMemoryDevice();

        if (tmpCollection != null)
        {
            AssetBundleLog("PrefabLoader data != null!", EvviNex.ColorEx.green);

            GameObject[] collection = tmpCollection.GetCollection();
            // The prefab array is passed by ref, so the loader may replace the caller's array.
            SingleMonoBehaviour<PrefabLoader>.instance.UpdateBlockPrefabs(ref collection);
            tmpCollection.ClearCollection();

            // The second argument allows destroying an object that is an asset, which the loaded
            // collection is.
            Object.DestroyImmediate(tmpCollection, true);

            AssetBundleLog("PrefabLoader has Voxels!", EvviNex.ColorEx.green);
            UGen.GALogScreen("BundleSetupVoxelsFinished");
        }
        else
        {
            AssetBundleLog("VoxelMetadataAssetBundle did not load assets properly!!!", EvviNex.ColorEx.red);
            UGen.GALogScreen("BundleSetupVoxelsFAILED");
        }

        MemoryManager.CollectGarbageOnlyIfLowMemoryDevice();
        AssetBundleLog($"Finished ParseAndSetupVoxelMetadataFromAssetBundle", EvviNex.ColorEx.green);

        // Set whether or not the collection loaded, so waiters proceed even after a failed voxel
        // setup.
        isDoneDownloadingVoxelMetadata = true;
    }

    private void ResetAllPrefabShadersInEditor(VoxelPrefabCollection collection)
    {
    }
}
