/// <summary>
/// Buff kinds, numbered 0 to 4 in declared order.
/// </summary>
public enum BuffIndex
{
	InvisiBuff,
	ShieldBuff,
	StrengthBuff,
	SpeedBuff,
	ReloadBuff
}
