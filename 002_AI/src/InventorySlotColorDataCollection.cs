/*
 * Asset collection of InventorySlotColorData entries keyed by InventorySlotColorType, behaviour
 * inherited entirely.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "InventorySlotColorDataCollection", menuName = "UGenData/Collections/InventorySlotColorDataCollection", order = 6)]
public class InventorySlotColorDataCollection : UGenBaseDataCollectionObject<InventorySlotColorData, InventorySlotColorType>
{

}
