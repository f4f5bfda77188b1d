/*
 * Asset holding an ordered array of voxel prefabs edited through Odin. BeginDrawPrefabListItem
 * prefixes each list row with its index and VoxelType name, colored by whether the prefab's
 * VoxelData matches that index. Odin calls the begin and end callbacks named in the list attribute
 * around each element, so the horizontal layout they open and close must stay paired.
 */
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "VoxelPrefabCollection", menuName = "UGenData/Collections/VoxelPrefabCollection", order = 20)]
public class VoxelPrefabCollection : SerializedScriptableObject
{
    [SerializeField] ShaderVariantCollection shaderVariantCollection;
    [Sirenix.OdinInspector.TabGroup("Voxel Prefab Collection")]
    [SerializeField, AssetsOnly, ListDrawerSettings(HideAddButton = true, HideRemoveButton = true, DraggableItems = false, ShowIndexLabels = false, OnBeginListElementGUI = "BeginDrawPrefabListItem", OnEndListElementGUI = "EndDrawPrefabListItem", NumberOfItemsPerPage = 20)]
    protected GameObject[] prefabCollection;

    /// <summary>
    /// Returns the stored array itself, not a copy, so a caller's edits change the asset's data.
    /// </summary>
    public GameObject[] GetCollection() { return prefabCollection; }
    /// <summary>
    /// Sets the array to null, not to an empty array.
    /// </summary>
    public void ClearCollection() { prefabCollection = default; }
    /// <summary>
    /// Array covariance returns the same GameObject array typed as Object[]; storing a
    /// non-GameObject into it throws ArrayTypeMismatchException.
    /// </summary>
    public Object[] GetCollectionAsObjects() { return prefabCollection; }

    /// <summary>
    /// Logs every slot, null or not, at error level, or logs a single error if the array is null or
    /// empty.
    /// </summary>
    public void ValidateNullPrefabs()
    {
        if (!UGen.IsNullOrEmpty<GameObject>(prefabCollection))
        {
            for (int i = 0; i < prefabCollection.Length; ++i)
            {
                if (prefabCollection[i] == null)
                    Debug.LogError("Prefab in prefabCollection is NULL: " + i);
                else
                    Debug.LogError("Prefab in prefabCollection is NOT NULL: " + i + ", " + prefabCollection[i]);
            }
        }
        else
        {
            Debug.LogError("ValidateNullPrefabs: prefabCollection is NULL or empty!");
        }
    }

    /// <summary>
    /// Types in this set are drawn in the normal color even when the prefab's voxelType differs
    /// from its index.
    /// </summary>
    HashSet<VoxelType> remappedVoxelTypes = new HashSet<VoxelType>() { VoxelType.bazooka, VoxelType.grenade, VoxelType.potatoGun, VoxelType.stunGun };

    /// <summary>
    /// DEVELOPMENT
    /// </summary>
    public void BeginDrawPrefabListItem(int index)
    {
        GUILayout.BeginHorizontal();

        var prevColor = GUI.color;
        const int numEnumItems = 465;
        // Rows below 465 get their index and VoxelType name; rows at or past 465 are labelled
        // MISSING ENUM.
        if (index < numEnumItems)
        {
            // Red is the default for a row with no slot, a null prefab or a prefab without
            // VoxelData; yellow marks VoxelData whose type differs from the index; a match or a
            // remapped type restores the normal color. E.g. index 5 whose VoxelData reports
            // (VoxelType)5 is drawn normally.
            GUI.color = new Color(1f, 0.25f, 0.25f);
            if (index < prefabCollection.Length)
            {
                var piece = prefabCollection[index];

                if (piece != null)
                {
                    var voxel = piece?.GetComponent<VoxelData>();

                    if (voxel != null)
                    {
                        GUI.color = new Color(1f, 1f, 0.25f);

                        var voxelType = (VoxelType)index;
                        if (remappedVoxelTypes.Contains(voxelType) || voxel.voxelType == voxelType)
                            GUI.color = prevColor;
                    }
                }
            }

            GUILayout.Label($"{index} {(VoxelType)index}", GUILayout.Width(160));
        }
        else
        {
            GUI.color = new Color(1f, 0.5f, 0.5f);
            GUILayout.Label($"MISSING ENUM", GUILayout.Width(160));
        }

        // Restores the color, so the prefab field Odin draws next is not tinted.
        GUI.color = prevColor;
    }

    /// <summary>
    /// Closes the horizontal group opened in BeginDrawPrefabListItem.
    /// </summary>
    public void EndDrawPrefabListItem(int index)
    {
        GUILayout.EndHorizontal();
    }

}
