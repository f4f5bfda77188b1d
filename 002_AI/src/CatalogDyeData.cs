/*
 * Holds one dye catalog entry parsed from a map of string field values, along with per-tag sort
 * weights. Create parses every field, including the comma-separated tags and sortOrder lists.
 * Update re-reads the same fields except sortOrder, which keeps its earlier values. The color
 * property ignores r, g, b and a and asks DyeItemManager for the item with this id.
 */
using Daldatec.Catalog;
using System;

using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using static System.Enum;

public struct CatalogDyeData : IEquatable<CatalogDyeData>
{
    public int id;
    public string label;
    public string description;
    public int r;
    public int g;
    public int b;
    public float a;
    public string[] tags;

    /// <summary>
    /// Indexed by the integer value of a DyeTag; see GetSortOrder.
    /// </summary>
    private float[] sortOrder { get; set; }
    public Color color { get { return Daldatec.Catalog.DyeItemManager.GetItem(id).color; } }

    public CatalogDyeData(int _id, string _label, string _description, int _r, int _g, int _b, float _a, string[] _tags, float[] _sortOrder)
    {
        id = _id;
        label = _label;
        description = _description;
        r = _r;
        g = _g;
        b = _b;
        a = _a;
        tags = _tags;
        sortOrder = _sortOrder;
    }

    /// <summary>
    /// A missing key throws KeyNotFoundException and a malformed number throws FormatException,
    /// with numbers parsed in the current culture. For example, sortOrder "1,0.5" becomes [1, 0.5].
    /// </summary>
    public static CatalogDyeData Create(Dictionary<string, string> dataMap)
    {
        return new CatalogDyeData(
            int.Parse(dataMap["id"]),
            dataMap["label"],
            dataMap["description"],
            int.Parse(dataMap["r"]),
            int.Parse(dataMap["g"]),
            int.Parse(dataMap["b"]),
            float.Parse(dataMap["a"]),
            dataMap["tags"].Split(','),
            dataMap["sortOrder"].Split(',').ToList().ConvertAll(s => float.Parse(s)).ToArray()
            );
    }

    public void Update(Dictionary<string, string> dataMap)
    {
        id = int.Parse(dataMap["id"]);
        label = dataMap["label"];
        description = dataMap["description"];
        r = int.Parse(dataMap["r"]);
        g = int.Parse(dataMap["g"]);
        b = int.Parse(dataMap["b"]);
        a = float.Parse(dataMap["a"]);
        tags = dataMap["tags"].Split(',');
    }

    /// <summary>
    /// Tags and sortOrder are not compared, so entries that differ only there count as equal.
    /// </summary>
    public bool Equals(CatalogDyeData data)
    {
        return id == data.id
            && label == data.label
            && description == data.description
            && r == data.r
            && g == data.g
            && b == data.b
            && a == data.a;
    }

    public override int GetHashCode()
    {
        // Hashing by id alone stays consistent with Equals, since equal entries share an id.
        return id;
    }

    /// <summary>
    /// The tag must be a DyeTag name with matching case, or Enum.Parse throws; its enum value is
    /// the index, so a tag with value 1 reads 0.5 from the array above.
    /// </summary>
    public float GetSortOrder(string tag) => sortOrder[(int)Parse(typeof(DyeTag), tag)];
}
