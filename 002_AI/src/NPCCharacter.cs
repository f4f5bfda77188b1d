/// <summary>
/// Internal enum of five NPC characters, numbered 0 to 4.
/// </summary>
internal enum NPCCharacter
{
	Hanna,
	Axel,
	Ben,
	Gus,
	Rylee
}
