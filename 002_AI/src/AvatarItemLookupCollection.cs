/*
 * Holds avatar item lookup data as per-category arrays, each shown in its own Odin inspector tab,
 * plus hidden per-category dictionaries keyed by each item's FriendlyIdLookup.
 * GenerateLookupDictionaries walks the category arrays and passes each array with its matching
 * dictionary field to GenerateCategoryLookupDictionary. That method rebuilds the dictionary from
 * scratch, so the arrays must already hold their final contents before it runs. Within a category
 * the first item with a given key is kept, and later duplicates are only logged. The all-items
 * array is not one of the arrays indexed into a dictionary.
 */
using System.Collections.Generic;
using System.Linq;

using Daldatec;
using Daldatec.Catalog;

using UnityEngine;
using UnityEngine.Assertions;

using EvviNex;

using Sirenix;
using Sirenix.Serialization;
using Sirenix.OdinInspector;

/// <summary>
/// Deriving from SerializedScriptableObject lets Odin serialize the Dictionary fields below, which
/// Unity's own serializer cannot store; the attribute adds the asset to the Create menu at the
/// given path.
/// </summary>
[CreateAssetMenu(fileName = "AvatarItemLookupCollection", menuName = "UGenData/Collections/AvatarItemLookupCollection", order = 20)]
public class AvatarItemLookupCollection : SerializedScriptableObject
{
    #region Dropdowns and TabGroups

    /// <summary>
    /// Each constant is a tab label; every field whose TabGroup attribute names the same string is
    /// drawn inside that tab.
    /// </summary>
    const string itemCategoriesTabGroup = "All Items";

    const string bodyCategoriesTabGroup = "Body";
    const string hatCategoriesTabGroup = "Hat";
    const string faceCategoriesTabGroup = "Face";
    const string shoeCategoriesTabGroup = "Shoe";
    const string topCategoriesTabGroup = "Top";
    const string bottomCategoriesTabGroup = "Bottom";
    const string accessoryCategoriesTabGroup = "Accessory";
    const string backpackCategoriesTabGroup = "Backpack";
    const string hairCategoriesTabGroup = "Hair";
    const string facialHairCategoriesTabGroup = "FacialHair";
    const string handsCategoriesTabGroup = "Hands";
    const string jewelryCategoriesTabGroup = "Jewelry";
    const string dressCategoriesTabGroup = "Dress";
    const string hatFFCategoriesTabGroup = "HatFF";
    const string topFFCategoriesTabGroup = "TopFF";
    const string roleplayCategoriesTabGroup = "RoleplaySets";


    /// <summary>
    /// These labels are built by compile-time concatenation, so for example accessory1PartTabGroup
    /// is "DollPart: Accessory1".
    /// </summary>
    const string dollPartString = "DollPart: ";
    const string accessory1PartTabGroup = dollPartString + "Accessory1";
    const string accessory2PartTabGroup = dollPartString + "Accessory2";
    const string backpackPartTabGroup = dollPartString + "Backpack";
    const string facePartTabGroup = dollPartString + "Face";
    const string feetPartTabGroup = dollPartString + "Feet";
    const string facialHairPartTabGroup = dollPartString + "FacialHair";
    const string hairPartTabGroup = dollPartString + "Hair";
    const string handsTabGroup = dollPartString + "Hands";
    const string hatPartTabGroup = dollPartString + "Hat";
    const string pantsTabGroup = dollPartString + "Pants";
    const string torsoTabGroup = dollPartString + "Torso";
    #endregion



    #region Defaults And Constants
    /// <summary>
    /// Joined together, these two constants describe .asset files inside the
    /// Assets/Data/AvatarItems folder.
    /// </summary>
    const string FolderAvatarItemDataWithAssets = "Assets/Data/AvatarItems";
    const string Extensions = ".asset";
    /// <summary>
    /// Used as NumberOfItemsPerPage in every list drawer below, so the inspector pages through each
    /// list one element at a time.
    /// </summary>
    const int pageCount = 1;

    #endregion

    /// <summary>
    /// AssetsOnly limits this reference to assets in the project, so a scene object cannot be
    /// assigned here.
    /// </summary>
    [SerializeField]
    [AssetsOnly]
    AvatarItemDataCollection dataCollection;

    #region Serialized TabGroups
    /// <summary>
    /// Sits in the first tab; the drawer hides the add, remove and drag controls, so the inspector
    /// can show and edit elements but cannot change the list's length or order.
    /// </summary>
    [PropertySpace(16)]
    [SerializeField]
    [TabGroup(itemCategoriesTabGroup, Order = 0)]
    [ListDrawerSettings(Expanded = true, NumberOfItemsPerPage = pageCount, HideRemoveButton = true, HideAddButton = true, DraggableItems = false)]
    AvatarItemLookupData[] allAvatarItems;

    #region HD Categories Lookup Data Arrays Only
    /// <summary>
    /// Each category array below is indexed by GenerateLookupDictionaries into the dictionary field
    /// with the matching name, for example hatItems into hatItemsLookup.
    /// </summary>
    [PropertySpace(16)]
    [SerializeField]
    [TabGroup(hatCategoriesTabGroup, Order = 0)]
    [ListDrawerSettings(Expanded = true, NumberOfItemsPerPage = pageCount, HideRemoveButton = true, HideAddButton = true, DraggableItems = false)]
    AvatarItemLookupData[] hatItems;
    [PropertySpace(16)]
    [SerializeField]
    [TabGroup(faceCategoriesTabGroup, Order = 0)]
    [ListDrawerSettings(Expanded = true, NumberOfItemsPerPage = pageCount, HideRemoveButton = true, HideAddButton = true, DraggableItems = false)]
    AvatarItemLookupData[] faceItems;
    [PropertySpace(16)]
    [SerializeField]
    [TabGroup(shoeCategoriesTabGroup, Order = 0)]
    [ListDrawerSettings(Expanded = true, NumberOfItemsPerPage = pageCount, HideRemoveButton = true, HideAddButton = true, DraggableItems = false)]
    AvatarItemLookupData[] shoeItems;
    [PropertySpace(16)]
    [SerializeField]
    [TabGroup(topCategoriesTabGroup, Order = 0)]
    [ListDrawerSettings(Expanded = true, NumberOfItemsPerPage = pageCount, HideRemoveButton = true, HideAddButton = true, DraggableItems = false)]
    AvatarItemLookupData[] topItems;
    [PropertySpace(16)]
    [SerializeField]
    [TabGroup(bottomCategoriesTabGroup, Order = 0)]
    [ListDrawerSettings(Expanded = true, NumberOfItemsPerPage = pageCount, HideRemoveButton = true, HideAddButton = true, DraggableItems = false)]
    AvatarItemLookupData[] bottomItems;
    [PropertySpace(16)]
    [SerializeField]
    [TabGroup(accessoryCategoriesTabGroup, Order = 0)]
    [ListDrawerSettings(Expanded = true, NumberOfItemsPerPage = pageCount, HideRemoveButton = true, HideAddButton = true, DraggableItems = false)]
    AvatarItemLookupData[] accessoryItems;
    [PropertySpace(16)]
    [SerializeField]
    [TabGroup(backpackCategoriesTabGroup, Order = 0)]
    [ListDrawerSettings(Expanded = true, NumberOfItemsPerPage = pageCount, HideRemoveButton = true, HideAddButton = true, DraggableItems = false)]
    AvatarItemLookupData[] backpackItems;
    [PropertySpace(16)]
    [SerializeField]
    [TabGroup(hairCategoriesTabGroup, Order = 0)]
    [ListDrawerSettings(Expanded = true, NumberOfItemsPerPage = pageCount, HideRemoveButton = true, HideAddButton = true, DraggableItems = false)]
    AvatarItemLookupData[] hairItems;
    [PropertySpace(16)]
    [SerializeField]
    [TabGroup(facialHairCategoriesTabGroup, Order = 0)]
    [ListDrawerSettings(Expanded = true, NumberOfItemsPerPage = pageCount, HideRemoveButton = true, HideAddButton = true, DraggableItems = false)]
    AvatarItemLookupData[] facialHairItems;
    [PropertySpace(16)]
    [SerializeField]
    [TabGroup(handsCategoriesTabGroup, Order = 0)]
    [ListDrawerSettings(Expanded = true, NumberOfItemsPerPage = pageCount, HideRemoveButton = true, HideAddButton = true, DraggableItems = false)]
    AvatarItemLookupData[] handsItems;
    [PropertySpace(16)]
    [SerializeField]
    [TabGroup(jewelryCategoriesTabGroup, Order = 0)]
    [ListDrawerSettings(Expanded = true, NumberOfItemsPerPage = pageCount, HideRemoveButton = true, HideAddButton = true, DraggableItems = false)]
    AvatarItemLookupData[] jewelryItems;
    [PropertySpace(16)]
    [SerializeField]
    [TabGroup(dressCategoriesTabGroup, Order = 0)]
    [ListDrawerSettings(Expanded = true, NumberOfItemsPerPage = pageCount, HideRemoveButton = true, HideAddButton = true, DraggableItems = false)]
    AvatarItemLookupData[] dressItems;
    /// <summary>
    /// Paired with hatFFItemsLookup rather than a field of the same stem, so a rename on either
    /// side must keep the pairing in GenerateLookupDictionaries.
    /// </summary>
    [PropertySpace(16)]
    [SerializeField]
    [TabGroup(hatFFCategoriesTabGroup, Order = 0)]
    [ListDrawerSettings(Expanded = true, NumberOfItemsPerPage = pageCount, HideRemoveButton = true, HideAddButton = true, DraggableItems = false)]
    AvatarItemLookupData[] hatForceFactorItems;
    /// <summary>
    /// Paired with topFFItemsLookup in GenerateLookupDictionaries.
    /// </summary>
    [PropertySpace(16)]
    [SerializeField]
    [TabGroup(topFFCategoriesTabGroup, Order = 0)]
    [ListDrawerSettings(Expanded = true, NumberOfItemsPerPage = pageCount, HideRemoveButton = true, HideAddButton = true, DraggableItems = false)]
    AvatarItemLookupData[] topForceFactorItems;
    [PropertySpace(16)]
    [SerializeField]
    [TabGroup(roleplayCategoriesTabGroup, Order = 0)]
    [ListDrawerSettings(Expanded = true, NumberOfItemsPerPage = pageCount, HideRemoveButton = true, HideAddButton = true, DraggableItems = false)]
    AvatarItemLookupData[] roleplaySetsItems;
    #endregion
    #endregion

    //Due to Odin Serializer, Dictionaries need to be serialized in another way than OdinSerialized, since Odin uses OnBeforeSerializer and OnAfterSerializer
    //which nullifies duplicate items into null objects and will need to be subsequently filtered out. Meaning if you have a dictionary with duplicate values
    //the serialization process will assert that the item must be nullified, even with its key or be filtered out. Hence the key will be forcefully removed
    //once the data is loaded using the OdinSerializer, because the OnAfterSerializer will filter out the values of duplicates and nullify the key that initially
    //held it.
    [SerializeField]
    [HideInInspector]
    Dictionary<string, AvatarItemLookupData> hatItemsLookup;
    /// <summary>
    /// Like every dictionary here, this one is hidden from the inspector and is wholly replaced
    /// each time GenerateCategoryLookupDictionary runs for its category.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    Dictionary<string, AvatarItemLookupData> faceItemsLookup;
    [SerializeField]
    [HideInInspector]
    Dictionary<string, AvatarItemLookupData> shoeItemsLookup;
    [SerializeField]
    [HideInInspector]
    Dictionary<string, AvatarItemLookupData> topItemsLookup;
    [SerializeField]
    [HideInInspector]
    Dictionary<string, AvatarItemLookupData> bottomItemsLookup;
    [SerializeField]
    [HideInInspector]
    Dictionary<string, AvatarItemLookupData> accessoryItemsLookup;
    [SerializeField]
    [HideInInspector]
    Dictionary<string, AvatarItemLookupData> backpackItemsLookup;
    [SerializeField]
    [HideInInspector]
    Dictionary<string, AvatarItemLookupData> hairItemsLookup;
    [SerializeField]
    [HideInInspector]
    Dictionary<string, AvatarItemLookupData> facialHairItemsLookup;
    [SerializeField]
    [HideInInspector]
    Dictionary<string, AvatarItemLookupData> handsItemsLookup;
    [SerializeField]
    [HideInInspector]
    Dictionary<string, AvatarItemLookupData> jewelryItemsLookup;
    [SerializeField]
    [HideInInspector]
    Dictionary<string, AvatarItemLookupData> dressItemsLookup;
    [SerializeField]
    [HideInInspector]
    Dictionary<string, AvatarItemLookupData> hatFFItemsLookup;
    [SerializeField]
    [HideInInspector]
    Dictionary<string, AvatarItemLookupData> topFFItemsLookup;
    [SerializeField]
    [HideInInspector]
    Dictionary<string, AvatarItemLookupData> roleplaySetsItemsLookup;

    /// <summary>
    /// DisplayAsString shows this value as read-only text in the inspector; it starts as an empty
    /// string.
    /// </summary>
    [PropertySpace(16)]
    [SerializeField]
    [DisplayAsString]
    string totalAvatarItemsCount = "";

    /// <summary>
    /// Defaults to true and can be set only in the inspector; code outside the class reads it
    /// through the getter-only property.
    /// </summary>
    [PropertySpace(16)]
    [SerializeField] bool sortByAvatarCategory = true;
    /// <summary>
    /// Read-only accessor: no setter exists, so the inspector is the only place that changes this
    /// value.
    /// </summary>
    public bool SortByAvatarCategory
    {
        get { return sortByAvatarCategory; }
    }

    /// <summary>
    /// Generates the lookup dictionaries for all item categories.
    /// </summary>
    void GenerateLookupDictionaries()
    {
        // The calls are independent of each other, because each one writes only its own
        // dictionary, so their order does not change the result.
        GenerateCategoryLookupDictionary(ref hatItems, ref hatItemsLookup);
        GenerateCategoryLookupDictionary(ref faceItems, ref faceItemsLookup);
        GenerateCategoryLookupDictionary(ref shoeItems, ref shoeItemsLookup);
        GenerateCategoryLookupDictionary(ref topItems, ref topItemsLookup);
        GenerateCategoryLookupDictionary(ref bottomItems, ref bottomItemsLookup);
        GenerateCategoryLookupDictionary(ref accessoryItems, ref accessoryItemsLookup);
        GenerateCategoryLookupDictionary(ref backpackItems, ref backpackItemsLookup);
        GenerateCategoryLookupDictionary(ref hairItems, ref hairItemsLookup);
        GenerateCategoryLookupDictionary(ref facialHairItems, ref facialHairItemsLookup);
        GenerateCategoryLookupDictionary(ref handsItems, ref handsItemsLookup);
        GenerateCategoryLookupDictionary(ref jewelryItems, ref jewelryItemsLookup);
        GenerateCategoryLookupDictionary(ref dressItems, ref dressItemsLookup);
        GenerateCategoryLookupDictionary(ref hatForceFactorItems, ref hatFFItemsLookup);
        GenerateCategoryLookupDictionary(ref topForceFactorItems, ref topFFItemsLookup);
        GenerateCategoryLookupDictionary(ref roleplaySetsItems, ref roleplaySetsItemsLookup);
    }

    /// <summary>
    /// Generates the category lookup dictionary.
    /// </summary>
    /// <param name="lookupArray">Lookup array.</param>
    /// <param name="lookupDictionary">Lookup dictionary.</param>
    void GenerateCategoryLookupDictionary(ref AvatarItemLookupData[] lookupArray, ref Dictionary<string, AvatarItemLookupData> lookupDictionary)
    {
        // Assigning a new dictionary drops any entries from an earlier run, so items removed from
        // the array do not linger; the ref parameter lets this assignment reach the class field.
        lookupDictionary = new Dictionary<string, AvatarItemLookupData>();
        // The loop runs only when this check passes; otherwise the category keeps the empty
        // dictionary created above.
        if (lookupArray.IsGreaterThanZero())
        {
            for (int i = 0; i < lookupArray.Length; i++)
            {
                // Within a category the first occurrence of a key wins: for an array of item A
                // then item B that share the key "cap", the dictionary ends as {"cap": A} and one
                // error is logged for B.
                if (!lookupDictionary.ContainsKey(lookupArray[i].FriendlyIdLookup))
                {
                    lookupDictionary.Add(lookupArray[i].FriendlyIdLookup, lookupArray[i]);
                }
                else
                {
                    // The message carries both the key and the PrimaryCategoryName, so the
                    // clashing entry can be found; the loop then goes on to the remaining items
                    // instead of stopping.
                    Debug.LogError("Lookup FriendlyId Key Already Exists! " + lookupArray[i].FriendlyIdLookup + ", " + lookupArray[i].PrimaryCategoryName);
                }
            }
        }
    }
}
