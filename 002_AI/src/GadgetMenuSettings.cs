/*
 * Reuses the screenshot offset, rotation and scale fields unchanged for gadget menu display.
 */
using UnityEngine;

[System.Serializable]
public class GadgetMenuSettings : ScreenshotSettings
{}
