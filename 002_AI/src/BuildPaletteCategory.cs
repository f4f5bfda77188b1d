/*
 * Builds and manages the UI groups for one block palette. InitBlockGroups creates a group object
 * for each eligible block group in the palette's sorted list, keeps only the groups that produced
 * palette items, and records them in order. The other methods act on that list as a whole: they
 * show or hide the group objects, set their toggles, show or hide their items, and report whether
 * any group or its children is marked new. InitBlockGroups reads the palette passed to the
 * BlockPalette constructor, and the other methods only have groups to act on after it runs.
 */
using System.Collections.Generic;
using System.Linq;
using EvviNex;
using UnityEngine;

public class BuildPaletteCategory
{
    private BlockPalette paletteInfo;
    public BlockPalette PaletteInfo => paletteInfo;

    private List<BuildPaletteGroup> paletteGroupList = new List<BuildPaletteGroup>();
    public List<BuildPaletteGroup> PaletteGroups => paletteGroupList;
    
    /// <summary>
    /// Stays -1 until SetIndex assigns a position.
    /// </summary>
    private int orderIndex = -1;
    public int OrderIndex => orderIndex;

    public void SetIndex(int _index) => orderIndex = _index;

    public BuildPaletteCategory(BlockPalette _paletteData)
    {
        paletteInfo = _paletteData;
    }

    public BuildPaletteCategory(){}

    public BuildPaletteCategory(BuildPaletteCategory b){}

    /// <summary>
    /// Returns true at the first group that is itself new or reports new children, and false when
    /// there are no groups.
    /// </summary>
    public bool HasNewChildren()
    {
        for (int i = 0; i < paletteGroupList.Count; i++)
        {
            if (paletteGroupList[i].NewAlertIsNew() || paletteGroupList[i].HasNewChildren())
                return true;
        }

        return false;
    }
    
    public void SelectPaletteGroupToggles(bool state, bool triggerEvent)
    {
        for (int i = 0; i < paletteGroupList.Count; i++)
        {
            // triggerEvent is passed straight to SetIsOn for every group.
            paletteGroupList[i].Toggle.SetIsOn(state, triggerEvent);
        }
    }

    public void InitBlockGroups(Transform groupParent, Transform subGroupParent, BuildPaletteGroup groupPrefab, BuildPaletteGroupDescription descriptionPrefab)
    {
        paletteGroupList = new List<BuildPaletteGroup>();
        int index = 0;

        for (int i = 0; i < paletteInfo.SortedBlockGroupList.Count; i++)
        {
            BlockGroup blockGroup = paletteInfo.SortedBlockGroupList[i];
            // Null or empty block groups are logged and skipped, and the build continues.
            if (blockGroup == null || blockGroup.metadataList == null || blockGroup.metadataList.Count < 1)
            {
                Debug.LogError("Missing block group in palette! <" + paletteInfo.name + ">");
                continue;
            }
            // Non-admins skip legacy groups they do not own, while admins see every group.
            if (!(LoginManager.isAdmin || (!blockGroup.IsLegacy || blockGroup.IsOwned)))
                continue;
            // Non-admins also skip unowned groups above the level cap: with levelCap 20, an
            // unowned group with UnlockLevel 30 is skipped and one with UnlockLevel 20 is kept.
            if (!LoginManager.isAdmin && !blockGroup.IsOwned && blockGroup.UnlockLevel > Config.levelCap)
                continue;

            var groupObj = GameObject.Instantiate(groupPrefab.gameObject);
            groupObj.transform.SetParent(groupParent, false);
            groupObj.name = blockGroup.name;

            BuildPaletteGroup buildPaletteGroup = groupObj.GetComponent<BuildPaletteGroup>();
            buildPaletteGroup.SetCategory(this);

            Animator anim = groupObj.GetComponentInChildren<Animator>();
            if(anim != null)
                anim.enabled = false;

            buildPaletteGroup.AddGroupInfo(blockGroup);

            // The group's own SetBlock is handed in as the callback for its variants.
            buildPaletteGroup.InitVariants(blockGroup, buildPaletteGroup.SetBlock, subGroupParent);

            // index only advances for kept groups, so indices stay contiguous: if the second of
            // three groups yields no items, the other two get 0 and 1.
            if(buildPaletteGroup.PaletteItems != null && buildPaletteGroup.PaletteItems.Count > 0)
            {
                buildPaletteGroup.SetIndex(index++);
                paletteGroupList.Add(buildPaletteGroup);
            }
            else
            {
                GameObject.Destroy(groupObj);
                continue;
            }
        }
    }

    public void ShowGroups()
    {
        for (int i = 0; i < paletteGroupList.Count; i++)
        {
            paletteGroupList[i].gameObject.SetActive(true);
        }
    }

    public void HideGroups()
    {
        for (int i = 0; i < paletteGroupList.Count; i++)
        {
            // All toggles are disabled in one pass before any group object is deactivated.
            paletteGroupList[i].Disabletoggle();
        }
        for (int i = 0; i < paletteGroupList.Count; i++)
        {
            paletteGroupList[i].gameObject.SetActive(false);
        }
    }
    
    public void ShowAllPaletteItems()
    {
        for (int i = 0; i < paletteGroupList.Count; i++)
        {
            // Passes null to each group's ShowPaletteItems.
            paletteGroupList[i].ShowPaletteItems(null);
        }
    }
    
    public void HideAllPaletteItems(BuildPaletteGroup _exceptedDescription = null)
    {
        for (int i = 0; i < paletteGroupList.Count; i++)
        {
            // Hides every group except the one given, and hides all groups when it is null.
            if (_exceptedDescription == null || _exceptedDescription != paletteGroupList[i])
            {
                paletteGroupList[i].HidePaletteItems();
            }
        }
    }
}
