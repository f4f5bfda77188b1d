/*
 * Singleton controller for the overmap's screen-space canvas. It toggles the canvas and sets the
 * hamburger button's alpha, and its menu handler hides that button before asking any
 * GameStateManager instance to open the escape menu.
 */
using UnityEngine;
using UnityEngine.UI.Extensions;
using EvviNex;

public class OvermapScreenspaceController : SingleMonoBehaviour<OvermapScreenspaceController>
{
	public Canvas OvermapScreenspaceCanvas => this.GetComponentIfNull(ref overmapScreenspaceCanvas);
	public bool IsScreenSpaceEnabled => OvermapScreenspaceCanvas.enabled;

	[SerializeField] private CanvasGroup hamburgerButton = null;

	private Canvas overmapScreenspaceCanvas = null;

	public void EnableScreenSpaceView(bool enabled)
	{
		OvermapScreenspaceCanvas.enabled = enabled;
	}

	public void EnableHamburgerMenuButton(bool enabled)
	{
		CanvasHider.SetAlpha(hamburgerButton, enabled);
	}

	public void UE_ShowCommonsMenu()
	{
		EnableHamburgerMenuButton(false);
		SingleMonoBehaviour<GameStateManager>.instance?.EscapeMenu();
	}
}
