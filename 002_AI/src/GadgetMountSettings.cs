/*
 * Adds nothing to ScreenshotSettings and gives mount placement a serializable type of its own.
 */
using UnityEngine;
using Sirenix.OdinInspector;

[System.Serializable]
public class GadgetMountSettings : ScreenshotSettings
{
}
