/*
 * Holds one gadget entry as it comes from the server: ownership status, card progress, SKU id,
 * content text and stats. It resolves visual and configuration data on demand from the
 * DataCollectionManager singleton and caches what it finds. Most presentation properties go
 * through GadgetItemData, so they fall back to null, gray, none or (1, 1) when no item data
 * matches the gadget id. GadgetStats turns raw stat fields into the integer values the UI shows,
 * with formulas that change by weapon family.
 */
using System;
using EvviNex;
using UnityEngine;

[Serializable]
public class GadgetRecord
{
    /// <summary>
    /// Shared by every record; any value of zero or below counts as 1 when crystal prices are
    /// computed.
    /// </summary>
    public static int GadgetPipPrice = -1;

    public string gadget;

    public string friendlyId => gadget;

    public int tier;
    /// <summary>
    /// English title from the content response, or null when the content or its English entry is
    /// missing.
    /// </summary>
    public string GadgetLabelText => content?.en?.title;

    public int rarity;
    [HideInInspector]
    public bool IsNewAlert;

    /// <summary>
    /// The integer rarity is cast straight to the color enum, so rarity values must line up with
    /// that enum's members.
    /// </summary>
    public InventorySlotColorType RarityColorType { get { return (InventorySlotColorType)rarity; } }
    public InventorySlotColorData ColorData
    {
        get
        {
            // Not cached, so every read asks the manager again; null when the manager instance is
            // absent.
            return SingleMonoBehaviour<DataCollectionManager>.instance?.InventorySlotColorData.GetData(RarityColorType);
        }
    }
    public Sprite GadgetSprite => GadgetItemData?.GadgetSprite;
    public Sprite ProjectileSprite => GadgetItemData?.PrimaryAmmoSprite;
    /// <summary>
    /// Falls back to WeaponFamily.none, which also drives the stat, stat-data and preset lookups
    /// below.
    /// </summary>
    public WeaponFamily WeaponFamily => (GadgetItemData == null) ? WeaponFamily.none : GadgetItemData.WeaponFamilyId;


    /// <summary>
    /// Gray when no color data resolves for this rarity.
    /// </summary>
    public Color PrimaryRarityColor => (ColorData != null) ? ColorData.InnerGradientLightColor : Color.gray;
    


    /// <summary>
    /// Defaults to tier 1, index 1 when no item data is found.
    /// </summary>
    public (int tier, int tierIndex) GetTierAndTierIndex() => (GadgetItemData != null) ? GadgetItemData.TierAndTierIndex : (1, 1);

    public ContentResponse content;

    public GameObject GetGadgetMeshInstance(Transform parent = null)
    {
        return GadgetItemData?.GetPrimaryMeshGameObject(false, parent);
    }
    public GameObject GetProjectileMeshInstance(Transform parent = null)
    {
        return GadgetItemData?.GetProjectileMeshGameObject(false, parent);
    }
    public GameObject GetGadgetMeshInstance(bool isUIElement, Transform parent = null)
    {
        return GadgetItemData?.GetPrimaryMeshGameObject(isUIElement, parent);
    }
    public GameObject GetProjectileMeshInstance(bool isUIElement, Transform parent = null)
    {
        return GadgetItemData?.GetProjectileMeshGameObject(isUIElement, parent);
    }

    public int CurrentPipsObtained => cards;
    public int TotalPipsRequired => cards_required;

    public int LevelToShowAt => revealed_at;
    public GadgetStats stats;

    public string UnlockPriceText => SkuData != null ? SkuData.PriceText : "";
    public string CrystalPriceText => GetCrystalPriceText(crystalPrice);
    public int CrystalPriceValue => crystalPrice;
    /// <summary>
    /// Remaining cards times cost per card times the shared pip price, e.g. cards_required 10,
    /// cards 4, card_cost 5 and an unset pip price of -1 give 1 * 6 * 5 = 30.
    /// </summary>
    private int crystalPrice => GetGadgetPipPrice() * (cards_required - cards) * card_cost;
    
    
    private int GetGadgetPipPrice()
    {
        if (GadgetPipPrice <= 0) return 1;
        return GadgetPipPrice;
    }

    string GetCreditsPriceText(int price) => $"<sprite name=\"{MarketplaceController.Credits.key}\" tint=1> {price}";
    string GetCrystalPriceText(int price) => $"<sprite name=\"{MarketplaceController.Crystals.key}\" tint=1> {price}";

    /// <summary>
    /// True only for LOCKED or UNLOCKED; any other parsed state, HIDDEN included, counts as owned
    /// or not shown.
    /// </summary>
    public bool IsUnowned => MathEx.IsEqualToOneOfThese(State, GadgetState.LOCKED, GadgetState.UNLOCKED);

    public GadgetState State => GetState();

    /// <summary>
    /// The status string must match an enum member name exactly, as Enum.IsDefined requires; any
    /// other text yields HIDDEN.
    /// </summary>
    private GadgetState GetState()
    {
        if (Enum.IsDefined(typeof(GadgetState), status))
            return (GadgetState)Enum.Parse(typeof(GadgetState), status);
        else
            return GadgetState.HIDDEN;
    }

    public int card_cost;
    public int cards_required;
    public int cards;
    public int revealed_at;

    public string status;

    public GadgetItemData GadgetItemData => GetGadgetItemData();

    public GadgetRecordPrefabs Prefabs => GetGadgetPrefabs();
    private GadgetItemData gadgetItemData;
    private GadgetRecordPrefabs prefabs;
    /// <summary>
    /// Rebuilt whenever the cached wrapper has no item data, so a wrapper made before the data was
    /// loaded gets replaced on a later read.
    /// </summary>
    private GadgetRecordPrefabs GetGadgetPrefabs()
    {
        if (prefabs == null || (prefabs != null && !prefabs.IsSetup)) prefabs = new GadgetRecordPrefabs(GadgetItemData);
        return prefabs;
    }

    /// <summary>
    /// Only a non-null result is cached, so the lookup by friendlyId is retried on every read until
    /// it succeeds.
    /// </summary>
    private GadgetItemData GetGadgetItemData()
    {
        if (gadgetItemData == null) gadgetItemData = SingleMonoBehaviour<DataCollectionManager>.instance?.GadgetItemData.GetGadgetItemData(friendlyId);
        return gadgetItemData;
    }

    public SkuData SkuData => GetSkuData();
    public int sku;

    private SkuData skuData;

    /// <summary>
    /// Does nothing for a sku of zero or below, leaving SkuData null and UnlockPriceText empty.
    /// </summary>
    public void InitializeSkuData()
    {
        if (skuData == null && sku > 0) skuData = global::SkuData.GetSkuById(sku);
    }

    private SkuData GetSkuData()
    {
        InitializeSkuData();
        return skuData;
    }

    /// <summary>
    /// Returns 0 when no stats were received; otherwise the family chosen by the item data selects
    /// the formula.
    /// </summary>
    public int GetStatValue(GadgetStatType type)
    {
        if (stats == null) return 0;

        return stats.GetStatValueFromFormula(type, WeaponFamily);
    }

    private GadgetStatData[] gadgetStatData;
    public GadgetStatData[] GadgetStatData => GetGadgetStatData();
    /// <summary>
    /// Caches only a non-null result, so a missing manager or unknown family is looked up again on
    /// the next read.
    /// </summary>
    private GadgetStatData[] GetGadgetStatData()
    {
        if (gadgetStatData == null)
        {
            gadgetStatData = SingleMonoBehaviour<DataCollectionManager>.instance?.GadgetItemData.GetGadgetStatsFromWeaponFamily(WeaponFamily);
        }

        return gadgetStatData;
    }

    private GadgetFeatureType[] GadgetFeatureTypes => GadgetItemData == null ? null : GadgetItemData.GadgetFeatures;
    private GadgetFeatureData[] gadgetFeatureData;
    public GadgetFeatureData[] GadgetFeatureData => GetGadgetFeatureData();
    /// <summary>
    /// Feature types come from the item data and may be null; the manager decides what that gives
    /// back.
    /// </summary>
    private GadgetFeatureData[] GetGadgetFeatureData()
    {
        if (gadgetFeatureData == null) gadgetFeatureData = SingleMonoBehaviour<DataCollectionManager>.instance?.GadgetItemData?.GetGadgetFeaturesData(GadgetFeatureTypes);
            
        return gadgetFeatureData;
    }

    private WeaponFamilyPresets weaponFamilyPresets;
    public WeaponFamilyPresets WeaponFamilyPresets => GetWeaponFamilyPresets();
    /// <summary>
    /// Cached once found, keyed by the weapon family as it resolved on that first successful read.
    /// </summary>
    private WeaponFamilyPresets GetWeaponFamilyPresets()
    {
        if(weaponFamilyPresets == null)
        {
            weaponFamilyPresets = SingleMonoBehaviour<DataCollectionManager>.instance?.GadgetItemData?.GetWeaponFamilySettings(WeaponFamily);
        }

        return weaponFamilyPresets;
    }



    /// <summary>
    /// Thin view over one GadgetItemData; every prefab and transform is null while no item data was
    /// given.
    /// </summary>
    public class GadgetRecordPrefabs
    {
        public bool IsSetup => gadgetItemData != null;
        private GadgetItemData gadgetItemData;
        public GameObject GadgetMeshPrefab => gadgetItemData?.PrimaryGadgetMeshPrefab;
        public GameObject GadgetAmmoPrefab => gadgetItemData?.ProjectilePrefab;
        public GameObject MuzzleflashPrefab => gadgetItemData?.MuzzleflashPrefab;
        public GameObject TrajectoryMarkerPrefab => gadgetItemData?.TrajectoryMarkerPrefab;
        public GameObject TrajectoryMarkerEndPrefab => gadgetItemData?.TrajectoryMarkerEndPrefab;
        public GameObject TrajectoryMarkerEndEnemyPrefab => gadgetItemData?.TrajectoryMarkerEndEnemyPrefab;
        public GameObject ProjectileCollisionEffectPrefab => gadgetItemData?.CollisionEffectPrefab;
        public GameObject ProjectileAirborneDetionationPrefab => gadgetItemData?.AirborneDetionationPrefab;
        public Transform AmmoStartTransform => gadgetItemData?.ProjectileTransform;
        public Transform AmmoCounterTransform => gadgetItemData?.AmmoCounterTransform;


        public GadgetRecordPrefabs(GadgetItemData newGadgetItemData)
        {
            gadgetItemData = newGadgetItemData;
        }
    }
}

[Serializable]
public class GadgetStats
{
    /// <summary>
    /// Single shared instance carrying only the field defaults.
    /// </summary>
    public static GadgetStats melee = new GadgetStats();
    public float damage = 25;
    public float area = 1;
    public float chainRadius = 1;
    public float lightningRange = 30;
    public int projectileCount = 1;
    public float shotSpeed = 30;
    public int shotCount = 10;
    public float shotDuration = 16;
    public float reloadTime = 1;
    public float size = 1;
    public float explosionForce = 1500;
    public float forceGain = 1;
    public float effectDuration;
    public float fireDamage;
    public float poisonDamage;
    public int burstCount;
    public float burstGap;
    public float hpSteal;
    public float chainDamageGain;
    public bool aimAssist;

    public float projectileGap;

    /// <summary>
    /// Formula cases return early, skipping the final return, while the others fall through to it;
    /// the None type and any type not listed give 0.
    /// </summary>
    public int GetStatValueFromFormula(GadgetStatType type, WeaponFamily family = WeaponFamily.none)
    {
        int returnStat = 0;
        switch (type)
        {
            case GadgetStatType.AmmoCount:
                returnStat = shotCount;
                break;
            case GadgetStatType.Damage:
                // With bursts, damage counts every projectile in every burst, e.g. damage 25,
                // projectileCount 2, burstCount 3 give 150; otherwise it is just the truncated
                // damage.
                if(burstCount > 1)
                {
                    returnStat = (int)((damage * projectileCount) * burstCount);
                }
                else
                {
                    returnStat = (int)damage;
                }
                
                break;
            case GadgetStatType.ProjectileSpeed:
            case GadgetStatType.LightningRange:
                // Stun guns scale speed, e.g. shotSpeed 30 gives round(21) * 8 = 168.
                if (family == WeaponFamily.stunGun)
                {
                    return (int)(Mathf.Round(shotSpeed * 0.7f) * 8f);
                }
                else
                {
                    returnStat = (int)shotSpeed;
                }

                break;
            case GadgetStatType.AreaOfEffect:
            case GadgetStatType.ChainRadius:
                // Area 1 displays as 15.
                returnStat = (int)(area * 15);
                break;
            case GadgetStatType.RateOfFire:

                // A reload time of zero or below gives 150 for every family, because the family
                // checks are reached only with a positive reload time.
                if (reloadTime <= 0) returnStat =  150; 
                else if (family == WeaponFamily.stunGun)
                {
                    return (int)(Mathf.Round((1f / reloadTime) * 6) * 5);
                }
                else if (family == WeaponFamily.gatlingGun)
                {
                    return (int)(Mathf.Round((1f / reloadTime) * 4.5f) * 5);
                }
                else
                { 
                    // Shots per second across a burst times reloads per second, scaled by 5, e.g.
                    // burstCount 3, burstGap 0.25, reloadTime 1 give 3 * 2 * 1 * 5 = 30; no bursts
                    // gives 0.
                    returnStat = burstCount == 0 ? 0 : (int)Mathf.Round((burstCount * (1f / burstGap / 2)) * (1f / reloadTime) * 5);
                }
                
                break;
            case GadgetStatType.None:
                break;
        }

        return returnStat;
    }
}

[Serializable]
public class GadgetStatData
{
    public GadgetStatType StatType;
    public int MaxStatValue;
    public int OrderPriority;
    public string StatTextName = "";
}
