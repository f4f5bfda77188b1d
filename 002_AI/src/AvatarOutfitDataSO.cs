/*
 * Asset that wraps one AvatarOutfitData preset; path is its Resources folder and editorPath the
 * same folder under Assets.
 */
using UnityEngine;

public class AvatarOutfitDataSO : ScriptableObject
{
    public const string path = "Data/AvatarPresets/";
    public const string editorPath = "Assets/Resources/" + path;
    public AvatarOutfitData data;
}
