/// <summary>
/// Capsule kinds; the trailing count equals 5, the number of kinds declared before it.
/// </summary>
public enum CapsuleType
{
	bronze,
	silver,
	gold,
	basic,
	treasure,
	count
}
