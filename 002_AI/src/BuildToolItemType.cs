/// <summary>
/// A build tool entry is either a block or an action.
/// </summary>
public enum BuildToolItemType
{
	block,
	action
}
