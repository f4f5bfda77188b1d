///<summary>
/// Identifier for the type of post match "branding" UI to show.
///</summary>
internal enum PostMatchType
{
	BackyardBrawl,
	Race,
	Bees
}
