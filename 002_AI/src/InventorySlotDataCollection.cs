/*
 * Asset collection of InventorySlotData entries keyed by InventorySlotShapeType, behaviour
 * inherited entirely.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "InventorySlotDataCollection", menuName = "UGenData/Collections/InventorySlotDataCollection", order = 5)]
public class InventorySlotDataCollection : UGenBaseDataCollectionObject<InventorySlotData, InventorySlotShapeType>
{
	
}
