/*
 * Turns a set of voxel blocks into one gizmo's summary: block counts per category, gun mounts,
 * distinct enhancements, total and supported mass, and six Stat values. The non-default
 * constructors and the Calculate methods all lead to CalculateFromVoxels; the metadata and
 * voxel-type paths convert their input first and skip the calculation unless IsGreaterThanZero
 * holds for the converted array. CalculateFromVoxels resets everything from the GizmoData
 * collection, sums each block's contributions, derives an overweight penalty from mass against
 * supported mass, then applies it through each Stat's Recalculate. Stat is a mutable struct kept
 * in fields and exposed by ref, so callers change the stored value and not a copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using EvviNex;
using UnityEngine;
using UnityEngine.Assertions;
using Object = UnityEngine.Object;

namespace u
{
    [Serializable]
    public class GizmoAggregateStats
    {
        private const float SmallVoxelMassMultiplier = 1f;
        private const float SmallVoxelHitPointsMultiplier = .125f;

        /// <summary>
        /// Rebuilt on each calculation from a set, so each enhancement type appears once, in
        /// ascending order.
        /// </summary>
        [SerializeField] private List<GizmoEnhancementType> _enhancements = new List<GizmoEnhancementType>();
        [SerializeField] private bool _hasGunMountBlock;
        [SerializeField] private int _gunMountCount;
        /// <summary>
        /// A voxel listing several categories adds one to each of them, so the counts can sum to
        /// more than the number of voxels.
        /// </summary>
        [SerializeField] private Dictionary<VoxelCategories, int> _blocksByCategory = new Dictionary<VoxelCategories, int>();

        [SerializeField] private float _mass;
        [SerializeField] private float _supportedMass;
        /// <summary>
        /// Fraction by which mass exceeds supported mass, clamped to 0..1; only TopSpeed,
        /// Acceleration, Deceleration and Handling are reduced by it.
        /// </summary>
        [SerializeField] private float _overweightPenalty;

        /// <summary>
        /// Overwritten with a fresh array every time AllStats is read.
        /// </summary>
        private Stat[] _allStats;
        
        public GizmoAggregateStats() { }
        /// <summary>
        /// Each of these constructors calculates at once; the parameterless one leaves stats at
        /// their initial zeros and EngineTier at 0.
        /// </summary>
        public GizmoAggregateStats(VoxelData[] voxels) { CalculateFromVoxels(voxels); }
        public GizmoAggregateStats(VoxelData voxel) { CalculateFromVoxel(voxel); }
        public GizmoAggregateStats(VoxelMetadata[] voxels) { CalculateFromVoxelMetadata(voxels); }
        public GizmoAggregateStats(VoxelMetadata voxel) { CalculateFromVoxelMetadata(new VoxelMetadata[] { voxel }); }
        public GizmoAggregateStats(VoxelType[] voxels) { CalculateFromVoxelType(voxels); }
        public GizmoAggregateStats(VoxelType voxel) { CalculateFromVoxelType(new VoxelType[] { voxel } ); }

        public List<GizmoEnhancementType> Enhancements => _enhancements;
        
        public bool HasWheel => WheelCount > 0;
        public int WheelCount => GetBlockCount(VoxelCategories.Wheel);

        public bool HasPropeller => GetBlockCount(VoxelCategories.Propeller) > 0;

        public bool HasWheelOrPropeller => HasWheel || HasPropeller;

        public bool HasEngineBlock => GetBlockCount(VoxelCategories.Engine) > 0;

        public bool HasSteeringWheelBlock => GetBlockCount(VoxelCategories.SteeringWheel) > 0;

        /// <summary>
        /// If true, there is a gun mount block in the gizmo.
        /// </summary>
        public bool HasGunMountBlock => _hasGunMountBlock;

        /// <summary>
        /// The number of gun mount blocks in the gizmo.
        /// </summary>
        public int GunMountCount => _gunMountCount;

        public bool HasBalloon => GetBlockCount(VoxelCategories.Balloon) > 0;

        public bool HasWing => GetBlockCount(VoxelCategories.Wing) > 0;

        public int EngineTier { get; private set; }

        public int FuelTankTier { get; private set; }

        /// <summary>
        /// EngineTier is 1 after any calculation and 0 on a parameterless instance, so index 1 or 0
        /// of the rate array is read.
        /// </summary>
        public float FuelRatePerSec=> Config.gizmoFuelRate[EngineTier];

        public float FuelDashRate => Config.gizmoFuelDashRate;
        
        public float Mass => _mass;
        public float SupportedMass => _supportedMass;
        
        public Dictionary<VoxelCategories, int> BlocksByCategory => _blocksByCategory;
        
        public int GetBlockCount(VoxelCategories category)
        {
            // TryGetValue writes 0 when the category is absent, so a missing category counts as
            // zero blocks.
            int i = 0;
            _blocksByCategory.TryGetValue(category, out i);
            return i;
        }
        
        #region Stats

        /// <summary>
        /// One stat's working values; the expected order is Reset, any number of Add calls, then
        /// Recalculate, which fills Value and Normalized.
        /// </summary>
        [Serializable]
        public struct Stat
        {
            [SerializeField] private GizmoStatType _statType;
            private GizmoStatData _gizmoStatData;
            [SerializeField] private float _value;
            [SerializeField] private float _unencumbered;
            [SerializeField] private float _min;
            [SerializeField] private float _max;
            [SerializeField] private float _normalized;

            /// <summary>
            /// Evaluates to null when no DataCollectionManager instance exists, and every use here
            /// tolerates that with ?. except Reset's own parameter.
            /// </summary>
            private static GizmoDataCollection GizmoDataCollection => SingleMonoBehaviour<DataCollectionManager>.instance?.GizmoData;
            
            /// <summary>
            /// The final stat value for the gizmo.
            /// </summary>
            public float Value => _value;


            /// <summary>
            /// This is the unencumbered value. This is the base stat for the gizmo, without any
            /// penalties applied.
            /// </summary>
            public float Unencumbered => _unencumbered;
            
            
            /// <summary>
            /// The minimum stat value, normalized
            /// </summary>
            public float Min => _min;
            
            /// <summary>
            /// The maximum stat value, normalized
            /// </summary>
            public float Max => _max;
            
            /// <summary>
            /// The stat value normalized on a usable range
            /// </summary>
            public float Normalized => _normalized;

            public string GizmoStatLabel => GizmoStatData?.StatTextName;
            
            /// <summary>
            /// Gets the Gizmo Stat Data of the Gizmo Stat.
            /// </summary>
            public GizmoStatData GizmoStatData => GetGizmoStatData();

            private GizmoStatData GetGizmoStatData()
            {
                // Lazy lookup for when construction happened without a manager. Since Stat is a
                // struct, calling this on a copy, such as an AllStats element, caches into that
                // copy only.
                if (_gizmoStatData == null)
                    _gizmoStatData = GizmoDataCollection?.GetStat(_statType);
                return _gizmoStatData;
            }

            /// <summary>
            /// Used by field initializers, so this can run before the manager exists;
            /// _gizmoStatData then stays null until GetGizmoStatData retries.
            /// </summary>
            public Stat(GizmoStatType statType)
            {
                _statType = statType;

                _value = 0f;
                _unencumbered = 0f;
                _min = 0f;
                _max = 0f;
                _normalized = 0f;
                _gizmoStatData = GizmoDataCollection?.GetStat(_statType);
            }

            public void Reset(GizmoDataCollection gizmoDataCollection)
            {
                // Min and the starting unencumbered value are both the base value, so block deltas
                // add on top of the base and the final value cannot fall below it.
                _min = gizmoDataCollection.GetStat(_statType).BaseStatValue;
                _unencumbered = gizmoDataCollection.GetStat(_statType).BaseStatValue;
                _max = gizmoDataCollection.GetStat(_statType).MaxStatValue;
                _gizmoStatData = GizmoDataCollection?.GetStat(_statType);
            }


            /// <summary>
            /// No clamping here; the running total may pass Max until Recalculate clamps it.
            /// </summary>
            public void Add(float delta)
            {
                _unencumbered += delta;
            }

            public void Recalculate(float penalty)
            {
                // Example: unencumbered 12, penalty 0.25, min 5, max 20 gives value 9 and
                // normalized 0.45; with penalty 1 the value 0 is clamped up to 5, giving 0.25.
                _value = _unencumbered * (1-penalty);
                _value = Mathf.Clamp(_value, _min, _max);
                // Clamped after Value is computed, so the penalty is applied to the raw total and
                // the stored base stays within Min..Max for readers.
                _unencumbered = Mathf.Clamp(_unencumbered, _min, _max);
                _normalized = _value / _max;
            }

            /// <summary>
            /// Holds only until the next Recalculate, which writes Normalized again.
            /// </summary>
            public void OverrideNormalized(float value)
            {
                _normalized = value;
            }
        }
        
        /// <summary>
        /// The After Encumbered speed of the gizmo, without any other modifiers
        /// </summary>
        public ref Stat TopSpeed => ref _topSpeed;
        /// <summary>
        /// Returned by ref so callers such as ResetStats-style code can call Add or Recalculate on
        /// the stored struct.
        /// </summary>
        [SerializeField] private Stat _topSpeed = new Stat(GizmoStatType.TopSpeed);

        /// <summary>
        /// The after encumbered acceleration of the gizmo, without any other modifiers
        /// </summary>
        public ref Stat Acceleration => ref _acceleration;

        [SerializeField] private Stat _acceleration = new Stat(GizmoStatType.Acceleration);

        /// <summary>
        /// The after encumbered stopping distance of the gizmo, without any other modifiers
        /// </summary>
        public ref Stat Deceleration => ref _deceleration;

        [SerializeField] private Stat _deceleration = new Stat(GizmoStatType.Deceleration);

        /// <summary>
        /// The after encumbered turn speed of the gizmo, without any other modifiers
        /// </summary>
        public ref Stat Handling => ref _handling;

        [SerializeField] private Stat _handling = new Stat(GizmoStatType.Handling);

        /// <summary>
        /// The after encumbered ability of the gizmo to compete with other gizmos in ramming.
        /// </summary>
        public ref Stat Might => ref _might;

        [SerializeField] private Stat _might = new Stat(GizmoStatType.Might);

        /// <summary>
        /// The after encumbered durability of the gizmo, without any other modifiers
        /// </summary>
        public ref Stat Durability => ref _durability;
        
        [SerializeField] private Stat _durability = new Stat(GizmoStatType.HitPoints);

        public Stat[] AllStats => GetAllStats();
        
        private Stat[] GetAllStats()
        {
            // Copies the six structs in a fixed order; changing an element does not change the
            // fields.
            _allStats = new[] { TopSpeed, Acceleration, Deceleration, Handling, Might, Durability };
            return _allStats;
        }

        #endregion
        
        /// <summary>
        /// Supported mass starts at the configured base rather than zero, so stat blocks add
        /// capacity on top of it.
        /// </summary>
        private void ResetStats(GizmoDataCollection gizmoDataCollection)
        {
            _enhancements.Clear();
            _blocksByCategory.Clear();
            
            _hasGunMountBlock = false;
            _gunMountCount = 0;
            
            _mass = 0f;
            _supportedMass = gizmoDataCollection.GetStat(GizmoStatType.SupportedMass).BaseStatValue;

            _durability.Reset(gizmoDataCollection);
            _topSpeed.Reset(gizmoDataCollection);
            _acceleration.Reset(gizmoDataCollection);
            _deceleration.Reset(gizmoDataCollection);
            _handling.Reset(gizmoDataCollection);
            _might.Reset(gizmoDataCollection);
        }

        public void CalculateFromVoxelMetadata(params VoxelMetadata[] voxels)
        {
            // A null input makes vt null as well.
            var vt = voxels?.Select(v => v.voxelType).ToArray();
            if (vt.IsGreaterThanZero())
               CalculateFromVoxelType(vt);
        }
        public void CalculateFromVoxelType(params VoxelType[] voxels )
        {
            // A missing SaveLoadManager yields null here.
            var vd = SingleMonoBehaviour<SaveLoadManager>.instance?.GetVoxelDatas(voxels);
            if (vd.IsGreaterThanZero()) 
                CalculateFromVoxels(vd);
        }
        public void CalculateFromVoxel(VoxelData voxel) {
            CalculateFromVoxels(new[] { voxel });
        }
        public void CalculateFromVoxels(VoxelData[] voxels)
        {
            // Unlike the Stat helpers this does not use ?., so a DataCollectionManager instance is
            // required.
            var gizmoDataCollection = SingleMonoBehaviour<DataCollectionManager>.instance.GizmoData;
            ResetStats(gizmoDataCollection);

            // Tiers are fixed at 1 on every calculation; nothing in the loop changes them.
            EngineTier = 1;
            FuelTankTier = 1;

            // A set, so several blocks granting the same enhancement add it once.
            var enhancements = new HashSet<GizmoEnhancementType>();
            
            // With null voxels the stats still end at their reset base values, clamped and with
            // zero penalty unless mass exceeds the base supported mass.
            if (voxels != null)
            {
                foreach (VoxelData voxel in voxels)
                {
                    VoxelMetadata meta = voxel.GetMeta();
                    for (var i = 0; i < meta.VoxelCategories.Count; i++)
                    {
                        int count = 0;
                        VoxelCategories category = meta.VoxelCategories[i];
                        _blocksByCategory.TryGetValue(category, out count);
                        count++;
                        _blocksByCategory[category] = count;
                    }

                    // Gun mounts are detected by the voxel's runtime type, not by category.
                    if (voxel is GizmoGunMountVoxel gunMountVoxel)
                    {
                        _hasGunMountBlock = true;
                        _gunMountCount++;
                    }

                    if (gizmoDataCollection.TryGetEnhancement(voxel.voxelType, out GizmoEnhancementType enhancement))
                    {
                        enhancements.Add(enhancement);
                    }
                    
                    // Only voxel types with a stats block contribute to the movement stats and
                    // supported mass.
                    if (gizmoDataCollection.TryGetStatBlock(voxel.voxelType, out GizmoStatsBlockData statsBlock))
                    {
                        _topSpeed.Add(statsBlock[GizmoStatType.TopSpeed]);
                        _acceleration.Add(statsBlock[GizmoStatType.Acceleration]);
                        _deceleration.Add(statsBlock[GizmoStatType.Deceleration]);
                        _handling.Add(statsBlock[GizmoStatType.Handling]);
                        _might.Add(statsBlock[GizmoStatType.Might]);
                        _supportedMass += statsBlock[GizmoStatType.SupportedMass];
                    }

                    // Durability and mass come from metadata for every voxel, whether or not it
                    // has a stats block.
                    _durability.Add(meta.gizmoDurability);
                    _mass += meta.mass * 1f;
                }
            }
            
            // Example: mass 150 against supported 100 gives 0.5; mass 80 gives -0.2, clamped to 0;
            // mass 250 gives 1.5, clamped to 1.
            _overweightPenalty = (_mass - _supportedMass) / _supportedMass;
            _overweightPenalty = Mathf.Clamp01(_overweightPenalty);

            var penalty = _overweightPenalty;
            

            _topSpeed.Recalculate(penalty);
            _acceleration.Recalculate(penalty);
            _deceleration.Recalculate(penalty);
            _handling.Recalculate(penalty);
            // Might and durability ignore weight; passing 0 only clamps them and sets Normalized.
            _might.Recalculate(0f);
            _durability.Recalculate(0f);

            _enhancements.AddRange(enhancements);
            // Ordered by the enhancement type's CompareTo.
            _enhancements.Sort(SortEnhancementList);
        }

        private static int SortEnhancementList(GizmoEnhancementType a, GizmoEnhancementType b)
        {
            return a.CompareTo(b);
        }

        private float MapToUsableRange(float value, float min, float max)
        {
            return value / max;
        }

        public override string ToString()
        {
            // Needs a DataCollectionManager instance, and each stored enhancement must resolve
            // through GetEnhancement for its text.
            var gizmoData = SingleMonoBehaviour<DataCollectionManager>.instance.GizmoData;
            var enhancments = "Enhancments: ";
            for (int i = 0; i < _enhancements.Count; i++)
            {
                enhancments += " " +  gizmoData.GetEnhancement(_enhancements[i]).EnhancementText;
            }
            return $"Mass={Mass}/{_supportedMass} " +
                   $"Hp={_durability.Value} Mt={Might.Normalized} Acc={Acceleration.Normalized} Dec={Deceleration.Normalized} Ha={Handling.Normalized} Ts={TopSpeed.Normalized} Op={_overweightPenalty}\n" +
                   enhancments;
        }
    }
}
