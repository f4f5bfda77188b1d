/*
 * A Unity asset, created from the editor's asset menu, that pairs an item's lookup data with its
 * mesh data, each drawn inline in the Odin inspector under its own title.
 */
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Assertions;
// ReSharper disable MemberCanBePrivate.Global

namespace Daldatec.Catalog
{
    [CreateAssetMenu(fileName = "AvatarItemData", menuName = "BellaRenData/Objects/AvatarItemData", order = -10)]
    public class AvatarItemData : ScriptableObject
    {

        [HideLabel] [Title("Lookup Data", Bold = false, HorizontalLine = false)] public AvatarItemLookupData LookupData;
        [HideLabel] [Title("Mesh Data", Bold = false, HorizontalLine = false)] public AvatarItemMeshData MeshData;

        /// <summary>
        /// Static, so a single map is shared by every AvatarItemData asset in the session rather
        /// than held per asset.
        /// </summary>
        private static Dictionary<int, string> friendlyIdDictionary = new();

        #region Utility
        private void BuildDictionary(ref bool isDuplicate, int friendlyId)
        {
        }

        public bool ConfirmFriendlyIdIsUnique(int newFriendlyId)
        {
            return true;
        }
        #endregion
    }
}
