/*
 * Holds four serializable colors, each white by default, and builds a new instance either by
 * copying another one field by field or from four given colors.
 */
using UnityEngine;

[System.Serializable]
public class ScreenshotAvatarColorSettings {
    public Color primaryColor = Color.white;
    public Color teamColor = Color.white;
    public Color skinColor = Color.white;
    public Color hairColor = Color.white;

    /// <summary>
    /// Color is a struct, so the copy shares nothing with its source; a null argument throws a
    /// NullReferenceException.
    /// </summary>
    public ScreenshotAvatarColorSettings(ScreenshotAvatarColorSettings newSettings) {
        primaryColor = newSettings.primaryColor;
        teamColor = newSettings.teamColor;
        skinColor = newSettings.skinColor;
        hairColor = newSettings.hairColor;
    }

    public ScreenshotAvatarColorSettings(Color newPrimary, Color newTeam, Color newSkin, Color newHair) {
        primaryColor = newPrimary;
        teamColor = newTeam;
        skinColor = newSkin;
        hairColor = newHair;
    }

}
