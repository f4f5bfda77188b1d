/*
 * Inventory reply to a gadget post: gadget records plus rarity and tier id-title tables.
 */
using System;
using UnityEngine;

[Serializable]
[ResponseInventory]
[ResponseFastParse]
public class GadgetsInventoryPostResponse
{
    public GadgetRecord[] gadgets;
    public GadgetLevelData[] rarities;
    public GadgetLevelData[] tiers;

}
