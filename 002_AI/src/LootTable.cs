/*
 * Picks one prefab at random, in proportion to its weight.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

public class LootTable : SerializedMonoBehaviour
{
	[DictionaryDrawerSettings(KeyLabel = "Loot Item", ValueLabel = "Weight")]
	public Dictionary<GameObject, float> drops = new Dictionary<GameObject, float>();

	private float totalWeight;

	private void Awake()
	{
		totalWeight = 0f;
		if (drops.Count == 0)
		{
			return;
		}
		foreach (float value in drops.Values)
		{
			totalWeight += value;
		}
	}

	public GameObject Roll()
	{
		// Subtracts weights in order until the roll falls inside one. For example, weights 1 and 3
		// with a roll of 2.5 leave 1.5 and pick the second.
		float roll = Random.Range(0f, totalWeight);
		foreach (KeyValuePair<GameObject, float> drop in drops)
		{
			float value = drop.Value;
			if (roll >= value)
			{
				roll -= value;
				continue;
			}
			return drop.Key;
		}
		return null;
	}
}
