/*
 * Switches the mobile controls between showing the main controls group and showing the chat,
 * button, joystick and touch pad groups, which always take the opposite state.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class ScaledCanvasController : SingleMonoBehaviour<ScaledCanvasController>
{
    [SerializeField] private CanvasGroup mainControls, touchPad, virtualJoystick, buttonGroup, chatButtons;

    public void EnableHamburgerMenuButton(bool enabled)
    {
        mainControls.SetAlpha(enabled);
        chatButtons.SetAlpha(!enabled);
        buttonGroup.SetAlpha(!enabled);
        virtualJoystick.SetAlpha(!enabled);
        touchPad.SetAlpha(!enabled);
    }
}
