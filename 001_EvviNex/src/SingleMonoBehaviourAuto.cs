using Sirenix.OdinInspector;
using UnityEngine;

/// <summary>
/// A SingleMonoBehaviour whose instance is found or created (on a new GameObject) when first read.
/// </summary>
public class SingleMonoBehaviourAuto<T> : MonoBehaviour where T : SingleMonoBehaviourAuto<T>
{
    static T _instance;

    public static T instance
    {
        get
        {
            if (_instance == null) _instance = FindObjectOfType<T>();
            if (_instance == null) _instance = new GameObject(typeof(T).Name).AddComponent<T>();
            return _instance;
        }
    }

    protected virtual void Awake() { if (_instance == null) _instance = (T)this; }

    protected virtual void OnDestroy() { if (_instance == this) _instance = null; }
}

/// <summary>
/// SingleMonoBehaviour over Odin's SerializedMonoBehaviour: instance is the scene's object once it has woken
/// (null before; callers wait for it).
/// </summary>
public class SerializedSingleMonoBehaviour<T> : SerializedMonoBehaviour where T : SerializedSingleMonoBehaviour<T>
{
    public static T instance;

    protected virtual void Awake()
    {
        if (instance != null) Debug.LogError($"More than one Singleton: {this} and {instance}");
        else instance = (T)this;
    }

    protected virtual void OnDestroy() { if (instance == this) instance = null; }
}
