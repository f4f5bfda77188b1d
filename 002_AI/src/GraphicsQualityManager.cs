/*
 * Forwards a chosen graphics quality index to SettingsManager.quality and exposes one string
 * constant.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;

public static class GraphicsQualityManager
{
	public const string noShadowsSuffix = "NoShadows";

	public static void UpdateQuality(int index)
	{
		SettingsManager.quality = index;
	}

}
