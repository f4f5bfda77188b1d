/*
 * Lets a SceneType call the BellaRenGlobalConsts.Scenes helpers as extension methods; each one
 * forwards its scene to the same-named helper and returns its result.
 */
using UnityEngine;
using static BellaRenGlobalConsts;

/// <summary>Extension forms of the BellaRenGlobalConsts.Scenes helpers.</summary>
public static class SceneTypeEx
{
    public static bool IsInSceneCollection(this SceneType scene) => Scenes.IsInSceneCollection(scene);
    public static AsyncOperation LoadSceneAsyncAdditive(this SceneType scene) => Scenes.LoadSceneAsyncAdditive(scene);
    public static AsyncOperation UnloadSceneAsync(this SceneType scene) => Scenes.UnloadSceneAsync(scene);
}
