/*
 * Fills one of three pools of CatalogItemDisplay tiles with catalog entries for the page being
 * opened. Open and OpenCurrent use the page's flags to choose the avatar, dye, roleplay-set or
 * new-items mode. Each mode shows its own container, points the scroll rect at it and runs a
 * loader. The loader reads entries from CatalogManager, reuses pooled tiles or grows the pool,
 * clears leftover tiles, and toggles on the tiles that match what SalonController has equipped.
 * Refresh then sizes the grids, refreshes the visible tiles and rebuilds the layouts; currentPage
 * drives both loading and sizing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Daldatec.Catalog;
using UnityEngine.UI;
using System;
using Daldatec;
using EvviNex;
using TMPro;

public class CatalogDisplay : MonoBehaviour
{

	public GridLayoutGroup grid;
	public GridLayoutGroup newGrid;
	public GameObject roleplaySetGridParent;
	public GridLayoutGroup roleplaySetItemGroup;
	[SerializeField] ToggleGroup toggleGroup;
	[SerializeField] GameObject dyeTagRow;
	[SerializeField] ScrollRect scrollRect;
	[SerializeField] SalonNavToggle skinToggle;
	[SerializeField] SalonNavToggle hairToggle;
	[SerializeField] ToggleGroup[] toggleGroups;
	/// <summary>
	/// The avatar and dye modes share this pool, which is parented under grid, so opening either
	/// mode overwrites the tiles the other filled.
	/// </summary>
	List<CatalogItemDisplay> items = new List<CatalogItemDisplay>();
	List<CatalogItemDisplay> newItems = new List<CatalogItemDisplay>();
	List<CatalogItemDisplay> roleplaySetItems = new List<CatalogItemDisplay>();
	string lastActiveDyeTag;
	bool showUnpurchasedBangs;
	public CatalogPageData currentPage { get; private set; }
	public bool ShowUnpurchasedBangs { get => showUnpurchasedBangs; }

	void Start()
	{
		// One hundred hidden tiles are created up front; the loaders reuse them by index and only
		// create more once a page has more than 100 entries.
		for (int i = 0; i < 100; i++)
		{
			CatalogItemDisplay display = CatalogItemDisplay.Create(grid.transform, this, toggleGroup);

			display.gameObject.SetActiveIfInactive(false);
			items.Add(display);
		}
	}

	/// <summary>
	/// Only the avatar/dye pool is checked, and hidden tiles count as well because activeSelf is
	/// not tested here.
	/// </summary>
	public bool HasNewChildren()
	{
		for (int i = 0; i < items.Count; i++)
		{
			if (items[i].HasNew())
				return true;
		}
		return false;
	}

	/// <summary>
	/// Both toggles always get the same state, and each ToggleColor is updated directly whether or
	/// not triggerEvent lets the toggle raise its event.
	/// </summary>
	public void SelectDyeToggles(bool state, bool triggerEvent)
	{
		skinToggle.Toggle.SetIsOn(state, triggerEvent);
		skinToggle.GetComponent<ToggleColor>().OnChange(state);

		hairToggle.Toggle.SetIsOn(state, triggerEvent);
		hairToggle.GetComponent<ToggleColor>().OnChange(state);
	}

	public void Open(CatalogPageData pageData)
	{
		currentPage = pageData;
		// The flags are tested in order, so a page marked both avatar and dye opens as avatar; a
		// page with no flag set opens the new-items grid.
		if (currentPage.isAvatar)
			OpenAvatarDisplay();
		else if (currentPage.isDye)
			OpenDyeDisplay();
		else if (currentPage.isRoleplaySet)
			OpenRoleplaySetDisplay();
		else
			OpenNewDisplay();

		// Every open resets the bangs flag to true before Refresh, so the tiles are refreshed with
		// it on.
		ToggleUnpurchasedBangs(true);
		Refresh();
	}

	/// <summary>
	/// This needs currentPage to have been set by an earlier Open. After a dye open it holds the
	/// dye toggle's page, not the page that was passed in.
	/// </summary>
	public void OpenCurrent()
	{
		if (currentPage.isAvatar)
			OpenAvatarDisplay();
		else if (currentPage.isDye)
			OpenDyeDisplay();
		else if (currentPage.isRoleplaySet)
			OpenRoleplaySetDisplay();
		else
			OpenNewDisplay();

		ToggleUnpurchasedBangs(true);
		Refresh();
	}

	void OpenAvatarDisplay()
	{
		grid.gameObject.SetActiveIfInactive(true);
		newGrid.gameObject.SetActiveIfInactive(false);
		roleplaySetGridParent.SetActiveIfInactive(false);
		// The scroll rect only moves the RectTransform assigned as its content, so this must
		// follow whichever container was just shown.
		scrollRect.content = grid.transform as RectTransform;

		dyeTagRow.SetActiveIfInactive(false);
		LoadAvatarItems();
	}


	public void OpenDyeDisplay()
	{
		grid.gameObject.SetActiveIfInactive(true);
		newGrid.gameObject.SetActiveIfInactive(false);
		roleplaySetGridParent.SetActiveIfInactive(false);
		scrollRect.content = grid.transform as RectTransform;

		dyeTagRow.SetActiveIfInactive(true);

		// The skin page wins when its toggle is on; otherwise the hair page is used even if the
		// hair toggle is also off. LoadDyeItems then reads this replaced page's tag.
		if (skinToggle.Toggle.isOn)
		{
			currentPage = skinToggle.PageData;
		}
		else
		{
			currentPage = hairToggle.PageData;
		}

		LoadDyeItems();
	}




	public void OpenNewDisplay()
	{
		grid.gameObject.SetActiveIfInactive(false);
		newGrid.gameObject.SetActiveIfInactive(true);
		roleplaySetGridParent.SetActiveIfInactive(false);
		scrollRect.content = newGrid.transform as RectTransform;
		dyeTagRow.SetActiveIfInactive(false);
		LoadNewItems();
	}

	public void OpenRoleplaySetDisplay(TraitGroupRecord groupRecord = null)
	{
		grid.gameObject.SetActiveIfInactive(false);
		newGrid.gameObject.SetActiveIfInactive(false);
		roleplaySetGridParent.SetActiveIfInactive(true);
		// The content is the item group inside roleplaySetGridParent, not the parent object that
		// was activated.
		scrollRect.content = roleplaySetItemGroup.transform as RectTransform;
		dyeTagRow.SetActiveIfInactive(false);
		LoadRoleplaySetItems();
	}




	/// <summary>
	/// Update the layout and refresh each visible CatalogItemDisplay.
	/// </summary>
	public void Refresh(CatalogItemDisplay toggledItem = null)
	{
		// Refresh runs these steps in order: the scroll rect is rebuilt first, then ResizeGrid
		// sets the cell sizes, then only the active tiles refresh. Only the avatar/dye pool
		// receives the bangs flag; the other pools always get false. Last, grid and newGrid are
		// rebuilt at once, while roleplaySetItemGroup is not.
		UpdateScrollRect();
		ResizeGrid();
		foreach (CatalogItemDisplay item in items)
		{
			if (item.gameObject.activeSelf)
				item.Refresh(showUnpurchasedBangs);
		}

		foreach (CatalogItemDisplay item in newItems)
		{
			if (item.gameObject.activeSelf)
				item.Refresh(false);
		}

		foreach (CatalogItemDisplay item in roleplaySetItems)
		{
			if (item.gameObject.activeSelf)
				item.Refresh(false);
		}

		LayoutRebuilder.ForceRebuildLayoutImmediate(grid.transform as RectTransform);
		LayoutRebuilder.ForceRebuildLayoutImmediate(newGrid.transform as RectTransform);
	}

	public void ToggleUnpurchasedBangs(bool isOn)
	{
		showUnpurchasedBangs = isOn;
	}

	void LoadAvatarItems()
	{
		// This local list hides the items field, so the pool is reached through this.items in this
		// method.
		var items = SingleMonoBehaviour<CatalogManager>.instance.GetValidAvatarItems(currentPage.category);
		var currentItemId = GetCurrentItemId(currentPage.category);
		int index = 0;

		for (int i = 0; i < items.Count; i++)
		{
			CatalogItemData item = items[i];
			// An owned item passes even above the level cap, and admins see every item; the role
			// check below still applies to all of them.
			if (item.IsOwned || LoginManager.isAdmin || item.unlockLevel <= Config.levelCap)
			{
				if (SingleMonoBehaviourAuto<LoginManager>.instance.HasRole(item.userRoles))
				{
					CatalogItemDisplay display;
					// index counts only the items that pass both filters. For example, if 3 of 5
					// items pass and the pool holds 100 tiles, tiles 0–2 are filled and tiles 3–99
					// are cleared by the loop after this one.
					if (this.items.Count > index)
					{
						display = this.items[index];
					}
					else
					{
						display = CatalogItemDisplay.Create(grid.transform, this, toggleGroup);
						this.items.Add(display);
					}

					display.SetData(item);
					display.Show();

					// At most one tile is selected here, the one whose id equals the id
					// SalonController reports for this category.
					if (item.id == currentItemId)
						display.SetToggle(true);
					else
						display.SetToggle(false);

					index++;
				}
			}
		}

		//hide all currently showing
		for (; index < this.items.Count; index++)
		{
			this.items[index].Clear();
		}
	}

	void LoadDyeItems()
	{
		if (items == null)
		{
			return;
		}
		List<CatalogDyeData> dyeItems = SingleMonoBehaviour<CatalogManager>.instance.GetDyeDataByTag(currentPage.tag);
		// GetCurrentDyeId returns -1 for a tag other than skin or hair, and when SalonController
		// has no dye set.
		var currentItemId = GetCurrentDyeId(currentPage.tag);

		// i carries over into the clearing loop. Dye entries are not filtered, so each dye fills
		// one tile in list order.
		int i = 0;
		for (; i < dyeItems.Count; i++)
		{
			CatalogDyeData dye = dyeItems[i];

			CatalogItemDisplay display;
			if (this.items.Count > i)
			{
				display = this.items[i];
			}
			else
			{
				display = CatalogItemDisplay.Create(grid.transform, this, toggleGroup);
				this.items.Add(display);
			}

			display.SetData(dye);
			display.Show();

			if (dye.id == currentItemId)
				display.SetToggle(true);
			else
				display.SetToggle(false);
		}

		//hide all currently showing
		for (; i < this.items.Count; i++)
		{
			this.items[i].Clear();
		}
	}

	void LoadNewItems()
	{
		var items = SingleMonoBehaviour<CatalogManager>.instance.GetAllValidAvatarItems();
		var currentItemIds = GetAllCurentItemIds();
		int index = 0;

		for (int i = 0; i < items.Count; i++)
		{
			CatalogItemData item = items[i];
			// Unlike the avatar mode there is no ownership check, so an owned item above the level
			// cap is skipped unless the user is an admin; only items flagged IsNew are shown.
			if (LoginManager.isAdmin || item.unlockLevel <= Config.levelCap)
			{
				if (SingleMonoBehaviourAuto<LoginManager>.instance.HasRole(item.userRoles))
				{
					if (item.IsNew)
					{
						CatalogItemDisplay display;
						if (index < newItems.Count)
						{
							display = newItems[index];
						}
						else
						{
							// The toggle group comes from the item's part index, clamped into the
							// array. For example, index 12 with 8 groups becomes 7. It is assigned
							// only when the tile is created, so a reused tile keeps the group it
							// was created with.
							var toggleIndex = Mathf.Clamp((int)Daldatec.Catalog.Avatar.CategoryToPart(item.category), 0, toggleGroups.Length - 1);
							display = CatalogItemDisplay.Create(newGrid.transform, this, toggleGroups[toggleIndex]);
							newItems.Add(display);
						}

						display.SetData(item);
						display.Show();

						// The ids cover every doll part, so one tile per part can be toggled on at
						// the same time.
						if (currentItemIds.Contains(item.id))
						{
							display.SetToggle(true);
						}
						else
							display.SetToggle(false);

						index++;
					}
				}
			}
		}

		//hide all currently showing
		for (; index < newItems.Count; index++)
		{
			newItems[index].Clear();
		}
	}

	void LoadRoleplaySetItems()
	{
		SingleMonoBehaviour<RoleplaySetListView>.instance.InitializeRoleplayListItems();
		// InitializeRoleplayListItems runs before CurrentRoleplaySetId is read to pick the set's
		// items.
		var items = SingleMonoBehaviour<CatalogManager>.instance.GetRoleplaySetItemsSorted(RoleplaySetListView.CurrentRoleplaySetId);

		var currentItemIds = GetAllCurentItemIds();
		int index = 0;

		// Every pooled tile leaves its toggle group first. Each reused tile then joins the group
		// for its new item's part, so tiles that end up cleared are left in no group.
		for (int i = 0; i < roleplaySetItems.Count; i++)
		{
			roleplaySetItems[i].SetGroup(null);
		}

		for (int i = 0; i < items.Count; i++)
		{
			CatalogItemData item = items[i];
			if (LoginManager.isAdmin || item.unlockLevel <= Config.levelCap)
			{
				if (SingleMonoBehaviourAuto<LoginManager>.instance.HasRole(item.userRoles))
				{
					CatalogItemDisplay display;
					var toggleIndex = Mathf.Clamp((int)Daldatec.Catalog.Avatar.CategoryToPart(item.category), 0, toggleGroups.Length - 1);

					if (index < roleplaySetItems.Count)
					{
						display = roleplaySetItems[index];
						display.SetGroup(toggleGroups[toggleIndex]);
					}
					else
					{
						display = CatalogItemDisplay.Create(roleplaySetItemGroup.transform, this, toggleGroups[toggleIndex]);
						roleplaySetItems.Add(display);
					}

					display.SetData(item);
					display.Show();

					if (currentItemIds.Contains(item.id))
					{
						display.SetToggle(true);
					}
					else
						display.SetToggle(false);

					index++;
				}
			}
		}

		//hide all currently showing
		for (; index < roleplaySetItems.Count; index++)
		{
			roleplaySetItems[index].Clear();
		}
	}

	void UpdateScrollRect()
	{
		// When no scroll rect is assigned, the layout rebuild is skipped.
		if (scrollRect != null)
			LayoutRebuilder.ForceRebuildLayoutImmediate(scrollRect.transform as RectTransform);
	}

	public void ResetScrollPosition()
	{
		// A vertical normalized position of 1 is the top of the scroll area.
		scrollRect.verticalNormalizedPosition = 1;
	}

	/// <summary>
	/// The scroll rect is enabled and left for two frames so the layout can settle. It is then
	/// disabled if it has a vertical scrollbar and that scrollbar has been hidden.
	/// </summary>
	IEnumerator UpdateScrollRectRoutine()
	{
		if (scrollRect)
		{
			scrollRect.enabled = true;
			yield return null;
			yield return null;

			if (scrollRect.verticalScrollbar && !scrollRect.verticalScrollbar.gameObject.activeSelf)
				scrollRect.enabled = false;
		}
	}

	int GetCurrentItemId(Daldatec.Catalog.AvatarCategory category)
	{
		// The Body category reads the body's id; every other category is mapped to a doll part and
		// reads that part's item FriendlyId.
		if (category == Daldatec.Catalog.AvatarCategory.Body)
		{
			return SingleMonoBehaviourAuto<SalonController>.instance.GetBody().id;
		}
		else
		{
			var part = Daldatec.Catalog.Avatar.CategoryToPart(category);
			return SingleMonoBehaviourAuto<SalonController>.instance.GetItem(part).FriendlyId;
		}
	}

	List<int> GetAllCurentItemIds()
	{
		List<int> ids = new List<int>();
		// Each int from 0 up to partCount is cast to DollParts, so the list holds one FriendlyId
		// per part in part order.
		for (int i = 0; i < AvatarOutfitData.partCount; i++)
		{
			ids.Add(SingleMonoBehaviourAuto<SalonController>.instance.GetItemWithMeshData((DollParts)i).LookupData.FriendlyId);
		}


		return ids;
	}

	int GetCurrentDyeId(string tag)
	{
		DyeItemData item = null;

		// Only the skin and hair tags are handled; a null tag would throw here.
		if (tag.Equals(Dye.Tag.skin))
		{
			item = SingleMonoBehaviourAuto<SalonController>.instance.GetSkinColor();
			return item == null ? -1 : item.friendlyId;
		}

		if (tag.Equals(Dye.Tag.hair))
		{
			item = SingleMonoBehaviourAuto<SalonController>.instance.GetHairDye();
			return item == null ? -1 : item.friendlyId;
		}

		return -1;
	}

	public void ResizeGrid()
	{
		if (currentPage == null)
			return;
		if (scrollRect == null)
			return;
		// A dye section uses 175×175 cells with 15 spacing, and any other section uses 300×350
		// with 20 spacing; all three grids get the same values.
		Vector2 tileSizeGrid = (currentPage.section == CatalogSection.dye) ? new Vector2(175f, 175f) : new Vector2(300f, 350f);
		Vector2 spacingGrid = (currentPage.section == CatalogSection.dye) ? new Vector2(15f, 15f) : new Vector2(20, 20);
		grid.cellSize = tileSizeGrid;
		grid.spacing = spacingGrid;

		newGrid.cellSize = tileSizeGrid;
		newGrid.spacing = spacingGrid;

		roleplaySetItemGroup.cellSize = tileSizeGrid;
		roleplaySetItemGroup.spacing = spacingGrid;

		var viewPt = scrollRect.viewport.transform as RectTransform;

		if (currentPage.isDye)
		{
			// this is a Magic Number estimate
			// the idea is to clamp the space under the dye tag row
			// to the scroll area
			viewPt.anchorMax = new Vector2(viewPt.anchorMax.x, (dyeTagRow.transform as RectTransform).anchorMin.y - 0.06f);
		}
		else
		{
			// Pages that are not dye pages restore the viewport's full height after a dye page has
			// lowered its top anchor.
			viewPt.anchorMax = new Vector2(viewPt.anchorMax.x, 1);
		}
	}
}
