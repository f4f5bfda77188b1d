/// <summary>
/// Controller button actions, numbered from Dash at 0 through Dummy at 9.
/// </summary>
internal enum ControllerButtonType
{
	Dash,
	Jump,
	Melee,
	Drop,
	Fire,
	FlyUp,
	FlyDown,
	Pickup,
	Dance,
	Dummy
}
