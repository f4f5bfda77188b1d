/// <summary>
/// Screenshot states: None at zero, then Gadget, Avatar and Other.
/// </summary>
public enum ScreenshotState
{
	None,
	Gadget,
	Avatar,
	Other,
}
