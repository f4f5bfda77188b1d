/*
 * Declares a UIBehaviour subclass with no fields or methods of its own.
 */
using UnityEngine.EventSystems;

public class InventorySlotTypeElement : UIBehaviour
{
	
}
