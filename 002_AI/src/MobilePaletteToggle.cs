/*
 * Relays the UI Toggle's state to the build tool's palette-open flag and lets code set the toggle
 * directly.
 */
using UnityEngine.UI;

public class MobilePaletteToggle : SingleMonoBehaviour<MobilePaletteToggle>
{
    public void OnToggle(bool isOn)
    {
        MobileBuildToolController.instance?.SetPaletteOpen(isOn);
    }

    public void ForceToggle(bool isOn)
    {
        GetComponent<Toggle>().isOn = isOn;
    }
}
