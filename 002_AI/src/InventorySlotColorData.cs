/*
 * Asset holding one slot tier's colours. Its pip count equals its Id, and UpdateGradient rebuilds
 * InnerGradient from the light and dark colours. The constructor starts every colour as fully
 * transparent black and clears the asset name.
 */
using Sirenix.OdinInspector;
using UnityEngine;

[CreateAssetMenu(fileName = "InventorySlotColorData", menuName = "UGenData/Objects/InventorySlotColorData", order = 6)]
public class InventorySlotColorData : UGenBaseScriptableObject<InventorySlotColorType>
{
	public int PipCount => Id;
	
	public Gradient InnerGradient;
	public Color InnerGradientDarkColor;
	public Color InnerGradientLightColor;
	public Color BorderColor;
	public Color BodyTextColor;

	public InventorySlotColorData(string debug, InventorySlotColorType defaultType) : base(debug, defaultType)
	{
		name = "";

		var color = Color.black;
		color.a = 0f;
		InnerGradientDarkColor = color;
		InnerGradientLightColor = color;
		BorderColor= color;
	}


	[Button("Update Gradient")]
	public void UpdateGradient()
	{
		var colorPair = new GradientColorAlphaKeysPair(new Color[] { InnerGradientLightColor, InnerGradientDarkColor });
		colorPair.SetGradient(ref InnerGradient);
	}
}
