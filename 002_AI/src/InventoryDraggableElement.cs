/*
 * Draggable inventory piece. EnableDrag switches the child DragAndDropItem on or off and records
 * the result in IsDragAllowed.
 */
using EvviNex;
using UnityEngine;

using UnityEngine.EventSystems;
using UnityEngine.UI;
using Sirenix.OdinInspector;

public class InventoryDraggableElement : InventoryBaseElement
{
  [SerializeField] private GameObject           draggingGameObject;
  [SerializeField] private DragAndDropCell.CellType cellType = DragAndDropCell.CellType.PartSlot;
  [SerializeField] private bool                 unlimitedSource = true;
  [SerializeField] public  InventorySlotElement slotElementSource;
  [SerializeField] private Image                draggingImage;
  [SerializeField] private DragAndDropCell      cell;

  private bool isDragAllowed = false;
  public bool IsDragAllowed => isDragAllowed;

  public void EnableDrag(bool enabledDragging)
  {
    // The search includes inactive children.
    var dragAndDropItem = GetComponentInChildren<DragAndDropItem>(true);
    // Disabling destroys the cell component, so a later enable only re-enables the DragAndDropItem
    // and sets the flag.
    if (!enabledDragging && cell != null)
    {
      DestroyImmediate(cell);
    }
    if (dragAndDropItem != null) dragAndDropItem.enabled = enabledDragging;
    isDragAllowed = enabledDragging;
  }
}
