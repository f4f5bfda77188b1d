using UnityEngine;

/// <summary>
/// Gives a modal content type a static instance. The first object to wake claims it, and only that
/// object clears it on destroy; any other object logs an error instead.
/// </summary>
public class SingleModalContent<T> : ModalContent where T : SingleModalContent<T>
{
    public static T instance;

    protected virtual void Awake()
    {
        if (instance == null)
        {
            instance = (T)this;
        }
    }

    protected virtual void OnDestroy()
    {
        if (this != instance)
        {
            Debug.LogError("Singleton not single: " + this + " != " + instance);
            return;
        }

        instance = null;
    }
}
