/*
 * Gadget list tagged for GET and inventory, with rarity and tier tables.
 */
using System;

[Serializable]
[ResponseGET]
[ResponseInventory]
[ResponseFastParse]
public class GadgetsResponse
{
    public GadgetRecord[] gadgets;
    public GadgetLevelData[] rarities;
    public GadgetLevelData[] tiers;
}
