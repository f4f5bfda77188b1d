/*
 * Rarity entry that pairs a name and RarityID with its display color.
 */
using System;
using UnityEngine;

[Serializable]
public struct CapsuleRewardRaritySettings
{
	public string RarityName;

	public int RarityID;

	public Color RarityColor;
}
