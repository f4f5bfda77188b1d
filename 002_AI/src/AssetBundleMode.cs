/// <summary>
/// Asset bundle modes; NoBundles is -1, so Default is the zero value.
/// </summary>
public enum AssetBundleMode
{
	NoBundles = -1,
	Default = 0,
	Dev = 1,
	NoVoxels = 2,
	NoAvatar = 3
}
