/*
 * Asset that holds an array of build tool palettes.
 */
using UnityEngine;

[CreateAssetMenu]
public class BuildToolPaletteCollection : ScriptableObject
{
    public BuildToolPalette[] buildPalettes;
}
