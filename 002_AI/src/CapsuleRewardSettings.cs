/*
 * One capsule reward: a gadget part or credits, with its amount, color, rarity and progress toward
 * the next part level.
 */
using System;
using UnityEngine;

[Serializable]
public struct CapsuleRewardSettings
{
	public GadgetType GadgetType;

	public bool IsCredits;

	public int RewardIndex;

	public string RewardPartName;

	public Color PrimaryColor;

	public int RewardAmount;

	public int RarityID;

	public float PercentageUntilNextPartLevel;
}
