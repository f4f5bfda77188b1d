/*
 * Voxel with a weather type; enabling it makes the camera weather manager recheck the weather.
 */
using Photon.Pun;
using UnityEngine;

public class WeatherVoxel : VoxelData
{
	[SerializeField]
	internal WeatherType weatherType;

	void OnEnable()
	{
		SingleMonoBehaviour<CameraWeatherManager>.instance.CheckWeatherCondition();
	}
}
