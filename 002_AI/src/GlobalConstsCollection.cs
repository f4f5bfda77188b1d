/*
 * Holds project-wide settings as one inspector asset, grouped into tabs for store links,
 * per-platform build data, scenes and an admin string. MarketLink picks one of the two Play Store
 * URLs from the running app's identifier. An editor button rebuilds the scene table by walking
 * SceneType, making one entry per value except None. That button and inspector edits of a scene
 * name both derive paths through Scenes.GetScenePath, so the path format lives in one place.
 */
using System;
using Sirenix.OdinInspector;
using EvviNex;
using UnityEngine;

[CreateAssetMenu(fileName = "GlobalConstsCollection", menuName = "BellaRenData/Collections/GlobalConstsCollection", order = 20)]
public class GlobalConstsCollection : SerializedScriptableObject
{
	public static string ParentFolderOfAssetFolder
	{
		get
		{
			// Replace removes every occurrence of the substring, so a data path such as
			// /Work/Game/Assets becomes /Work/Game/ with its trailing slash kept.
			return Application.dataPath.Replace("Assets", "");
		}
	}

	public string MarketLink
	{
		get
		{
			// This is a substring match: any identifier containing this text gets the NA link, and
			// every other build falls back to PlayStoreUrl.
			if (Application.identifier.Contains("com.bellaren.playquirkNA"))
			{
				return PlayStoreNAUrl;
			}
			return PlayStoreUrl;
		}
	}

	public enum SceneType
	{
		/// <summary>
		/// None is -1, so the real scenes are numbered 0 to 16 and None stays out of the scene
		/// table.
		/// </summary>
		None = -1,
		LoadingScene,
		NonVoxelFarmMobile,
		PhotonPool,
		PrefabLoader,
		Audio,
		HomeMountain,
		MountainDay,
		Overmap,
		MountainDayMedium,
		MountainDayLarge,
		MesaRaceDay,
		DevEnvironment,
		MtQjiSunset,
		AssetBundles,
		MesaRaceOutpost,
		MountainNightLarge,
		ScreenshotRenders
	}

	[Serializable]
	[InlineProperty]
	public struct SceneData
	{
		public SceneType SceneType;

		[OnValueChanged(nameof(UpdateScenePath))]
		public string SceneName;

		[ReadOnly]
		public string ScenePath;

		void UpdateScenePath()
		{
			ScenePath = Scenes.GetScenePath(SceneName);
		}
	}

	public class Scenes
	{
		public static string GetScenePath(string sceneName)
		{
			return "Assets/Scenes/" + sceneName + ".unity";
		}
	}

	[Serializable]
	[InlineProperty]
	public struct PlatformData
	{
		public string BuildPlatform;
		public RuntimePlatform RuntimePlatform;
	}

	private const string settingsGroup = " Settings";
	[TabGroup(adminSettingsGroup, Order = 60)]
	public string KelliMacHash = "robin";
	[TabGroup(urlSettingsGroup, Order = 40)]
	public string PlayStoreNAUrl = "market://details?id=com.bellaren.playquirkNA/";
	[TabGroup(urlSettingsGroup, Order = 40)]
	public string PlayStoreUrl = "market://details?id=com.bellaren.playquirk/";
	[TabGroup(urlSettingsGroup, Order = 40)]
	public string iOSAppStoreUrl = "itms-apps://itunes.apple.com/us/app/apple-store/idYOUR_APP_ID?mt=8";

	private const string platformSettingsGroup = "Platform Settings";
	private const string sceneSettingsGroup = "Scene Settings";
	private const string adminSettingsGroup = "Admin Settings";
	private const string urlSettingsGroup = "URL Settings";
	[SerializeField, TabGroup(sceneSettingsGroup), InlineProperty]
	SceneData[] sceneDataCollection;
	[TabGroup(sceneSettingsGroup), PropertySpace(16), Button("Update Scenes Collection", ButtonSizes.Medium)]
	void UpdateSceneCollectionInEditor()
	{
		var values = (SceneType[])Enum.GetValues(typeof(SceneType));
		// Enum.GetValues sorts by unsigned value, so None (-1, all bits set) comes last. The array
		// holds one slot per real scene: the 17 real values at i = 0 to 16 fill it, and None at i
		// = 17 is skipped.
		sceneDataCollection = new SceneData[values.Length - 1];

		values.For((i, scene) =>
		{
			if (scene != SceneType.None)
			{
				sceneDataCollection[i] = new SceneData
				{
					SceneType = scene,
					SceneName = scene.ToString(),
					ScenePath = Scenes.GetScenePath(scene.ToString())
				};
			}
		});
	}

	[InlineProperty, PropertySpace(16), TabGroup(platformSettingsGroup, Order = 50)]
	public PlatformData iOSPlatform;

	[InlineProperty, PropertySpace(16), TabGroup(platformSettingsGroup, Order = 50)]
	public PlatformData AndroidPlatform;

	[InlineProperty, PropertySpace(16), TabGroup(platformSettingsGroup, Order = 50)]
	public PlatformData StandalonePlatform;

	[InlineProperty, PropertySpace(16), TabGroup(platformSettingsGroup, Order = 50)]
	public PlatformData WindowsPlatform;

	[InlineProperty, PropertySpace(16), TabGroup(platformSettingsGroup, Order = 50)]
	public PlatformData OSXPlatform;

}
