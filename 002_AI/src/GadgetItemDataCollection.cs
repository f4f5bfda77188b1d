/*
 * Asset holding the gadget item list plus stat, category, feature and weapon family tables, each
 * edited in its own inspector tab. Each lookup filters one table with LINQ, then either takes the
 * first match through FirstElement or returns every match as an array. Stat and feature results
 * are sorted by each entry's OrderPriority, and a weapon family's stats come from its category's
 * Stats list matched against the stat table.
 */
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using System.Linq;
using EvviNex;
using UnityEngine;
using EvviNex.DataTypes;
using PhysicMaterial = UnityEngine.PhysicMaterial;

[CreateAssetMenu(fileName = "GadgetItemDataCollection", menuName = "UGenData/Collections/GadgetItemDataCollection", order = 20)]
public class GadgetItemDataCollection : SerializedScriptableObject
{
	/// <summary>
	/// Names of child objects looked up in gadget prefabs; AmmoCounterMobile is the name
	/// GadgetItemData hides in UI copies.
	/// </summary>
	public const string GadgetAmmoCounterLookupString = "AmmoCounterMobile";

	public const string GadgetProjectileStartLookupString = "ProjectileStart";
	
	public const string GadgetCenterLookupString = "GadgetCenter";
	
	
	/// <summary>
	/// Add and remove buttons are hidden, so this inspector doesn't resize the item list.
	/// </summary>
	[SerializeField]
	[PropertyOrder(15)]
	[ListDrawerSettings(HideAddButton = true, DraggableItems = false, NumberOfItemsPerPage = 8, HideRemoveButton = true)]
	[TabGroup("Gadget Collection", false, 10)]
	protected GadgetItemData[] collection;
	
	[SerializeField]
	[PropertyOrder(15)]
	[ListDrawerSettings(DraggableItems = false, NumberOfItemsPerPage = 16)]
	[TabGroup("Gadget Stats", false, 20)]
	protected GadgetStatData[] statCollection;

	[SerializeField]
	[PropertyOrder(15)]
	[ListDrawerSettings(DraggableItems = false, NumberOfItemsPerPage = 16)]
	[TabGroup("Gadget Categories", false, 30)]
	protected GadgetCategoryData[] categoryCollection;

	[SerializeField]
	[PropertyOrder(15)]
	[ListDrawerSettings(DraggableItems = false, NumberOfItemsPerPage = 5)]
	[TabGroup("Gadget Features", false, 40)]
	protected GadgetFeatureData[] featureCollection;
	
	[SerializeField]
	[PropertyOrder(15)]
	[ListDrawerSettings(DraggableItems = false, NumberOfItemsPerPage = 5)]
	[TabGroup("Weapon Family Presets", false, 40)]
	protected WeaponFamilyPresets[] weaponFamilyCollection=null;

	public GadgetStatData GetGadgetStatData(GadgetStatType statType)
	{
		return statCollection.Where(d => d.StatType == statType)
			.FirstElement();
	}
	
	/// <summary>
	/// Returns null when no category matches. Otherwise it keeps the stat-table entries whose type
	/// the category lists and sorts them by the stat's own OrderPriority, not by the category's
	/// list order; a category with null Stats gives an empty array.
	/// </summary>
	public GadgetStatData[] GetGadgetStatsFromWeaponFamily(WeaponFamily weaponFamily)
	{
		GadgetStatData[] arr = null;
		var data = categoryCollection.Where(d => d.GadgetCategoryType == weaponFamily)
			.FirstElement();
		if (data != null)
		{
			arr = statCollection.Where(s => data.Stats != null && data.Stats.Contains(s.StatType))
				.OrderBy(s => s.OrderPriority)
				.ToArray();	
		}

		return arr;
	}
	
	/// <summary>
	/// Adds one stat for each positive field, with reloadTime mapping to RateOfFire. For example,
	/// damage 10, shotSpeed 0 and reloadTime 2 give Damage and RateOfFire, sorted by OrderPriority.
	/// </summary>
	public GadgetStatData[] GetGadgetStatsFromGadgetCategory(GadgetStats stats)
	{
		List<GadgetStatData> list = new List<GadgetStatData>();
		if (stats.damage > 0f)
		{
			list.Add(GetGadgetStatData(GadgetStatType.Damage));
		}
		if (stats.shotSpeed > 0f)
		{
			list.Add(GetGadgetStatData(GadgetStatType.ProjectileSpeed));
		}
		if (stats.area > 0f)
		{
			list.Add(GetGadgetStatData(GadgetStatType.AreaOfEffect));
		}
		if (stats.reloadTime > 0f)
		{
			list.Add(GetGadgetStatData(GadgetStatType.RateOfFire));
		}
		if (stats.shotCount > 0f)
		{
			list.Add(GetGadgetStatData(GadgetStatType.AmmoCount));
		}
		return list.OrderBy(s => s.OrderPriority).ToArray();
	}
	
	/// <summary>
	/// Null types give null. Otherwise it returns the features whose type appears in types, in
	/// OrderPriority order; listing a type twice in types doesn't repeat the feature.
	/// </summary>
	public GadgetFeatureData[] GetGadgetFeaturesData(GadgetFeatureType[] types)
	{
		if (types == null)
		{
			return null;
		}
		var typesList = types.ToList();
		return featureCollection
			.Select(f => typesList.Contains(f.FeatureType) ? f : null)
			.Where(f => f != null)
			.OrderBy(f => f.OrderPriority)
			.ToArray();
	}
	
	public WeaponFamilyPresets GetWeaponFamilySettings(WeaponFamily weaponFamily)
	{
		return weaponFamilyCollection
			.Where(d => d.WeaponFamily == weaponFamily)
			.FirstElement();
	}
	
	/// <summary>
	/// Returns the serialized array itself, so edits to it change the asset's list.
	/// </summary>
	public GadgetItemData[] GetCollection()
	{
		return collection;
	}

	/// <summary>
	/// Only the stored id is lowercased, so the argument must already be lowercase: G03007 finds
	/// nothing.
	/// </summary>
	public GadgetItemData GetGadgetItemData(string friendlyId)
	{
		return collection
			.Where(d => d.FriendlyId.ToLower() == friendlyId)
			.FirstElement();
	}
	
	public GadgetItemData GetGadgetItemData(int tier, int indexInTier)
	{
		return collection
			.Where(d => d.Tier == tier && d.IndexInTier == indexInTier)
			.FirstElement();
	}
	
	public GadgetItemData[] GetGadgetItemDataBasedOnTier(int tier)
	{
		return collection
			.Where(d => d.Tier == tier)
			.ToArray();
	}
	
	public GadgetItemData[] GetGadgetItemDataBasedOnTier(int tier, WeaponFamily weaponId)
	{
		return collection
			.Where(d => d.Tier == tier && d.WeaponFamilyId == weaponId)
			.ToArray();
	}
}
