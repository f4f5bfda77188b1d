using System.Collections;
using UnityEngine;

/// <summary>
/// Each closed type T has its own static instance, claimed by the first Awake or by
/// SetInstanceBeforeAwake.
/// </summary>
public class SingleMonoBehaviour<T> : MonoBehaviour where T : SingleMonoBehaviour<T>
{
    public static T instance;

    /// <summary>
    /// Once set, duplicate Awake calls stop logging errors.
    /// </summary>
    private static bool isSetBeforeAwake = false;
    
    public static bool IsInstanceNull => instance == null;

    public virtual bool isDebug => false;

    /// <summary>
    /// Yields one frame at a time until an instance is registered.
    /// </summary>
    public static IEnumerator WaitForInstanceToInitialize() {
        while (IsInstanceNull)
            yield return null;
    }

    public static void SetInstanceBeforeAwake(T newInstance) {
        // Later calls are ignored once an instance exists.
        if (instance == null) {
            instance = newInstance;
            isSetBeforeAwake = true;
        }
    }
    
    protected virtual void Awake()
    {
        // Check if the Singleton is not single.
        if (instance != null) {
            if (!isSetBeforeAwake)
                Debug.LogError($"More than one Singleton: {this} and {instance}");
        }
        else
            instance = this as T;
    }
    
    protected virtual void OnDestroy() {
        // Only the registered object clears instance; destroying a duplicate leaves it in place.
        if (this != instance) {
            Debug.LogError($"Singleton not single: {this} != {instance}");
            if (instance == null)
                Debug.LogError("It may be that base.Awake() was not called.");
        }
        else
            instance = null;
    }
}
