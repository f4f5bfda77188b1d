/*
 * Inspector lookup that groups avatar items by doll part, with one array per part, each in its own
 * Odin tab titled with a "DollPart: " name. The tab titles are string constants because attribute
 * arguments must be compile-time constants. Every list pages one entry at a time and hides its
 * add, remove and drag controls, so the inspector can browse an array but cannot resize or reorder
 * it. The data reaches the arrays through Unity serialization of the private fields.
 */
using System;
using Daldatec.Catalog;
using Sirenix.OdinInspector;
using UnityEngine;

[InlineProperty]
[Serializable]
public struct DollPartLookup
{
	/// <summary>
	/// Shows one item per page; every array in this struct shares this value.
	/// </summary>
	private const int pageCount = 1;

	private const string dollPartString = "DollPart: ";

	/// <summary>
	/// Title of the tab that holds allAvatarItems.
	/// </summary>
	private const string itemCategoriesTabGroup = "All Items";

	private const string accessory1PartTabGroup = "DollPart: Accessory1";

	private const string accessory2PartTabGroup = "DollPart: Accessory2";

	private const string backpackPartTabGroup = "DollPart: Backpack";

	private const string facePartTabGroup = "DollPart: Face";

	private const string feetPartTabGroup = "DollPart: Feet";

	private const string facialHairPartTabGroup = "DollPart: FacialHair";

	private const string hairPartTabGroup = "DollPart: Hair";

	private const string handsTabGroup = "DollPart: Hands";

	private const string hatPartTabGroup = "DollPart: Hat";

	private const string pantsTabGroup = "DollPart: Pants";

	private const string torsoTabGroup = "DollPart: Torso";

	/// <summary>
	/// All avatar items regardless of part, shown with 16 pixels of space above it, like each list
	/// below.
	/// </summary>
	[PropertySpace(16f)]
	[SerializeField]
	[TabGroup(itemCategoriesTabGroup)]
	[ListDrawerSettings(Expanded = true, HideAddButton = true, DraggableItems = false, NumberOfItemsPerPage = pageCount, HideRemoveButton = true)]
	private AvatarItemLookupData[] allAvatarItems;

	/// <summary>
	/// Items for the Accessory1 part.
	/// </summary>
	[PropertySpace(16f)]
	[SerializeField]
	[TabGroup(accessory1PartTabGroup)]
	[ListDrawerSettings(Expanded = true, HideAddButton = true, DraggableItems = false, NumberOfItemsPerPage = pageCount, HideRemoveButton = true)]
	private AvatarItemLookupData[] accessory1Items;

	/// <summary>
	/// Items for the Accessory2 part, a slot separate from Accessory1.
	/// </summary>
	[PropertySpace(16f)]
	[SerializeField]
	[TabGroup(accessory2PartTabGroup)]
	[ListDrawerSettings(Expanded = true, HideAddButton = true, DraggableItems = false, NumberOfItemsPerPage = pageCount, HideRemoveButton = true)]
	private AvatarItemLookupData[] accessory2Items;

	/// <summary>
	/// Items for the Backpack part.
	/// </summary>
	[PropertySpace(16f)]
	[SerializeField]
	[TabGroup(backpackPartTabGroup)]
	[ListDrawerSettings(Expanded = true, HideAddButton = true, DraggableItems = false, NumberOfItemsPerPage = pageCount, HideRemoveButton = true)]
	private AvatarItemLookupData[] backpackItems;

	/// <summary>
	/// Items for the Face part.
	/// </summary>
	[PropertySpace(16f)]
	[SerializeField]
	[TabGroup(facePartTabGroup)]
	[ListDrawerSettings(Expanded = true, HideAddButton = true, DraggableItems = false, NumberOfItemsPerPage = pageCount, HideRemoveButton = true)]
	private AvatarItemLookupData[] faceItems;

	/// <summary>
	/// Items for the Feet part.
	/// </summary>
	[PropertySpace(16f)]
	[SerializeField]
	[TabGroup(feetPartTabGroup)]
	[ListDrawerSettings(Expanded = true, HideAddButton = true, DraggableItems = false, NumberOfItemsPerPage = pageCount, HideRemoveButton = true)]
	private AvatarItemLookupData[] feetItems;

	/// <summary>
	/// Items for the FacialHair part.
	/// </summary>
	[PropertySpace(16f)]
	[SerializeField]
	[TabGroup(facialHairPartTabGroup)]
	[ListDrawerSettings(Expanded = true, HideAddButton = true, DraggableItems = false, NumberOfItemsPerPage = pageCount, HideRemoveButton = true)]
	private AvatarItemLookupData[] facialHairItems;

	/// <summary>
	/// Items for the Hair part.
	/// </summary>
	[PropertySpace(16f)]
	[SerializeField]
	[TabGroup(hairPartTabGroup)]
	[ListDrawerSettings(Expanded = true, HideAddButton = true, DraggableItems = false, NumberOfItemsPerPage = pageCount, HideRemoveButton = true)]
	private AvatarItemLookupData[] hairItems;

	/// <summary>
	/// Items for the Hands part.
	/// </summary>
	[PropertySpace(16f)]
	[SerializeField]
	[TabGroup(handsTabGroup)]
	[ListDrawerSettings(Expanded = true, HideAddButton = true, DraggableItems = false, NumberOfItemsPerPage = pageCount, HideRemoveButton = true)]
	private AvatarItemLookupData[] handsItems;

	/// <summary>
	/// Items for the Hat part.
	/// </summary>
	[PropertySpace(16f)]
	[SerializeField]
	[TabGroup(hatPartTabGroup)]
	[ListDrawerSettings(Expanded = true, HideAddButton = true, DraggableItems = false, NumberOfItemsPerPage = pageCount, HideRemoveButton = true)]
	private AvatarItemLookupData[] hatItems;

	/// <summary>
	/// Items for the Pants part.
	/// </summary>
	[PropertySpace(16f)]
	[SerializeField]
	[TabGroup(pantsTabGroup)]
	[ListDrawerSettings(Expanded = true, HideAddButton = true, DraggableItems = false, NumberOfItemsPerPage = pageCount, HideRemoveButton = true)]
	private AvatarItemLookupData[] pantsItems;

	/// <summary>
	/// Items for the Torso part.
	/// </summary>
	[PropertySpace(16f)]
	[SerializeField]
	[TabGroup(torsoTabGroup)]
	[ListDrawerSettings(Expanded = true, HideAddButton = true, DraggableItems = false, NumberOfItemsPerPage = pageCount, HideRemoveButton = true)]
	private AvatarItemLookupData[] torsoItems;
}
