using UnityEngine;

/// <summary>
/// Lighting for a UI scene (e.g. the overmap): UpdateSceneLight saves the scene light and applies
/// this object's settings; ResetSceneLight puts the saved values back.
/// </summary>
public class UILightObject : MonoBehaviour
{
    [SerializeField] private Color lightColor = Color.white;
    [SerializeField] private float lightIntensity = 1f;
    [SerializeField] private Color ambientColor = new Color(.5f, .5f, .5f, 1f);

    public bool HasResetLightData { get; set; }

    private Color savedColor, savedAmbient;
    private float savedIntensity;
    private Light sceneLight;

    public void UpdateSceneLight()
    {
        var lm = LightManager.instance;
        sceneLight = lm != null ? lm.GetComponent<Light>() : null;
        // Saves the scene light only once until ResetSceneLight clears the flag, so a second
        // UpdateSceneLight cannot overwrite the saved values with this object's own settings.
        if (!HasResetLightData && lm != null)
        {
            savedAmbient = lm.ambientLightColor;
            if (sceneLight != null) { savedColor = sceneLight.color; savedIntensity = sceneLight.intensity; }
            HasResetLightData = true;
        }
        if (lm == null) return;
        lm.SetLightColor(lightColor);
        lm.SetLightIntensity(lightIntensity);
        lm.SetAmbientLightColor(ambientColor);
    }

    public void ResetSceneLight()
    {
        var lm = LightManager.instance;
        if (!HasResetLightData || lm == null) return;
        // Colour and intensity are restored only when a scene light was found, because only then
        // were they saved.
        if (sceneLight != null) { lm.SetLightColor(savedColor); lm.SetLightIntensity(savedIntensity); }
        lm.SetAmbientLightColor(savedAmbient);
        HasResetLightData = false;
    }
}
