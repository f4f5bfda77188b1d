using Daldatec.Catalog;
using Sirenix.OdinInspector;
using UnityEngine;

/// <summary>Asset listing every avatar item (held by DataCollectionManager).</summary>
[CreateAssetMenu(fileName = "AvatarItemDataCollection", menuName = "UGenData/Collections/AvatarItemDataCollection", order = 21)]
public class AvatarItemDataCollection : SerializedScriptableObject
{
    [SerializeField] protected AvatarItemData[] avatarItemCollection;
}
