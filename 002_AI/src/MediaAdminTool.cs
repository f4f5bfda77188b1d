/*
 * Admin panel for media capture. Toggle buttons flip display flags on RecordingTools,
 * SettingsManager, CameraManager and other singletons, and a checkmark object mirrors each state.
 * Sliders offset the camera's position, rotation and field of view, and the tonemapper curve.
 * Tonemapper sliders add to baseline values captured in Awake, so a slider at 0 restores the
 * starting values. Each slider change makes the admin window see-through through SetSeeThrough,
 * and Update turns it opaque again once a quarter second has passed.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MediaAdminTool : MonoBehaviour {
    [Serializable]
    private class Components {
        [SerializeField] internal GameObject toggleHud;
        [SerializeField] internal GameObject toggleNameplates;
        [SerializeField] internal GameObject toggleLocalNameplate;
        [SerializeField] internal GameObject showWorldUI;
        [SerializeField] internal GameObject useDevCamera;
        [SerializeField] internal GameObject showDebugText;
        [SerializeField] internal GameObject toggleEnvironmentLabel;
        [SerializeField] internal GameObject toggleTouchIndication;
        [SerializeField] internal GameObject toggleShowUgidOnNameplate;
        [SerializeField] internal Slider cameraYawOffset;
        [SerializeField] internal TextMeshProUGUI yawOffsetText;
        [SerializeField] internal Slider cameraPitchOffset;
        [SerializeField] internal TextMeshProUGUI pitchOffsetText;
        [SerializeField] internal Slider cameraRollOffset;
        [SerializeField] internal TextMeshProUGUI rollOffsetText;
        [SerializeField] internal Slider cameraXOffset;
        [SerializeField] internal TextMeshProUGUI xOffsetText;
        [SerializeField] internal Slider cameraYOffset;
        [SerializeField] internal TextMeshProUGUI yOffsetText;
        [SerializeField] internal Slider cameraZOffset;
        [SerializeField] internal TextMeshProUGUI zOffsetText;
        [SerializeField] internal Slider cameraFOV;
        [SerializeField] internal TextMeshProUGUI fOVOffsetText;

        [SerializeField] internal Slider blackPoint;
        [SerializeField] internal TextMeshProUGUI blackPointText;
        [SerializeField] internal Slider whitePoint;
        [SerializeField] internal TextMeshProUGUI whitePointText;
        [SerializeField] internal Slider crossover;
        [SerializeField] internal TextMeshProUGUI crossoverText;
        [SerializeField] internal Slider toe;
        [SerializeField] internal TextMeshProUGUI toeText;
        [SerializeField] internal Slider shoulder;
        [SerializeField] internal TextMeshProUGUI shoulderText;
        [SerializeField] internal Slider saturation;
        [SerializeField] internal TextMeshProUGUI saturationText;
    }

    [SerializeField] private Components _components;

    private float _setVisibleTime;
    private float _oldFovAddition;

    private void OnEnable()
    {
        // Syncs the world UI checkmark to the stored setting, because UE_ToggleShowWorldUI derives
        // its new state from this checkmark.
        _components.showWorldUI.SetActive(SettingsManager.toggle3DMessages);
    }

    public void UE_ToggleShowUGIDOnNameplay()
    {
        // The static flag holds the state. Every HealthbarBillboard in the scene is refreshed so
        // existing nameplates pick up the change.
        RecordingTools.showUgidOnNameplate = !RecordingTools.showUgidOnNameplate;
        _components.toggleShowUgidOnNameplate.SetActive(RecordingTools.showUgidOnNameplate);
        HealthbarBillboard[] healthBars = FindObjectsOfType<HealthbarBillboard>();
        foreach (HealthbarBillboard healthBar in healthBars)
        {
            healthBar.Refresh();
        }
    }
    public void UE_ToggleHud() {
        RecordingTools.showHud = !RecordingTools.showHud;
        RecordingTools.instance.ShowOrHideHUD(RecordingTools.showHud);
        _components.toggleHud.SetActive(RecordingTools.showHud);
    }

    public void UE_ToggleLocalNamePlate() {
        // The new state is the inverse of the checkmark, so for this toggle and the other
        // activeSelf-based ones, the checkmark object is the record of the current state.
        bool show = !_components.toggleLocalNameplate.activeSelf;
        _components.toggleLocalNameplate.SetActive(show);
        RecordingTools.showLocalName = show;
    }

    public void UE_ToggleNamePlates() {
        bool show = !_components.toggleNameplates.activeSelf;
        SettingsManager.toggleNameplates = show;
        _components.toggleNameplates.SetActive(show);
        RecordingTools.instance.SetPlayerNames(show);
    }

    public void UE_ToggleShowWorldUI() {
        // One flag drives the saved setting, a camera mask, floating text, barriers and the
        // invulnerability display. Healthbars are refreshed afterwards, and characters without one
        // are skipped.
        bool show = !_components.showWorldUI.activeSelf;
        _components.showWorldUI.SetActive(show);
        SettingsManager.toggle3DMessages = show;
        CameraManager.instance.SetMask(22, show);
        RecordingTools.instance.SetFloatingText(show);
        RecordingTools.instance.SetBarrier(show);
        RecordingTools.instance.SetPlayerShowInvulnerability(show);

        foreach (PlayerOrAi playerOrAi in PlayerOrAi.all) {
            HealthbarBillboard hB = playerOrAi.GetComponentInChildren<HealthbarBillboard>();
            if (hB) {
                hB.Refresh();
            }
        }
    }

    public void UE_ToggleDevCamera() {
        CameraManager.instance.ToggleDevCamera();
        // The checkmark reads isDevCamera back after the toggle instead of tracking its own state.
        _components.useDevCamera.SetActive(CameraManager.instance.isDevCamera);
    }

    public void UE_ToggleDebugText() {
        CatalogItemDisplay.showDebugText = !CatalogItemDisplay.showDebugText;
        _components.showDebugText.SetActive(CatalogItemDisplay.showDebugText);
    }

    public void UE_ToggleEnvironmentLabel() {
        bool show = !_components.toggleEnvironmentLabel.activeSelf;
        _components.toggleEnvironmentLabel.SetActive(show);
        // The ?. skips the call when the instance is null, but the checkmark still flips.
        EnvironmentRestriction.instance?.SetActive(show);
    }

    public void UE_ToggleTouchIndication() {
        bool show = !_components.toggleTouchIndication.activeSelf;
        _components.toggleTouchIndication.SetActive(show);
        TouchIndicator.instance.Display(show);
    }

    public void UE_OnCameraXValueChanged(float value) {
        // Writes an absolute value into one axis of the camera offset; the X, Y and Z handlers
        // each set their own component.
        CameraManager.instance.offsetOffset.x = value;
        _components.xOffsetText.text = value.ToString();

        SetSeeThrough();
    }

    public void UE_OnCameraYValueChanged(float value) {
        CameraManager.instance.offsetOffset.y = value;
        _components.yOffsetText.text = value.ToString();

        SetSeeThrough();
    }

    public void UE_OnCameraZValueChanged(float value) {
        CameraManager.instance.offsetOffset.z = value;
        _components.zOffsetText.text = value.ToString();

        SetSeeThrough();
    }

    public void UE_OnCameraYawValueChanged(float value) {
        // Yaw maps to y, pitch to x and roll to z of adminRotationOffset.
        CameraManager.instance.adminRotationOffset.y = value;
        _components.yawOffsetText.text = value.ToString();

        SetSeeThrough();
    }

    public void UE_OnCameraPitchValueChanged(float value) {
        CameraManager.instance.adminRotationOffset.x = value;
        _components.pitchOffsetText.text = value.ToString();

        SetSeeThrough();
    }

    public void UE_OnCameraRollValueChanged(float value) {
        CameraManager.instance.adminRotationOffset.z = value;
        _components.rollOffsetText.text = value.ToString();

        SetSeeThrough();
    }

    public void UE_BlackPoint(float value)
    {
        // This handler and the other tonemapper handlers set baseline plus slider value, so
        // repeated changes do not accumulate. For example, a baseline of 0.1 with a slider of 0.05
        // gives 0.15, and moving the slider back to 0 gives 0.1 again. The label shows only the
        // slider offset.
        DeluxeTonemapper.instance.m_MainCurve.m_BlackPoint = _data.blackPoint + value;
        _components.blackPointText.text = value.ToString();

        SetSeeThrough();
    }
    public void UE_WhitePoint(float value)
    {
        DeluxeTonemapper.instance.m_MainCurve.m_WhitePoint = _data.whitePoint + value;
        _components.whitePointText.text = value.ToString();

        SetSeeThrough();
    }
    public void UE_Crossover(float value)
    {
        DeluxeTonemapper.instance.m_MainCurve.m_CrossOverPoint = _data.crossover + value;
        _components.crossoverText.text = value.ToString();

        SetSeeThrough();
    }
    public void UE_Toe(float value)
    {
        DeluxeTonemapper.instance.m_MainCurve.m_ToeStrength = _data.toe + value;
        _components.toeText.text = value.ToString();

        SetSeeThrough();
    }
    public void UE_Shoulder(float value)
    {
        DeluxeTonemapper.instance.m_MainCurve.m_ShoulderStrength = _data.shoulder + value;
        _components.shoulderText.text = value.ToString();

        SetSeeThrough();
    }
    public void UE_Saturation(float value)
    {
        DeluxeTonemapper.instance.saturation = _data.saturation + value;
        _components.saturationText.text = value.ToString();

        SetSeeThrough();
    }

    public void UE_OnCameraFOVValueChanged(float value) {
        // Instead of setting an absolute value, this removes the previous slider addition and adds
        // the new one, so other changes to the field of view are kept. Example: 60 with the slider
        // at 5 becomes 65; moving to 2 gives 65 - 5 + 2 = 62.
        CameraManager.camera.fieldOfView -= _oldFovAddition;
        CameraManager.camera.fieldOfView += value;
        _oldFovAddition = value;
        CameraManager.instance.fOVOffset = value;
        _components.fOVOffsetText.text = value.ToString();

        SetSeeThrough();
    }

    /// <summary>
    /// Setting Slider.value raises onValueChanged when the value actually changes, so any handlers
    /// bound to these sliders run with 0. For the tonemapper sliders, that puts the Awake baseline
    /// back.
    /// </summary>
    public void UE_ResetSliders() {
        _components.cameraXOffset.value = 0f;
        _components.cameraYOffset.value = 0;
        _components.cameraZOffset.value = 0;
        _components.cameraFOV.value = 0f;
        _components.cameraYawOffset.value = 0;
        _components.cameraPitchOffset.value = 0;
        _components.cameraRollOffset.value = 0;

        _components.blackPoint.value = 0f;
        _components.whitePoint.value = 0f;
        _components.crossover.value = 0;
        _components.toe.value = 0;
        _components.shoulder.value = 0;
        _components.saturation.value = 0;
    }

    private void SetSeeThrough() {
        SingleWindow<AdminTool>.instance.SetSeeThrough(true);
        // Each call pushes the deadline later, so the window stays see-through while a slider
        // keeps moving and for 0.25 seconds after the last change.
        _setVisibleTime = Time.time + 0.25f;
    }
    private void Update() {
        UpdateSeeThrough();
    }

    private void UpdateSeeThrough() {
        // Runs every frame. Once the deadline has passed, SetSeeThrough(false) is called on every
        // frame, not just once.
        if (_setVisibleTime < Time.time) {
            SingleWindow<AdminTool>.instance.SetSeeThrough(false);
        }
    }

    private class Data
    {
        internal float blackPoint;
        internal float whitePoint;
        internal float crossover;
        internal float toe;
        internal float shoulder;
        internal float saturation;
    }
    private Data _data = new Data();
    private void Awake()
    {
        // Reads the tonemapper singleton in Awake, so the DeluxeTonemapper instance must exist
        // before this component wakes.
        _data.blackPoint = DeluxeTonemapper.instance.m_MainCurve.m_BlackPoint;
        _data.whitePoint = DeluxeTonemapper.instance.m_MainCurve.m_WhitePoint;
        _data.crossover = DeluxeTonemapper.instance.m_MainCurve.m_CrossOverPoint;
        _data.toe = DeluxeTonemapper.instance.m_MainCurve.m_ToeStrength;
        _data.shoulder = DeluxeTonemapper.instance.m_MainCurve.m_ShoulderStrength;
        _data.saturation = DeluxeTonemapper.instance.saturation;
    }
}
