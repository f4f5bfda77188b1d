/*
 * Shader property IDs are looked up once, at class initialisation, so material colour calls can
 * pass integers instead of hashing the property names each time.
 */
using UnityEngine;

public static class MaterialProp
{
	public static readonly int Color = Shader.PropertyToID("_Color");

	public static readonly int TeamColor = Shader.PropertyToID("_teamColor");

	public static readonly int PrimaryDye = Shader.PropertyToID("_primaryDye");

	public static readonly int SkinColor = Shader.PropertyToID("_skinColor");

	public static readonly int TintColor = Shader.PropertyToID("_TintColor");

	public static readonly int GlowColor = Shader.PropertyToID("_GlowColor");
}
