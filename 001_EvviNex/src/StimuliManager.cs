/*
 * Wipes the current scene and loads the scene named in _sceneName, reachable through the static
 * instance set in Awake.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

internal sealed class StimuliManager : MonoBehaviour
{
    internal static StimuliManager instance;

    [SerializeField]
    private string _sceneName;

    private void Awake()
    {
        instance = this;
    }

    public void UE_ShowScene()
    {
        Component[] array = FindObjectsOfType<Component>();
        foreach (Component component in array)
        {
            Destroy(component.gameObject);
        }

        // Removes the routine host at once, unlike the deferred Destroy calls above.
        DestroyImmediate(FindObjectOfType<EvviNex.TRoutines.Internal.RoutineUnityHost>());
        SceneManager.LoadScene(_sceneName);
    }
}
