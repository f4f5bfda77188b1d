/*
 * Serializable inspector entry for one gadget feature, pairing its type with display text, icon,
 * color and the priority used to sort features.
 */
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using EvviNex;
using UnityEngine;

[System.Serializable]
public class GadgetFeatureData
{
	[PropertySpace(16)]
	public GadgetFeatureType FeatureType;
	public string FeatureText;
	public int OrderPriority;
	[PreviewField(Height = 64, Alignment = ObjectFieldAlignment.Right)]
	public Sprite FeatureIcon;
	public Color FeatureColor = ColorEx.HexToColor("FF8000FF");
}
