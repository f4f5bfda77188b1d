/*
 * Each action is true when either the on-screen Controller or the desktop key or mouse button
 * reports it, so both inputs work at once.
 */
using UnityEngine;

/// <summary>
/// Game actions read from the on-screen Controller buttons, with keyboard and mouse on desktop.
/// </summary>
internal static class InputHelper
{
    /// <summary>
    /// Either Control key counts.
    /// </summary>
    static bool Ctrl => Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);

    /// <summary>
    /// This is true only on the frame the button goes down; JumpHeld stays true while it is held.
    /// </summary>
    internal static bool Jump() => Controller.GetButtonDown(ControllerButtonType.Jump) || Input.GetKeyDown(KeyCode.Space);
    internal static bool JumpHeld() => Controller.GetButton(ControllerButtonType.Jump) || Input.GetKey(KeyCode.Space);
    internal static bool Dash() => Controller.GetButtonDown(ControllerButtonType.Dash) || Input.GetKeyDown(KeyCode.LeftShift);
    /// <summary>
    /// Fire is the held state, and FireDown and FireUp catch the press and release frames.
    /// </summary>
    internal static bool Fire() => Controller.GetButton(ControllerButtonType.Fire) || Input.GetMouseButton(0);
    internal static bool FireDown() => Controller.GetButtonDown(ControllerButtonType.Fire) || Input.GetMouseButtonDown(0);
    internal static bool FireUp() => Controller.GetButtonUp(ControllerButtonType.Fire) || Input.GetMouseButtonUp(0);
    /// <summary>
    /// This has no Controller button, so it works from the keyboard only.
    /// </summary>
    internal static bool DeployGizmo() => Input.GetKeyDown(KeyCode.G);
    /// <summary>
    /// Ctrl must already be held when Z is pressed, and the same holds for Y in redo.
    /// </summary>
    internal static bool BuildToolUndo() => Ctrl && Input.GetKeyDown(KeyCode.Z);
    internal static bool BuildToolRedo() => Ctrl && Input.GetKeyDown(KeyCode.Y);
}
