/*
 * Central place for project paths, scene paths, store links and platform checks. Scenes builds
 * each "Assets/Scenes/<name>.unity" path in static initializers, maps SceneType values to those
 * paths, and wraps SceneManager's additive load and unload around that map. The platform checks
 * all go through IsPlatform, which reads Application.platform. GetCurrentPlatformBuildTargetName
 * instead looks up CurrentPlatform in RuntimeToBuildPlatformLookup. All the tables are filled
 * once, when each type is first used, and no method changes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvviNex;
using UnityEngine;
using UnityEngine.SceneManagement;
 
public static class BellaRenGlobalConsts
{
    /// <summary>
    /// In the editor Application.dataPath is the project's Assets folder, so removing the text
    /// "Assets" leaves the project root with a trailing slash: "/work/Game/Assets" gives
    /// "/work/Game/". Replace removes every occurrence of that text, not only the last folder name.
    /// </summary>
    public static readonly string ParentFolderOfAssetFolder = Application.dataPath.Replace("Assets", "");
    
    //ORDER MATTERS, since we are using it in the spritesheetcamera prefab as well
    //as the "Full Game Build Mobile.cs" to determine build order
    public static class Scenes
    {
        /// <summary>
        /// Static field initializers run in textual order, so these paths are set before
        /// ScenesCollection below reads them. Moving the dictionary above these fields would store
        /// null paths in it.
        /// </summary>
        public static readonly string Loading = GetScenePath("LoadingScene");
        public static readonly string Main = GetScenePath("NonVoxelFarmMobile");
        public static readonly string PrefabLoader = GetScenePath("PrefabLoader");
        public static readonly string PhotonPool = GetScenePath("PhotonPool");
        public static readonly string Audio = GetScenePath("Audio");
        public static readonly string HomeMountain = GetScenePath("HomeMountain");
        public static readonly string MountainDay = GetScenePath("MountainDay");
        public static readonly string MountainDayLarge = GetScenePath("MountainDayLarge");
        public static readonly string MountainDayMedium = GetScenePath("MountainDayMedium");
        public static readonly string MountainNightLarge = GetScenePath("MountainNightLarge");
        public static readonly string MesaRaceDay = GetScenePath("MesaRaceDay");
        public static readonly string MesaRaceOutpost = GetScenePath("MesaRaceOutpost");
        public static readonly string DevEnvironment = GetScenePath("DevEnvironment");
        public static readonly string MtQjiSunset = GetScenePath("MtQjiSunset");
        public static readonly string Overmap = GetScenePath("Overmap");
        public static readonly string AssetBundles = GetScenePath("AssetBundles");
        public static readonly string ScreenshotRenders = GetScenePath("ScreenshotRenders");

        /// <summary>
        /// Maps each SceneType that can be loaded or unloaded by enum to its path. Any value
        /// without an entry here, such as None, makes the load and unload helpers log an error and
        /// return null. The later entries build their paths inline and have no public field.
        /// </summary>
        private static readonly Dictionary<SceneType, string> ScenesCollection = new Dictionary<SceneType, string>()
        {
            {SceneType.LoadingScene, Loading},
            {SceneType.NonVoxelMain, Main},
            {SceneType.PhotonPool, PhotonPool},
            {SceneType.PrefabLoader, PrefabLoader},
            {SceneType.Audio, Audio},
            {SceneType.HomeMountain, HomeMountain},
            {SceneType.MountainDay, MountainDay},
            {SceneType.Overmap, Overmap},
            {SceneType.MountainDayLarge, MountainDayLarge},
            {SceneType.MountainDayMedium, MountainDayMedium},
            {SceneType.MesaRaceDay, MesaRaceDay},
            {SceneType.DevEnvironment, DevEnvironment},
            {SceneType.MtQjiSunset, MtQjiSunset},
            {SceneType.MesaRaceOutpost, MesaRaceOutpost},
            {SceneType.MountainNightLarge, MountainNightLarge},
            {SceneType.SceneLoader, GetScenePath("SceneLoader")},
            {SceneType.BlockLoader, GetScenePath("BlockLoader")},
            {SceneType.Login, GetScenePath("Login")},
            {SceneType.BlockDisplay, GetScenePath("BlockDisplay")},
            {SceneType.AudioManager, GetScenePath("AudioManager")},
            {SceneType.Background, GetScenePath("Background")},
            {SceneType.GalleriesSmallDay, GetScenePath("GalleriesSmallDay")},
            {SceneType.GalleriesLargeDay, GetScenePath("GalleriesLargeDay")},
            {SceneType.MountainDayQ4, GetScenePath("MountainDayQ4")},
            {SceneType.MesaRace, GetScenePath("MesaRace")},
            {SceneType.HomeBase, GetScenePath("HomeBase")},
            {SceneType.HouseInterior_Page, GetScenePath("HouseInterior_Page")}
        };

        /// <summary>
        /// Only concatenates the parts and does not check that the file exists: "Login" becomes
        /// "Assets/Scenes/Login.unity".
        /// </summary>
        public static string GetScenePath(string sceneName)
        {
            return "Assets/Scenes/" + sceneName + ".unity";
        }
        
        /// <summary>
        /// Compares exact text against the active scene's project-relative path, so the argument
        /// must be in the GetScenePath form. When several scenes are open additively, only the
        /// active one matches.
        /// </summary>
        public static bool IsCurrentScene(string scenePath)
        {
            return scenePath == SceneManager.GetActiveScene().path;
        }

        public static string[] GetScenesArray()
        {
            // Copies the table's paths into a new array, so changing the returned array leaves the
            // table as it was.
            return ScenesCollection.Values.ToArray();
        }

        public static bool IsInSceneCollection(SceneType scene)
        {
            return ScenesCollection.ContainsKey(scene);
        }

        /// <summary>
        /// Additive mode opens the scene alongside the scenes already loaded. Callers must handle a
        /// null return, which here means the SceneType has no entry in the table.
        /// </summary>
        public static AsyncOperation LoadSceneAsyncAdditive(SceneType scene)
        {
            if (ScenesCollection.ContainsKey(scene))
            {
                return SceneManager.LoadSceneAsync(ScenesCollection[scene], LoadSceneMode.Additive);
            }
            else
            {
                Debug.LogError("Scene not in Dictionary! Could NOT LoadSceneAsyncAdditive!!! " + scene);
            }
            return null;
        }

        /// <summary>
        /// Unloads by path. Like the loader, it logs and returns null for a SceneType that is not
        /// in the table, and then nothing is unloaded.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(SceneType scene)
        {
            if (ScenesCollection.ContainsKey(scene))
            {
                return SceneManager.UnloadSceneAsync(ScenesCollection[scene]);
            }
            else
            {
                Debug.LogError("Scene not in Dictionary! Could NOT UnloadSceneAsync!!! " + scene);
            }
            return null;
        }
    }
        
    /// <summary>
    /// remember to keep both scenemanager and scenes class up to date
    /// </summary>
    public enum SceneType
    {
        /// <summary>
        /// None, and its alias NONE, are -1 and have no scene path.
        /// </summary>
        None = -1,
        LoadingScene = 0,
        NonVoxelMain = 1,
        PhotonPool = 2,
        PrefabLoader = 3,
        Audio = 4,
        HomeMountain = 5,
        MountainDay = 6,
        Overmap = 7,
        MountainDayMedium = 8,
        MountainDayLarge = 9,
        MesaRaceDay = 10,
        DevEnvironment = 11,
        MtQjiSunset = 12,
        AssetBundles = 13,
        MesaRaceOutpost = 14,
        MountainNightLarge = 15,
        ScreenshotRenders = 16,
        // Named by callers: the start-up scenes and the outposts' background scenes, all in ScenesCollection.
        SceneLoader, BlockLoader, Login, BlockDisplay, AudioManager, Background, GalleriesSmallDay,
        GalleriesLargeDay, MountainDayQ4, MesaRace, HomeBase, HouseInterior_Page,
        /// <summary>
        /// Shares the value -1 with None, so the two names compare equal.
        /// </summary>
        NONE = None,
    }

    /// <summary>
    /// The iOS, Android, OSX and Windows names are the values stored in
    /// RuntimeToBuildPlatformLookup.
    /// </summary>
    public const string iOSPlatform = "iOS";
    public const string AndroidPlatform = "Android";
    public const string StandalonePlatform = "Standalone";
    public const string WindowsPlatform = "StandaloneWindows64";
    public const string OSXPlatform = "StandaloneOSX";
    public const string RallerelMacHash = "rallerel";


    public const RuntimePlatform iOSRuntimePlatform = RuntimePlatform.IPhonePlayer;

    public const string PlayStoreNAUrl = "market://details?id=com.bellaren.playquirkNA/";
    public const string PlayStoreUrl = "market://details?id=com.bellaren.playquirk/";
    public const string iOSAppStoreUrl = "itms://itunes.apple.com/us/app/apple-store/id1449649186?mt=8";
    public const string iOSInviteUrl = "https://itunes.apple.com/us/app/apple-store/id1449649186?mt=8";

    public const string GooglePlayStorePHUrl = "https://play.google.com/store/apps/details?id=com.bellaren.playquirk";
    public const string GooglePlayStoreNAUrl = "https://play.google.com/store/apps/details?id=com.bellaren.playquirkNA";

    public const string SteamStoreUrl = "https://store.steampowered.com/app/577210/DALDATEC/";

    /// <summary>
    /// Only four runtime platforms have entries. The indexer in GetCurrentPlatformBuildTargetName
    /// throws KeyNotFoundException for any other key.
    /// </summary>
    private static Dictionary<RuntimePlatform, string> RuntimeToBuildPlatformLookup = new Dictionary<RuntimePlatform, string>()
    {
        {RuntimePlatform.Android, AndroidPlatform},
        {RuntimePlatform.IPhonePlayer, iOSPlatform},
        {RuntimePlatform.OSXPlayer, OSXPlatform},
        {RuntimePlatform.WindowsPlayer, WindowsPlatform},
    };


    public static string MarketLink
    {
        get
        {
            // Substring test on the running app's identifier: an identifier that contains the NA
            // package id gets the NA store link, and every other identifier gets the default link.
            if (Application.identifier.Contains("com.bellaren.playquirkNA"))
                return PlayStoreNAUrl;

            return PlayStoreUrl;
        }
    }
    
    public static RuntimePlatform CurrentPlatform
    {
        // Returns Android on every call, whatever device runs the code.
        get { return RuntimePlatform.Android; }
    }
    
    public static string GetCurrentPlatformBuildTargetName()
    {
        // Reads CurrentPlatform rather than Application.platform, so its answer ("Android") can
        // differ from what the Is...Platform checks report.
        return RuntimeToBuildPlatformLookup[CurrentPlatform];
    }
    
    public static bool IsMobilePlatform()
    {
        // True on the iPhone player or the Android player. Editor runtimes return false even when
        // the build target is mobile.
        return IsPlatform(RuntimePlatform.IPhonePlayer, RuntimePlatform.Android);
    }

    public static bool IsIOSPlatform()
    {
        return IsPlatform(RuntimePlatform.IPhonePlayer);
    }
    
    public static bool IsAndroidPlatform()
    {
        return IsPlatform(RuntimePlatform.Android);
    }
    
    public static bool IsWindowsPlatform()
    {
        return IsPlatform(RuntimePlatform.WindowsPlayer);
    }
    
    public static bool IsOSXPlatform()
    {
        return IsPlatform(RuntimePlatform.OSXPlayer);
    }

    public static bool IsStandalonePlatform()
    {
        // Counts only the Windows and macOS players, so Linux and editor runtimes return false.
        return IsWindowsPlatform() || IsOSXPlatform();
    }

    public static bool IsPlatform(params RuntimePlatform[] platforms)
    {
        // Every platform check ends here: it passes the real Application.platform and the given
        // list to the IsEqualToOneOfThese extension.
        return Application.platform.IsEqualToOneOfThese(platforms);
    }
}
