/*
 * Recolours and hides a foreground graphic from a Slider's value. Below or at the slider's minimum
 * the foreground is hidden, strictly between minimum and maximum it takes the incomplete colour,
 * and at or above the maximum it takes the complete colour. The Slider property fetches the
 * component lazily through GetComponentIfNull and passes InitializeSlider as its callback.
 * InitializeSlider subscribes to the value-change event, caches the slider's range, applies the
 * background colour and resets the value to the minimum. Every colour setter funnels through the
 * private UpdateColors, and only the public three-colour overload also reinitializes the slider.
 */
using Sirenix.OdinInspector;
using EvviNex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class GraphicFillSlider : UIBehaviour
{

    // fields

    [SerializeField]
    private Color fillIncompleteForegroundColor = Color.white;

    [SerializeField]
    private Color fillCompleteForegroundColor = Color.white;

    [SerializeField]
    private Color fillBackgroundColor = Color.black;


    private Slider slider;
    [SerializeField]
    private Graphic foregroundGraphic;
    [SerializeField]
    private Graphic backgroundGraphic;

    private float minValue;
    /// <summary>
    /// Stays at float.MaxValue until InitializeSlider copies the slider's range, so until then the
    /// complete colour is only chosen for a value of float.MaxValue.
    /// </summary>
    private float maxValue = float.MaxValue;
    
    // properties

    public Slider Slider
    {
        get
        {
            if( slider == null)
            {
                this.GetComponentIfNull( ref slider, () => { InitializeSlider(); }, true );
            }
            return slider;
        }
    }

    public Graphic ForegroundGraphic
    {
        get { return foregroundGraphic; }
    }

    public Graphic BackgroundGraphic
    {
        get { return backgroundGraphic; }
    }


    // methods


    [LabelText("Update Slider")]
    [Button]
    private void InitializeSlider()
    {
        if( slider == null)
        {
            return;
        }

        // Removing before adding keeps exactly one subscription when this runs repeatedly, from
        // the inspector button or from UpdateColors.
        slider.onValueChanged.RemoveListener(OnSliderValueChanged);
        slider.onValueChanged.AddListener(OnSliderValueChanged);

        minValue = slider.minValue;
        maxValue = slider.maxValue;
        
        backgroundGraphic.color = fillBackgroundColor;
        
        slider.value = minValue;
        // The explicit call refreshes the foreground even if assigning an unchanged value raises
        // no change event.
        OnSliderValueChanged(minValue);
    }

    public void UpdateColors( Color incompleteColor, Color completeColor, Color backgroundColor )
    {
        this.UpdateColors( true, incompleteColor, completeColor, backgroundColor );
    }

    private void UpdateColors( bool initializeSlider, Color incompleteColor, Color completeColor, Color backgroundColor )
    {
        if( initializeSlider )
        {
            this.InitializeSlider(); 
        }

        // The incomplete colour is both stored and shown at once, while the complete colour is
        // only stored and is applied later by OnSliderValueChanged.
        foregroundGraphic.color = fillIncompleteForegroundColor = incompleteColor;
        fillCompleteForegroundColor = completeColor;
        backgroundGraphic.color = fillBackgroundColor = backgroundColor;
    }

    public void UpdateIncompleteColor( Color incompleteColor )
    {
        // Passes the background graphic's current colour, so these single-colour setters keep
        // whatever background is displayed.
        this.UpdateColors(false, incompleteColor, fillCompleteForegroundColor, backgroundGraphic.color );
    }

    public void UpdateCompleteColor( Color completeColor )
    {
        this.UpdateColors(false, fillIncompleteForegroundColor, completeColor, backgroundGraphic.color );
    }

    public void UpdateBackgroundColor( Color backgroundColor )
    {
        this.UpdateColors(false, fillIncompleteForegroundColor, fillCompleteForegroundColor, backgroundColor );
    }

    public void SetValue( float sliderValue )
    {
        // Going through the property resolves the slider first. When the listener is subscribed
        // and the value changes, the handler runs twice, and both runs give the same result.
        Slider.value = sliderValue;
        OnSliderValueChanged( sliderValue );
    }

    /// <summary>
    /// With a range of 0 to 10, a value of 0 hides the foreground, 5 shows the incomplete colour
    /// and 10 shows the complete colour. At the minimum the incomplete colour is set before hiding,
    /// so re-enabling the foreground later shows it correctly.
    /// </summary>
    private void OnSliderValueChanged( float sliderValue )
    {
        foregroundGraphic.enabled = true;

        if( sliderValue <= minValue )
        {
            foregroundGraphic.color = fillIncompleteForegroundColor;
            foregroundGraphic.enabled = false;
            return;
        }

        if( sliderValue >= maxValue )
        {
            foregroundGraphic.color = fillCompleteForegroundColor;
            return;
        }

        foregroundGraphic.color = fillIncompleteForegroundColor;
    }

    public void OnSliderValueChangedEvent( float sliderValue )
    {
        this.OnSliderValueChanged( sliderValue );
    }

}
