/*
 * Stores two inspector-edited arrays, roleplay sets and avatar category data, and serves them
 * sorted by order priority or looks one up by group id or by category.
 */
using UnityEngine;
using System.Linq;
using Sirenix.OdinInspector;
using Daldatec.Catalog;

[CreateAssetMenu(fileName = "RoleplaySetDataCollection", menuName = "UGenData/Collections/RoleplaySetDataCollection", order = 20)]
public class RoleplaySetDataCollection : SerializedScriptableObject
{
    [PropertyOrder(15), TabGroup("Roleplay Sets", false, 40)]
    [SerializeField] [ListDrawerSettings(DraggableItems = false, NumberOfItemsPerPage = 25)] protected RoleplaySetData[] roleplaySetCollection;
    [PropertyOrder(15), TabGroup("Avatar Categories", false, 40)]
    [SerializeField] [ListDrawerSettings(DraggableItems = false, NumberOfItemsPerPage = 25)] protected AvatarCategoryData[] avatarCategoryDataCollection;

    public RoleplaySetData[] GetRoleplaySetDataList()
    {
        // Null entries are dropped before sorting, and OrderBy is stable, so entries with equal
        // priorities keep their array order.
        return roleplaySetCollection.Where(f => f != null).OrderBy(f => f.OrderPriority).ToArray();
    }

    public RoleplaySetData GetRoleplaySetDataItem(string groupId)
    {
        // Expects non-null entries and throws InvalidOperationException when no GroupId equals
        // groupId.
        return roleplaySetCollection.First(f => f.GroupId.Equals(groupId));
    }

    public AvatarCategoryData[] GetAvatarCategoryDataList()
    {
        return avatarCategoryDataCollection.Where(f => f != null).OrderBy(f => f.OrderPriority).ToArray();
    }

    public AvatarCategoryData GetAvatarCategoryDataItem(AvatarCategory avatarCategory)
    {
        if (avatarCategoryDataCollection.Any(f => f.Category.Equals(avatarCategory)))
        {
            return avatarCategoryDataCollection.First(f => f.Category.Equals(avatarCategory));
        }

        // Falls back to the last entry when no category matches, and throws if the array is empty.
        return avatarCategoryDataCollection.Last();
    }
}
