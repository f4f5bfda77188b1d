/*
 * Maps avatar category names and AvatarCategory values to the DollParts slot they occupy. The
 * string overload parses the name into an AvatarCategory and passes it to the enum overload.
 * Several categories share one slot. A name that fails to parse, and an unmapped category, both
 * log a problem and still return a part rather than failing.
 */
using System;
using UnityEngine;
using Daldatec.Catalog;


namespace Daldatec.Catalog
{
    public static class Avatar
    {
        public static CatalogSection section;
        /// <summary>
        /// Tries to take a Daldatec DollPart's string name and returns it's AvatarCategory equivalent.
        /// </summary>
        /// <param name="category"></param>
        /// <returns></returns>
        public static AvatarCategory StringToAvatarCategory(string category)
        {
            // Only the first character is upper-cased, and Enum.TryParse without ignoreCase is
            // case-sensitive. So "hat" becomes "Hat" and parses, and "facialHair" becomes
            // "FacialHair" and parses, but "facialhair" becomes "Facialhair" and fails. An empty
            // string throws on category[0].
            var categoryString = char.ToUpper(category[0]) + category.Substring(1);

            AvatarCategory result = AvatarCategory.None;
            // On failure the out parameter is reset to the enum's zero value, which replaces the
            // None set above, and that zero value is returned after the error is logged.
            if (!Enum.TryParse<AvatarCategory>(categoryString, out result))
            {
                Debug.LogError("Could not parse category string to DollPart enum: " + category);
            }
            return result;
        }

        public static DollParts CategoryToPart(string category)
        {
            return CategoryToPart(StringToAvatarCategory(category));
        }

        public static DollParts CategoryToPart(AvatarCategory category)
        {
            switch (category)
            {
                case AvatarCategory.Hat:
                case AvatarCategory.HatFF:
                    return DollParts.Hat;
                case AvatarCategory.Face:
                    return DollParts.Face;
                case AvatarCategory.Shoe:
                    return DollParts.Feet;
                case AvatarCategory.Body:
                case AvatarCategory.TopFF:
                case AvatarCategory.Top:
                case AvatarCategory.Dress:
                    return DollParts.Torso;
                case AvatarCategory.Bottom:
                    return DollParts.Pants;
                case AvatarCategory.Accessory:
                    return DollParts.Accessory1;
                case AvatarCategory.Backpack:
                    return DollParts.Backpack;
                case AvatarCategory.Hair:
                    return DollParts.Hair;
                case AvatarCategory.FacialHair:
                    return DollParts.FacialHair;
                case AvatarCategory.Hands:
                    return DollParts.Hands;
                case AvatarCategory.Jewelry:
                    return DollParts.Accessory2;
                case AvatarCategory.None:
                // Accessory1 is the fallback for None and for any unlisted category. It is also
                // the real slot for Accessory, so callers cannot tell a failed lookup from an
                // accessory by the result alone.
                default:
                    Debug.LogWarning("Doll part not found for category: " + category);
                    return DollParts.Accessory1;
            }
        }
    }
}
