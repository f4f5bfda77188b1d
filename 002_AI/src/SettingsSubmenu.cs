/*
 * Binds the settings panel's toggles and sliders to game settings: each handler writes its value
 * to SettingsManager or the HUD, then Refresh reads SettingsManager back into the controls and
 * number labels. Refresh covers only the two invert toggles and the three camera sliders, so the
 * stick controls are never re-read. Enabling the panel opens the display column, hides the
 * movement column and syncs the controls.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SettingsSubmenu : MonoBehaviour
{
    public GameObject movementColumn;
    public GameObject displayColumn;

    public Toggle invertX;
    public Toggle invertY;
    public Toggle hidestick;
    public Toggle stickLinear;
    public Slider stickSenseX;
    public Slider stickSenseY;
    public Slider camSenseX;
    public Slider camSenseY;
    public Slider camInertia;
    public TextMeshProUGUI stickSenseXText;
    public TextMeshProUGUI stickSenseYText;
    public TextMeshProUGUI camSenseXText;
    public TextMeshProUGUI camSenseYText;
    public TextMeshProUGUI camInertiaText;

    public void OnInvertX(bool value)
    {
        SettingsManager.camereaInvertX = value;
        Refresh();
    }

    public void OnInvertY(bool value)
    {
        SettingsManager.camereaInvertY = value;
        Refresh();
    }

    public void OnCamX(float value)
    {
        // The slider value passes through RoundToInt before reaching the HUD, and Refresh then
        // sets the slider and label to whatever SettingsManager holds afterwards.
        HUDBehaviour<HUDBase>.instance.SetCameraSensitivityX(value.RoundToInt());
        Refresh();
    }

    public void OnCamY(float value)
    {
        HUDBehaviour<HUDBase>.instance.SetCameraSensitivityY(value.RoundToInt());
        Refresh();
    }

    public void OnCamInertia(float value)
    {
        HUDBehaviour<HUDBase>.instance.SetCameraInertia(value.RoundToInt());
        Refresh();
    }

    public void OnStickX(float value)
    {
        HUDBehaviour<HUDBase>.instance.SetStickSensitivityX(value.RoundToInt());
        Refresh();
    }

    public void OnStickY(float value)
    {
        HUDBehaviour<HUDBase>.instance.SetStickSensitivityY(value.RoundToInt());
        Refresh();
    }

    public void OnStickLinear(bool value)
    {
        HUDBehaviour<HUDBase>.instance.SetStickLinear(value);
        Refresh();
    }

    public void OnStickHide(bool value)
    {
        HUDBehaviour<HUDBase>.instance.SetStickHide(value);
        Refresh();
    }

    public void SetGender(bool female)
    {
        // True picks female and false picks male.
        SettingsManager.gender = female ? LoginManager.PlayerSex.female : LoginManager.PlayerSex.male;
        Debug.Log("Gender Selected: " + SettingsManager.gender);
    }

    public void ResetPlayerPrefs()
    {
        // Only the Yes button is given a callback, so the reset happens only after confirmation.
        SingleModalContent<DialogBox>.instance.Open("This will reset all settings. Continue?", DeletePPAndDismiss, "Yes");
    }

    private void DeletePPAndDismiss()
    {
        // Clears stored preferences apart from the UUID entry.
        LoginManager.DeletePlayerPrefsOtherThanUUID();
    }

    private void Refresh()
    {
        invertX.isOn = SettingsManager.camereaInvertX;
        invertY.isOn = SettingsManager.camereaInvertY;
        camSenseX.value = (float)SettingsManager.cameraXSensitivity;
        camSenseXText.SetText(SettingsManager.cameraXSensitivity.ToString());
        camSenseY.value = (float)SettingsManager.cameraYSensitivity;
        camSenseYText.SetText(SettingsManager.cameraYSensitivity.ToString());
        camInertia.value = (float)SettingsManager.cameraInertia;
        camInertiaText.SetText(SettingsManager.cameraInertia.ToString());
    }

    private void OnEnable()
    {
        // The display column is always the one shown first when the panel opens.
        movementColumn.SetActive(false);
        displayColumn.SetActive(true);
        Refresh();
    }
}
