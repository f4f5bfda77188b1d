/*
 * Builds and drives a toggle list of roleplay sets, with one item for each trait group from
 * AvatarItemManager that has matching set data that is not hidden. InitializeRoleplayListItems
 * creates the items once. A selection is made either directly through SetCurrentRoleplaySet or by
 * switching item toggles. RefreshCompletionButton shows the completion button only while the
 * selected set is not fully owned. A trait group stored statically with SetStartingTraitGroup is
 * selected the next time the view is enabled, and is then cleared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Daldatec.Catalog;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.UI;

public class RoleplaySetListView : SingleMonoBehaviour<RoleplaySetListView>
{

    [SerializeField] private RoleplaySetListItem listItemPrefab = null;
    [SerializeField] private VerticalLayoutGroup listLayoutGroup = null;
    [SerializeField] private Button roleplaySetCompletionButton = null;
    [SerializeField] private RectTransform gridMask = null;

    [HideInInspector]
    public bool IsInitialized = false;
    private List<TraitGroupRecord> roleplaySetList = new List<TraitGroupRecord>();
    private List<RoleplaySetListItem> listItems = new List<RoleplaySetListItem>();
    private RoleplaySetListItem currentRoleplaySet;
    private TraitGroupRecord currentTraitGroup;
    /// <summary>
    /// Static, so it can be set while no instance exists or while the view is disabled; OnEnable
    /// reads it once and then resets it to null.
    /// </summary>
    private static TraitGroupRecord startingTraitGroup;
    /// <summary>
    /// Bottom inset applied to gridMask while the completion button is visible; see
    /// RefreshCompletionButton.
    /// </summary>
    private float gridMaskOffset = 160;

    /// <summary>
    /// Looked up with GetComponent on every access; every created item is added to this one group.
    /// </summary>
    private ToggleGroup ToggleGroup => GetComponent<ToggleGroup>();
    

    RoleplaySetData[] roleplaySetDataList;

    /// <summary>
    /// With a live view this returns the selected item's group id; with no instance it falls back
    /// to the first set in AvatarItemManager's list.
    /// </summary>
    public static string CurrentRoleplaySetId
    {
        get
        {
            if (instance != null)
                return instance.currentRoleplaySet.TraitGroupRecord.id;
            else
                return SerializedSingleMonoBehaviour<AvatarItemManager>.instance.RoleplaySetList[0].id;
        }
    }
    
    public RoleplaySetListItem CurrentRoleplaySet => currentRoleplaySet;

    public TraitGroupRecord CurrentTraitGroup => currentTraitGroup;

    /// <summary>
    /// Added for UnityEvent (inspector) support
    /// </summary>
    public void UE_ShowCompleteSetMenu()
    {
        MarketplaceController.instance.OpenRoleplaySetModal(currentTraitGroup);
    }

    public void ShowRoleplaySetItem()
    {
        if (currentRoleplaySet == null)
        {
            Debug.LogError("No roleplay set selected; can't display!");
            return;
        }
    }

    public static void SetStartingTraitGroup(TraitGroupRecord _startingTraitGroup)
    {
        startingTraitGroup = _startingTraitGroup;
    }
    
    /// <summary>
    /// Stores the selected item and group without touching any toggle, then updates the completion
    /// button for the new group.
    /// </summary>
    public void SetCurrentRoleplaySet(RoleplaySetListItem _currentRoleplaySet, TraitGroupRecord _currentTraitGroup)
    {
        currentRoleplaySet = _currentRoleplaySet;
        currentTraitGroup = _currentTraitGroup;
        
        RefreshCompletionButton();
    }

    public void SelectListItemByTraitGroup(TraitGroupRecord traitGroup)
    {
        StartCoroutine(SelectListItemByTraitGroupRoutine(traitGroup.id));
    }

    /// <summary>
    /// Turns every toggle off, waits one frame, then turns on the first item whose group id
    /// matches. If no item matches, the first item is selected instead.
    /// </summary>
    IEnumerator SelectListItemByTraitGroupRoutine(string groupId)
    {
        for (int i = 0; i < listItems.Count; i++)
        {
            listItems[i].Toggle.isOn = false;
        }

        yield return null; // enough time for toggles to turn off and update themselves
        
        for (int i = 0; i < listItems.Count; i++)
        {
            if (listItems[i].TraitGroupRecord.id.Equals(groupId))
            {
                listItems[i].Toggle.isOn = true;
                yield break;
            }
        }

        listItems[0].Toggle.isOn = true;
    }
    
    /// <summary>
    /// Each item recomputes its progress markers, then the completion button is re-evaluated for
    /// the current group.
    /// </summary>
    public void RefreshSetProgress()
    {
        for (int i = 0; i < listItems.Count; i++)
        {
            listItems[i].UpdateProgressItems();
        }

        RefreshCompletionButton();
    }

    public void InitializeRoleplayListItems()
    {
        
        // if already initialized, don't re-initialize and duplicate
        if (IsInitialized) return;
        // Set before the data checks, so a later call returns at once, whatever this call found.
        IsInitialized = true;
        
        // set data
        roleplaySetDataList = DataCollectionManager.instance?.RoleplaySetData?.GetRoleplaySetDataList();
        // Item order follows this list, not the order of the set data array.
        roleplaySetList = SerializedSingleMonoBehaviour<AvatarItemManager>.instance.RoleplaySetList;
        listItems.Clear();
        
        if (roleplaySetDataList == null || roleplaySetDataList.Length < 1)
        {
            Debug.LogError("No roleplay set data found in the DataCollectionManager!");
            return;
        }

        for (int i = 0; i < roleplaySetList.Count; i++)
        {
            var groupRecord = roleplaySetList[i];
            if (groupRecord == null)
            {
                Debug.LogError("Missing TraitGroupRecord in list!");
                continue;
            }

            // FirstOrDefault returns null when no set data has this group id, so the null check
            // below skips that group.
            var roleplaySet = roleplaySetDataList.FirstOrDefault(f => f.GroupId.Equals(groupRecord.id));
            if (roleplaySet == null)
            {
                Debug.LogError($"No roleplay set for id <{groupRecord.id}>!");
                continue;
            }

            if (roleplaySet.Hide)
            {
                continue;
            }
            
            // create object
            var newItem = Instantiate(listItemPrefab.gameObject);
            // Passing false for worldPositionStays keeps the prefab's local layout values under
            // the layout group.
            newItem.transform.SetParent(listLayoutGroup.transform, false);
            var listItem = newItem.GetComponent<RoleplaySetListItem>();
            listItems.Add(listItem);
            
            // set values
            listItem.SetData(groupRecord, roleplaySet);
            listItem.SetToggleGroup(ToggleGroup);
        }
        
        // update the progress items to reflect saved outfit's thematic completion
        RefreshSetProgress();
        
        // set values
        currentRoleplaySet = listItems[0];
        currentRoleplaySet.Toggle.isOn = true;
    }

    /// <summary>
    /// Does nothing until a group is selected. Example: if the group's set is fully owned, the
    /// button is hidden and the mask's bottom offset is 0; otherwise the button shows and the
    /// bottom offset is gridMaskOffset, 160.
    /// </summary>
    void RefreshCompletionButton()
    {
        if (CurrentTraitGroup == null)
            return;
        var ownsFullSet = SerializedSingleMonoBehaviour<AvatarItemManager>.instance.OwnsCompleteSet(CurrentTraitGroup.id);
        roleplaySetCompletionButton.gameObject.SetActive(!ownsFullSet);

        gridMask.offsetMin = new Vector2(320, ownsFullSet ? 0 : gridMaskOffset);
    }
    
    void OnEnable()
    {
        // The starting group is consumed once: it is cleared whether or not it was set, so a later
        // enable keeps the current selection.
        if (startingTraitGroup != null)
        {
            SelectListItemByTraitGroup(startingTraitGroup);
        }
        
        startingTraitGroup = null;
        RefreshCompletionButton();
    }
    
}
