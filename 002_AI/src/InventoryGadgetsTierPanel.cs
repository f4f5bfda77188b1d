/*
 * Two UI components for the gadget inventory: a stat row that shows a stat's name, its number and
 * a slider, and a tier panel that switches between a locked and an unlocked look and height based
 * on the player's level. The stat row's slider range comes from a caller override or, failing
 * that, from the stat data's own maximum. The tier panel's LevelToUnlock must be set before
 * ProcessIfTierUnlocked is called, because that method compares against it.
 */
using TMPro;
using EvviNex.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using EvviNex;

public class InventoryGadgetStatElement : UIBehaviour
{
    [SerializeField] private TextMeshProUGUI gadgetStatHeaderText;
    [SerializeField] private TextMeshProUGUI gadgetStatValueText;
    [SerializeField] private GraphicFillSlider gadgetStatSlider;

    private int gadgetStatValue;
    private int gadgetStatMaxValue;

    public void UpdateGadgetStats(GadgetStatData gadgetStatData, int statValue, int statMaxOverride = 0)
    {
        // A zero or negative override falls back to the stat data's MaxStatValue, so an override
        // of 0 with MaxStatValue 10 gives a slider range of 10.
        if (statMaxOverride <= 0)
        {
            statMaxOverride = gadgetStatData.MaxStatValue;
        }
        UpdateGadgetStatsSlider(gadgetStatData, statValue, statMaxOverride);
    }

    private void UpdateGadgetStatsSlider(GadgetStatData gadgetStatData, int statValue, int statMaxValue)
    {
        gadgetStatHeaderText?.SetText(gadgetStatData.StatTextName);

        gadgetStatValue = statValue;
        gadgetStatMaxValue = statMaxValue;
        gadgetStatValueText?.SetText(gadgetStatValue.ToString());
        if (gadgetStatSlider != null)
        {
            // The maximum is set before the value, because the slider clamps its value to the
            // current range and would otherwise cut a new value down to the old maximum.
            gadgetStatSlider.Slider.maxValue = gadgetStatMaxValue;
            gadgetStatSlider.Slider.value = gadgetStatValue;
        }
    }

    public void UpdateStatColor(Color color)
    {
        if (gadgetStatSlider != null)
            gadgetStatSlider.UpdateIncompleteColor(color);
    }
}

public class InventoryGadgetsTierPanel : BellaRenUIBaseBehaviour
{
    [SerializeField] private Image tierImage;
    [SerializeField] private TextMeshProUGUI text;
    [SerializeField] private GameObject _lockedBackground;
    [SerializeField] private TextMeshProUGUI headerText;
    [SerializeField] private Transform slotElementParentTransform;
    private const string defaultMessage = "Reach Level XX To Unlock";
    private string defaultMessageWithLevelToUnlock;

    public int Tier;
    private int levelToUnlock;
    public Transform SlotElementParentTransform => slotElementParentTransform;
    public int LevelToUnlock
    {
        get
        {
            return levelToUnlock;
        }
        set
        {
            // Turns "XX" into a format placeholder, so level 5 shows as "Reach Level 5 To Unlock";
            // the label updates on every assignment.
            defaultMessageWithLevelToUnlock = defaultMessage.Replace("XX", "{0}");
            text?.SetText(string.Format(defaultMessageWithLevelToUnlock, value.ToString()));
            levelToUnlock = value;
        }
    }

    public int LockedHeight = 300;
    public int UnlockedHeight = 570;

    public void ProcessIfTierUnlocked()
    {
        // The admin flag unlocks every tier whatever the level; otherwise level 12 unlocks a tier
        // set to 12 but not one set to 13.
        bool unlockTier = InventoryManager.IsAllGadgetsUnlockedForAdmins || InventoryManager.PlayerCurrentLevel >= LevelToUnlock;
        UnlockTier(unlockTier);
    }

    private void UnlockTier(bool isUnlocked)
    {
        text?.gameObject.SetActive(!isUnlocked);
        _lockedBackground.gameObject.SetActive(!isUnlocked);

        // Both the LayoutElement heights and the RectTransform height are written, so a parent
        // layout group and a plain RectTransform end up the same size.
        var height = isUnlocked ? UnlockedHeight : LockedHeight;
        var layoutElement = GetComponent<LayoutElement>();
        if (layoutElement != null)
        {
            layoutElement.minHeight = height;
            layoutElement.preferredHeight = height;
        }
        RectTransform.SetHeight(height);
    }

    public void UpdateTierImage(Sprite sprite)
    {
        if (tierImage != null)
        {
            tierImage.sprite = sprite;
        }
        // The header reads Tier, so Tier must be assigned before this call.
        headerText.text = $"Tier {Tier} Gadgets";
    }
}
