/*
 * Keeps an inspector-editable list of captured RectTransform states plus a current and a start
 * index, with Odin Inspector attributes drawing the list and an editor button. Awake copies the
 * start index into the current index before calling the start-state setter, and the button
 * snapshots the RectTransform from the base class into the list.
 */
using System.Collections.Generic;

using UnityEngine;

using Sirenix.OdinInspector;

using Sirenix.Utilities;
using EvviNex.TRoutines;
using EvviNex.UI;

using EvviNex;

[RequireComponent(typeof(RectTransform))]
public class MultiStateRectTransform : BellaRenUIBaseBehaviour
{
	[ListDrawerSettings(ShowPaging = true, HideRemoveButton = false, HideAddButton = true, NumberOfItemsPerPage = 32, DraggableItems = true, Expanded = true)]
	[SerializeField]
	[InlineProperty]
	private List<RectTransformState> rectTransformPositions;
	[SerializeField]
	[ReadOnly]
	[PropertySpace(SpaceBefore = 4)]
	private int currentState;
	[HideInPlayMode]
	[SerializeField]
	[DelayedProperty]
	[PropertySpace(SpaceBefore = 8)]
	private int startState;
	[SerializeField]
	[InlineProperty]
	[HideLabel]
	[Title("Primary RectTransform State")]
	private RectTransformState primaryStateRectTransform;
	[SerializeField]
	[InlineProperty]
	[HideLabel]
	[Title("Secondary RectTransform State")]
	private RectTransformState secondaryStateRectTransform;

	void SetRectTransformBasedOnStartState()
	{
	}

	protected override void Awake()
	{
		base.Awake();

		// The current index is read-only in the inspector, so this copy is what sets it at run
		// time.
		currentState = startState;

		SetRectTransformBasedOnStartState();
	}

	private Color greenButton = new Color(0f, 0.9f, 0f);
	private Color cyanButton = new Color(0f, 0.8f, 0.8f, 1f);

	[PropertySpace(SpaceBefore = 16)]
	[Button("Add Current RectTransform Settings", ButtonSizes.Large)]
	[GUIColor("greenButton")]
	private void AddCurrentRectTransform()
	{
		RectTransformState stateTransform = new RectTransformState(RectTransform);
		// AddIfAbsent skips the snapshot when the list already holds an entry equal to it.
		rectTransformPositions.AddIfAbsent(stateTransform);
	}
}
