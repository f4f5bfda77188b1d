/*
 * Placement offset, rotation and scale, defaulting to zero offset, zero rotation and scale 1.
 */
using UnityEngine;

[System.Serializable]
public class ScreenshotSettings
{
	public Vector3 PositionOffset = Vector3.zero;

	public Vector3 Rotation = Vector3.zero;

	public float Scale = 1f;
}
