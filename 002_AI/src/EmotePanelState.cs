/// <summary>
/// Emote panel states; Hide aliases Closed, the zero default.
/// </summary>
internal enum EmotePanelState
{
	Closed,
	Compact,
	Advanced,
	Hide = Closed
}
