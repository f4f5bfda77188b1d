/*
 * Listens to Unity's sceneLoaded event and, when a scene whose name equals sceneLoaded finishes
 * loading, runs ProcessOnSceneFinishedLoading. By default that sends OnSceneFinishedLoadingEvent,
 * and subclasses can override it. Helper methods load sceneToLoad additively or unload
 * sceneToUnload.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using EvviNex;

public class OnSceneLoaded : MonoBehaviour
{
    [SerializeField, Scene] protected string sceneLoaded;

    [SerializeField, Scene] protected string sceneToLoad;
    [SerializeField, Scene] protected string sceneToUnload;
    [SerializeField, Scene] protected string sceneToSetActive;

    protected virtual void Awake()
    {
        SubscribeToSceneLoadedEvent();
    }
    protected virtual void OnEnable()
    {
        SubscribeToSceneLoadedEvent();
    }
    protected virtual void OnDisable()
    {
        UnsubscribeToSceneLoadedEvent();
    }

    private void SubscribeToSceneLoadedEvent()
    {
        // Awake and OnEnable both call this, so removing the handler before adding it keeps a
        // single subscription. Without it the handler would fire twice for each load.
        SceneManager.sceneLoaded -= OnSceneFinishedLoading;
        SceneManager.sceneLoaded += OnSceneFinishedLoading;
    }
    private void UnsubscribeToSceneLoadedEvent()
    {
        SceneManager.sceneLoaded -= OnSceneFinishedLoading;
    }

    private void OnSceneFinishedLoading(Scene scene, LoadSceneMode mode)
    {
        // The match is by name only, so a scene with that name triggers this in either load mode.
        if (scene.name == sceneLoaded)
        {
            ProcessOnSceneFinishedLoading();
        }
    }

    private void LoadSceneToLoad()
    {
        if(!sceneToLoad.IsNullOrEmpty())
        {
            SceneManager.LoadSceneAsync(sceneToLoad, LoadSceneMode.Additive);
        }
    }
    protected void UnloadScene()
    {
        if (!sceneToUnload.IsNullOrEmpty())
        {
            // Only a scene that is currently loaded is passed to UnloadSceneAsync.
            if (SceneManager.GetSceneByName(sceneToUnload).isLoaded)
            {
                SceneManager.UnloadSceneAsync(sceneToUnload);
            }
        }
    }

    public UnityEvent OnSceneFinishedLoadingEvent = new UnityEvent();
    protected virtual void ProcessOnSceneFinishedLoading()
    {
        OnSceneFinishedLoadingEvent.SendEvent();
    }
}
