using UnityEngine;

/// <summary>
/// Weather effects around the camera: the level's active weather blocks choose rain or snow
/// (the last one found wins); CheckWeatherCondition re-reads them whenever blocks change.
/// </summary>
public class CameraWeatherManager : SingleMonoBehaviour<CameraWeatherManager>
{
    [SerializeField] private GameObject rainEffect;
    [SerializeField] private GameObject snowEffect;

    internal WeatherType current { get; private set; } = WeatherType.None;

    public void CheckWeatherCondition()
    {
        var weather = WeatherType.None;
        foreach (var w in FindObjectsOfType<WeatherVoxel>())
            if (w.isActiveAndEnabled) weather = w.weatherType;
        current = weather;
        if (rainEffect != null) rainEffect.SetActive(weather == WeatherType.Rain);
        if (snowEffect != null) snowEffect.SetActive(weather == WeatherType.Snow);
    }
}
