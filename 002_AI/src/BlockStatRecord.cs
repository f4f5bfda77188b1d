/*
 * Names a block stat and gives its base and maximum values.
 */
using System;

[Serializable]
public struct BlockStatRecord
{
	public string Stat;

	public float MaxStatValue;

	public float BaseStatValue;
}
