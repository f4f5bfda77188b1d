/*
 * Snaps a UI slider to steps of 2, sends the raw callback value to the camera manager as the build
 * camera height, and labels the snapped value minus 2; the other methods set or nudge the slider
 * and label directly.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ElevationSliderController : SingleMonoBehaviour<ElevationSliderController> {
    [SerializeField] private TextMeshProUGUI elevationLabel;
    [SerializeField] private Slider elevationSlider;

    public void UE_OnSliderChanged(float val) {
        float sliderValue = elevationSlider.value;
        float increment = 2f;
        
        // Rounds to the nearest multiple of 2, e.g. 5.2 / 2 = 2.6, rounds to 3, giving 6;
        // Mathf.Round sends halves to even, so 5 gives 2.5, then 2, then 4.
        sliderValue = Mathf.Round(sliderValue / increment) * increment;

        if (elevationSlider.value != sliderValue)
        {
            elevationSlider.value = sliderValue;
        }
        
        // The camera gets the callback argument, not the snapped value.
        SingleMonoBehaviour<CameraManager>.instance?.SetBuildCameraHeight(val);
        
        // The label is offset by 2 from the slider, so a snapped 6 shows "4".
        elevationLabel.SetText(((int)elevationSlider.value - 2).ToString());
    }
    public void UE_OnPressHandle() {}

    public void SetElevationValue(float val) {
        elevationSlider.value = val;
    }
    
    public void AddElevationValue(float val)
    {
        elevationSlider.value += val;
        SetElevationLabel(((int)elevationSlider.value).ToString());
    }

    public void UpdateElevationValue(float val) {
        elevationSlider.value = val;
        SetElevationLabel(((int)val).ToString());
    }
    
    public void SetElevationLabel(string height) {
        elevationLabel.SetText(height);   
    }
}
