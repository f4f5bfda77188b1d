/// <summary>
/// Achievement categories, with None first so a default value means no category.
/// </summary>
internal enum AchievementCategory
{
	None,
	Play,
	Build,
	Citizen
}
