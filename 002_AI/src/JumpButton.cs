/*
 * Each frame shows the jetpack prompt while the local player has a jetpack and is off the ground
 * (gizmos count as ground), and the jump prompt otherwise. Switching hides both groups, activates
 * one and invokes _onSetAction.
 */
using UnityEngine;
using UnityEngine.Events;

public class JumpButton : MonoBehaviour
{
	public CanvasGroup jumpButton;
	public CanvasGroup jetpackButton;

    [SerializeField] private UnityEvent _onSetAction;

	private void Start()
	{
		HideAll();
	}

	private void Update()
	{
		if( PlayerCharacter.localInstance != null && PlayerCharacter.localInstance.hasJetpack && PlayerCharacter.localInstance.onGroundIncludeGizmo == false) {
			SetJetpack();
		} else {
			SetJump();
		}
	}

	private void HideAll()
	{
		CanvasHider.Deactivate(jetpackButton);
		CanvasHider.Deactivate(jumpButton);
	}

	private void SetJetpack()
	{
		// The alpha check means the switch and the event happen only when this group is not
		// already fully shown, not every frame.
		if( jetpackButton.alpha != 1.0f ) {
            _onSetAction.Invoke();
			HideAll();
			CanvasHider.Activate(jetpackButton);
		}
	}

	private void SetJump()
	{
		if( jumpButton.alpha != 1.0f ) {
            _onSetAction.Invoke();
			HideAll();
			CanvasHider.Activate(jumpButton);
		}
	}
}
