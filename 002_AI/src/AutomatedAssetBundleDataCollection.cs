/*
 * A ScriptableObject asset that can be made from the editor's Create menu. It holds an
 * inspector-edited array of AssetBundleData and hands that array out through GetCollection.
 */
using Sirenix.OdinInspector;
using UnityEngine;

[CreateAssetMenu(fileName = "AutomatedAssetBundleDataCollection", menuName = "BellaRenData" + "/Collections/" + "AutomatedAssetBundleDataCollection", order = -10)]
public class AutomatedAssetBundleDataCollection : SerializedScriptableObject
{
    [SerializeField]
    [ListDrawerSettings(HideAddButton = false, DraggableItems = false, NumberOfItemsPerPage = 8, HideRemoveButton = true), PropertyOrder(15), TabGroup("Asset Bundle Collection", false, 10)]
    protected AssetBundleData[] collection;
    
    public AssetBundleData[] GetCollection()
    {
        // Returns the stored array itself, so changes to its elements change the asset's data.
        return collection;
    }
}
