/*
 * Helpers that assign a new value through a ref and return whether it differed, so callers can
 * skip work when nothing changed.
 */
using System;
using UnityEngine;

namespace UnityEngine.UI
{
    internal static class SetPropertyUtility
    {
        // Methods
        public static bool SetColor(ref Color currentValue, Color newValue)
        {
            // Channels are compared exactly, so any float difference counts as a change.
            if ((((currentValue.r == newValue.r) && (currentValue.g == newValue.g)) && (currentValue.b == newValue.b)) && (currentValue.a == newValue.a))
            {
                return false;
            }
            currentValue = newValue;
            return true;
        }

        public static bool SetStruct<T>(ref T currentValue, T newValue) where T: struct
        {
            if (currentValue.Equals(newValue))
            {
                return false;
            }
            currentValue = newValue;
            return true;
        }

        public static bool SetClass<T>(ref T currentValue, T newValue) where T: class
        {
            // Two nulls count as equal. A non-null current value decides equality through its own
            // Equals, and a null current value with a non-null new value counts as a change.
            if ((currentValue == null && newValue == null) || (currentValue != null && currentValue.Equals(newValue)))
            {
                return false;
            }
            currentValue = newValue;
            return true;
        }
    }
}
