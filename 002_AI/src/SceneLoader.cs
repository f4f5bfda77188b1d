/*
 * Boots the game when this component is enabled: it initializes runtime services, then runs
 * LoadScene. LoadScene additively loads the loader, block, login, display and audio scenes in a
 * fixed order, waiting between steps on singletons, the Firebase dependency check and asset bundle
 * download flags. FirebaseInitContinue runs alongside it; it sets Crashlytics keys and analytics
 * events, starts quality management and restores a saved max session duration. The static tip list
 * is handed out by GetRandomTip in rotation.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ExitGames.Client.Photon;
using u;
using static BellaRenGlobalConsts;
using UnityEngine;

public class SceneLoader : MonoBehaviour
{
    /// <summary>
    /// GetRandomTip cycles through these in whatever order OnEnable leaves them.
    /// </summary>
    static string[] tips = {
        "Build Gizmos in the Gizmo Workshop, and show them off in any Outpost",
        "Get the Baddie Backpack by inviting friends to play",
        "Don't forget to add a Steering Wheel to your Gizmo to control it",
        "Q.U.I.R.K. stands for Quantum Universe Interaction and Replication Kit",
        "Reduce lag by optimizing your graphics under Options",
        "Join the community on Discord.gg/example-community",
        "Log in daily to claim special rewards",
        "Run into a bug? Send an email to Support@support-mail.example",
        "DALDATEC is developed by bellaRen",
        "Join the Builders Club for exclusive rewards",
        "Baddies are our NPC's you can battle in Backyard Brawl",
        "Watch new videos every week on examplestudio's YouTube",
        "Test drive and purchase pre-made Gizmos in the Gizmo Toybox or The Commons",
        "Baddies are always around for target practice in Backyard Brawl",
        "Put a buddy basket on your Gizmo so your friends can ride with you",
        "Find us on Twitter @examplestudio",
        "Check your mail so you never miss out on events",
        "Give your Gizmos a personal touch by adding one (or a few!) decals",
        "Have an idea? We'd love to hear it at Discord.gg/example-community",
        "Mix up your look! Change your outfit, hair and color as many times as you want",
        "Add wings and propellers to make an awesome flying Gizmo",
        "Sticky wheels are a great way to scale high walls",
        "Beep beep I'm a buggy - or a plane - or a boat - or well make whatever Gizmo you want!",
        "Be kind to your fellow players in chat",
        "Gizmo need more fire power? Add the Basic Gun Mount",
        "Keep your Gizmo running longer with a Basic or Double Fuel Tank",
        "Use the select tool in build mode to move, copy, replace, or delete multiple blocks",
        "Recycling a Gizmo will give you your Gizmo blocks back to use to make new Gizmos",
        "Prepare for battle by checking Gadget stats in your item inventory",
        "Make multiple Gizmos with different styles and abilities so you're ready in any situation",
        "Gizmo having trouble in battle? Try adding more Gun mounts",
        "Can't quite get the air you want? Add a Jump block to your Gizmo",
        "Grab your favorite Gadget and get down in 4 v 4 team fights in Team Battle",
        "Don't forget to link your account so your game data gets backed up",
        "Get unique emoji hats and shirts by turning in tokens at the vending machine",
        "Leveling up will unlock new game modes and Outposts",
        "Get on the leaderboards by playing in Backyard Brawl and Gizmo Speedway",
        "Use the Map to quickly travel around to different Outposts",
        "You can inspect the Leaderboard Jumbotron to see the details up close",
        "Wearing a complete costume set will unlock a unique move",
    };
    static int tipCounter = 0;

    public static string GetRandomTip()
    {
        // Post-increment returns the current slot and then advances. With 40 tips, counter 0 gives
        // index 0 and counter 41 gives index 1, so the list repeats in the same order.
        return tips[tipCounter++ % tips.Length];
    }

    /// <summary>
    /// Starts false, so the SceneLoaderLog checkpoints print nothing unless it is set.
    /// </summary>
    private bool isDebug = false;

    private void OnEnable()
    {
        LogUploader.Init();
        // Loading starts at below-normal priority; LoadScene raises it to normal once the download
        // manager and server exist.
        LoadingManager.UseBelowNormalPriorityLoading();
        
        SyncContext.Install();
        // TRoutine is configured and initialized here, before LoadScene is started through
        // TRoutine.Start below.
        EvviNex.TRoutines.TRoutine.InitalizeDefaultGlobalSettings(128);
        EvviNex.TRoutines.TRoutine.Initialize();
        MemoryManager.Init();
        u.Dynamics.Init();
        // The tips go through UGen.RandomizeOrder before any tip is drawn in this class.
        UGen.RandomizeOrder(tips);
        Daldatec.Catalog.Voxels.OnStartup();

        // LoadScene runs as a TRoutine, while FirebaseInitContinue, which it starts, runs as a
        // Unity coroutine on this component.
        EvviNex.TRoutines.TRoutine.Start(LoadScene());
        PlayerLoopManager.Start();
    }

    public void LinkMeIn()
    {
        var dependencies = new List<Character>();
        var newDependencies = new List<ColorManager.PaletteData>();
        var blockRecordDependencies = new List<BlocksResponse.BlockRecord>();
        var messageRoomDependencies = new List<u.SocialServer.MessagesResponse.Room>();
        var nullintDependencies = new Dictionary<string, int?>();
        var colorDependencies = new List<ColorManager.ColorData>();
        var dependencies4 = new Sirenix.Serialization.DictionaryFormatter<string, Daldatec.Catalog.AvatarItemLookupData>();
        var dependencies5 = new System.Collections.Generic.Dictionary<string, Daldatec.Catalog.AvatarItemLookupData>();
        var dependencies6 = new Sirenix.Serialization.ReflectionFormatter<Daldatec.Catalog.AvatarItemLookupData>();
        var blocksResponseBlocksResponseDependencies = new  System.Collections.Generic.List<BlocksResponse.BlockRecord>();
        var itemPackageRecordDependencies = new System.Collections.Generic.List<ItemPackageRecord>();
        var proudPhotonerDependencies = new SocketUdpAsync(null);
        var blockRecordStatsDependencies = new System.Collections.Generic.List<BlocksResponse.StatsBlockRecord>();
        var blockStatRecordDependencies = new System.Collections.Generic.List<BlockStatRecord>();
        var monkeyDependencies = new System.Collections.Generic.Dictionary<GameObject, float>();
        var matchTeamDependencies = new System.Collections.Generic.List<MatchResponse.Team>();
        var matchTeamRecordDependencies = new System.Collections.Generic.List<MatchTeamRecord>();
        var matchrewardsDependencies = new System.Collections.Generic.List<MatchRewardsRecord>();
        var malformationDependencies = new System.Collections.Generic.Dictionary<int, int>();
    }

    IEnumerator FirebaseInitContinue()
    {
        // Polls once per frame until the Firebase dependency check has completed; LoadScene also
        // waits on this flag.
        while (!u.BellaRenFirebase.dependenciesChecked)
            yield return null;        
        
        // Crashlytics keys and analytics events are sent only when Firebase is not disabled.
        if ( !UGen.firebaseDisabled ){
            
            Firebase.Crashlytics.Crashlytics.SetCustomKey("copy texture", SystemInfo.copyTextureSupport.ToString());
            Firebase.Crashlytics.Crashlytics.SetCustomKey("supports instancing", SystemInfo.supportsInstancing.ToString());
            Firebase.Crashlytics.Crashlytics.SetCustomKey("supports compute", SystemInfo.supportsComputeShaders.ToString());
                        
            UGen.GALogScreen("Load", UGen.ScreenOperation.transition, true);
            UGen.GALogEvent("Launch");
             
            // Carrier data logs NetworkCell and no reachability logs NetworkNone; any local-area
            // connection, wired or wireless, logs NetworkWIFI.
            string reach = Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork ? 
                "NetworkCell" :
                Application.internetReachability == NetworkReachability.NotReachable ? 
                    "NetworkNone" :
                    "NetworkWIFI"; 
            UGen.GALogEvent(reach);

            // Unknown logs ChargingUnknown and Discharging logs ChargingNo; every other battery
            // status logs ChargingYes.
            string charging = SystemInfo.batteryStatus == BatteryStatus.Unknown ?
                "ChargingUnknown" :
                SystemInfo.batteryStatus == BatteryStatus.Discharging ?
                    "ChargingNo" :
                    "ChargingYes"; 
            UGen.GALogEvent(charging);
        }
        
        // Runs whether or not Firebase is disabled.
        QualityManager.Startup();
        
        // A saved limit is restored only when Firebase is enabled and the file exists; int.Parse
        // throws if the file holds anything but an integer.
        if ( !UGen.firebaseDisabled && File.Exists(LoginManager.maxDurationPath)){
            LoginManager.maxDuration = int.Parse( File.ReadAllText(LoginManager.maxDurationPath ) );
            LoginManager.FireBaseSetMaxSessionDuration();
        }
    }
    
    void SceneLoaderLog(string message){
        // Uses error-level logging, but only while isDebug is set.
        if ( isDebug ){
            Debug.LogError(message);
        }
    }

    IEnumerator LoadScene()
    {
        var metadataTime = Time.realtimeSinceStartup;
        SceneLoaderLog("SCENELOADER 1");
        // Clears earlier download state, then polls each frame until both the download manager and
        // server singletons exist, because later steps call into them.
        AssetBundleDownloadManager.ResetDownloadingState();
        while (AssetBundleDownloadManager.instance == null || Server.instance == null)
        {
            yield return null;
        }
        LoadingManager.UseNormalPriorityLoading();
        
        SceneLoaderLog("SCENELOADER 2");
        // The loader scene starts loading here but is awaited only later, so the shader warm-up,
        // Firebase start and bundle URL request overlap with it.
        AsyncOperation ao = BellaRenGlobalConsts.Scenes.LoadSceneAsyncAdditive( SceneType.SceneLoader );
        yield return null;

        // Warms the shader variants once and drops the reference, so any later pass skips the
        // warm-up.
        if (NetworkManager.instance.shaderVariantCollection != null )
        {
            NetworkManager.instance.shaderVariantCollection.WarmUp();
            NetworkManager.instance.shaderVariantCollection = null;
        }

        SceneLoaderLog("SCENELOADER 3");
        u.BellaRenFirebase.InitializeFirebase();
        
        SceneLoaderLog("SCENELOADER 4");
        // Runs alongside LoadScene; its Crashlytics and max-duration work is not awaited here.
        StartCoroutine(FirebaseInitContinue());
        
        AssetBundleDownloadManager.instance.GetAllAssetBundleUrls();
        
        SceneLoaderLog("SCENELOADER 5");
        yield return ao;

        // The Firebase dependency check and download readiness must both be done before the
        // default avatar bundles are requested.
        SceneLoaderLog("SCENELOADER 6");
        while (!u.BellaRenFirebase.dependenciesChecked) yield return null;

        SceneLoaderLog("SCENELOADER 7");
        while (!AssetBundleDownloadManager.isReadyToDownload) yield return null;
        
        SceneLoaderLog("SCENELOADER 8");
        yield return AssetBundleDownloadManager.instance.GetDefaultAvatarItemsAssetBundlesRoutine();
        
        SceneLoaderLog("SCENELOADER 9");
        // The block loader, login and block display scenes load one after another, each awaited
        // before the next starts.
        ao = BellaRenGlobalConsts.Scenes.LoadSceneAsyncAdditive(SceneType.BlockLoader);
        yield return ao;

        SceneLoaderLog("SCENELOADER 10");
        ao = BellaRenGlobalConsts.Scenes.LoadSceneAsyncAdditive( SceneType.Login );
        yield return ao;

        SceneLoaderLog("SCENELOADER 11");
        ao = BellaRenGlobalConsts.Scenes.LoadSceneAsyncAdditive( SceneType.BlockDisplay );
        yield return ao;
        
        SceneLoaderLog("SCENELOADER 12");
        // Priority drops back to below normal once the core scenes are in, and garbage is
        // collected only on low-memory devices.
        LoadingManager.UseBelowNormalPriorityLoading();
        MemoryManager.CollectGarbageOnlyIfLowMemoryDevice();

        // Voxel metadata is set up from bundles only in bundle mode; the wait on the metadata flag
        // below runs either way.
        if (AssetBundleDownloadManager.IsUsingVoxelBundles)
        {
            SceneLoaderLog("SCENELOADER 13");
            AssetBundleDownloadManager.instance.UseHighPriorityLoadingOnNewUser();
            
            SceneLoaderLog("SCENELOADER 14");
            yield return AssetBundleDownloadManager.instance.SetupVoxelMetadataFromAssetBundle();
            
            SceneLoaderLog("SCENELOADER 15");
        }

        SceneLoaderLog("SCENELOADER 16");
        while (!AssetBundleDownloadManager.isDoneDownloadingVoxelMetadata)
        {
            yield return null;
        }
        SceneLoaderLog("SCENELOADER 17");
        // Logged at error level regardless of isDebug, recording the audio start time in seconds
        // since startup.
        Debug.LogError($"AudioStart: {Time.realtimeSinceStartup}");
        
        // The audio manager scene loads only after the voxel metadata is ready.
        ao = BellaRenGlobalConsts.Scenes.LoadSceneAsyncAdditive( SceneType.AudioManager );
        yield return ao;
        
        SceneLoaderLog("SCENELOADER 18");
        // Avatar items, and then every download, must finish before priority drops to low and a
        // background scene is chosen.
        while (!AssetBundleDownloadManager.isDoneDownloadingAvatarItems)
        {
            yield return null;
        }

        SceneLoaderLog("SCENELOADER 19");
        while (!AssetBundleDownloadManager.isDoneDownloading)
        {
            yield return null;
        }
        
        SceneLoaderLog("SCENELOADER 20");
        LoadingManager.UseLowPriorityLoading();

        UGen.LogCrashlytics("[startup] Loading Scene <MountainDay>");
        
        // A background scene is set only when none is set yet: Background if OvermapManager allows
        // leaving the toybox outpost, otherwise MountainDay.
        if ( SaveLoadManager.backgroundScene == SceneType.NONE )
        {
            if (OvermapManager.AllowedToLeaveToyboxOutpost()){
                SaveLoadManager.SetBackgroundScene(SceneType.Background, null);
            }
            else{
                SaveLoadManager.SetBackgroundScene(SceneType.MountainDay, null);                            
            }
        }
    }
}
