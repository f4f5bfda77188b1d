/*
 * Builds matching colour and alpha key arrays from a colour list once, then copies them into any
 * Gradient passed to SetGradient.
 */
using UnityEngine;

/// <summary>Colour and alpha keys spread evenly over 0..1 from a list of colours.</summary>
public class GradientColorAlphaKeysPair
{
    public readonly GradientColorKey[] colorKeys;
    public readonly GradientAlphaKey[] alphaKeys;

    public GradientColorAlphaKeysPair(Color[] colors)
    {
        int n = colors.Length;
        colorKeys = new GradientColorKey[n];
        alphaKeys = new GradientAlphaKey[n];
        for (int i = 0; i < n; i++)
        {
            // Keys are evenly spaced, so three colours sit at 0, 0.5 and 1; a single colour goes
            // at 0.
            float t = n > 1 ? (float)i / (n - 1) : 0f;
            colorKeys[i] = new GradientColorKey(colors[i], t);
            alphaKeys[i] = new GradientAlphaKey(colors[i].a, t);
        }
    }

    public void SetGradient(ref Gradient gradient)
    {
        // Because it takes a ref, a null gradient is replaced with a new one that the caller then
        // holds.
        if (gradient == null) gradient = new Gradient();
        gradient.SetKeys(colorKeys, alphaKeys);
    }
}
