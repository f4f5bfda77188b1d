/*
 * Remembers the light's colour and intensity from Awake as the base that flashes fade back to and
 * that RestoreColor reapplies. At most one timed effect runs at a time, tracked in effect, and
 * starting another or restoring cancels it where it stands.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Owns the scene's main light: colour flashes, desaturation pulses and temporary colour/intensity
/// overrides that RestoreColor undoes.
/// </summary>
public class LightManager : SingleMonoBehaviour<LightManager>
{
    [SerializeField] private Light mainLight;

    private Color baseColor = Color.white;
    private float baseIntensity = 1f;
    private Color baseAmbient = Color.gray;
    private Coroutine effect;

    public Color ambientLightColor { get; private set; } = Color.gray;
    public float saturation { get; private set; } = 1f;

    protected override void Awake()
    {
        base.Awake();
        if (mainLight == null) mainLight = GetComponent<Light>();
        // These captured values are the targets for every fade and for RestoreColor.
        if (mainLight != null) { baseColor = mainLight.color; baseIntensity = mainLight.intensity; }
        // Awake runs before any setter, so this is the property's initial gray.
        baseAmbient = ambientLightColor;
    }

    public void SetLightColor(Color color) { if (mainLight != null) mainLight.color = color; }

    /// <summary>
    /// This only stores the value for readers of ambientLightColor.
    /// </summary>
    public void SetAmbientLightColor(Color color) => ambientLightColor = color;

    public void SetLightIntensity(float intensity) { if (mainLight != null) mainLight.intensity = intensity; }

    public void RestoreColor()
    {
        // The running effect is stopped first so a later frame of it cannot overwrite the restored
        // values.
        if (effect != null) { StopCoroutine(effect); effect = null; }
        saturation = 1f;
        ambientLightColor = baseAmbient;
        if (mainLight != null) { mainLight.color = baseColor; mainLight.intensity = baseIntensity; }
    }

    /// <summary>Tints the light by color and fades back over duration seconds.</summary>
    public void DoFlash(Color color, float duration) => Run(Flash(color, duration));

    /// <summary>Drops saturation to amount and brings it back over duration seconds.</summary>
    public void Desaturate(float amount, float duration) => Run(DesaturateRoutine(amount, duration));

    private void Run(IEnumerator routine)
    {
        // A cancelled effect leaves colour or saturation at its last frame until the new routine
        // sets them.
        if (effect != null) StopCoroutine(effect);
        effect = StartCoroutine(routine);
    }

    private IEnumerator Flash(Color tint, float duration)
    {
        for (float t = 0f; t < duration; t += Time.deltaTime)
        {
            // Color multiplication is per channel: a red tint (1,0,0) on white starts pure red and
            // is (1,0.5,0.5) halfway through. The fade always ends at the base colour from Awake,
            // not at any colour set since.
            SetLightColor(Color.Lerp(baseColor * tint, baseColor, t / duration));
            yield return null;
        }
        // This snaps to the exact base colour, which the loop's last step can stop short of. A
        // duration of 0 or less skips the loop and lands here at once.
        SetLightColor(baseColor);
        effect = null;
    }

    private IEnumerator DesaturateRoutine(float amount, float duration)
    {
        for (float t = 0f; t < duration; t += Time.deltaTime)
        {
            // For example, an amount of 0 over 2 seconds gives 0.5 after 1 second.
            saturation = Mathf.Lerp(amount, 1f, t / duration);
            yield return null;
        }
        saturation = 1f;
        effect = null;
    }
}
