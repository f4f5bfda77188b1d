/// <summary>
/// Interface for some content type that is locally cached.
/// </summary>
public interface ILocalContent
{
	/// <summary>
	/// Text identifying the cached item, paired with Description.
	/// </summary>
	string Label { get; }
	string Description { get; }
}
