/*
 * Boots the first scene against a local game server and checks its start-up. It covers the scene
 * load order, block loading, the quality level and screen resolution, and the loading-tip
 * rotation. It also checks which asset bundles the download manager keeps and how the quality
 * level follows the GPU when none is stored. Every scene type is registered so that loading it
 * only records its name, and the constructor resets the static load state an earlier run may
 * leave. Scene builds the loader objects inside EngineHost.Build, and Collection wraps prefabs in
 * a VoxelPrefabCollection.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Tests.Network
{
    public class N6_Tests : EngineTest
    {
        readonly GameServer.Server srv = GameServer.Server.Start();
        /// <summary>
        /// Names of the scenes loaded so far, in load order, filled by the handlers registered in
        /// the constructor.
        /// </summary>
        readonly List<string> scenes = new List<string>();
        /// <summary>
        /// Two block prefabs, used as the local collection and as the content of the voxels-dev
        /// bundle.
        /// </summary>
        readonly GameObject[] blocks = { EngineHost.CreatePrefab("blockRed"), EngineHost.CreatePrefab("blockBlue") };

        public N6_Tests()
        {
            // Each SceneType name is registered so that loading it only appends the name to
            // scenes.
            foreach (var n in System.Enum.GetNames(typeof(BellaRenGlobalConsts.SceneType))) EngineHost.RegisterScene(n, () => scenes.Add(n));
            GameStateManager.gameState = GameState.earlyMenus;
            SaveLoadManager.backgroundScene = BellaRenGlobalConsts.SceneType.NONE; typeof(SaveLoadManager).GetField("sceneLoadOperation", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);   // no scene swap under way (an earlier run's never ends)
            // Blocks, prefab-loaded listeners and download state are cleared so that an earlier
            // test's blocks and callbacks cannot satisfy this test's waits.
            SaveLoadManager.SetBlockPrefabs(null);
            PrefabLoader.onPrefabsLoaded = null;
            AssetBundleDownloadManager.ResetDownloadingState();
        }

        /// <summary>
        /// Restores the screen size and GPU name that the tests change, before base disposal.
        /// </summary>
        public override void Dispose() { srv.Stop(); Screen.width = 1920; Screen.height = 1080; SystemInfo.graphicsDeviceName = "Null Device"; base.Dispose(); }

        // The first scene's loader, bundle manager, block loader and splash, as the scene holds them.
        SplashScreen Scene(AssetBundleMode mode, VoxelPrefabCollection local)
        {
            SplashScreen splash = null;
            // The loader and managers are added inside one Build call; the bundle mode and the
            // local collection go into private fields, and the splash gets a tip label under a
            // canvas.
            EngineHost.Build(() =>
            {
                Add<SceneLoader>(); Add<u.Server>(); Add<NetworkManager>(); Add<SaveLoadManager>();
                Set(Add<AssetBundleDownloadManager>(), "assetBundleMode", mode);
                Set(Add<PrefabLoader>(), "voxelPrefabCollection", local);
                var canvas = Add<Canvas>();
                splash = new GameObject("Splash").AddComponent<SplashScreen>(); splash.transform.parent = canvas.transform;
                Set(splash, "loadingText", new GameObject("Tip").AddComponent<TMPro.TextMeshProUGUI>());
            });
            return splash;
        }

        static VoxelPrefabCollection Collection(string name, GameObject[] prefabs)
        {
            var c = ScriptableObject.CreateInstance<VoxelPrefabCollection>(); c.name = name;
            // prefabCollection is private, so it is set by name.
            Set(c, "prefabCollection", prefabs);
            return c;
        }

        [Fact]
        public void N6_SceneLoaderBootsInOrderWithBlocksQualityAndTips()
        {
            // 2400 by 1080 is about 2.22 : 1.
            Screen.width = 2400; Screen.height = 1080;                       // a 2.22 phone
            SettingsManager.mobileQualitySettings = QualitySetting.Low;      // the player's stored choice
            bool loaded = false; PrefabLoader.AddListener(() => loaded = true);
            var splash = Scene(AssetBundleMode.NoBundles, Collection("VoxelPrefabCollection", blocks));
            var tip = Get<TMPro.TextMeshProUGUI>(splash, "loadingText");

            // Runs with a limit of 600 until a background scene is chosen, which is the last scene
            // in the asserted boot order.
            Assert.True(EngineHost.RunUntil(() => SaveLoadManager.backgroundScene != BellaRenGlobalConsts.SceneType.NONE, 600));
            Assert.Equal(new[] { "SceneLoader", "BlockLoader", "Login", "BlockDisplay", "AudioManager", "Background" }, scenes);
            Assert.True(loaded && SaveLoadManager.instance.AreBlocksLoaded());
            Assert.Equal("Blocks", splash.blockStatus);
            Assert.Equal(QualitySetting.Low, QualityManager.quality);
            EngineHost.Step(2);                                              // the resolution update waits a frame
            Assert.Equal((1480, 720), (Screen.width, Screen.height));        // medium screen, low render size
            // The render size is three quarters of the screen size on each axis: 1480 × 0.75 =
            // 1110 and 720 × 0.75 = 540.
            Assert.Equal(new Vector2Int(1110, 540), ScreenResolutionManager.renderResolution);

            var first = tip.text;
            Assert.False(string.IsNullOrEmpty(first));
            EngineHost.RunFor(5.2f);
            Assert.NotEqual(first, tip.text);                                // a new tip every 5 s while loading
            // Draws 41 tips in a row: the first 40 are all different and the 41st repeats the
            // first, so tips come without repeats in a cycle of 40 that then starts again from the
            // same tip.
            var cycle = Enumerable.Range(0, 41).Select(_ => SceneLoader.GetRandomTip()).ToList();
            Assert.Equal(40, cycle.Take(40).Distinct().Count());
            Assert.Equal(cycle[0], cycle[40]);
        }

        [Fact]
        public void N6_BundlesFilteredByModeAndVersionThenVoxelsDownloaded()
        {
            var fromBundle = new[] { EngineHost.CreatePrefab("bundleBlock") };
            AssetBundle.Register("voxels-live", Collection("VoxelPrefabCollection", fromBundle));
            AssetBundle.Register("voxels-dev", Collection("VoxelPrefabCollection", blocks));
            // Describes a bundle as the server lists it: its key and version, a URL to the stored
            // bytes, the current platform's build target as its tag, and metadata with the bundle
            // type and mode.
            JObject Bundle(string name, AssetBundleMode mode, string version) => JObject.FromObject(new
            {
                key = name, version, asset = srv.FileUrl(srv.State.SaveFile(AssetBundle.BytesFor(name), "bundle")),
                tags = new[] { BellaRenGlobalConsts.GetCurrentPlatformBuildTargetName() },
                meta = new { bundle_name = name, bundle_type = (int)AssetBundleType.VoxelMetadata, Mode = (int)mode },
            });
            srv.Bundles.Add(Bundle("voxels-dev", AssetBundleMode.Dev, AssetBundleDownloadManager.defaultVersion));   // other mode
            srv.Bundles.Add(Bundle("voxels-old", AssetBundleMode.Default, "0.0.1"));                                  // other version
            srv.Bundles.Add(Bundle("voxels-live", AssetBundleMode.Default, AssetBundleDownloadManager.defaultVersion));
            Scene(AssetBundleMode.Default, null);                           // blocks come only from the bundle

            Assert.True(N1_Tests.Wait(() => AssetBundleDownloadManager.isDoneDownloadingVoxelMetadata && AssetBundleDownloadManager.isDoneDownloading));
            Assert.True(SaveLoadManager.instance.AreBlocksLoaded());
            // Of the three listed bundles only voxels-live is kept: voxels-dev has the other mode
            // and voxels-old the other version.
            var kept = Get<List<AssetsBundleUrlResponse.AssetBundleUrl>>(AssetBundleDownloadManager.instance, "assetBundleUrlResponses");
            Assert.Equal(new[] { "voxels-live" }, kept.Select(b => b.key));
            // The same array as the bundle's prefabs, because the scene's local collection is
            // null.
            Assert.Equal(fromBundle, SaveLoadManager.prefabs);               // the bundle's blocks, handed over by the PrefabLoader
        }

        [Theory]   // with no stored choice the chip decides (a device with 2 GB or less stays Low)
        [InlineData("Adreno (TM) 640", QualitySetting.Fancy)]
        [InlineData("Mali-G52", QualitySetting.Medium)]
        [InlineData("Mali-T628", QualitySetting.Low)]
        [InlineData("Apple A9 GPU", QualitySetting.High)]
        [InlineData("Some Desktop GPU", QualitySetting.Medium)]
        public void N6_QualityFollowsTheGpuWhenUnset(string gpu, QualitySetting expected)
        {
            // Unspecified means no stored choice, so Startup picks the level from the GPU name set
            // next.
            SettingsManager.mobileQualitySettings = QualitySetting.Unspecified;
            SystemInfo.graphicsDeviceName = gpu;
            QualityManager.Startup();
            Assert.Equal(QualityManager.isLowMem ? QualitySetting.Low : expected, QualityManager.quality);
        }
    }
}
