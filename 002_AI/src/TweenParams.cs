/*
 * Serializable description of one tween: duration and delay in seconds, an easing mode with either
 * a named curve or a custom AnimationCurve, and a from/to pair whose type argumentType picks. The
 * Odin ShowIf strings name the Is* properties, so the inspector shows only the curve field and
 * value pair that the current easing and argument type use; renaming one of those properties means
 * renaming its string too. TweenUtils.setEase reads easing, curve and customCurve.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;

[Serializable]
public struct TweenParams
{
	/// <summary>
	/// Stored inverted so that a default struct, where every bool is false, counts as enabled.
	/// </summary>
	[SerializeField] bool disable;

	/// <summary>
	/// None leaves the tween's easing untouched, Custom uses customCurve, and In, Out and InOut
	/// combine with curve.
	/// </summary>
	public enum Easing
	{ None, In, Out, InOut, Custom }

	public enum Curve
	{
		Sine, Quad, Cubic, Quart, Quint, Expo, Circ, Back, Elastic, Bounce
	}

	public enum ArgumentType
	{
		None,
		Color,
		Vec2, Vec3,
		Number
	}

	public enum TweenType
	{ Alpha, AlphaCanvas, AlphaText, AlphaVertex, Color, ColorText, Move, MoveLocal, MoveSpline, MoveSplineLocal, MoveX, MoveY, MoveZ, Rotate, RotateAround, RotateLocal, RotateX, RotateY, RotateZ, Scale, ScaleX, ScaleY, ScaleZ, Size, Value }

	public bool isEnabled => !disable;

	[HorizontalGroup("Timing"), LabelWidth(80), SuffixLabel("s", Overlay = true)]
	public float duration;

	[HorizontalGroup("Timing"), Indent(1), LabelWidth(80), SuffixLabel("s", Overlay = true)]
	public float delay;

	[HorizontalGroup("Easing"), LabelWidth(75)]
	public Easing easing;

	[HorizontalGroup("Easing"), ShowIf("IsStandardEasing"), HideLabel, LabelWidth(130)]
	public Curve curve;

	[ShowIf("IsCustomEasing"), HorizontalGroup("Easing"), HideLabel, LabelWidth(130)]
	public AnimationCurve customCurve;

	public bool IsNoEasing => easing == Easing.None;
	public bool IsCustomEasing => easing == Easing.Custom;
	public bool IsStandardEasing => !IsNoEasing && !IsCustomEasing;

	/// <summary>
	/// None shows no value pair; every other value shows only its matching from/to fields.
	/// </summary>
	[BoxGroup("Values"), HorizontalGroup("Values/Arguments"), HideLabel, LabelWidth(100)]
	public ArgumentType argumentType;

	[BoxGroup("Values"), ShowIf("IsColor"), HorizontalGroup("Values/Arguments"), LabelText("From"), LabelWidth(40)]
	public Color fromColor;

	[BoxGroup("Values"), ShowIf("IsColor"), HorizontalGroup("Values/Arguments"), LabelText("To"), LabelWidth(30)]
	public Color toColor;

	[BoxGroup("Values"), ShowIf("IsNumber"), HorizontalGroup("Values/Arguments"), LabelText("From"), LabelWidth(40)]
	public float fromNumber;

	[BoxGroup("Values"), ShowIf("IsNumber"), HorizontalGroup("Values/Arguments"), LabelText("To"), LabelWidth(30)]
	public float toNumber;

	[BoxGroup("Values"), ShowIf("IsVec2"), LabelText("From"), LabelWidth(40)]
	public Vector2 fromVec2;
	public bool IsColor => argumentType == ArgumentType.Color;
	public bool IsNumber => argumentType == ArgumentType.Number;

	[BoxGroup("Values"), ShowIf("IsVec2"), LabelText("To"), LabelWidth(40)]
	public Vector2 toVec2;
	public bool IsVec2 => argumentType == ArgumentType.Vec2;

	[BoxGroup("Values"), ShowIf("IsVec3"), LabelText("From"), LabelWidth(40)]
	public Vector3 fromVec3;
	public bool IsVec3 => argumentType == ArgumentType.Vec3;

	[BoxGroup("Values"), ShowIf("IsVec3"), LabelText("To"), LabelWidth(40)]
	public Vector3 toVec3;
}
