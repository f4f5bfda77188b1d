/*
 * Gives each subclass T a single static instance that persists across scene loads. The first Awake
 * claims the slot and later duplicates destroy their own GameObject. OnDestroy clears the slot
 * only when the registered instance goes. WaitForInstanceToInitialize yields frames until the slot
 * is set.
 */
using System.Collections;
using UnityEngine;

public class PersistantSingletonMonobehaviour<T> : MonoBehaviour where T : PersistantSingletonMonobehaviour<T>
{
	public static T instance;

	public virtual bool isDebug => false;

	public static bool IsInstanceNull => instance == null;

	public static IEnumerator WaitForInstanceToInitialize()
	{
		while (IsInstanceNull)
		{
			yield return null;
		}
	}

	protected virtual void Awake()
	{
		if ((Object)instance != (Object)null)
		{
			Object.Destroy(base.gameObject);
			return;
		}
		instance = (T)this;
		// Only root objects are marked DontDestroyOnLoad; a child instance is still registered but
		// lives and dies with its parent.
		if ((Object)base.gameObject.transform.parent == (Object)null)
		{
			Object.DontDestroyOnLoad(base.gameObject);
		}
	}

	protected virtual void OnDestroy()
	{
		if (!((Object)this != (Object)instance))
		{
			instance = null;
		}
	}
}
