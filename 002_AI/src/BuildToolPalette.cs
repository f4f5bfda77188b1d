/*
 * Asset giving a title and category to a list of build tool item metadata.
 */
using System.Collections.Generic;
using UnityEngine;


[CreateAssetMenu]
public class BuildToolPalette : ScriptableObject
{
    [TextArea(3, 3)]
    public string title;
    [TextArea(3, 3)]
    public string category;
    public List<BuildToolItemMetadata> metadataList;
}
