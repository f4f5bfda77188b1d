/*
 * One category row in the roleplay set completion modal. Init stores the trait group, modal and
 * category, sets the icon from category data, then builds one option per catalog item and tints
 * the row. For the RoleplaySets category the options come from the optional roleplay set items;
 * otherwise they come from the group's items of that category. The row counts as complete once any
 * option is owned or toggled on, and GetSelectedSetOptions returns the catalog data of toggled
 * options that carry data.
 */
using System.Collections.Generic;
using Daldatec.Catalog;
using UnityEngine;
using UnityEngine.UI;

public class RoleplaySetCompletionCategory : MonoBehaviour
{
    [SerializeField]
    private GameObject setCompletionOptionPrefab;
    public GameObject SetCompletionOptionPrefab => setCompletionOptionPrefab;
    [SerializeField]
    private Image categoryIcon;
    [SerializeField]
    private Image categoryBG;
    [SerializeField]
    private Transform completionOptionParent;
    [SerializeField]
    private Color activeBGColor = Color.white;
    [SerializeField]
    private Color inactiveBGColor = Color.black;

    [SerializeField]
    private Color activeIconColor = Color.white;
    [SerializeField]
    private Color inactiveIconColor = Color.black;

    private RoleplaySetCompletionModal roleplaySetCompletionModal;
    private TraitGroupRecord traitGroupRecord;
    private List<RoleplaySetCompletionOption> completionOptions = new List<RoleplaySetCompletionOption>();
    private AvatarCategory avatarCategory;
    public void Init(TraitGroupRecord _traitGroupRecord, RoleplaySetCompletionModal _completionModal, AvatarCategory _avatarCategory)
    {
        traitGroupRecord = _traitGroupRecord;
        roleplaySetCompletionModal = _completionModal;
        avatarCategory = _avatarCategory;
        var category = DataCollectionManager.instance?.RoleplaySetData?.GetAvatarCategoryDataItem(_avatarCategory);
        categoryIcon.sprite = category.Icon;
        Populate();
        RefreshSetCompletion();
    }
    /// <summary>
    /// Returns whether the row is complete so the modal can combine rows; the icon and background
    /// get the active or inactive color pair either way.
    /// </summary>
    public bool RefreshSetCompletion()
    {
        if (HasCompleteCategory()) {
            categoryIcon.color = activeIconColor;
            categoryBG.color = activeBGColor;
            return true;
        }
        else {
            categoryIcon.color = inactiveIconColor;
            categoryBG.color = inactiveBGColor;
            return false;
        }
    }
    public List<CatalogItemData> GetSelectedSetOptions()
    {
        List<CatalogItemData> selectedSetOptions = new List<CatalogItemData>();
        for (int i = 0; i < completionOptions.Count; i++) {
            var option = completionOptions[i];
            if (option.Toggle.isOn) {
                if (option.ItemData.HasValue) {
                    selectedSetOptions.Add(option.ItemData.Value);
                }

            }
        }
        return selectedSetOptions;
    }
    /// <summary>
    /// One owned or selected option is enough, and a row with no options is never complete.
    /// </summary>
    private bool HasCompleteCategory()
    {
        for (int i = 0; i < completionOptions.Count; i++) {
            if (completionOptions[i].IsOwned || completionOptions[i].Toggle.isOn) {
                return true;
            }
        }
        return false;
    }

    private void Populate()
    {
        // Clearing first lets Init run again on the same row without leaving earlier options
        // behind.
        ClearCompletionOptions();
        var catalogItems = avatarCategory == AvatarCategory.RoleplaySets ? CatalogManager.instance.GetAllOptionalRoleplaySetItems(traitGroupRecord) : CatalogManager.instance.GetRoleplaySetItemsOfCategory(traitGroupRecord.id, avatarCategory);
        for (int i = 0; i < catalogItems.Count; i++) {
            var item = catalogItems[i];
            var completionOption = RoleplaySetCompletionOption.Create(setCompletionOptionPrefab, completionOptionParent, this);
            completionOptions.Add(completionOption);
            completionOption.Init(this, roleplaySetCompletionModal, item);
        }
    }
    private void ClearCompletionOptions()
    {
        // Destroy takes effect at the end of the frame, so the list is cleared explicitly rather
        // than relying on the objects disappearing.
        for (int i = completionOptions.Count - 1; i >= 0; i--) {
            Destroy(completionOptions[i].gameObject);
        }
        completionOptions.Clear();
    }
}
