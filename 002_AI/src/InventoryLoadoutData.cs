/*
 * Serializable loadout data holding an id and a list of item ids. Static converters turn a loadout
 * record's string object ids into gadget or gizmo records, dropping unmatched ids and capping the
 * result at InventoryManager.DefaultLoadoutSize.
 */
using System.Collections.Generic;
using System.Linq;
using EvviNex;

[System.Serializable]
public class InventoryLoadoutData<T>
{
    public int loadoutId;
    public List<T> loadoutItemIds = new List<T>();
}

[System.Serializable]
public class InventoryGadgetLoadoutData : InventoryLoadoutData<string>
{
    public static GadgetRecord[] ConvertToGadgetRecords(InventoryLoadoutRecord record)
    {
        var convertedRecords = new GadgetRecord[InventoryManager.DefaultLoadoutSize];

        // Friendly ids that match no gadget are dropped; a null objects list leaves null, and the
        // fallback below turns that into an empty array.
        convertedRecords = record.objects?.Select(item =>
        {
            return InventoryManager.GetGadgetRecordByFriendlyId(item);
        }).WhereNotNull().ToArray();

        return (convertedRecords ?? new GadgetRecord[0]).Take(InventoryManager.DefaultLoadoutSize).ToArray();
    }
}

[System.Serializable]
public class InventoryGizmoLoadoutData : InventoryLoadoutData<int>
{
    public static GizmoRecord[] ConvertToGizmoRecords(InventoryLoadoutRecord record)
    {
        var convertedRecords = new GizmoRecord[InventoryManager.DefaultLoadoutSize];

        // Each string is parsed as an int; non-numeric or negative entries are dropped, so ["3",
        // "x", "-1"] looks up only id 3.
        convertedRecords = (record.objects ?? Enumerable.Empty<string>())
            .Select(item => 
            {
                var convertedInt = -1;
                if(!int.TryParse(item, out convertedInt))
                {
                    return -1;
                }

                return convertedInt;
            }).Where(item => item >= 0)
            .Select(item =>
            {
                return InventoryManager.GetGizmoRecordById(item);
            }).WhereNotNull().ToArray();

        return convertedRecords.Take(InventoryManager.DefaultLoadoutSize).ToArray();
    }
}
