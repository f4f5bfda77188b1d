/*
 * A ScriptableObject asset type, creatable from Unity's Create menu, that declares no members of
 * its own.
 */
using UnityEngine;
using Sirenix.OdinInspector;

[CreateAssetMenu(fileName = "ScreenshotSettingsDataCollection", menuName = "UGenData/Collections/ScreenshotSettingsDataCollection", order = 50)]
public class ScreenshotSettingsDataCollection : SerializedScriptableObject {

}
