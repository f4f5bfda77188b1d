/*
 * Extension that compares a value against each listed value with EqualityComparer<T>.Default and
 * stops at the first match.
 */
using System.Collections.Generic;

namespace EvviNex
{
    public static partial class MathEx
    {
        /// <summary>True if value equals any of otherValues (default equality).</summary>
        public static bool IsEqualToOneOfThese<T>(this T value, params T[] otherValues)
        {
            // Passing null for the array gives false instead of throwing.
            if (otherValues == null)
                return false;
            var comparer = EqualityComparer<T>.Default;
            foreach (var other in otherValues)
                if (comparer.Equals(value, other))
                    return true;
            return false;
        }
    }
}
