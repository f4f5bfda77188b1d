/*
 * Editor asset holding the ordered list of currency data entries, with dragging disabled in the
 * inspector. GetCollection returns the array field itself, and GetCurrencyData scans it for an
 * entry whose Type matches.
 */
using UnityEngine;
using EvviNex;
using System.Linq;
using Sirenix.OdinInspector;

[CreateAssetMenu(menuName = "BellaRenData/Collections/InventoryCurrencyDataCollection", fileName = "InventoryCurrencyDataCollection", order = 10)]
public class InventoryCurrencyDataCollection : SerializedScriptableObject
{
    [UnityEngine.SerializeField, ListDrawerSettings(NumberOfItemsPerPage = 3, DraggableItems = false), TabGroup("Inventory Currency Data Collection", order: 10), PropertyOrder(15)]
    protected InventoryCurrencyData[] collection;
    
    public InventoryCurrencyData[] GetCollection()
    {
        return collection;
    }

    public InventoryCurrencyData GetCurrencyData(InventoryCurrencyType type)
    {
        return collection.Where(d => d.Type == type).FirstElement();
    }
}
