/*
 * Stores a camera's position, rotation, size and background color, plus an optional background
 * gradient whose inspector fields show only while useBackgroundGradient is true. An instance can
 * be duplicated by the copying constructor or by Clone.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;

[System.Serializable]
public class ScreenshotCameraSettings {
    [LabelText("Use Background Gradient")]
    public bool useBackgroundGradient = false;
    [SerializeField, ShowIf(nameof(useBackgroundGradient))]
    public Gradient backgroundGradient;
    [SerializeField, ShowIf(nameof(useBackgroundGradient))]
    public UIMultiGradient.Type backgroundGradientType;
    [SerializeField, PropertyRange(-1f, 1f), ShowIf(nameof(useBackgroundGradient))]
    public float backgroundGradientOffset = 0f;

    public Vector3 position = Vector3.zero;
    public Vector3 rotation = Vector3.zero;
    public float cameraSize = 0.5f;
    public Color cameraBackgroundColor = Color.black;
    [SerializeField, ShowIf(nameof(useBackgroundGradient))]
    public UIMultiGradient.Blend backgroundGradientBlendMode = UIMultiGradient.Blend.Multiply;

    /// <summary>
    /// The vectors, colors and enums are copied by value, but Gradient is a class, so the new
    /// instance and the source share one backgroundGradient object and edits to its keys show in
    /// both.
    /// </summary>
    public ScreenshotCameraSettings(ScreenshotCameraSettings newSettings) {
        position = newSettings.position;
        rotation = newSettings.rotation;
        cameraSize = newSettings.cameraSize;
        cameraBackgroundColor = newSettings.cameraBackgroundColor;

        // Background Gradient
        useBackgroundGradient = newSettings.useBackgroundGradient;
        backgroundGradient = newSettings.backgroundGradient;
        backgroundGradientType = newSettings.backgroundGradientType;
        backgroundGradientBlendMode = newSettings.backgroundGradientBlendMode;
        backgroundGradientOffset = newSettings.backgroundGradientOffset;
    }

    /// <summary>
    /// MemberwiseClone is also shallow, so the clone shares the same Gradient instance as this one.
    /// </summary>
    public ScreenshotCameraSettings Clone() {
        return (ScreenshotCameraSettings)this.MemberwiseClone();
    }

}
