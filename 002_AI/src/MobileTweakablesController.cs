/*
 * Binds a panel of sliders and labels to the static camera settings in MobileCameraTweakables.
 * Each On handler receives a slider value and passes it to the matching setter. It then calls
 * Refresh, which reads every setting back from MobileCameraTweakables and writes it into both the
 * slider and its label. The displayed values therefore show what the store holds after its setter
 * has run, not just what was dragged. OnEnable repeats the read-back, so the panel is current each
 * time it is shown.
 */
using UnityEngine;
using TMPro;

public class MobileTweakablesController : MonoBehaviour
{
    /// <summary>
    /// Sliders and labels are paired by name, and Refresh writes to each of them, so every one must
    /// be assigned in the inspector or Refresh throws.
    /// </summary>
    [SerializeField] private UnityEngine.UI.Slider minPitchSlider;
    [SerializeField] private UnityEngine.UI.Slider maxPitchSlider;
    [SerializeField] private UnityEngine.UI.Slider minZoomSlider;
    [SerializeField] private UnityEngine.UI.Slider maxZoomSlider;
    [SerializeField] private UnityEngine.UI.Slider twistThresholdSlider;
    [SerializeField] private UnityEngine.UI.Slider pinchThresholdSlider;
    [SerializeField] private UnityEngine.UI.Slider rotateScaleSlider;
    [SerializeField] private UnityEngine.UI.Slider pitchScaleSlider;
    [SerializeField] private UnityEngine.UI.Slider zoomScaleSlider;
    [SerializeField] private UnityEngine.UI.Slider scrollScaleSlider;
    [SerializeField] private UnityEngine.UI.Slider verticalDotSlider;
    [SerializeField] private UnityEngine.UI.Slider dragDeltaSlider;
    [SerializeField] private UnityEngine.UI.Slider dragTravelSlider;
    [SerializeField] private UnityEngine.UI.Slider lockStateDelaySlider;

    [SerializeField] private TextMeshProUGUI minPitchLabel;
    [SerializeField] private TextMeshProUGUI maxPitchLabel;
    [SerializeField] private TextMeshProUGUI minZoomLabel;
    [SerializeField] private TextMeshProUGUI maxZoomLabel;
    [SerializeField] private TextMeshProUGUI twistThresholdLabel;
    [SerializeField] private TextMeshProUGUI pinchThresholdLabel;
    [SerializeField] private TextMeshProUGUI rotateScaleLabel;
    [SerializeField] private TextMeshProUGUI pitchScaleLabel;
    [SerializeField] private TextMeshProUGUI zoomScaleLabel;
    [SerializeField] private TextMeshProUGUI scrollScaleLabel;
    [SerializeField] private TextMeshProUGUI verticalDotLabel;
    [SerializeField] private TextMeshProUGUI dragDeltaLabel;
    [SerializeField] private TextMeshProUGUI dragTravelLabel;
    [SerializeField] private TextMeshProUGUI lockStateDelayLabel;

    /// <summary>
    /// Handlers take the float that a slider's onValueChanged passes; the value goes to the store
    /// unchanged.
    /// </summary>
    public void OnMinPitch(float value)
    {
        MobileCameraTweakables.SetMinRotation(value);
        Refresh();
    }

    public void OnMaxPitch(float value)
    {
        MobileCameraTweakables.SetMaxRotation(value);
        Refresh();
    }

    public void OnMinZoom(float value)
    {
        MobileCameraTweakables.SetZoomMin(value);
        Refresh();
    }

    public void OnMaxZoom(float value)
    {
        MobileCameraTweakables.SetZoomMax(value);
        Refresh();
    }

    public void OnTwistThreshold(float value)
    {
        MobileCameraTweakables.SetTwistThreshold(value);
        Refresh();
    }

    public void OnPinchThreshold(float value)
    {
        MobileCameraTweakables.SetPinchThreshold(value);
        Refresh();
    }

    public void OnRotateScale(float value)
    {
        MobileCameraTweakables.SetRotateScale(value);
        Refresh();
    }

    public void OnPitchScale(float value)
    {
        MobileCameraTweakables.SetPitchScale(value);
        Refresh();
    }

    public void OnZoomScale(float value)
    {
        MobileCameraTweakables.SetZoomScale(value);
        Refresh();
    }

    public void OnScrollScale(float value)
    {
        MobileCameraTweakables.SetScrollScale(value);
        Refresh();
    }

    public void OnVerticalDot(float value)
    {
        MobileCameraTweakables.SetVerticalDotThreshold(value);
        Refresh();
    }

    /// <summary>
    /// Unlike the other handlers, this setting has no slider or label of its own, so Refresh shows
    /// no part of it.
    /// </summary>
    public void OnHorizontalDot(float value)
    {
        MobileCameraTweakables.SetHorizontalDotThreshold(value);
        Refresh();
    }

    public void OnDragDelta(float value)
    {
        MobileCameraTweakables.SetDragDeltaThreshold(value);
        Refresh();
    }

    public void OnDragTravel(float value)
    {
        MobileCameraTweakables.SetDragTravelThreshold(value);
        Refresh();
    }

    public void OnLockStateDelay(float value)
    {
        MobileCameraTweakables.SetLockStateDelay(value);
        Refresh();
    }

    /// <summary>
    /// Read-back order is irrelevant because each pair only reads its own setting; setting
    /// Slider.value fires onValueChanged only when the number actually changes, such as when the
    /// stored value differs from what was dragged.
    /// </summary>
    private void Refresh()
    {
        minPitchSlider.value         = MobileCameraTweakables.MinRotation;
        // Plain ToString prints the full float, for example 12.5 as "12.5", while "N2" fixes two
        // decimals with group separators, so 1234.5 shows as "1,234.50" in an English culture.
        minPitchLabel.SetText(MobileCameraTweakables.MinRotation.ToString());
        maxPitchSlider.value         = MobileCameraTweakables.MaxRotation;
        maxPitchLabel.SetText(MobileCameraTweakables.MaxRotation.ToString());
        minZoomSlider.value          = MobileCameraTweakables.ZoomMin;
        minZoomLabel.SetText(MobileCameraTweakables.ZoomMin.ToString());
        maxZoomSlider.value          = MobileCameraTweakables.ZoomMax;
        maxZoomLabel.SetText(MobileCameraTweakables.ZoomMax.ToString());
        twistThresholdSlider.value   = MobileCameraTweakables.TwistThreshold;
        twistThresholdLabel.SetText(MobileCameraTweakables.TwistThreshold.ToString("N2"));
        pinchThresholdSlider.value   = MobileCameraTweakables.PinchThreshold;
        pinchThresholdLabel.SetText(MobileCameraTweakables.PinchThreshold.ToString("N2"));
        rotateScaleSlider.value      = MobileCameraTweakables.RotateScale;
        rotateScaleLabel.SetText(MobileCameraTweakables.RotateScale.ToString("N2"));
        pitchScaleSlider.value       = MobileCameraTweakables.PitchScale;
        pitchScaleLabel.SetText(MobileCameraTweakables.PitchScale.ToString("N2"));
        zoomScaleSlider.value        = MobileCameraTweakables.ZoomScale;
        zoomScaleLabel.SetText(MobileCameraTweakables.ZoomScale.ToString());
        scrollScaleSlider.value      = MobileCameraTweakables.ScrollScale;
        scrollScaleLabel.SetText(MobileCameraTweakables.ScrollScale.ToString("N2"));
        verticalDotSlider.value      = MobileCameraTweakables.VerticalDotThreshold;
        verticalDotLabel.SetText(MobileCameraTweakables.VerticalDotThreshold.ToString("N2"));
        dragDeltaSlider.value        = MobileCameraTweakables.DragDeltaThreshold;
        dragDeltaLabel.SetText(MobileCameraTweakables.DragDeltaThreshold.ToString("N2"));
        dragTravelSlider.value       = MobileCameraTweakables.DragTravelThreshold;
        dragTravelLabel.SetText(MobileCameraTweakables.DragTravelThreshold.ToString("N2"));
        lockStateDelaySlider.value   = MobileCameraTweakables.LockStateDelay;
        lockStateDelayLabel.SetText(MobileCameraTweakables.LockStateDelay.ToString("N2"));
    }

    /// <summary>
    /// Refreshing on enable pulls in any changes made while the panel was hidden.
    /// </summary>
    private void OnEnable()
    {
        Refresh();
    }
}
