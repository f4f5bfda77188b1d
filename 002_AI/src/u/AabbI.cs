/*
 * Integer axis-aligned box with inclusive Min and Max corners. Include and Expand grow it in
 * place, while Contains and Overlaps compare inclusively on every axis. Empty starts inverted, so
 * the first Include sets both corners to what was included.
 */
using System.Runtime.CompilerServices;
using Unity.Mathematics;
using static Unity.Mathematics.math;

namespace u
{
public struct AabbI
{
    public int3 Min, Max;
    
    public int3 Size => Max - Min;

    public int3 Center => (Max + Min) / 2;

    /// <summary>
    /// Min above Max makes IsValid false, and min/max against it yield the other operand, so
    /// Union(Empty, b) returns b.
    /// </summary>
    public static readonly AabbI Empty = new AabbI{Min = int.MaxValue, Max = int.MinValue};

    public bool IsValid => all(Min <= Max);
    
    public AabbI(int3s c) => Min = Max = (int3)c;

    public AabbI(int3 c) => Min = Max = c;

    public float SurfaceArea
    {
        get
        {
            var h = Max - Min;
            // The dot with h.yzx sums the three face products: a size of (2,3,4) gives 6+12+8,
            // doubled to 52.
            return 2 * dot(h, h.yzx);
        }
    }

    /// <summary>
    /// a is a copy of the caller's struct, so neither argument changes.
    /// </summary>
    public static AabbI Union(AabbI a, AabbI b)
    {
        a.Include(b);
        return a;
    }

    public void Include(int3 point)
    {
        Min = min(Min, point);
        Max = max(Max, point);
    }

    public void Include(int3s point)
    {
        Min = point.Min(Min);
        Max = point.Max(Max);
    }

    public void Include(AabbI aabb)
    {
        Min = min(Min, aabb.Min);
        Max = max(Max, aabb.Max);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Contains(int3 point)
    {
        return all(point >= Min & point <= Max);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Contains(AabbI aabb)
    {
        return all(Min <= aabb.Min & Max >= aabb.Max);
    }

    public void Expand(int distance)
    {
        Min -= distance;
        Max += distance;
    }

    public bool Overlaps(AabbI other)
    {
        return all(Max >= other.Min & Min <= other.Max);
    }
}
}
