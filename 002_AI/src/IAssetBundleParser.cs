/// <summary>
/// Asset bundle parser interface
/// </summary>
/// <typeparam name="T"></typeparam>
public interface IAssetBundleParser<T>
{
	/// <summary>
	/// Reports which AssetBundleType this parser handles.
	/// </summary>
	AssetBundleType GetAssetBundleType();
	/// <summary>
	/// Overloads take either the objects already loaded from a bundle or the bundle itself.
	/// </summary>
	void ParseDataFromAssetBundle(T[] assetBundleObjects);
	void ParseDataFromAssetBundle(UnityEngine.AssetBundle bundle);
}
