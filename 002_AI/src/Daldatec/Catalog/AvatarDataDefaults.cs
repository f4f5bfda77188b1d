/*
 * Holds the default avatar setup as an editable asset: one item id per clothing or body slot, plus
 * references for body type, hair dye and skin color. GetDefaults loads the asset from Resources,
 * and the getter methods turn its fields into ids.
 */
using UnityEngine;

namespace Daldatec.Catalog
{
    [CreateAssetMenu]
    public class AvatarDataDefaults : ScriptableObject
    {
        public int Accessory;
        public int Jewelry;
        public int Backpack;
        public int Face;
        public int Feet;
        public int FacialHair;
        public int Hair;
        public int Hands;
        public int Hat;
        public int Pants;
        public int Torso;

        public BodyTypeData Body;
        public DyeItemData HairDye;
        public DyeItemData SkinColor;
        
        /// <summary>
        /// The ids come back in the order the fields are declared, from Accessory to Torso, so code
        /// that reads the array by position relies on that order.
        /// </summary>
        public int[] GetAvatarItemDefaultIds()
        {
            return new int[]
            {
                Accessory,
                Jewelry,
                Backpack,
                Face,
                Feet,
                FacialHair,
                Hair,
                Hands,
                Hat,
                Pants,
                Torso
            };
        }

        /// <summary>
        /// Body must be assigned in the asset before this is called.
        /// </summary>
        public int GetBodyTypeDefaultId()
        {
            return Body.id;
        }

        public int GetHairDyeDefaultId()
        {
            return HairDye.friendlyId;
        }

        public int GetSkinColorDefaultId()
        {
            return SkinColor.friendlyId;
        }

        /// <summary>
        /// Loads every AvatarDataDefaults asset under Resources/Data/AvatarDataDefaults and returns
        /// the first one found. If none exists, it logs a warning and returns null.
        /// </summary>
        public static AvatarDataDefaults GetDefaults()
        {
            var asset = Resources.LoadAll("Data/AvatarDataDefaults", typeof(AvatarDataDefaults));
            foreach (var asset2 in asset)
            {
                return asset2 as AvatarDataDefaults;
            }

            Debug.LogWarning("Default avatar items not found.");
            return null;
        }
    }
}
