/*
 * A UI element with optional header and body TextMeshPro labels, whose setters apply text, color,
 * font material, shader or z position to whichever label is assigned and skip null ones. When its
 * values change, it can tint the body text from the slot color data and pass border thickness and
 * skew values to a skewed image.
 */
using TMPro;
using EvviNex;
using UnityEngine;

public class InventoryInfoElement : InventoryBaseElement
{
    #region Fields and Properties

    [SerializeField] TextMeshProUGUI headerText;
    [SerializeField] TextMeshProUGUI bodyText;

    public bool SlotColorDataUpdatesText = true;
    #endregion

    #region Time Event Methods

    void UpdateHeaderText(string newText)
    {
        headerText?.SetText(newText);
    }

    void UpdateBodyText(string newText)
    {
        bodyText?.SetText(newText);
    }

    /// <summary>
    /// The body defaults to empty, so passing only a header clears any earlier body text.
    /// </summary>
    public void UpdateText(string newHeaderText, string newBodyText = "")
    {
        UpdateHeaderText(newHeaderText);
        UpdateBodyText(newBodyText);
    }

    public void UpdateTextColor(Color newColor)
    {
        headerText?.SetColor(newColor);
        bodyText?.SetColor(newColor);
    }

    public void UpdateTextMaterial(Material newMaterial)
    {
        headerText?.SetFontMaterial(newMaterial);
        bodyText?.SetFontMaterial(newMaterial);
    }

    public void UpdateTextShader(Shader newShader)
    {
        if (headerText != null)
        {
            headerText.fontMaterial.shader = newShader;
        }

        if (bodyText != null)
        {
            bodyText.fontMaterial.shader = newShader;
        }
    }

    public void UpdateTextColor(Color newHeaderTextColor, Color newBodyTextColor)
    {
        headerText?.SetColor(newHeaderTextColor);
        bodyText?.SetColor(newBodyTextColor);
    }

    public void UpdateHeaderTextColor(Color newColor)
    {
        headerText?.SetColor(newColor);
    }

    public void UpdateBodyTextColor(Color newColor)
    {
        bodyText?.SetColor(newColor);
    }

    public void UpdateTextPositonZ(float posZ)
    {
        headerText?.transform.SetLocalPositionZ(posZ);
        bodyText?.transform.SetLocalPositionZ(posZ);
    }
    #endregion

    protected override void OnValuesChanged()
    {
        base.OnValuesChanged();

        // Setting SlotColorDataUpdatesText to false keeps a body color set by hand from being
        // overwritten here.
        if (SlotColorDataUpdatesText)
        {
            bodyText?.SetColor(slotColorData.BodyTextColor);
        }

        // Runs only on a full update with slot data present; the thickness is halved, so a value
        // of 4 becomes 2.
        if (skewedImage != null && !onlyUpdateColorData && slotData != null)
        {
            borderThickness = slotData.BorderThickness * 0.5f;
            skewedImage.UpdateChildBorderThickness(borderThickness);
            skewedImage.UpdateSkewValues(slotData.SkewValues);
        }
    }
}
