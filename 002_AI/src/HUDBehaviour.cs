/*
 * Generic singleton base for HUD panels. The first instance to Awake, or one registered earlier
 * through SetInstanceBeforeAwake, becomes the static instance of its concrete type T. OnDestroy
 * clears that instance only when the same object is destroyed. Subclasses expose their root
 * GameObject and implement the two refresh hooks.
 */
using System.Collections;
using UnityEngine;

internal abstract class HUDBehaviour<T> : MonoBehaviour where T : HUDBehaviour<T>
{
  private static bool isSetBeforeAwake;
  internal static T instance;

  protected abstract GameObject container { get; }

  internal abstract void RefreshForContext();

  internal abstract void Refresh();

  internal static bool IsInstanceNull => (UnityEngine.Object) HUDBehaviour<T>.instance == (UnityEngine.Object) null;

  internal static IEnumerator WaitForInstanceToInitialize()
  {
    // Coroutine helper that yields one frame at a time until an instance is registered.
    while (HUDBehaviour<T>.IsInstanceNull)
      yield return (object) null;
  }

  internal static void SetInstanceBeforeAwake(T newInstance)
  {
    // Does nothing if an instance already exists; otherwise the flag keeps the later Awake from
    // being logged as a duplicate.
    if (!((UnityEngine.Object) HUDBehaviour<T>.instance == (UnityEngine.Object) null))
      return;
    HUDBehaviour<T>.instance = newInstance;
    HUDBehaviour<T>.isSetBeforeAwake = true;
  }

  protected virtual void Awake()
  {
    if ((UnityEngine.Object) HUDBehaviour<T>.instance != (UnityEngine.Object) null)
    {
      // The flag does not check identity, so once it is set any Awake that finds an instance
      // returns quietly. Without it, the duplicate is logged and the first instance stays
      // registered.
      if (HUDBehaviour<T>.isSetBeforeAwake)
        return;
      Debug.LogError((object) ("More than one Singleton: " + (object) this + " and " + (object) HUDBehaviour<T>.instance));
    }
    else
      HUDBehaviour<T>.instance = (T) this;
  }

  protected virtual void OnDestroy()
  {
    if ((UnityEngine.Object) this != (UnityEngine.Object) HUDBehaviour<T>.instance)
    {
      Debug.LogError((object) ("Singleton not single: " + (object) this + " != " + (object) HUDBehaviour<T>.instance));
      if (!((UnityEngine.Object) HUDBehaviour<T>.instance == (UnityEngine.Object) null))
        return;
      Debug.LogError((object) "It may be that base.Awake() was not called.");
    }
    else
      HUDBehaviour<T>.instance = default (T);
  }
}
