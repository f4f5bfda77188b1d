/*
 * Interface that pairs a SelectionActionType with handling of overlapping colliders.
 */
using UnityEngine;

public interface ISelectionAction
{
	SelectionActionType type { get; }
	void ProcessSelection(Collider[] overlap);
}
