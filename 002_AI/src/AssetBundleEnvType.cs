/// <summary>
/// Asset bundle environments, numbered 0 to 3 in declared order.
/// </summary>
public enum AssetBundleEnvType
{
	Default,
	QA,
	Staging,
	Production
}
