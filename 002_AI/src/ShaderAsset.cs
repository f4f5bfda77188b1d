/*
 * Asset, created from Unity's Create menu, that holds one shader reference.
 */
using UnityEngine;

[CreateAssetMenu]
public class ShaderAsset : ScriptableObject
{
    public Shader shader;
}
