/*
 * Serializable catalog types describe avatar item meshes and use Odin attributes to lay out the
 * inspector. They cover alternate female and male meshes for each doll part, mesh and material
 * pairs, and trait variants with dyes and an icon. AvatarItemMeshData groups the pair array and
 * the alternate-mesh array. Each Clone uses MemberwiseClone, which makes a shallow copy, so the
 * copy shares meshes, materials, dyes and arrays with the original.
 */
using System;
using UnityEngine;
using Sirenix.OdinInspector;
using EvviNex;

namespace Daldatec.Catalog
{
    [System.Serializable]
    public class AlternateMesh
    {
        [LabelText("Female")]
        [LabelWidth(64)]
        [PropertySpace(16)]
        [HorizontalGroup("AM")]
        public Mesh altFemaleMesh;

        [LabelText("Male")]
        [LabelWidth(40)]
        [PropertySpace(16)]
        [HorizontalGroup("AM")]
        public Mesh altMaleMesh;

        [PropertySpace(8)]
        [LabelText("Mesh Part")]
        public DollParts dollPart;

        [LabelText("Zero Mesh")]
        public bool isNullMesh;

        /// <summary>
        /// Key 0 selects the female mesh and key 1 the male mesh. Any other key, for example 2,
        /// returns null.
        /// </summary>
        public Mesh this[int key]
        {
            get
            {
                switch (key)
                {
                    case 0: return altFemaleMesh;
                    case 1: return altMaleMesh;
                }

                return null;
            }
        }

        public AlternateMesh Clone()
        {
            return (AlternateMesh) MemberwiseClone();
        }
    }

    [System.Serializable]
    public class MeshMaterialPair
    {
        [LabelWidth(40)]
        [PropertySpace(16)]
        [HorizontalGroup("MMP")]
        public Mesh mesh;

        [LabelWidth(64)]
        [PropertySpace(16)]
        [HorizontalGroup("MMP")]
        public Material material;

        public MeshMaterialPair Clone()
        {
            return (MeshMaterialPair) MemberwiseClone();
        }
    }
    
    [System.Serializable]
    public class TraitVariant
    {
        [HideInInspector] public int id;
        
        [ReadOnly] public string friendlyId;
        
        [PropertySpace(16)] 
        public DyeItemData primaryDye;
        public DyeItemData teamDye;

        /// <summary>
        /// Odin calls ValueChanged when this field is edited in the inspector, so friendlyId
        /// follows the version.
        /// </summary>
        [OnValueChanged("ValueChanged")] public int variantVersion = 1;
        
        private void ValueChanged()
        {
            // With id 12 and variantVersion 3, friendlyId becomes "12v3".
            friendlyId = id.ToString() + "v" + variantVersion.ToString();
        }

        /// <summary>
        /// Sets id and version together and then rebuilds friendlyId, so it matches both new
        /// values.
        /// </summary>
        public void UpdateFriendlyId(int newFriendlyId, int newVariantVersion)
        {
            id = newFriendlyId;
            variantVersion = newVariantVersion;
            ValueChanged();
        }

        [PropertySpace(16)]
        public Sprite rasterIcon;
        
        public TraitVariant Clone()
        {
            return (TraitVariant) MemberwiseClone();
        }
    }
    
    [InlineProperty]
    [System.Serializable]
    public struct AvatarItemMeshData
    {
        public MeshMaterialPair[] MeshMaterialPair;
        public AlternateMesh[] AlternateMeshes;

        public bool UsesAlternateMeshes => AlternateMeshes.IsGreaterThanZero();
        
        public void CopyAvatarItemData(AvatarItemData avatarItemData)
        {
        }

        public AvatarItemMeshData Clone()
        {
            return (AvatarItemMeshData) MemberwiseClone();
        }
    }
}
