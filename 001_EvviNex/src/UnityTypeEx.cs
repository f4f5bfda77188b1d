using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Extension methods on Unity and .NET types, in the global namespace so every script reaches them.
/// </summary>
public static class UnityTypeEx
{
    public static Vector2 xy(this Vector3 v) => new Vector2(v.x, v.y);
    public static Vector3 xxx(this float v) => new Vector3(v, v, v);

    public static float Squared(this float v) => v * v;
    public static int RoundToInt(this float v) => Mathf.RoundToInt(v);
    public static int FloorToInt(this float v) => Mathf.FloorToInt(v);
    public static int CeilToInt(this float v) => Mathf.CeilToInt(v);
    public static float Round(this float v) => Mathf.Round(v);

    /// <summary>Component-wise product.</summary>
    public static Vector3 Scaled(this Vector3 v, Vector3 scale) => Vector3.Scale(v, scale);
    /// <summary>Component-wise quotient; a zero divisor gives 0 on that axis.</summary>
    public static Vector3 DivideBy(this Vector3 v, Vector3 d) =>
        new Vector3(d.x != 0 ? v.x / d.x : 0f, d.y != 0 ? v.y / d.y : 0f, d.z != 0 ? v.z / d.z : 0f);
    public static bool IsZero(this Vector3 v) => v.sqrMagnitude == 0f;
    public static bool AlmostEquals(this Vector3 a, Vector3 b, float tolerance) => (a - b).sqrMagnitude <= tolerance * tolerance;

    /// <summary>The item nearest to position, or null when there is none.</summary>
    public static T SelectClosest<T>(this IEnumerable<T> items, Vector3 position) where T : Component
    {
        T best = null;
        float bestDistance = float.MaxValue;
        foreach (var item in items)
        {
            if (item == null)
                continue;
            float d = (item.transform.position - position).sqrMagnitude;
            if (d < bestDistance)
            {
                bestDistance = d;
                best = item;
            }
        }
        return best;
    }

    public static bool IsNotNullOrEmpty<T>(this IEnumerable<T> items) => items != null && items.GetEnumerator().MoveNext();

    /// <summary>The index wrapped into the array: past the end gives 0, below 0 gives the last.</summary>
    public static int WrapIndex<T>(this T[] array, int index) => EvviNex.CollectionEx.WrapIndex(index, array);

    public static T GetLast<T>(this IList<T> list) => list == null || list.Count == 0 ? default : list[list.Count - 1];

    /// <summary>Index of the very object (reference equality), or -1.</summary>
    public static int GetIndexOfObject<T>(this IList<T> list, T obj) where T : class
    {
        for (int i = 0; list != null && i < list.Count; i++)
            if (ReferenceEquals(list[i], obj))
                return i;
        return -1;
    }

    /// <summary>Adds one to the count kept for key (absent keys start at 0).</summary>
    public static void Increment<TKey>(this Dictionary<TKey, int> counts, TKey key)
    {
        counts.TryGetValue(key, out int count);
        counts[key] = count + 1;
    }

    public static bool BeginsWith(this string s, string prefix) => s != null && prefix != null && s.StartsWith(prefix, System.StringComparison.Ordinal);

    /// <summary>Searches the children level by level (this transform included) for the first named one.</summary>
    public static Transform FindBreadthFirst(this Transform root, string name)
    {
        var queue = new Queue<Transform>();
        queue.Enqueue(root);
        while (queue.Count > 0)
        {
            var t = queue.Dequeue();
            if (t.name == name)
                return t;
            foreach (Transform child in t)
                queue.Enqueue(child);
        }
        return null;
    }

    /// <summary>Draws the renderer with a see-through copy of its material; returns the original for UnsetTransparent.</summary>
    public static Material SetTransparent(this Renderer renderer, float alpha = 0.5f)
    {
        var original = renderer.sharedMaterial;
        var copy = new Material(original);
        var color = copy.color;
        color.a = alpha;
        copy.color = color;
        renderer.sharedMaterial = copy;
        return original;
    }

    public static void UnsetTransparent(this Renderer renderer, Material original) => renderer.sharedMaterial = original;

    /// <summary>Draws the renderer with two materials (e.g. its own and a damage overlay).</summary>
    public static void SetTwoMaterials(this Renderer renderer, Material first, Material second) => renderer.sharedMaterials = new[] { first, second };

    /// <summary>Undoes SetTwoMaterials: keeps only the first material.</summary>
    public static void RemoveMaterialsOtherThanFirst(this Renderer renderer)
    {
        var materials = renderer.sharedMaterials;
        if (materials.Length > 1)
            renderer.sharedMaterials = new[] { materials[0] };
    }

    /// <summary>Every material slot of the renderer gets material.</summary>
    public static void ReplaceMaterialsWith(this Renderer renderer, Material material)
    {
        var materials = new Material[Mathf.Max(1, renderer.sharedMaterials.Length)];
        for (int i = 0; i < materials.Length; i++)
            materials[i] = material;
        renderer.sharedMaterials = materials;
    }

    /// <summary>True if p lies inside (or on) the triangle given by the first three points.</summary>
    public static bool ContainsPoint(this List<Vector2> triangle, Vector2 p)
    {
        Vector2 a = triangle[0], b = triangle[1], c = triangle[2];
        float d1 = Cross(p, a, b), d2 = Cross(p, b, c), d3 = Cross(p, c, a);
        bool negative = d1 < 0 || d2 < 0 || d3 < 0, positive = d1 > 0 || d2 > 0 || d3 > 0;
        return !(negative && positive);
    }

    static float Cross(Vector2 p, Vector2 a, Vector2 b) => (p.x - b.x) * (a.y - b.y) - (a.x - b.x) * (p.y - b.y);

    public static Color ReplaceAlpha(this Color color, float alpha) => EvviNex.ColorEx.SetAlpha(color, alpha);

    /// <summary>A colour packed as 0xRRGGBBAA.</summary>
    public static Color HexToColor(this uint rgba) => new Color32((byte)(rgba >> 24), (byte)(rgba >> 16), (byte)(rgba >> 8), (byte)rgba);

    /// <summary>True if any of the bounds contains point.</summary>
    public static bool Contains(this Bounds[] bounds, Vector3 point)
    {
        foreach (var b in bounds)
            if (b.Contains(point))
                return true;
        return false;
    }

    public static Vector3 Inverse(this Vector3 v) => new Vector3(1f / v.x, 1f / v.y, 1f / v.z);

    public static int ToInt(this System.Enum value) => System.Convert.ToInt32(value);

    /// <summary>The first key, or default when empty.</summary>
    public static TKey AnyKey<TKey, TValue>(this Dictionary<TKey, TValue> dictionary)
    {
        foreach (var key in dictionary.Keys)
            return key;
        return default;
    }

    public static void SetColor(this UnityEngine.UI.Graphic graphic, Color color) => graphic.color = color;

    /// <summary>Colours every graphic and renderer material under the object.</summary>
    public static void SetColor(this GameObject go, Color color)
    {
        foreach (var graphic in go.GetComponentsInChildren<UnityEngine.UI.Graphic>())
            graphic.color = color;
        foreach (var renderer in go.GetComponentsInChildren<Renderer>())
            renderer.material.color = color;
    }

    public static void SetFontMaterial(this TMPro.TextMeshProUGUI text, Material material) => text.fontSharedMaterial = material;

    public static void SetChildrenActive(this Transform transform, bool active)
    {
        foreach (Transform child in transform)
            child.gameObject.SetActive(active);
    }

    public static Vector3 Cross(this Vector3 a, Vector3 b) => Vector3.Cross(a, b);

    /// <summary>Rotated counter-clockwise by degrees.</summary>
    public static Vector2 Rotate(this Vector2 v, float degrees)
    {
        float r = degrees * Mathf.Deg2Rad, c = Mathf.Cos(r), s = Mathf.Sin(r);
        return new Vector2(v.x * c - v.y * s, v.x * s + v.y * c);
    }
}
