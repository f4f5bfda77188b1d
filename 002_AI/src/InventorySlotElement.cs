/*
 * Drives one inventory slot in the UI, covering its quantity label, new-item alert, purchase
 * button, pip row and the hidden, revealed, locked and ready-to-purchase panels. A slot is filled
 * from either a gadget record or a gizmo stats record. Each path sets the images, price text and
 * pips first, then turns the slot on or off by player level. It then applies a state that picks
 * which panels show and whether the slot can be dragged. The quantity can optionally be shown as a
 * count of fragments toward a full package.
 */
using System;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using EvviNex;

public class InventorySlotElement : InventoryBaseElement
{
    /// <summary>
    /// OnValueChanged makes the Odin inspector call OnValuesChanged when any of these references is
    /// edited; the override here only forwards to the base class.
    /// </summary>
    [SerializeField, OnValueChanged(nameof(OnValuesChanged))]
    private NewAlertElement newAlertElement;

    [SerializeField, OnValueChanged(nameof(OnValuesChanged))]
    private Image alertImage;

    [SerializeField, OnValueChanged(nameof(OnValuesChanged))]
    private Image lockedImage;

    [SerializeField, OnValueChanged(nameof(OnValuesChanged))]
    private RectTransform hiddenPanel;

    [SerializeField, OnValueChanged(nameof(OnValuesChanged))]
    private RectTransform revealedPanel;

    [SerializeField, OnValueChanged(nameof(OnValuesChanged))]
    private InventorySlotPipView pipView;

    [SerializeField, OnValueChanged(nameof(OnValuesChanged))]
    private TextMeshProUGUI quantityText;

    [SerializeField, ReadOnly]
    private string quantityString = "";

    [PropertySpace(SpaceBefore = 16.0f)]
    [SerializeField]
    private InventoryType categoryType;

    /// <summary>
    /// The Odin ShowIf attributes show these fields in the inspector only for the matching
    /// category.
    /// </summary>
    [ShowIf(nameof(IsGadgetsCategory))]
    [SerializeField]
    private InventoryGadgetsType gadgetsType;

    [ShowIf(nameof(IsCurrencyCategory))]
    [SerializeField]
    private InventoryCurrencyType currencyType;


    [PropertySpace(SpaceBefore = 16.0f)]
    [SerializeField, OnValueChanged(nameof(OnValuesChanged))]
    private ButtonEvent infoButton;

    [SerializeField, OnValueChanged(nameof(OnValuesChanged))]
    private RectTransform readyToPurchasePanel;
    
    [SerializeField, OnValueChanged(nameof(OnValuesChanged))]
    private InventorySlotPurchaseButton purchaseButton;

    [AssetsOnly]
    [SerializeField, OnValueChanged(nameof(OnValuesChanged))]
    private Material spriteSilhouetteMaterial;

    /// <summary>
    /// A value of 0 or less means plain counts. A positive value adds a "/max" suffix and wraps the
    /// stored quantity. EnableQuantityText overwrites this value.
    /// </summary>
    [SerializeField]
    private int fragmentMax;

    [PropertySpace(SpaceBefore = 32.0f)] 
    [SerializeField]
    private bool hasQuantity = true;
    
    /// <summary>
    /// Counts of 0 or less are never wrapped, since they do not reach fragmentMax.
    /// </summary>
    private int quantity;

    public TextMeshProUGUI QuantityText
    {
        get => quantityText;
    }

    public InventoryType CategoryType
    {
        get => categoryType;
    }

    public InventoryGadgetsType GadgetsType
    {
        get => gadgetsType;
    }

    public InventoryCurrencyType CurrencyType
    {
        get => currencyType;
    }


    [OdinSerialize]
    public int Quantity
    {
        get => quantity;
        set
        {
            // With quantity disabled the incoming value is discarded, the stored value becomes 0,
            // and the label is cleared and hidden. The label is not re-shown when quantity is
            // enabled again; EnableQuantityText does that.
            if (hasQuantity == false)
            {
                quantity = 0;
                quantityText?.SetText("");
                quantityText?.gameObject.SetActive(false);
                return;
            }

            quantity = value;
            // Adds the { 999,999 } format.
            var quantityString = quantity.ToString("N0");

            // Checks for gadgets the required fragments for a complete gadget package.
            if (fragmentMax > 0)
            {
                // At or above the maximum, the stored value wraps around, so with fragmentMax 5
                // setting 12 stores 2. The label text still gets a "/5" suffix.
                if (quantity >= fragmentMax)
                {
                    quantity %= fragmentMax;
                }

                quantityString += $"/{fragmentMax}";
            }

            // Sets the player's inventory count.
            quantityText?.SetText(quantityString);
        }
    }
    
    
    public void AddInfoButtonEvent(Action onButtonPressed)
    {
        infoButton?.AddListener(onButtonPressed);
    }


    private bool IsCurrencyCategory()
    {
        return categoryType == InventoryType.Currency;
    }

    private bool IsGadgetsCategory()
    {
        return categoryType == InventoryType.Gadgets;
    }

    public void EnableInfoButton(bool enabled)
    {
        infoButton?.gameObject?.SetActive(enabled);
    }
    

    protected override void OnValuesChanged()
    {
        base.OnValuesChanged();
    }
    
    
    public void EnableNewAlertElement(bool enabled)
    {
        newAlertElement?.gameObject?.SetActive(enabled);
    }
    
    public void SetNewAlertElementZPosition(float posZ)
    {
        newAlertElement?.transform.SetLocalPositionZ(posZ);
    }

    /// <summary>
    /// Without an alert element the state is reported as Unvisited.
    /// </summary>
    public NewAlertState GetNewAlertIsOn(string lookupKey)
    {
        if(newAlertElement != null)
        {
            return newAlertElement.GetState(lookupKey);
        }

        return NewAlertState.Unvisited;
    }

    public void SetNewAlertIsOn(string lookupKey, NewAlertState newState)
    {
        newAlertElement?.SetState(lookupKey, newState);
    }

    /// <summary>
    /// Reads the stored state for the key and writes it straight back, so the element applies that
    /// state to itself at startup. Without an element nothing happens.
    /// </summary>
    public void SetupNewAlertOnStartup(string lookupKey)
    {
        SetNewAlertIsOn(lookupKey, GetNewAlertIsOn(lookupKey));
    }

    
    /// <summary>
    /// Every call also replaces fragmentMax, with 0 when no maximum is passed, and clears the label
    /// text. A later Quantity assignment refills the text.
    /// </summary>
    public void EnableQuantityText(bool enabled, int newFragmentMax = 0)
    {
        hasQuantity = enabled;
        fragmentMax = newFragmentMax;
        quantityText?.SetText("");
        quantityText?.gameObject.SetActive(enabled);
    }

    public void SetQuantityTextZPosition(float posZ)
    {
        quantityText?.transform.SetLocalPositionZ(posZ);
    }

    public void UpdateQuantityTextColor(Color newColor)
    {
        quantityText?.SetColor(newColor);
    }

    /// <summary>
    /// The vector's x sets the minimum font size and y the maximum; these are TextMeshPro's
    /// auto-size limits.
    /// </summary>
    public void UpdateQuantityTextSettings(Vector2 fontSizeRange)
    {
        if (quantityText != null)
        {
            quantityText.fontSizeMin = fontSizeRange.x;
            quantityText.fontSizeMax = fontSizeRange.y;
        }
    }

    /// <summary>
    /// The currency type falls back to None when not passed. The gadgets type is left unchanged.
    /// </summary>
    public void UpdateInventoryType(InventoryType newType, InventoryCurrencyType newCurrencyType = InventoryCurrencyType.None)
    {
        categoryType = newType;
        currencyType = newCurrencyType;
    }

    public void EnableLockedImage(bool enabled)
    {
        lockedImage?.gameObject?.SetActive(enabled);
    }

    public void EnableHiddenPanel(bool enabled)
    {
        hiddenPanel?.gameObject?.SetActive(enabled);
    }

    public void EnableRevealedPanel(bool enabled)
    {
        revealedPanel?.gameObject?.SetActive(enabled);
    }

    public void EnableReadyToPurchasePanel(bool enabled)
    {
        readyToPurchasePanel?.gameObject?.SetActive(enabled);
    }




    #region Gadgets --

        private void UpdatePurchaseButton(string text, Action onPurchaseButtonClicked = null)
        {
            purchaseButton?.UpdateButton(text, onPurchaseButtonClicked);
        }

        private void UpdatePipView(GadgetRecord gadgetRecord)
        {
            pipView?.UpdatePipView(gadgetRecord);
        }

        private void UpdatePipView(VoxelMetadata gizmoStatsRecord)
        {
            pipView?.UpdatePipView(gizmoStatsRecord);
        }




        /// <summary>
        /// The admin flag on InventoryManager overrides the record state and shows the slot as
        /// usable and draggable. Only the admin branch and OWNED allow dragging. A state matched by
        /// no branch leaves the panels unchanged but still turns dragging off. The draggable child
        /// is searched including inactive objects and receives this slot's ElementIndex.
        /// </summary>
        private void UpdateGadgetState(GadgetState state, Action onInfoButtonClicked = null)
        {
            // Quantity is hidden for every gadget state, and this call also resets fragmentMax to
            // 0.
            EnableQuantityText(false);
            var canDrag = false;


            if (InventoryManager.IsAllGadgetsUnlockedForAdmins == true)
            {
                EnableSlotCard(true);
                EnablePrimaryImage(true);

                EnableHiddenPanel(false);
                EnableRevealedPanel(false);
                EnableLockedImage(false);
                
                canDrag = true;
                EnableReadyToPurchasePanel(false);
            }

            else if (state == GadgetState.HIDDEN)
            {
                EnablePrimaryImage(false);

                EnableHiddenPanel(true);
                EnableRevealedPanel(false);
                EnableLockedImage(false);
                EnableReadyToPurchasePanel(false);

                EnableSlotCard(false);
            }

            else if (state == GadgetState.LOCKED)
            {
                EnableSlotCard(true);
                EnablePrimaryImage(true);

                EnableHiddenPanel(false);
                EnableRevealedPanel(true);
                EnableLockedImage(true);
                EnableReadyToPurchasePanel(false);
            }

            else if (state == GadgetState.UNLOCKED)
            {
                EnableSlotCard(true);
                EnablePrimaryImage(true);

                EnableHiddenPanel(false);
                EnableRevealedPanel(false);
                EnableLockedImage(false);
                EnableReadyToPurchasePanel(true);
            }

            else if (state == GadgetState.OWNED)
            {
                EnableSlotCard(true);
                EnablePrimaryImage(true);

                EnableHiddenPanel(false);
                EnableRevealedPanel(false);
                EnableLockedImage(false);
                
                canDrag = true;
                EnableReadyToPurchasePanel(false);
            }



            var draggable = GetComponentInChildren<InventoryDraggableElement>(true);
            if (draggable != null)
            {
                draggable.EnableDrag(canDrag);
                draggable.ElementIndex = ElementIndex;
            }


            // The info button is turned on in every state. A listener is added only when a
            // callback is given.
            EnableInfoButton(true);
            if (onInfoButtonClicked != null)
            {
                AddInfoButtonEvent(onInfoButtonClicked);
            }
        }


        /// <summary>
        /// Setup runs in order: colors, images, purchase button and pips, then visibility by level,
        /// then state. A slot below LevelToShowAt is deactivated unless the admin flag is set, but
        /// its state is still applied.
        /// </summary>
        public void UpdateGadgetSlotElement(GadgetRecord gadgetRecord, Action onInfoButtonClicked = null, Action onPurchaseButtonClicked = null)
        {
            UpdateSlotColorData(gadgetRecord.ColorData);
            UpdatePrimaryImage(gadgetRecord.GadgetSprite, Color.white);
            UpdatePurchaseButton(gadgetRecord.UnlockPriceText, onPurchaseButtonClicked);
            UpdatePipView(gadgetRecord);
            
            // The gadget sprite with the silhouette material serves as the hidden look of the
            // slot.
            UpdateHiddenImage(gadgetRecord.GadgetSprite, Color.white, spriteSilhouetteMaterial);

            var enabled = InventoryManager.IsAllGadgetsUnlockedForAdmins || InventoryManager.PlayerCurrentLevel >= gadgetRecord.LevelToShowAt;
            gameObject.SetActive(enabled);
            
            UpdateGadgetState(gadgetRecord.State, onInfoButtonClicked);
        }

    #endregion

    #region Gizmo Stats --

        /// <summary>
        /// NONE only deactivates the slot, and the drag and info-button steps below still run.
        /// HIDDEN and UNLOCKED both show the locked image. No branch sets canDrag, so gizmo stats
        /// slots are never draggable. Only UNLOCKED hides the quantity here.
        /// </summary>
        private void UpdateGizmoStatsState(GizmoStatsBlockState state, Action onInfoButtonClicked = null)
        {
            var canDrag = false;

            if (state == GizmoStatsBlockState.NONE)
            {
                gameObject.SetActive(false);
            }

            else if (state == GizmoStatsBlockState.HIDDEN)
            {
                EnablePrimaryImage(false);

                EnableHiddenPanel(true);
                EnableRevealedPanel(false);
                EnableLockedImage(true);
                EnableReadyToPurchasePanel(false);

                EnableSlotCard(false);
            }

            else if (state == GizmoStatsBlockState.UNLOCKED)
            {
                EnableSlotCard(true);
                EnablePrimaryImage(true);

                EnableHiddenPanel(false);
                EnableRevealedPanel(true);
                EnableLockedImage(true);
                EnableQuantityText(false);
                EnableReadyToPurchasePanel(false);
            }

            else if (state == GizmoStatsBlockState.OWNED)
            {
                EnableSlotCard(true);
                EnablePrimaryImage(true);

                EnableHiddenPanel(false);
                EnableRevealedPanel(false);
                EnableLockedImage(false);
                EnableReadyToPurchasePanel(false);
            }



            var draggable = GetComponentInChildren<InventoryDraggableElement>(true);
            if(draggable != null)
            {
                draggable.EnableDrag(canDrag);
                draggable.ElementIndex = ElementIndex;
            }


            EnableInfoButton(true);
            if (onInfoButtonClicked != null)
            {
                AddInfoButtonEvent(onInfoButtonClicked);
            }
        }


        /// <summary>
        /// The primary image is cleared with a null sprite and a clear color, and the hidden image
        /// gets no sprite. Visibility depends only on unlockLevel, with no admin override.
        /// </summary>
        public void UpdateGizmoStatsSlotElement(VoxelMetadata gizmoStatsRecord, Action onInfoButtonClicked = null, Action onPurchaseButtonClicked = null)
        {
            UpdateSlotColorData(gizmoStatsRecord.ColorData);
            UpdatePrimaryImage(null, Color.clear);
            UpdatePurchaseButton(gizmoStatsRecord.UnlockPriceText, onPurchaseButtonClicked);
            UpdatePipView(gizmoStatsRecord);
            UpdateHiddenImage(null, Color.white, spriteSilhouetteMaterial);
            
            
            var enabled = InventoryManager.PlayerCurrentLevel >= gizmoStatsRecord.unlockLevel;
            gameObject.SetActive(enabled);
            
            UpdateGizmoStatsState(gizmoStatsRecord.GizmoStatsBlockState, onInfoButtonClicked);
        }

    #endregion




    /// <summary>
    /// Destroy removes only the first component of each type found, not its GameObject, and Unity
    /// finishes the removal at the end of the frame.
    /// </summary>
    public void RemovedDragAndDropElements()
    {
        var draggable = GetComponentInChildren<InventoryDraggableElement>(true);
        if (draggable != null)
        {
            Destroy(draggable);
        }

        var cell = GetComponentInChildren<DragAndDropCell>(true);
        if (cell != null)
        {
            Destroy(cell);
        }

        var item = GetComponentInChildren<DragAndDropItem>(true);
        if (item != null)
        {
            Destroy(item);
        }
    }

    protected override void UpdateData()
    {
        base.UpdateData();
        // Assigning through the property runs the setter, so the label becomes "0", "0/max", or
        // stays hidden when quantity is disabled.
        Quantity = 0;
    }
}
