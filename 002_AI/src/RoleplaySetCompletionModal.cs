/*
 * Modal that lets the player complete a roleplay set by picking items per category. SetTraitGroup
 * must be called before Push, because Push builds one row per required category plus a single
 * RoleplaySets row for optional items, and every refresh reads the group's discount. Options call
 * RefreshSetCompletion when toggled. It recomputes every row, sends the full and discounted credit
 * costs to the modal window, and shows the purchase button only when all rows are complete and the
 * discounted totals fit the player's balances.
 */
using System.Collections.Generic;
using Daldatec.Catalog;
using UnityEngine;

public class RoleplaySetCompletionModal : ModalContent
{
    [SerializeField]
    private RoleplaySetCompletionCategory setCompleteCatPrefab;
    [SerializeField]
    private Transform categoryParent;
    private TraitGroupRecord traitGroupRecord;

    public TraitGroupRecord TraitGroupRecord => traitGroupRecord;
    private List<RoleplaySetCompletionCategory> setCompletionCategoryList = new List<RoleplaySetCompletionCategory>();

    /// <summary>
    /// Hides the modal window's bottom bar whenever this content is disabled; OnEnable and Push
    /// show it again.
    /// </summary>
    private void OnDisable()
    {
        var PLAYER = LoginManager.player;
        SingleWindow<ModalWindow>.instance.ToggleBottomBar(false);
    }
    private void OnEnable()
    {
        SingleWindow<ModalWindow>.instance.ToggleBottomBar(true);
    }

    public override void Push(bool hideTopBar = true, bool clearStack = false)
    {
        base.Push(hideTopBar, clearStack);
        Populate();
        RefreshSetCompletion();
        SingleWindow<ModalWindow>.instance.ToggleBottomBar(true);
    }

    public void SetTraitGroup(TraitGroupRecord _traitGroupRecord)
    {
        traitGroupRecord = _traitGroupRecord;
    }
    public void RefreshSetCompletion()
    {
        // Starts true and any incomplete row clears it, so with no rows the set counts as
        // complete; the loop never stops early, so every row gets recolored.
        bool isSetComplete = true;

        for (int i = 0; i < setCompletionCategoryList.Count; i++) {
            var category = setCompletionCategoryList[i];
            if (!category.RefreshSetCompletion()) {
                isSetComplete = false;
            }
        }

        int totalCreditCost = GetTotalCreditCost();
        int discountedCreditCost = GetDiscountedCreditCost();
        // Only credit figures go to the labels; crystal costs affect affordability but are not
        // displayed here.
        int discountPercentage = traitGroupRecord.discount.CreditDiscountPercentage;

        SingleWindow<ModalWindow>.instance.SetCostLabels(totalCreditCost, discountedCreditCost, discountPercentage);
        ShowConfirmPurchaseButton(isSetComplete && CanIAffordThis());
    }
    /// <summary>
    /// Sums the base prices of selected items per currency, scales each sum by its discount factor
    /// and compares the results with the player's balances; items in any other currency are
    /// ignored. For example, 200 credits with a 0.8 factor needs 160 credits.
    /// </summary>
    public bool CanIAffordThis()
    {
        var options = GetSelectedSetOptions();
        float creditTotal = 0;
        float crystalTotal = 0;
        for (int i = 0; i < options.Count; i++) {
            var skuData = options[i].skuData;
            if (skuData.Currency.key == MarketplaceController.Credits.key) {
                creditTotal += skuData.BasePrice;
            }
            else if (skuData.Currency.key == MarketplaceController.Crystals.key) {
                crystalTotal += skuData.BasePrice;
            }
        }

        // CreditDiscount is used as a price multiplier, separate from the CreditDiscountPercentage
        // shown on the labels.
        creditTotal *= traitGroupRecord.discount.CreditDiscount;
        crystalTotal *= traitGroupRecord.discount.CrystalDiscount;

        var PLAYER = LoginManager.player;
        if (creditTotal <= PLAYER.credits && crystalTotal <= PLAYER.crystals) {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Each call collects the selection again from every row, so the result follows the current
    /// toggle states.
    /// </summary>
    public int GetTotalCreditCost()
    {
        var options = GetSelectedSetOptions();
        int totalCost = 0;
        for (int i = 0; i < options.Count; i++) {
            var skuData = options[i].skuData;
            if (skuData.Currency.key == MarketplaceController.Credits.key) {
                totalCost += skuData.BasePrice;
            }
        }
        return totalCost;
    }
    public int GetTotalCrystalCost()
    {
        var options = GetSelectedSetOptions();
        int totalCost = 0;
        for (int i = 0; i < options.Count; i++) {
            var skuData = options[i].skuData;
            if (skuData.Currency.key == MarketplaceController.Crystals.key) {
                totalCost += skuData.BasePrice;
            }
        }
        return totalCost;
    }
    public int GetDiscountedCreditCost()
    {
        // The cast truncates, e.g. 150 × 0.85 = 127.5 becomes 127.
        return (int)(GetTotalCreditCost() * traitGroupRecord.discount.CreditDiscount);
    }
    public int GetDiscountedCrystalCost()
    {
        return (int)(GetTotalCrystalCost() * traitGroupRecord.discount.CrystalDiscount);
    }
    public List<CatalogItemData> GetSelectedSetOptions()
    {
        var items = new List<CatalogItemData>();
        for (int i = 0; i < setCompletionCategoryList.Count; i++) {
            var list = setCompletionCategoryList[i].GetSelectedSetOptions();
            items.AddRange(list);
        }
        return items;
    }

    private void ShowConfirmPurchaseButton(bool show)
    {
        SingleWindow<ModalWindow>.instance.ShowConfirmPurchaseButton(show);
    }
    /// <summary>
    /// Rebuilds everything on each Push. Optional categories get no rows of their own; they share
    /// one RoleplaySets row that lists the optional items.
    /// </summary>
    void Populate()
    {
        ClearCompletionCategories();

        var requiredCategories = traitGroupRecord.RequiredCategories;
        var optionalCategories = traitGroupRecord.OptionalCategories;
        for (int i = 0; i < requiredCategories.Count; i++) {
            CreateCompletionCategory(requiredCategories[i]);
        }
        if (optionalCategories != null && optionalCategories.Count > 0)
            CreateCompletionCategory(AvatarCategory.RoleplaySets);
    }
    private void CreateCompletionCategory(AvatarCategory avatarCategory)
    {
        // Parenting with worldPositionStays false keeps the prefab's local layout under
        // categoryParent.
        var categoryObject = Instantiate(setCompleteCatPrefab.gameObject);
        categoryObject.transform.SetParent(categoryParent, false);
        var categoryComponent = categoryObject.GetComponent<RoleplaySetCompletionCategory>();
        categoryComponent.Init(traitGroupRecord, this, avatarCategory);
        setCompletionCategoryList.Add(categoryComponent);
    }
    private void ClearCompletionCategories()
    {
        for (int i = setCompletionCategoryList.Count - 1; i >= 0; i--) {
            Destroy(setCompletionCategoryList[i].gameObject);
        }
        setCompletionCategoryList.Clear();
    }

}
