/*
 * Slot shape asset with a border thickness from 0 to 100 and four skew angles from -360 to 360.
 * The angles are exposed together as SkewValues in the order x-left, x-right, y-top, y-bottom. The
 * constructor blanks the asset name.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "InventorySlotData", menuName = "UGenData/Objects/InventorySlotData", order = 5)]
public class InventorySlotData : UGenBaseScriptableObject<InventorySlotShapeType>
{
	[SerializeField, Range(0f,100f)]
	public float BorderThickness;
	
	[SerializeField, Range(-360f, 360f)]
	private float skewXLeft;
	
	[SerializeField, Range(-360f, 360f)]
	private float skewXRight;
	
	[SerializeField, Range(-360f, 360f)]
	private float skewYTop;
	
	[SerializeField, Range(-360f, 360f)]
	private float skewYBottom;
	
	public Vector4 SkewValues => new Vector4(skewXLeft, skewXRight, skewYTop, skewYBottom);

	public InventorySlotData(string debug, InventorySlotShapeType defaultType) : base(debug, defaultType)
	{
		name = "";
	}
}
