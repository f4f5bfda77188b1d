/// <summary>
/// Two internal enums: how a profile stat is displayed, and its time scope.
/// </summary>
internal enum ProfileStatDisplayType
{
	None,
	Time
}

internal enum ProfileViewStatScope
{
	Day,
	Week,
	Lifetime
}
