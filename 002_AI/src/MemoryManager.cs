/*
 * Releases unused assets based on two public byte counters, which the unload paths reset to zero.
 * Init hooks OnLowMemory to Unity's low-memory event. That handler clears the avatar atlas cache.
 * It then unloads if resources may be pending, or else only resets the garbage counter.
 */
using UnityEngine;

public static class MemoryManager
{
	public static byte mightHaveUnusedResourcesCounter;

	public static byte mightHaveGarbageCounter;

	private static int counter;

	public static void Init()
	{
		Application.lowMemory += OnLowMemory;
	}

	public static void UnloadResourcesAndCollectGarbage()
	{
		mightHaveUnusedResourcesCounter = 0;
		mightHaveGarbageCounter = 0;
		Resources.UnloadUnusedAssets();
	}

	public static bool UnloadResourcesAndCollectGarbageIfAppropriate()
	{
		// Thresholds are 60 (low), 120 (medium) and 234 (high). On a medium device a counter of
		// 119 returns false, while 120 unloads and returns true. A memory level matching no case
		// unloads at once.
		switch (QualityManager.memory)
		{
		case QualityManager.Memory.low:
			if (mightHaveUnusedResourcesCounter < 60)
			{
				return false;
			}
			break;
		case QualityManager.Memory.medium:
			if (mightHaveUnusedResourcesCounter < 120)
			{
				return false;
			}
			break;
		case QualityManager.Memory.high:
			if (mightHaveUnusedResourcesCounter < 234)
			{
				return false;
			}
			break;
		}
		UnloadResourcesAndCollectGarbage();
		return true;
	}

	public static void UnloadResourcesAndCollectGarbageIfLowMemoryDevice()
	{
		if (QualityManager.isLowMem)
		{
			UnloadResourcesAndCollectGarbage();
		}
	}

	public static void CollectGarbageOnly()
	{
		mightHaveGarbageCounter = 0;
	}

	public static void CollectGarbageOnlyIfLowMemoryDevice()
	{
		if (QualityManager.isLowMem)
		{
			CollectGarbageOnly();
		}
	}

	public static void OnLowMemory()
	{
		AtlasAvatarTextures.ClearCache();
		if (mightHaveUnusedResourcesCounter == 0)
		{
			if (mightHaveGarbageCounter != 0)
			{
				CollectGarbageOnly();
			}
		}
		else
		{
			UnloadResourcesAndCollectGarbage();
		}
	}
}
