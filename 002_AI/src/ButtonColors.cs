/// <summary>
/// Button color states with explicit values: Normal 0, Pressed 1, Disabled 3.
/// </summary>
public enum ButtonColors
{
	Normal = 0,
	Pressed = 1,
	Disabled = 3
}
