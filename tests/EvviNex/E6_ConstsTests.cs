/*
 * Checks the scene helpers from BellaRenGlobalConsts, which load and unload scenes additively by
 * SceneType and refuse types outside the scene collection, along with the store link, the platform
 * checks and the layer masks. Scenes come from builders registered on the engine host, and the
 * platform is one the host lets the test set.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static BellaRenGlobalConsts;

namespace Tests.EvviNexLib
{
    public class E6_Tests : EngineTest
    {
        [Fact]
        public void E6_ScenesLoadAdditivelyByTypeAndPlatformChecksHold()
        {
            EngineHost.RegisterScene("Audio", () => new GameObject("AudioRoot"));
            EngineHost.RegisterScene("Overmap", () => new GameObject("MapRoot"));
            var main = SceneManager.GetActiveScene();
            // Both forms, the SceneType extension and Scenes.LoadSceneAsyncAdditive, return an
            // operation that is polled until done.
            var ops = new[] { SceneType.Audio.LoadSceneAsyncAdditive(), Scenes.LoadSceneAsyncAdditive(SceneType.Overmap) };
            EngineHost.RunUntil(() => ops[0].isDone && ops[1].isDone, 10);
            Assert.NotNull(GameObject.Find("AudioRoot"));
            Assert.NotNull(GameObject.Find("MapRoot"));
            Assert.Equal(main, SceneManager.GetActiveScene()); // additive: the active scene stays
            // Three scenes: the one active at the start plus the two added.
            Assert.Equal(3, SceneManager.sceneCount);
            // Scenes.Audio holds the scene's path.
            Assert.Equal(Scenes.Audio, SceneManager.GetSceneByName("Audio").path);

            var unload = SceneType.Audio.UnloadSceneAsync();
            EngineHost.RunUntil(() => unload.isDone, 10);
            Assert.Null(GameObject.Find("AudioRoot"));
            Assert.NotNull(GameObject.Find("MapRoot"));
            // a SceneType outside the collection is refused
            Assert.False(SceneType.ScreenshotRenders.IsInSceneCollection());
            // Instead of an operation, the call returns null.
            Assert.Null(SceneType.ScreenshotRenders.LoadSceneAsyncAdditive());

            // MarketLink follows Application.identifier each time it is read, so the NA suffix
            // selects the NA store link.
            Application.identifier = "com.bellaren.playquirkNA";
            Assert.Equal(PlayStoreNAUrl, MarketLink);
            Application.identifier = "com.bellaren.playquirk";
            Assert.Equal(PlayStoreUrl, MarketLink);
            EngineHost.Platform = RuntimePlatform.IPhonePlayer;
            Assert.True(IsMobilePlatform() && IsIOSPlatform() && !IsStandalonePlatform());
            EngineHost.Platform = RuntimePlatform.WindowsPlayer;
            Assert.True(IsStandalonePlatform() && !IsMobilePlatform());
        }

        [Fact]
        public void E6_LayerMasksMatchTheLayerChecks()
        {
            var go = new GameObject("cube") { layer = Layer.kinematicCube };
            Assert.True(go.IsLayerBlock() && go.IsLayerVoxel() && !go.IsLayerPlayerOrAi());
            // The mask of the object's own layer shares a bit with cubeMask.
            Assert.NotEqual(0, Layer.cubeMask & Layer.GetMask(go.layer));
            go.layer = Layer.pickup;
            Assert.True(go.IsLayerVoxel() && !go.IsLayerBlock());
            go.layer = Layer.bot;
            Assert.True(go.IsLayerBot() && go.IsLayerPlayerOrAi() && !go.IsLayerVoxel());
            Assert.Equal(Layer.terrainMask | Layer.cubeMask, Layer.constructionLayersMask);
            // The two masks share no bit, so the construction mask is their plain union.
            Assert.Equal(0, Layer.cubeMask & Layer.terrainMask);
        }
    }
}
