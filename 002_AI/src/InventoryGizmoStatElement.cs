/*
 * Displays one gizmo stat as a header, a "+" value text and a fill slider, and deactivates itself
 * when the label is empty. UpdateGizmoStats uses the stat value as the slider's max when no
 * positive max is given, then UpdateGizmoStatsSlider writes the text, slider range and colors. A
 * max of zero or below dims all three parts to white at 0.55 alpha. Otherwise the text is white
 * and the slider's incomplete part is orange.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using EvviNex;
using TMPro;
using UnityEngine.UI;

public class InventoryGizmoStatElement : UIBehaviour {
    [SerializeField]
    private TextMeshProUGUI gizmoStatHeaderText = null;
    [SerializeField]
    private TextMeshProUGUI gizmoStatValueText = null;
    [SerializeField]
    private GraphicFillSlider gizmoStatSlider = null;

    private int gizmoStatValue = 0;
    private int gizmoStatMaxValue = 0;

    /// <summary>
    /// A missing or non-positive override falls back to statValue. (label, 3) gives 3 of 3, a full
    /// slider, while (label, 3, 10) gives 3 of 10.
    /// </summary>
    public void UpdateGizmoStats(string label, int statValue, int statMaxOverride = 0) {
        if (statMaxOverride <= 0) {
            statMaxOverride = statValue;
        }
        UpdateGizmoStatsSlider(label, statValue, statMaxOverride);
    }

    private void UpdateGizmoStatsSlider(string label, int statValue, int statMaxValue) {
        var notEnabledColor = Color.white;
        notEnabledColor.a = 0.55f;
        gizmoStatHeaderText?.SetText(label);

        gizmoStatValue = statMaxValue;
        gizmoStatMaxValue = statMaxValue;
        gizmoStatValueText?.SetText("+" + gizmoStatValue.ToString());

        if (gizmoStatSlider != null) {
            gizmoStatSlider.Slider.maxValue = statMaxValue;
            gizmoStatSlider.Slider.value = statValue;
        }

        // Reached when both the value and the override are 0 or negative, which marks the stat as
        // not enabled.
        if (statMaxValue <= 0) {
            if (gizmoStatHeaderText != null) {
                gizmoStatHeaderText.SetColor(notEnabledColor);
            }
            if (gizmoStatValueText != null) {
                gizmoStatValueText.SetColor(notEnabledColor);
            }
            if (gizmoStatSlider != null) {
                gizmoStatSlider.UpdateIncompleteColor(notEnabledColor);
            }
        }
        else {
            if (gizmoStatHeaderText != null) {
                gizmoStatHeaderText.SetColor(Color.white);
            }
            if (gizmoStatValueText != null) {
                gizmoStatValueText.SetColor(Color.white);
            }
            var color = EvviNex.ColorEx.NewColor("FF8000"); //Orange
            if (gizmoStatSlider != null) {
                gizmoStatSlider.UpdateIncompleteColor(color);
            }
        }

        // A null or empty label deactivates the whole element; any other label activates it.
        if (label.IsNullOrEmpty()) {
            this.gameObject.SetActive(false);
        }
        else {
            this.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Changes only the slider's incomplete color. The next UpdateGizmoStats call sets it again.
    /// </summary>
    public void UpdateStatColor(Color color) {
        if (gizmoStatSlider != null) {
            gizmoStatSlider.UpdateIncompleteColor(color);
        }
    }
}
