using UnityEngine;
using UnityEngine.SceneManagement;
using EvviNex;

public class OvermapOnSceneLoaded : OnSceneLoaded
{
    protected override void ProcessOnSceneFinishedLoading()
    {
        base.ProcessOnSceneFinishedLoading();

        // Set scene as active if scene to set active is not null or empty
        if (sceneToSetActive.IsNullOrEmpty() == false)
        {
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(sceneToSetActive));
        }

        // Unloading runs after the new active scene is set.
        UnloadScene();
    }
}
