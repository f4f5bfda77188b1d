/*
 * Pairs a weapon family with the gadget stat types listed for it.
 */
using UnityEngine;

[System.Serializable]
public class GadgetCategoryData
{
    public WeaponFamily GadgetCategoryType = WeaponFamily.none;
    public GadgetStatType[] Stats;
}
