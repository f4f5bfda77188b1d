using UnityEngine;
using Sirenix.OdinInspector;
using DG.Tweening;

[System.Serializable]
public class GadgetMountSettings : ScreenshotSettings
{
}
