using UnityEngine;

/// <summary>
/// Only acts in developer builds while previewing a level gizmo.
/// </summary>
sealed class SceneHacker : MonoBehaviour 
{
	private void OnEnable()
	{
		if (!Developer.isDeveloper)
			return;
		if (!SaveLoadManager.isLevelGizmo)
			return;

		// Load the background scene, otherwise we would spend a long time loading it in the middle of photon entering the room, which isnt ideal.
		// Additionally, there is no reason for it to be loaded after the opener for a gizmo
		SaveLoadManager.SetBackgroundScene(BellaRenGlobalConsts.SceneType.DevEnvironment, null);

		// We need to tweak some values to make gizmos work nicely.
		// do it here because doing it in the awake of the scene hacker only works in developer scene. In other scenes the values have already been set
		var buildSettings = GameStateManager.instance.groundPlaneConstruction.GetComponent<BoxCollider>();
		var size = buildSettings.size;
		size.x = 1000; // so it covers the whole screen - even when the screen is very wide
		size.z = 1000; // not needed but why not!
		buildSettings.size = size; // So the ground plane is really big
		QualitySettings.shadowDistance = 100; // So when the ground plane is off, we dont have a shadow sharp edge as well.

	} // OnEnable

} // SceneHacker
