/// <summary>
/// Two body types; Female aliases Curvy (0) and Male aliases Straight (1).
/// </summary>
public enum BodyType
{
	Curvy,
	Straight,
	Female = Curvy, Male = Straight
}
