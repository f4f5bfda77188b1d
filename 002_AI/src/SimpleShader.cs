/// <summary>
/// Holds the "_NORMALMAP" shader keyword string as an internal constant.
/// </summary>
public static class SimpleShader
{
	internal const string keyNormalMap = "_NORMALMAP";

}
