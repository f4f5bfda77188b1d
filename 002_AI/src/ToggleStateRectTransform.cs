/*
 * Switches a RectTransform between two captured layouts, a primary state and a secondary state.
 * Editor buttons snapshot the current RectTransform into either slot. At run time Awake applies
 * the chosen start state, and the toggle methods apply a state while recording in currentState
 * which one is active. Odin Inspector attributes build the inspector, including a dropdown for the
 * start state and buttons tinted green for the active state.
 */
using UnityEngine;

using Sirenix.OdinInspector;

using Sirenix.Utilities;
using EvviNex.TRoutines;
using EvviNex.UI;

using EvviNex;

[RequireComponent(typeof(RectTransform))]
public class ToggleStateRectTransform : BellaRenUIBaseBehaviour
{
	private enum ToggleState
	{
		Primary,
		Secondary
	}

	[SerializeField]
	[ReadOnly]
	[PropertySpace(SpaceBefore = 4)]
	private ToggleState currentState = ToggleState.Primary;
	[HideInPlayMode]
	[SerializeField]
	[DelayedProperty]
	[PropertySpace(SpaceBefore = 8)]
	[ValueDropdown("StartStateDropdown")]
	private ToggleState startState = ToggleState.Primary;
	/// <summary>
	/// When true, applying a state leaves the current scale untouched.
	/// </summary>
	[SerializeField]
	private bool ignoreScale;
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

	/// <summary>
	/// The ValueDropdown attribute refers to this by name, so renaming it breaks the dropdown.
	/// </summary>
	private ValueDropdownList<ToggleState> StartStateDropdown()
	{
		ValueDropdownList<ToggleState> valueDropdownList = new ValueDropdownList<ToggleState>();

		valueDropdownList.Add("Primary RectTransform State", ToggleState.Primary);
		valueDropdownList.Add("Secondary RectTransform State", ToggleState.Secondary);

		return valueDropdownList;
	}

	void SetRectTransformBasedOnStartState()
	{
		switch (startState)
		{
			case ToggleState.Primary:
			{
				SetRectTransformToPrimaryState();
			}
			break;
			case ToggleState.Secondary:
			{
				SetRectTransformToSecondaryState();
			}
			break;
		}
	}
	
	private Color greenButton = new Color(0f, 0.9f, 0f);
	private Color cyanButton = new Color(0f, 0.8f, 0.8f, 1f);
	/// <summary>
	/// GUIColor on the toggle buttons reads these members by name; the button for the active state
	/// shows green and the other shows white.
	/// </summary>
	private Color primaryStateButtonColor
	{
		get
		{
			return IsPrimaryState ? greenButton : Color.white;
		}
	}

	private Color secondaryStateButtonColor
	{
		get
		{
			return IsSecondaryState ? greenButton : Color.white;
		}
	}

	public bool IsPrimaryState
	{
		get
		{
			return currentState == ToggleState.Primary;
		}
	}

	public bool IsSecondaryState
	{
		get
		{
			return currentState == ToggleState.Secondary;
		}
	}

	protected override void Awake()
	{
		base.Awake();

		currentState = startState;

		SetRectTransformBasedOnStartState();
	}

	[PropertySpace(SpaceBefore = 24)]
	[Button("Replace Primary RectTransform\nwith Current RectTransform", 48)]
	[GUIColor("cyanButton")]
	[HorizontalGroup("SetStateButton")]
	private void ReplacePrimaryRectTransform()
	{
		// Passed by ref so the snapshot replaces the serialized field itself, not a copy.
		SetRectTransformStateFromCurrentRectTransform(ref primaryStateRectTransform);
	}

	[PropertySpace(SpaceBefore = 24)]
	[Button("Replace Secondary RectTransform\nwith Current RectTransform", 48)]
	[GUIColor("cyanButton")]
	[HorizontalGroup("SetStateButton")]
	private void ReplaceSecondaryRectTransform()
	{
		SetRectTransformStateFromCurrentRectTransform(ref secondaryStateRectTransform);
	}

	private void SetRectTransformStateFromCurrentRectTransform(ref RectTransformState state)
	{
		RectTransformState stateTransform = new RectTransformState(RectTransform);
		state = stateTransform;
	}

	private void SetRectTransformToPrimaryState()
	{
		// Recorded before Apply, so the inspector highlight and ToggleStates see the new state.
		currentState = ToggleState.Primary;

		// The two flag sets differ only in Scale, which is dropped when ignoreScale is on.
		var props = ignoreScale ? RectTransformProperties.AnchoredPosition | RectTransformProperties.AnchorMax | RectTransformProperties.AnchorMin
			| RectTransformProperties.OffsetMax | RectTransformProperties.OffsetMin | RectTransformProperties.Pivot | RectTransformProperties.Rotation
			: RectTransformProperties.AnchoredPosition | RectTransformProperties.AnchorMax | RectTransformProperties.AnchorMin
			| RectTransformProperties.OffsetMax | RectTransformProperties.OffsetMin | RectTransformProperties.Pivot | RectTransformProperties.Rotation
			| RectTransformProperties.Scale;

		primaryStateRectTransform.Apply(RectTransform, props);
	}

	private void SetRectTransformToSecondaryState()
	{
		currentState = ToggleState.Secondary;
		
		var props = ignoreScale ? RectTransformProperties.AnchoredPosition | RectTransformProperties.AnchorMax | RectTransformProperties.AnchorMin
			| RectTransformProperties.OffsetMax | RectTransformProperties.OffsetMin | RectTransformProperties.Pivot | RectTransformProperties.Rotation
			: RectTransformProperties.AnchoredPosition | RectTransformProperties.AnchorMax | RectTransformProperties.AnchorMin
			| RectTransformProperties.OffsetMax | RectTransformProperties.OffsetMin | RectTransformProperties.Pivot | RectTransformProperties.Rotation
			| RectTransformProperties.Scale;

		secondaryStateRectTransform.Apply(RectTransform, props);
	}

	[PropertySpace(SpaceBefore = 32)]
	[Button("Toggle to Primary State", ButtonSizes.Large)]
	[GUIColor("primaryStateButtonColor")]
	[HorizontalGroup("ToggleStateButton")]
	public void ToggleToPrimaryState()
	{
		SetRectTransformToPrimaryState();
	}

	[PropertySpace(SpaceBefore = 32)]
	[Button("Toggle to Secondary State", ButtonSizes.Large)]
	[GUIColor("secondaryStateButtonColor")]
	[HorizontalGroup("ToggleStateButton")]
	public void ToggleToSecondaryState()
	{
		SetRectTransformToSecondaryState();
	}

	[PropertySpace(SpaceBefore = 4)]
	[Button("Toggle State", ButtonSizes.Large)]
	public void ToggleStates()
	{
		// Any state other than Primary flips to Primary, so repeated calls alternate between the
		// two.
		if (IsPrimaryState)
		{
			ToggleToSecondaryState();
		}
		else
		{
			ToggleToPrimaryState();
		}
	}
}
