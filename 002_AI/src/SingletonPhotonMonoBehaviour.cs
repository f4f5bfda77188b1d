/*
 * Each subclass T keeps a static reference to its most recently awakened object, and clears it
 * when an instance is destroyed.
 */
using UnityEngine;

public class SingletonPhotonMonoBehaviour<T> : PhotonMonoBehaviour where T: SingletonPhotonMonoBehaviour<T>
{
    public static T instance;

    protected override void Awake()
    {
        instance = (T)this;
        base.Awake();
    }

    protected virtual void OnDestroy()
    {
        instance = null;
    }
}
