/*
 * Acts as one page of the radial build tool. SetUpItems instantiates a UI item under this
 * transform for each unlocked metadata entry, colours voxel slices by unlock tier, and enables the
 * RadialMenu. Open and Close show or hide the page; Open also pushes the title and category to the
 * hub. Swipes move to the next or previous menu during the menu phase, or rotate the paste preview
 * during the paste phase. SetUpItems must run before Clear or Close, because both iterate the item
 * list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
[RequireComponent(typeof(RadialMenu))]
public class BuildPalette : MonoBehaviour, ISwipeLTRHandler, ISwipeRTLHandler
{
	[TextArea(3,3)]
	public string title;
	[TextArea(3,3)]
	public string category;

	public List<BuildToolItemMetadata> metadataList;
	/// <summary>
	/// Null until SetUpItems runs. Clear and Close iterate it.
	/// </summary>
	private List<BuildToolItem> m_items;

	public RadialMenu radialMenu => this.GetComponent<RadialMenu>();
	public MobileBuildToolController tool => MobileBuildToolController.instance;
	public List<BuildToolItem> items => m_items;

	#region MonoBehaviour
	private void Awake()
	{
	}

	#endregion

	#region ISwipe Interfaces

	public void OnSwipeLTR(TouchPadEventData data)
	{
		// A left-to-right swipe opens the next menu or rotates the paste by -1. The right-to-left
		// handler mirrors this with the preceding menu and +1.
		if (SelectionStateManager.instance.isPhaseMenu)
		{
			tool.OpenNextMenu();
		}
		else if (SelectionStateManager.instance.isPhasePaste)
		{
			SelectionStateManager.instance.RotatePastePreview(-1);
		}
	}

	public void OnSwipeRTL(TouchPadEventData data)
	{
		if (SelectionStateManager.instance.isPhaseMenu)
		{
			tool.OpenPrecedingMenu();
		}
		else if (SelectionStateManager.instance.isPhasePaste)
		{
			SelectionStateManager.instance.RotatePastePreview(1);
		}
	}

	#endregion

	public void Clear()
	{
		foreach (var item in items)
		{
			Destroy(item.gameObject);
		}
		// After destroying the objects the list is emptied, so a later Close does not deselect
		// destroyed items.
		items.Clear();
	}

	public void SetUpItems()
	{
		// Starts a fresh list on every call; call Clear first if items already exist.
		m_items = new List<BuildToolItem>();
		foreach (var item in metadataList)
		{
			// Null entries are logged and skipped. Locked entries are skipped silently.
			if (item == null)
			{
				Debug.LogError("Unspecified item in build palette!");
			}
			else if (item.IsUnlocked(LoginManager.GetPlayerAccessLevel()))
			{
				var buildItemObject = Instantiate(SingleMonoBehaviour<MobileBuildToolController>.instance.prefabs.ItemPrefab, this.transform, false);
				buildItemObject.name = item.label;
				var uiItem = buildItemObject.GetComponent<BuildToolItem>();
				item.Create(uiItem);

				m_items.Add(uiItem);

				// Turn off all animators in toolbox menu by default
				var animator = buildItemObject.GetComponentInChildren<Animator>();
				if (animator != null)
				{
					animator.enabled = false;
				}

				// The first threshold the unlock level falls at or under wins, checked in the
				// order public, builder, admin. A level above all three keeps the prefab's slice
				// colours.
				if (item.itemType == "VoxelMetadata")
				{
					if (((VoxelMetadata)item).unlockLevel <= LoginManager.PublicAccessLevel)
					{
						uiItem.components.sliceStroke.color = tool.publicSliceColor;
						uiItem.components.sliceFill.color = tool.publicSliceColor;
						uiItem.components.sliceFill.SetAlpha(tool.sliceFillAlpha);
					}
					else if (((VoxelMetadata)item).unlockLevel <= LoginManager.BuilderAccessLevel)
					{
						uiItem.components.sliceStroke.color = tool.makerSliceColor;
						uiItem.components.sliceFill.color = tool.makerSliceColor;
						uiItem.components.sliceFill.SetAlpha(tool.sliceFillAlpha);
					}
					else if (((VoxelMetadata)item).unlockLevel <= LoginManager.AdminAccessLevel)
					{
						uiItem.components.sliceStroke.color = tool.adminSliceColor;
						uiItem.components.sliceFill.color = tool.adminSliceColor;
						uiItem.components.sliceFill.SetAlpha(tool.sliceFillAlpha);
					}
				}
			}
		}

		// The radial menu is enabled only after all items exist.
		radialMenu.enabled = true;
	}

	public void Toggle(bool isOn)
	{
		if (isOn) Open();
		else      Close();
	}

	public void Open()
	{
		this.gameObject.SetActive(true);
		tool.components.hub.title = title;
		tool.components.hub.category = category;
	}

	public void Close()
	{
		// Every item is deselected before the page is hidden.
		foreach (var item in items)
		{
			item.OnDeselect();
		}

		this.gameObject.SetActive(false);
	}

}
