/*
 * Provides numeric helpers: rounding to decimal places, division that replaces a zero or near-zero
 * divisor with 1, linear remapping between ranges, normalizing to 0..1, clamping, divisibility
 * tests, approximate comparisons of floats and vectors, and speed conversions. The float and
 * double SafeDivide overloads decide "near zero" through RoughlyEqual with the threshold
 * constants, and the byte overload goes through the int one.
 */
using System.Linq;
using UnityEngine;
using System;

namespace EvviNex
{
    public static partial class MathEx
    {
        /// <summary>
        /// Default tolerance for SafeDivide: a divisor whose absolute value is below 0.00001 is
        /// treated as zero.
        /// </summary>
        const float floatNearZeroDefaultThreshold = 0.00001f;
        const double doubletNearZeroDefaultThreshold = 0.00001;

        /// <summary>
        /// These are declared as long so that Trillion (10^12) fits, since an int tops out near 2.1
        /// billion.
        /// </summary>
        public const long Ten = 10;
        public const long Hundred = 100;
        public const long Thousand = 1000;
        public const long TenThousand = 10000;
        public const long Million = 1000000;
        public const long Billion = 1000000000;
        public const long Trillion = 1000000000000;


        /// <summary>
        /// Scales by 10^decimalPlaces, rounds, and scales back; for example, 3.14159 with 2 gives
        /// 314.159, then 314, then 3.14. Mathf.Round sends halves to the even neighbour, so 0.125
        /// with 2 gives 0.12. A negative count rounds to tens: 1234 with -1 gives 1230.
        /// </summary>
        public static float RoundFloat(this float roundFloat, int decimalPlaces)
        {
            float power = Mathf.Pow(10, decimalPlaces);
            return Mathf.Round(roundFloat * power) / power;
        }

        /// <summary>
        /// A zero divisor is replaced by 1, so 7 / 0 returns 7 instead of throwing. Integer
        /// division truncates toward zero, so -7 / 2 gives -3.
        /// </summary>
        public static int SafeDivide(int dividendTop, int divisorBottom)
        {
            divisorBottom = (divisorBottom == 0 ? 1 : divisorBottom);
            return dividendTop / divisorBottom;
        }

        public static float SafeDivide(float dividendTop, float divisorBottom, float threshold = floatNearZeroDefaultThreshold)
        {
            // Divisors inside the threshold also become 1, so 5 / 0.000001 returns 5, while 5 /
            // 0.0001 divides normally to 50000.
            divisorBottom = (RoughlyEqual(divisorBottom, 0, threshold) ? 1 : divisorBottom);
            return dividendTop / divisorBottom;
        }

        public static double SafeDivide(double dividendTop, double divisorBottom, double threshold = doubletNearZeroDefaultThreshold)
        {
            divisorBottom = (RoughlyEqual(divisorBottom, 0, threshold) ? 1 : divisorBottom);
            return dividendTop / divisorBottom;
        }

        public static long SafeDivide(long dividendTop, long divisorBottom)
        {
            divisorBottom = (divisorBottom == 0 ? 1 : divisorBottom);
            return dividendTop / divisorBottom;
        }

        public static byte SafeDivide(byte dividendTop, byte divisorBottom)
        {
            // Both operands are widened to int and the quotient is converted back; the quotient of
            // two bytes, or a dividend divided by 1, always stays within 0..255.
            return Convert.ToByte(SafeDivide((int)dividendTop, (int)divisorBottom));
        }

        /// <summary>
        /// Random.Range with int arguments excludes its maximum, so the index runs from 0 to
        /// Length-1. An empty array makes Range return 0, and indexing that element throws
        /// IndexOutOfRangeException. Any element type works.
        /// </summary>
        public static T GetRandomNumberInSet<T>(this T[] numbers)
        {
            return numbers[UnityEngine.Random.Range(0, numbers.Length)];
        }

        /// <summary>
        /// scale is the new span over the old span; for example, mapping 0..10 onto 0..100 gives a
        /// scale of 10, so 5 maps to 50. Values outside the original range extrapolate rather than
        /// clamp, and the int cast truncates toward zero. Equal original bounds make scale infinite
        /// or NaN.
        /// </summary>
        public static int ConvertRange( int originalStart, int originalEnd, int newStart, int newEnd, int value)
        {
            double scale = (double)(newEnd - newStart) / (originalEnd - originalStart);
            return (int)(newStart + ((value - originalStart) * scale));
        }

        public static long ConvertRange(long originalStart, long originalEnd, long newStart, long newEnd, long value)
        {
            double scale = (double)(newEnd - newStart) / (originalEnd - originalStart);
            return (long)(newStart + ((value - originalStart) * scale));
        }

        public static float ConvertRange(float originalStart, float originalEnd, float newStart, float newEnd, float value)
        {
            double scale = (double)(newEnd - newStart) / (originalEnd - originalStart);
            return (float)(newStart + ((value - originalStart) * scale));
        }
        /// <summary>
        /// Same mapping with no final cast, so 2.5 in 0..10 onto 0..1 gives 0.25.
        /// </summary>
        public static double ConvertRange(double originalStart, double originalEnd, double newStart, double newEnd, double value)
        {
            double scale = (newEnd - newStart) / (originalEnd - originalStart);
            return newStart + ((value - originalStart) * scale);
        }

        /// <summary>
        /// Mathf.InverseLerp clamps its result to 0..1, so 15 in 10..20 gives 0.5 and 25 gives 1.
        /// Equal bounds return 0.
        /// </summary>
        public static float Normalize(this float value, float rangeMin, float rangeMax)
        {
            return Mathf.InverseLerp(rangeMin, rangeMax, value);
        }
        public static float Normalize(this int value, float rangeMin, float rangeMax)
        {
            return Normalize((float)value, rangeMin, rangeMax);
        }
        public static float Normalize(this byte value, float rangeMin, float rangeMax)
        {
            return Normalize((float)value, rangeMin, rangeMax);
        }

        /// <summary>
        /// Each axis is clamped on its own, so the result lies inside the axis-aligned box from min
        /// to max.
        /// </summary>
        public static Vector3 Clamp(this Vector3 value, Vector3 min, Vector3 max)
        {
            float x = Mathf.Clamp(value.x, min.x, max.x);
            float y = Mathf.Clamp(value.y, min.y, max.y);
            float z = Mathf.Clamp(value.z, min.z, max.z);
            return new Vector3(x, y, z);
        }

        /// <summary>
        /// If min is greater than max, a value below min returns min even though min is above max.
        /// </summary>
        public static T Clamp<T>(this T val, T min, T max) where T : IComparable<T>
        {
            if (val.CompareTo(min) < 0)
                return min;
            if (val.CompareTo(max) > 0)
                return max;
            return val;
        }

        public static bool IsNotEqualToOneOfThese<T>(this T value, params T[] otherValues)
        {
            return !value.IsEqualToOneOfThese<T>(otherValues);
        }

        /// <summary>
        /// Returns true as soon as any one divisor divides value evenly; for example, 9 with (2, 3)
        /// is true because 9 % 3 is 0. A divisor of 0 throws DivideByZeroException.
        /// </summary>
        public static bool HasNoRemainder(this int value, params int[] divisor)
        {
            if (divisor.IsGreaterThanZero())
            {
                int divisorLength = divisor.Length;
                for (int i = 0; i < divisorLength; i++)
                {
                    if (value % divisor[i] == 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public static bool HasNoRemainder(this int value, int divisorMin, int divisorMax)
        {
            // Builds the inclusive list divisorMin..divisorMax; Math.Max keeps the count at 0 when
            // max is below min, so the method then returns false. For example, 10 with 3..5 checks
            // 10 % 3 = 1 and 10 % 4 = 2, then finds 10 % 5 = 0 and returns true.
            int[] divisors = Enumerable.Range(divisorMin, Math.Max(0, divisorMax - divisorMin + 1)).ToArray();
            if (divisors.IsGreaterThanZero())
            {
                int divisorLength = divisors.Length;
                for (int i = 0; i < divisorLength; i++)
                {
                    if (value % divisors[i] == 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Compares the squared distance with comparisonOffset, which avoids a square root; the
        /// default of 0.1 therefore accepts vectors up to about 0.316 apart.
        /// </summary>
        public static bool IsVector2Equal(this Vector2 vectorA, Vector2 vectorB, float comparisonOffset = 0.1f)
        {
            return (UnityEngine.Vector2.SqrMagnitude(vectorA - vectorB) < comparisonOffset);
        }

        public static bool IsVector3Equal(this Vector3 vectorA, Vector3 vectorB, float comparisonOffset = 0.1f)
        {
            return (UnityEngine.Vector3.SqrMagnitude(vectorA - vectorB) < comparisonOffset);
        }

        /// <summary>
        /// The comparison is strict less-than, so a difference exactly equal to threshold counts as
        /// not equal.
        /// </summary>
        public static bool RoughlyEqual(float a, float b, float threshold)
        {
            return Math.Abs(a - b) < threshold;
        }

        public static bool RoughlyEqual(double a, double b, double threshold)
        {
            return Math.Abs(a - b) < threshold;
        }

        public static Vector2 Vector2(float xyValue)
        {
            return new Vector2(xyValue, xyValue);
        }

        public static Vector3 Vector3(float xyzValue)
        {
            return new Vector3(xyzValue, xyzValue, xyzValue);
        }
        /// <summary>
        /// Multiplies the speed by a fixed factor; for example, a speed of 10 gives about 22.37.
        /// </summary>
        public static float ConvertVelocityToMPH(Vector3 velocity)
        {
            return velocity.magnitude * 2.2369363f;
        }

        public static float ConvertMagnitudeToMPH(float magnitude)
        {
            return magnitude * 2.2369363f;
        }

        /// <summary>
        /// For example, 60 gives about 96.56.
        /// </summary>
        public static float ConvertMPHToKPH(float value)
        {
            return value * 1.60934f;
        }
    }
}
