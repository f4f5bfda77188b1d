/*
 * Inspector-facing lookup table that splits avatar items into one array per category and shows
 * each array in its own Odin tab. The tab names are private string constants because attribute
 * arguments must be compile-time constants, and each array's TabGroup attribute picks one of them.
 * Every list shows one entry per page and hides the add, remove and drag controls, so in the
 * inspector the arrays can be browsed but not resized or reordered. Their contents come from Unity
 * serialization of the private fields, and the struct has no methods that fill or check them.
 */
using System;
using Daldatec.Catalog;
using Sirenix.OdinInspector;
using UnityEngine;

[InlineProperty]
[Serializable]
public struct AvatarCategoryLookup
{
	/// <summary>
	/// Passed to NumberOfItemsPerPage, so each array pages through its items one at a time; raising
	/// it shows more entries per page in every list.
	/// </summary>
	private const int pageCount = 1;

	/// <summary>
	/// Title of the tab that holds allAvatarItems; changing a tab string moves its field to a tab
	/// with the new title.
	/// </summary>
	private const string itemCategoriesTabGroup = "All Items";

	private const string bodyCategoriesTabGroup = "Body";

	private const string hatCategoriesTabGroup = "Hat";

	private const string faceCategoriesTabGroup = "Face";

	private const string shoeCategoriesTabGroup = "Shoe";

	private const string topCategoriesTabGroup = "Top";

	private const string bottomCategoriesTabGroup = "Bottom";

	private const string accessoryCategoriesTabGroup = "Accessory";

	private const string backpackCategoriesTabGroup = "Backpack";

	private const string hairCategoriesTabGroup = "Hair";

	private const string facialHairCategoriesTabGroup = "FacialHair";

	private const string handsCategoriesTabGroup = "Hands";

	private const string jewelryCategoriesTabGroup = "Jewelry";

	private const string dressCategoriesTabGroup = "Dress";

	private const string hatFFCategoriesTabGroup = "HatFF";

	private const string topFFCategoriesTabGroup = "TopFF";

	private const string roleplayCategoriesTabGroup = "RoleplaySets";

	/// <summary>
	/// Every item across categories, shown with 16 pixels of space above it, like each list below.
	/// </summary>
	[PropertySpace(16f)]
	[SerializeField]
	[TabGroup(itemCategoriesTabGroup)]
	[ListDrawerSettings(Expanded = true, HideAddButton = true, DraggableItems = false, NumberOfItemsPerPage = pageCount, HideRemoveButton = true)]
	private AvatarItemLookupData[] allAvatarItems;

	/// <summary>
	/// Hat items; this array and each one below use the same locked list settings.
	/// </summary>
	[PropertySpace(16f)]
	[SerializeField]
	[TabGroup(hatCategoriesTabGroup)]
	[ListDrawerSettings(Expanded = true, HideAddButton = true, DraggableItems = false, NumberOfItemsPerPage = pageCount, HideRemoveButton = true)]
	private AvatarItemLookupData[] hatItems;

	/// <summary>
	/// Face items, under the Face tab.
	/// </summary>
	[PropertySpace(16f)]
	[SerializeField]
	[TabGroup(faceCategoriesTabGroup)]
	[ListDrawerSettings(Expanded = true, HideAddButton = true, DraggableItems = false, NumberOfItemsPerPage = pageCount, HideRemoveButton = true)]
	private AvatarItemLookupData[] faceItems;

	/// <summary>
	/// Shoe items, under the Shoe tab.
	/// </summary>
	[PropertySpace(16f)]
	[SerializeField]
	[TabGroup(shoeCategoriesTabGroup)]
	[ListDrawerSettings(Expanded = true, HideAddButton = true, DraggableItems = false, NumberOfItemsPerPage = pageCount, HideRemoveButton = true)]
	private AvatarItemLookupData[] shoeItems;

	/// <summary>
	/// Top items, kept apart from topForceFactorItems, which sits under the TopFF tab.
	/// </summary>
	[PropertySpace(16f)]
	[SerializeField]
	[TabGroup(topCategoriesTabGroup)]
	[ListDrawerSettings(Expanded = true, HideAddButton = true, DraggableItems = false, NumberOfItemsPerPage = pageCount, HideRemoveButton = true)]
	private AvatarItemLookupData[] topItems;

	/// <summary>
	/// Bottom items, under the Bottom tab.
	/// </summary>
	[PropertySpace(16f)]
	[SerializeField]
	[TabGroup(bottomCategoriesTabGroup)]
	[ListDrawerSettings(Expanded = true, HideAddButton = true, DraggableItems = false, NumberOfItemsPerPage = pageCount, HideRemoveButton = true)]
	private AvatarItemLookupData[] bottomItems;

	/// <summary>
	/// Accessory items, under the Accessory tab.
	/// </summary>
	[PropertySpace(16f)]
	[SerializeField]
	[TabGroup(accessoryCategoriesTabGroup)]
	[ListDrawerSettings(Expanded = true, HideAddButton = true, DraggableItems = false, NumberOfItemsPerPage = pageCount, HideRemoveButton = true)]
	private AvatarItemLookupData[] accessoryItems;

	/// <summary>
	/// Backpack items, under the Backpack tab.
	/// </summary>
	[PropertySpace(16f)]
	[SerializeField]
	[TabGroup(backpackCategoriesTabGroup)]
	[ListDrawerSettings(Expanded = true, HideAddButton = true, DraggableItems = false, NumberOfItemsPerPage = pageCount, HideRemoveButton = true)]
	private AvatarItemLookupData[] backpackItems;

	/// <summary>
	/// Hair items; facial hair has its own array below.
	/// </summary>
	[PropertySpace(16f)]
	[SerializeField]
	[TabGroup(hairCategoriesTabGroup)]
	[ListDrawerSettings(Expanded = true, HideAddButton = true, DraggableItems = false, NumberOfItemsPerPage = pageCount, HideRemoveButton = true)]
	private AvatarItemLookupData[] hairItems;

	/// <summary>
	/// Facial hair items, under the FacialHair tab.
	/// </summary>
	[PropertySpace(16f)]
	[SerializeField]
	[TabGroup(facialHairCategoriesTabGroup)]
	[ListDrawerSettings(Expanded = true, HideAddButton = true, DraggableItems = false, NumberOfItemsPerPage = pageCount, HideRemoveButton = true)]
	private AvatarItemLookupData[] facialHairItems;

	/// <summary>
	/// Hands items, under the Hands tab.
	/// </summary>
	[PropertySpace(16f)]
	[SerializeField]
	[TabGroup(handsCategoriesTabGroup)]
	[ListDrawerSettings(Expanded = true, HideAddButton = true, DraggableItems = false, NumberOfItemsPerPage = pageCount, HideRemoveButton = true)]
	private AvatarItemLookupData[] handsItems;

	/// <summary>
	/// Jewelry items, under the Jewelry tab.
	/// </summary>
	[PropertySpace(16f)]
	[SerializeField]
	[TabGroup(jewelryCategoriesTabGroup)]
	[ListDrawerSettings(Expanded = true, HideAddButton = true, DraggableItems = false, NumberOfItemsPerPage = pageCount, HideRemoveButton = true)]
	private AvatarItemLookupData[] jewelryItems;

	/// <summary>
	/// Dress items, under the Dress tab.
	/// </summary>
	[PropertySpace(16f)]
	[SerializeField]
	[TabGroup(dressCategoriesTabGroup)]
	[ListDrawerSettings(Expanded = true, HideAddButton = true, DraggableItems = false, NumberOfItemsPerPage = pageCount, HideRemoveButton = true)]
	private AvatarItemLookupData[] dressItems;

	/// <summary>
	/// Items under the HatFF tab, held separately from hatItems.
	/// </summary>
	[PropertySpace(16f)]
	[SerializeField]
	[TabGroup(hatFFCategoriesTabGroup)]
	[ListDrawerSettings(Expanded = true, HideAddButton = true, DraggableItems = false, NumberOfItemsPerPage = pageCount, HideRemoveButton = true)]
	private AvatarItemLookupData[] hatForceFactorItems;

	/// <summary>
	/// Items under the TopFF tab, held separately from topItems.
	/// </summary>
	[PropertySpace(16f)]
	[SerializeField]
	[TabGroup(topFFCategoriesTabGroup)]
	[ListDrawerSettings(Expanded = true, HideAddButton = true, DraggableItems = false, NumberOfItemsPerPage = pageCount, HideRemoveButton = true)]
	private AvatarItemLookupData[] topForceFactorItems;

	/// <summary>
	/// Items under the RoleplaySets tab.
	/// </summary>
	[PropertySpace(16f)]
	[SerializeField]
	[TabGroup(roleplayCategoriesTabGroup)]
	[ListDrawerSettings(Expanded = true, HideAddButton = true, DraggableItems = false, NumberOfItemsPerPage = pageCount, HideRemoveButton = true)]
	private AvatarItemLookupData[] roleplaySetsItems;
}
