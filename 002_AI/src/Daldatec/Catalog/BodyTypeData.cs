/*
 * Holds one body type as an editor-creatable asset, with its id, sort values, variants and
 * category; the id keys the manager's body type dictionary.
 */
using UnityEngine;
using UnityEngine.Serialization;
using static EvviNex.CollectionEx;

namespace Daldatec.Catalog
{
    [CreateAssetMenu()]
    public class BodyTypeData : ScriptableObject
    {
        public int id;
        public int subcategory;
        public float sortOrder;
        [FormerlySerializedAs("colorIconPairs")] public TraitVariant[] variants;
        public BodyType body;
        public AvatarCategory category = AvatarCategory.Body;

        public static int GetDefaultId()
        {
            return AvatarDataDefaults.GetDefaults().GetBodyTypeDefaultId();
        }
    }
}
