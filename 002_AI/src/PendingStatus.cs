/// <summary>
/// Pending state of local changes
/// </summary>
public enum PendingStatus
{
	PendingChanges,
	PendingUpdate,
	PendingNew,
	NotPending
}
