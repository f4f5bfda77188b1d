/*
 * Defines dye assets, each with a colour, tags and sort weights, and a static lookup that loads
 * them from Resources. The dictionary is keyed by friendlyId and is built on first access. Lookups
 * of unknown ids fall back to the entry with key 1. When two assets share a friendlyId, the asset
 * loaded later replaces the earlier one.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Daldatec.Catalog {
    [CreateAssetMenu]
    public class DyeItemData : ScriptableObject {
        [SerializeField] int id;
        /// <summary>
        /// Unity fills friendlyId from a serialized "id" entry when the asset has no "friendlyId"
        /// entry. The private id field keeps its own serialized value as well.
        /// </summary>
        [UnityEngine.Serialization.FormerlySerializedAs("id")]
        public int friendlyId;
        public Color color;
        public DyeTag[] tags;

        public float[] sortOrder;

        /// <summary>
        /// Exposes the private id, which is not the key DyeItemManager uses. Lookups there go by
        /// friendlyId.
        /// </summary>
        public int Id => id;

        public static int GetDefaultHairId() => AvatarDataDefaults.GetDefaults().GetHairDyeDefaultId();
        public static int GetDefaultSkinId() => AvatarDataDefaults.GetDefaults().GetSkinColorDefaultId();
    }

    public static class DyeItemManager {
        private static Dictionary<int, DyeItemData> m_dyeItemDB;

        /// <summary>
        /// The first read builds the dictionary through PopulateItemDB. Every member below goes
        /// through this property, so no explicit initialisation call is needed.
        /// </summary>
        private static Dictionary<int, DyeItemData> dyeItemDB {
            get {
                if (m_dyeItemDB == null) PopulateItemDB();
                return m_dyeItemDB;
            }
            set { m_dyeItemDB = value; }
        }

        /// <summary>
        /// Builds a new list on every access, so changing the list does not change the database.
        /// </summary>
        public static List<DyeItemData> dyeItems => dyeItemDB.Values.ToList();

        public static DyeItemData GetItem(int id) {
            if (dyeItemDB.ContainsKey(id)) return dyeItemDB[id];
            // Unknown ids return the item keyed 1. If no asset has friendlyId 1, this indexer
            // throws KeyNotFoundException.
            return dyeItemDB[1];
        }

        /// <summary>
        /// A null array gives an empty result. Otherwise the output has one entry per input id in
        /// the same order, with unknown ids replaced by the fallback item.
        /// </summary>
        public static DyeItemData[] GetItems(int[] ids) {
            List<DyeItemData> outItems = new List<DyeItemData>();
            if (ids == null) return outItems.ToArray();

            for (int i = 0; i < ids.Length; i++) {
                outItems.Add(GetItem(ids[i]));
            }

            return outItems.ToArray();
        }

        public static DyeItemData[] GetItems() {
            return dyeItemDB.Values.ToArray();
        }

        /// <summary>
        /// Replaces the whole dictionary, so calling this again reloads every asset under
        /// Resources/Data/DyeItems from scratch.
        /// </summary>
        public static void PopulateItemDB() {
            dyeItemDB = new Dictionary<int, DyeItemData>();
            var items = Resources.LoadAll("Data/DyeItems", typeof(DyeItemData));
            foreach (var item in items) {
                var part = item as DyeItemData;

                if (dyeItemDB.ContainsKey(part.friendlyId)) {
                    Debug.LogWarning($"Duplicate dye item id found in Resources/DyeItems. id={part.friendlyId}, name={part.name}. Overwriting existing part (name={dyeItemDB[part.friendlyId]})");
                    dyeItemDB[part.friendlyId] = part;
                }
                else {
                    dyeItemDB.Add(part.friendlyId, part);
                }
            }
        }
    }
}
