/*
 * Marketplace gadget reply with the same gadgets, rarities and tiers shape.
 */
using System;

[Serializable]
[ResponseFastParse]
[ResponseMarketplace]
public class GadgetsPostResponse
{
    public GadgetRecord[] gadgets;
    public GadgetLevelData[] rarities;
    public GadgetLevelData[] tiers;
}
