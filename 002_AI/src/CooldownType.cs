/// <summary>
/// Three cooldown kinds, sprint, fire and speed, numbered 0 to 2.
/// </summary>
public enum CooldownType
{
	SprintCooldown,
	FireCooldown,
	SpeedCooldown
}
