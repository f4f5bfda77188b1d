/*
 * Owned wearables: dye ids, and variant ids stored as strings, with variant lookups by int or
 * string.
 */
using System;
using UnityEngine;

[Serializable]
public class WearablesRecord
{
    public int[] dyes;
    public string[] variants;

    public bool ContainsVariant(int id)
    {
        // A null or empty variants array returns false before UGen.Contains runs; the int id is
        // compared as its decimal string, e.g. 12 as "12".
        if (variants == null || variants.Length == 0) return false;

        return UGen.Contains(variants, id.ToString());
    }

    public bool ContainsVariant(string id)
    {
        if (variants == null || variants.Length == 0) return false;

        return UGen.Contains(variants, id);
    }
}
