/*
 * Holds one loadout's index and its object id strings, copied entry by entry from a Loadout. The
 * ids property parses those strings to integers once and caches the result.
 */
using System;
using System.Linq;
using Daldatec;

[Serializable]
public class InventoryLoadoutRecord
{
	public int loadout = -1;
	
	public string[] objects;

	private int[] parsedIds = null;

	public int[] ids => ParseIdsFromObjects();
	
	public InventoryLoadoutRecord(){}
	
	public InventoryLoadoutRecord(Loadout v)
	{
		loadout = v.Index;
		objects = new string[v.ObjectsLength];
		for (int i = 0; i < objects.Length; i++)
		{
			objects[i] = v.Objects(i);
		}
	}

	/// <summary>
	/// Drops entries that fail to parse or are negative, so ["12","x","-3","7"] gives [12, 7];
	/// later changes to objects don't reach the cached array.
	/// </summary>
	private int[] ParseIdsFromObjects()
	{
		if (parsedIds == null)
		{
			parsedIds = objects
				.Select(item =>
				{
					var itemId = -1;
					if (!int.TryParse(item, out itemId))
					{
						return -1;
					}
					return itemId;
				})
				.Where(item => item >= 0)
				.ToArray();
		}
		return parsedIds;
	}
}
