/*
 * Describes one catalog page by section, avatar category and tag, and tracks new-item alerts for
 * the page's avatar items. HasNewChildren promotes reachable, unvisited items to New and reports
 * whether any item is New. SetNewToVisited clears those flags once the page has been seen. Both
 * read items from the CatalogManager singleton and report or change nothing when it is missing.
 */
using Daldatec.Catalog;
using System.Linq;
using UnityEngine;

[CreateAssetMenu]
public class CatalogPageData : ScriptableObject
{
    [SerializeField] CatalogSection m_section;
    [SerializeField] AvatarCategory m_category;
    [SerializeField] string m_tag;

    public CatalogSection section { get => m_section; }
    public AvatarCategory category { get => m_category; }
    public string tag { get => m_tag; }

    public bool isAvatar => section == CatalogSection.avatar;

    public bool isDye => section == CatalogSection.dye;

    public bool isRoleplaySet => section == CatalogSection.roleplay;

    public bool isNew => section == CatalogSection.New;

    /// <summary>
    /// The tag test is a case-sensitive substring match, so any tag containing "hair" counts.
    /// </summary>
    public bool isHairDye => isDye && tag.Contains("hair");

    public bool isSkinColor => isDye && tag.Contains("skin");

    public bool HasNewChildren()
    {
        if(SingleMonoBehaviour<CatalogManager>.instance == null) return false;
        var ComponentList = SingleMonoBehaviour<CatalogManager>.instance.GetValidAvatarItems(category);
        for (int i = 0; i < ComponentList.Count; i++)
        {
            string id = CatalogItemDisplay.avatarPrefix + ComponentList[i].id;
            int playerLevel = ProgressionDataManager.PlayerLevel;
            // An item is promoted only if it is not Visited, the player is above level 1, and the
            // item's unlock level is above 1 and already reached: player level 5 with unlock level
            // 3 marks it New.
            if(NewAlertManager.GetState(id) != NewAlertState.Visited && playerLevel > 1)
            { 
                if(playerLevel >= ComponentList[i].unlockLevel && ComponentList[i].unlockLevel > 1)
                {
                    NewAlertManager.SetState(id, NewAlertState.New);
                }
                
            }
            // Returns at the first New item, so later items in the list are not promoted during
            // this call.
            if (NewAlertManager.GetState(CatalogItemDisplay.avatarPrefix + ComponentList[i].id) == NewAlertState.New)
                return true;
        }
        return false;
    }

    public void SetNewToVisited()
    {
        if (SingleMonoBehaviour<CatalogManager>.instance == null) return;
        var ComponentList = SingleMonoBehaviour<CatalogManager>.instance.GetValidAvatarItems(category);
        for (int i = 0; i < ComponentList.Count; i++)
        {
            string id = CatalogItemDisplay.avatarPrefix + ComponentList[i].id;
            if (NewAlertManager.GetState(id) == NewAlertState.New)
                NewAlertManager.SetState(id, NewAlertState.Visited);
        }
    }
}
