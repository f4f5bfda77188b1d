/*
 * Asset pairing the array of build palettes with one default quick palette.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Build/Block Palette Collection")]
public class BlockPaletteCollection : ScriptableObject
{
    public BlockPalette[] buildPalettes;
    public BlockDefaultPalette defaultQuickPalette;
}
