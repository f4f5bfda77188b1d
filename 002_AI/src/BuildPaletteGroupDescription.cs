/*
 * Shows a block group's description and a grid of BuildPaletteGroupItem variants that share this
 * object's ToggleGroup. InitVariants builds items for the metadata the player's access level
 * unlocks, then records open and closed sizes. Show reselects the remembered item, activates the
 * grid, forces layout and tweens the height from closed to open, while Hide deactivates the items.
 * Items report selection through SetMemory, which keeps groupItemMemory current.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using EvviNex.TRoutines;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

[RequireComponent(typeof(ToggleGroup))]
public class BuildPaletteGroupDescription : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI blockGroupDescription=null;
    [SerializeField] GameObject colorGridLabel=null;

    [SerializeField] BuildPaletteGroupItem groupItemPrefab=null;
    [SerializeField] Transform gridParent=null;

    BlockGroup groupInfo=null;

    int groupItemMemory = 0;

    /// <summary>
    /// Used whenever the given description is null or empty.
    /// </summary>
    const string defaultDescription = "This is a block you can place";

    [SerializeField] Curve showCurve;
    [SerializeField] Curve hideCurve;

    #region Properties
    List<BuildPaletteGroupItem> groupItems = new List<BuildPaletteGroupItem>();

    public ToggleGroup ToggleGroup
    {
        get
        {
            return GetComponent<ToggleGroup>();
        }
    }

    public RectTransform RectTransform
    {
        get
        {
            return (RectTransform)transform;
        }
    }

    public List<BuildPaletteGroupItem> GroupItems
    {
        get
        {
            // Logs and returns null when the list is missing.
            if (groupItems == null)
            {
                Debug.LogError("groupItems is null; >> " + gameObject.name);
                return null;
            }

            return groupItems;
        }
    }
    #endregion Properties

    #region GroupItemMemory
    public BuildPaletteItem GetCurrentItem()
    {
        // Clamps the remembered index into range; for example, 5 with 3 items picks index 2.
        int voxelIndex = Mathf.Clamp(groupItemMemory, 0, groupItems.Count - 1);
        return groupItems[voxelIndex].PaletteItem;
    }
    #endregion GroupItemMemory

    #region MonoBehaviour
    public void OnEnable()  // called on load
    {
        Debug.LogError("palette group onenable");
    }

    public void OnDisable()
    {
        Debug.LogError("palette group onenable");

    }
    #endregion MonoBehaviour

    void ResetGroupToggles()
    {   // this call deselects ALL toggles
        // including the one we want
        ToggleGroup.allowSwitchOff = true;
        for (int i = 0; i < groupItems.Count; i++)
        {
            groupItems[i].Toggle.isOn = false;
        }
        ToggleGroup.allowSwitchOff = false;
        groupItems[groupItemMemory].Toggle.isOn = true;
    }

    #region Lerp Curves
    TRoutine lerpRoutine = TRoutine.Null;
    public void Show(Action onFinish = null)
    {
        // Toggles are reset only when there is more than one item.
        if (groupItems.Count > 1)
            ResetGroupToggles();

        gameObject.SetActive(true);
        ShowGroupItems();

        // Layout is forced before sizeDelta is read, so openSize reflects the laid-out size. The
        // rect then collapses to closedSize and tweens open over 0.15 seconds on showCurve.
        Canvas.ForceUpdateCanvases();
        SingleMonoBehaviour<BuildPaletteController>.instance.PaletteGroupParent.GetComponent<LayoutGroup>().SetLayoutVertical();
        RectTransform rt = RectTransform;
        openSize = rt.sizeDelta;
        rt.sizeDelta = closedSize;
        Tween lerpTween = Tween.Value(closedSize, openSize, x => { rt.sizeDelta = x; }, Vector2.Lerp, 0.15f);
        lerpTween.Ease(showCurve);
        // Restarting replaces any running tween, and onFinish fires when the tween completes.
        lerpRoutine = lerpRoutine.Restart(lerpTween).OnComplete(onFinish);
    }

    IEnumerator ShowRoutine(Action onFinish = null)
    {

        // Forces vertical layout and a canvas update, waits 1.05 seconds, then invokes onFinish if
        // one was given.
        SingleMonoBehaviour<BuildPaletteController>.instance.PaletteGroupParent.GetComponent<LayoutGroup>().SetLayoutVertical();
        Canvas.ForceUpdateCanvases();

        yield return new WaitForSeconds(1.05f);
        if (onFinish != null)
            onFinish();
    }

    public void Hide()
    {
        HideGroupItems();
    }
    #endregion Lerp Curves

    #region ShowHide
    void ShowGroupItems()
    {
        for (int i = 0; i < groupItems.Count; i++)
        {
            groupItems[i].gameObject.SetActive(true);
        }
    }

    void HideGroupItems()
    {
        for (int i = 0; i < groupItems.Count; i++)
        {
            groupItems[i].gameObject.SetActive(false);
        }
    }
    #endregion ShowHide

    #region Set Info
    // Set Info
    Vector2 closedSize = Vector2.zero;
    Vector2 openSize = Vector2.zero;
    public void SetDescription(string _descriptionText)
    {
        if (UGen.IsNullOrEmpty(_descriptionText))
        {
            blockGroupDescription.SetText(defaultDescription);
        }
        else
        {
            blockGroupDescription.SetText(_descriptionText);
        }
    }

    public void ToggleColorGrid()
    {

        // Only hides the grid items.
        HideGroupItems();
    }
    #endregion Set Info

    #region Init Variants

    public void InitVariants(BlockGroup _groupData, Action<BuildPaletteItem> onSelectEvent, Transform subGroupParent=null)
    {
        groupInfo = _groupData;
        groupItems = new List<BuildPaletteGroupItem>();
        int index = 0;
        // Walks metadataList in stored order and skips nulls and entries locked for the player's
        // access level.
        for (int i = 0; i < groupInfo.metadataList.Count; i++)
        {
            BuildToolItemMetadata metadata = groupInfo.metadataList[i];
            if (metadata == null) continue;

            if (!metadata.IsUnlocked(LoginManager.GetPlayerAccessLevel()))
            {
                continue;
            }

            // The description is set only when the first entry passes the filters.
            if (i == 0)
            {
                SetDescription(metadata.description); // set label
            }

            if (subGroupParent != null)
            {
                // A given parent replaces gridParent for this and later calls.
                gridParent = subGroupParent;
            }

            GameObject groupItem = GameObject.Instantiate(groupItemPrefab.gameObject, gridParent);

            Animator anim = groupItem.GetComponentInChildren<Animator>();
            if (anim != null)
            {
                anim.enabled = false;
            }
            BuildPaletteGroupItem newItem = groupItem.GetComponent<BuildPaletteGroupItem>();
            anim = newItem.PaletteItem.GetComponentInChildren<Animator>();
            if (anim != null)
            {
                anim.enabled = false;
            }
            newItem.SetToggleGroup(ToggleGroup);
            // Memory indexes count only added items, so they match list positions.
            newItem.SetMemory(index++);
            newItem.SetOnSelect(onSelectEvent, SetMemory);
            metadata.Create(newItem.PaletteItem);
            newItem.name = metadata.name;
            groupItems.Add(newItem);
        }

        RectTransform rt = (RectTransform)this.transform;
        // Same width, zero height is the starting size Show animates from.
        openSize = rt.sizeDelta;
        closedSize = new Vector2(openSize.x, 0);
    }

    void SetMemory(int index)
    {
        groupItemMemory = index;
    }
    #endregion Init Variants
}
