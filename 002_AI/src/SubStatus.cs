/// <summary>
/// Represents the statuses that are sent to this client when a publish request is denied.
/// </summary>
public enum SubStatus
{
	/// <summary>
	/// Explicit values must match the status codes the server sends.
	/// </summary>
	InProgress = 0,
	Pending = 1,
	Published = 2,
	Rejected = 3,
	Deactivated = 4,
	Autosave = 5,
	Invalid = 6,
	ChangesRequested = 7,
}
