/*
 * Keeps an inventory slot's serialized slot data, colour data and three sprite/Image pairs
 * (primary, secondary, hidden), and pushes them into its child visuals. In this class every
 * Update* method stores its new value and then calls OnValuesChanged. OnValuesChanged is the one
 * place that writes slot data into the skewed image, its child, the background element and the
 * card sprites. Image colours are written at once, while a stored sprite only appears once
 * OnValuesChanged runs. Odin's OnValueChanged attributes run the same refresh when these fields
 * are edited in the inspector. Resize and Enable helpers act on RectTransforms and GameObjects
 * directly and never refresh.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Sirenix.OdinInspector;
using static UGen;
using EvviNex;

public abstract class InventoryBaseElement : UIBehaviour
{
    // Fields
    [SerializeField] protected InventorySlotData slotData;
    [SerializeField] protected InventorySlotColorData slotColorData;
    /// <summary>
    /// When true, OnValuesChanged skips copying border thickness and skew values from slotData, so
    /// only colours and gradients are refreshed.
    /// </summary>
    [SerializeField] protected bool onlyUpdateColorData = false;
    [PropertySpace(SpaceBefore = 16), SerializeField, OnValueChanged("OnValuesChanged")] protected SkewedImage skewedImage;
    [PropertySpace(SpaceBefore = 16), SerializeField, OnValueChanged("OnValuesChanged")] protected InventorySlotBackgroundElement slotBackground;
    /// <summary>
    /// Passed to slotBackground on every refresh; it is separate from borderThickness, which comes
    /// from slotData.
    /// </summary>
    [SerializeField] protected float backgroundBorderThickness = 12f;
    [SerializeField, OnValueChanged("OnValuesChanged")] protected Sprite primaryCardSprite;
    [SerializeField, OnValueChanged("OnValuesChanged")] protected Image primaryCardImage;
    [SerializeField, OnValueChanged("OnValuesChanged")] protected Sprite secondaryCardSprite;
    [SerializeField, OnValueChanged("OnValuesChanged")] protected Image secondaryCardImage;
    [SerializeField, OnValueChanged("OnValuesChanged")] protected Sprite hiddenCardSprite;
    [SerializeField, OnValueChanged("OnValuesChanged")] protected Image hiddenCardImage;
    [SerializeField, OnValueChanged("OnValuesChanged")] protected Image hiddenCardBorderImage;
    // ReadOnly
    [SerializeField, ReadOnly] protected float borderThickness = 10f;
    // Public
    public int ElementIndex = -1;
    public int ElementId = -1;
    // Properties
    /// <summary>
    /// Returns the InventorySlotData SerializedObject referenced by this slot.
    /// </summary>
    public InventorySlotData SlotData => slotData;
    /// <summary>
    /// Returns the slot color data for this slot.
    /// </summary>
    public InventorySlotColorData SlotColorData => slotColorData;
    /// <summary>
    /// Returns the instance of the Primary card.
    /// </summary>
    public Sprite PrimaryCardSprite => primaryCardSprite;
    /// <summary>
    /// Returns the UI Image for this Primary card.
    /// </summary>
    public Image PrimaryCardImage => primaryCardImage;
    /// <summary>
    /// Returns the instance of the Secondary card.
    /// </summary>
    public Sprite SecondaryCardSprite => secondaryCardSprite;
    /// <summary>
    /// Returns the UI Image for this Secondary card.
    /// </summary>
    public Image SecondaryCardImage => secondaryCardImage;
    /// <summary>
    /// Returns the instance of the Hidden card.
    /// </summary>
    public Sprite HiddenCardSprite => hiddenCardSprite;
    /// <summary>
    /// Returns the UI Image for this Hidden card.
    /// </summary>
    public Image HiddenCardImage => hiddenCardImage;
    /// <summary>
    /// Returns the UI Image for this Hidden card's Border.
    /// </summary>
    public Image HiddenCardBorderImage => hiddenCardBorderImage;
    private RectTransform rectTransform;
    /// <summary>
    /// Passes the cached field by ref so the helper can fill it on demand.
    /// </summary>
    public RectTransform RectTransform => this.GetComponentIfNull(ref rectTransform);
    // Methods
    public virtual void UpdateSlotData(InventoryBaseElement newElement)
    {
        slotData = newElement.SlotData;
        OnValuesChanged();
    }
    public virtual void UpdateSlotColorData(InventoryBaseElement newElement)
    {
        slotColorData = newElement.SlotColorData;
        OnValuesChanged();
    }
    /// <summary>
    /// Assigns both fields before a single refresh instead of refreshing twice.
    /// </summary>
    public virtual void UpdateAllSlotData(InventoryBaseElement newElement)
    {
        slotData = newElement.SlotData;
        slotColorData = newElement.SlotColorData;
        OnValuesChanged();
    }
    public virtual void UpdateSlotData(InventorySlotData newSlotData)
    {
        slotData = newSlotData;
        OnValuesChanged();
    }
    public virtual void UpdateSlotColorData(InventorySlotColorData newSlotColorData)
    {
        slotColorData = newSlotColorData;
        OnValuesChanged();
    }
    public virtual void UpdateAllSlotData(InventorySlotData newSlotData, InventorySlotColorData newSlotColorData)
    {
        slotData = newSlotData;
        slotColorData = newSlotColorData;
        OnValuesChanged();
    }
    // Primary Image
    public virtual void UpdatePrimaryImage(Sprite newSprite, Color newColor)
    {
        primaryCardSprite = newSprite;
        if (primaryCardImage != null)
        {
            this.primaryCardImage.color = newColor;
        }
        OnValuesChanged();
    }
    /// <summary>
    /// Defaults the tint to white, so this overload also clears any earlier tint.
    /// </summary>
    public virtual void UpdatePrimaryImage(Sprite newSprite) => UpdatePrimaryImage(newSprite, Color.white);
    public virtual void UpdatePrimaryImage(Color newColor)
    {
        if (primaryCardImage != null)
        {
            this.primaryCardImage.color = newColor;
        }
        OnValuesChanged();
    }
    public virtual void UpdateSecondaryImage(Sprite newSprite, Color newColor)
    {
        secondaryCardSprite = newSprite;
        if (secondaryCardImage != null)
        {
            this.secondaryCardImage.color = newColor;
        }
        OnValuesChanged();
    }
    public virtual void UpdateSecondaryImage(Color newColor)
    {
        if (secondaryCardImage != null)
        {
            this.secondaryCardImage.color = newColor;
        }
        OnValuesChanged();
    }
    /// <summary>
    /// The following refresh assigns slotColorData.BorderColor to skewedImage.color whenever colour
    /// data is present.
    /// </summary>
    public virtual void UpdateSkewedImage(Color newColor)
    {
        skewedImage?.SetColor(newColor);
        OnValuesChanged();
    }
    public virtual void UpdatePrimarySprite(Sprite newSprite)
    {
        primaryCardSprite = newSprite;
        OnValuesChanged();
    }
    /// <summary>
    /// Resizes only the RectTransform; no refresh follows.
    /// </summary>
    public void ResizePrimaryImage(Vector2 newSize)
    {
        primaryCardImage?.rectTransform?.SetWidthAndHeight(newSize);
    }
    public void ResizePrimaryImage(float newSize)
    {
        primaryCardImage?.rectTransform?.SetWidthAndHeight(newSize);
    }
    /// <summary>
    /// Toggles the image's object without touching the stored sprite or running a refresh.
    /// </summary>
    public void EnablePrimaryImage(bool enabled)
    {
        primaryCardImage?.SetActive(enabled);
    }
    // Secondary Image
    public virtual void UpdateSecondarySprite(Sprite newSprite)
    {
        secondaryCardSprite = newSprite;
        OnValuesChanged();
    }
    public void ResizeSecondaryImage(Vector2 newSize)
    {
        secondaryCardImage?.rectTransform?.SetWidthAndHeight(newSize);
    }
    public void ResizeSecondaryImage(float newSize)
    {
        secondaryCardImage?.rectTransform?.SetWidthAndHeight(newSize);
    }
    public void EnableSecondaryImage(bool enabled)
    {
        secondaryCardImage?.SetActive(enabled);
    }
    // Hidden Image
    /// <summary>
    /// Updates the Hidden Sprite and it's color and material data.
    /// </summary>
    public virtual void UpdateHiddenImage(Sprite newSprite, Color newColor, Material newMaterial)
    {
        hiddenCardSprite = newSprite;
        this.hiddenCardImage.color = newColor;
        this.hiddenCardImage.material = newMaterial;
        OnValuesChanged();
    }
    /// <summary>
    /// Updates the Hidden Sprite and it's color data.
    /// </summary>
    public virtual void UpdateHiddenImage(Sprite newSprite, Color newColor)
    {
        hiddenCardSprite = newSprite;
        this.hiddenCardImage.color = newColor;
        OnValuesChanged();
    }
    /// <summary>
    /// Updates the Hidden Sprite's color.
    /// </summary>
    public virtual void UpdateHiddenImage(Color newColor)
    {
        this.hiddenCardImage.color = newColor;
        OnValuesChanged();
    }
    /// <summary>
    /// Updates the Hidden Sprite.
    /// </summary>
    public virtual void UpdateHiddenSprite(Sprite newSprite)
    {
        hiddenCardSprite = newSprite;
        OnValuesChanged();
    }
    public void ResizeHiddenImage(Vector2 newSize)
    {
        hiddenCardImage?.rectTransform?.SetWidthAndHeight(newSize);
    }
    public void ResizeHiddenImage(float newSize)
    {
        hiddenCardImage?.rectTransform?.SetWidthAndHeight(newSize);
    }
    public void EnableHiddenImage(bool enabled)
    {
        hiddenCardImage?.SetActive(enabled);
    }
    // Slot CardBorder
    public void EnableSlotCard(bool enabled)
    {
        this.primaryCardImage?.transform?.parent?.SetActive(enabled);
    }
    public void UpdateElement()
    {
        OnValuesChanged();
    }
    /// <summary>
    /// Updates the UI by changing the data of each card.
    /// </summary>
    protected virtual void OnValuesChanged()
    {
        if (skewedImage != null)
        {
            // Flags the skewed image as dirty before any of its values change.
            skewedImage.IsDirty = true;
            if (slotColorData != null)
            {
                this.skewedImage.color = slotColorData.BorderColor;
            }
            if (onlyUpdateColorData == false
                && slotData != null)
            {
                // Thickness and skew come from slotData and are skipped entirely when
                // onlyUpdateColorData is set.
                borderThickness = slotData.BorderThickness;
                this.skewedImage.UpdateChildBorderThickness(borderThickness);
                this.skewedImage.UpdateSkewValues(slotData.SkewValues);
            }
            if (this.skewedImage.ChildSkewedImage != null)
            {
                // The child skewed image is marked dirty even when no colour data is present to
                // apply.
                this.skewedImage.ChildSkewedImage.IsDirty = true;
                if (slotColorData != null)
                {
                    // Applies the inner gradient through three UpdateGradient overloads in turn:
                    // the gradient itself, then the light/dark pair, then that pair repeated as
                    // four colours.
                    this.skewedImage.ChildSkewedImage.UpdateGradient(slotColorData.InnerGradient);
                    this.skewedImage.ChildSkewedImage.UpdateGradient(slotColorData.InnerGradientLightColor, slotColorData.InnerGradientDarkColor);
                    this.skewedImage.ChildSkewedImage.UpdateGradient(slotColorData.InnerGradientLightColor, slotColorData.InnerGradientDarkColor, slotColorData.InnerGradientLightColor, slotColorData.InnerGradientDarkColor);
                }
            }
        }
        if (slotBackground != null)
        {
            // Runs whenever a background element exists, even if slotData or slotColorData is
            // null, and passes backgroundBorderThickness rather than borderThickness.
            slotBackground.UpdateAllSlotData(slotData, slotColorData, backgroundBorderThickness);
            if (hiddenCardBorderImage != null)
            {
                // The hidden card's border takes whatever border sprite the background element
                // holds after its update.
                this.hiddenCardBorderImage.sprite = slotBackground.BorderSprite;
                this.hiddenCardBorderImage.overrideSprite = slotBackground.BorderSprite;
            }
        }
        if (primaryCardImage != null
            && primaryCardSprite != null)
        {
            // Sets both sprite and overrideSprite so the displayed sprite matches the stored one.
            // Null sprite fields are skipped, so clearing one does not blank the image.
            this.primaryCardImage.sprite = primaryCardSprite;
            this.primaryCardImage.overrideSprite = primaryCardSprite;
        }
        if (secondaryCardImage != null
            && secondaryCardSprite != null)
        {
            this.secondaryCardImage.sprite = secondaryCardSprite;
            this.secondaryCardImage.overrideSprite = secondaryCardSprite;
        }
        if (hiddenCardImage != null
            && hiddenCardSprite != null)
        {
            this.hiddenCardImage.sprite = hiddenCardSprite;
            this.hiddenCardImage.overrideSprite = hiddenCardSprite;
        }
    }
    #region Editor Only
    /// <summary>
    /// Inspector button that reruns the refresh; it goes through the virtual UpdateData so
    /// subclasses can add their own steps.
    /// </summary>
    [Button("Update Data")]
    protected void UpdateDataButton()
    {
        UpdateData();
    }
    protected virtual void UpdateData()
    {
        OnValuesChanged();
    }
    #endregion
}
