using System;
using UnityEngine;

/// <summary>
/// The main camera's filmic tonemapping settings (curve, saturation, colour vignette pulses) and the
/// render target the main camera draws into while it is enabled.
/// </summary>
public class DeluxeTonemapper : SingleMonoBehaviour<DeluxeTonemapper>
{
    [Serializable]
    public class FilmicCurve
    {
        public float m_BlackPoint = 0f;
        public float m_WhitePoint = 1f;
        public float m_CrossOverPoint = 0.3f;
        public float m_ToeStrength = 0f;
        public float m_ShoulderStrength = 0f;
    }

    public FilmicCurve m_MainCurve = new FilmicCurve();
    public float saturation = 1f;

    public Color vignetteColor { get; private set; } = Color.clear;
    private float vignetteEnd, vignetteDuration;
    private RenderTexture target;

    /// <summary>Shows an edge tint of color that fades out over duration seconds.</summary>
    public void StartColorVignette(Color color, float duration)
    {
        vignetteColor = color;
        vignetteDuration = Mathf.Max(0.0001f, duration);
        vignetteEnd = Time.time + duration;
    }

    private void Update()
    {
        if (vignetteColor.a <= 0f) return;
        float left = vignetteEnd - Time.time;
        vignetteColor = left <= 0f ? Color.clear : new Color(vignetteColor.r, vignetteColor.g, vignetteColor.b, left / vignetteDuration);
    }

    /// <summary>Makes the main camera draw into a width x height target.</summary>
    public void SetupRT(int width, int height)
    {
        ReleaseTarget();
        target = RenderTexture.GetTemporary(width, height, 24);
        if (CameraManager.camera != null) CameraManager.camera.targetTexture = target;
    }

    /// <summary>Back to a screen-sized target.</summary>
    public void SetupDefaultRT() => SetupRT(Screen.width, Screen.height);

    private void ReleaseTarget()
    {
        if (target == null) return;
        if (CameraManager.camera != null && CameraManager.camera.targetTexture == target) CameraManager.camera.targetTexture = null;
        RenderTexture.ReleaseTemporary(target);
        target = null;
    }

    protected override void OnDestroy()
    {
        ReleaseTarget();
        base.OnDestroy();
    }
}
