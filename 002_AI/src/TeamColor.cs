/*
 * Serializable set of primary, light, dark and reticle colors; none is a shared default instance.
 */
using System;
using UnityEngine;

[Serializable]
public class TeamColor
{
    public Color primary;
    public Color light;
    public Color dark;
    public Color reticleColor;

    public static TeamColor none = new TeamColor();
}
