/*
 * Draws an inventory slot's background and border from sprite arrays indexed by the slot shape
 * data's Id, then tints both images from the colour data. A mirrored secondary border can copy the
 * main border sprite.
 */
using Shapes2D;
using Sirenix.OdinInspector;
using EvviNex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InventorySlotBackgroundElement : UIBehaviour
{
	[SerializeField]
	[AssetsOnly]
	private InventorySlotData defaultSlotData;
	
	[SerializeField]
	[AssetsOnly]
	private Sprite[] backgroundSprites;
	
	[SerializeField]
	[AssetsOnly]
	private Sprite[] borderSprites;

	[SerializeField]
	private float borderThickness = 12f;
	
	[SerializeField]
	private Image backgroundImage;
	
	[SerializeField]
	private Image borderImage;
	
	[SerializeField]
	private Image secondaryBackgroundImage;
	
	[SerializeField]
	private Image secondaryBorderImage;
	
	[SerializeField]
	[ReadOnly]
	private Shape[] shapeElements;
	private Shape currentShapeElement;

	public Sprite BorderSprite => borderImage?.sprite;
	
	protected Shape[] ShapeElements => this.GetComponentsInChildrenIfNull(ref shapeElements);
	
	public void UpdateAllSlotData(InventorySlotData slotData, InventorySlotColorData slotColorData, 
		float newBorderThickness = -1f)
	{
		UpdateSlotData(slotData, newBorderThickness);
		UpdateColorSlotData(slotColorData, newBorderThickness);
	}
	
	public void UpdateSlotData(InventorySlotData slotData, float newBorderThickness = -1f)
	{
		var id = slotData.Id;
		// The wrapped index is also used for borderSprites, so that array needs at least as many
		// entries as backgroundSprites.
		id = id.WrapIndex(backgroundSprites);
		backgroundImage.sprite = backgroundSprites[id];
		borderImage.sprite = borderSprites[id];

		if (secondaryBackgroundImage != null)
		{
			// The secondary background is cleared, while the secondary border below mirrors the
			// main border sprite.
			secondaryBackgroundImage.sprite = null;
		}
		
		if (secondaryBorderImage != null)
		{
			secondaryBorderImage.sprite = borderSprites[id];
		}
	}
	

	public void UpdateColorSlotData(InventorySlotColorData slotColorData, float newBorderThickness = -1f)
	{
		// Null colour data leaves both images with their current colours.
		if (slotColorData != null)
		{
			backgroundImage.color = slotColorData.InnerGradientDarkColor;
			borderImage.color = slotColorData.BorderColor;
		}
	}

	
}
