/*
 * Turns each movement toggle's callback into a MovementMode and stores the chosen mode in
 * SettingsManager.movementMode.
 */
using UnityEngine;
using UnityEngine.UI;
using static Config;

public class MovementSettings : SingleMonoBehaviour<MovementSettings>
{
    public void ForwardAndLateralSelected(bool isOn)
    {
        MovementSelected(isOn, MovementMode.forwardAndLateral);
    }

    public void ForwardOnlySelected(bool isOn)
    {
        MovementSelected(isOn, MovementMode.forwardOnly);
    }

    public void StepsSelected(bool isOn)
    {
        MovementSelected(isOn, MovementMode.steps);
    }

    public void TeleportSelected(bool isOn)
    {
        MovementSelected(isOn, MovementMode.teleport);
    }

    void MovementSelected(bool isOn, MovementMode mode)
    {
        // A toggle that is switched off also reports, with false. Returning here keeps that call
        // from overwriting the newly chosen mode.
        if (!isOn)
        {
            return;
        }

        Debug.Log($"Movement Mode Selected: {mode}");
        SettingsManager.movementMode = mode;
    }
}
