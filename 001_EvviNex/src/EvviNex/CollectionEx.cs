using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace EvviNex
{
    public static class CollectionEx
    {
        /// <summary>
        /// Attempts to create a dictionary using an enum as a source. This will error
        /// out if the specified type is not an enum. you can only create a dictionary
        /// of enum using this method.
        /// </summary>
        public static Dictionary<TEnum, TObject> CreateEnumDictionary<TEnum, TObject>() where TEnum : struct, IConvertible
        {
            // The constraint allows any IConvertible struct, such as int. This runtime check is
            // what restricts TEnum to enums.
            if (!typeof(TEnum).IsEnum)
            {
                throw new ArgumentException("T must be an enumerated type");
            }

            var dict = new Dictionary<TEnum, TObject>();

            var enumToList = System.Enum.GetValues(typeof(TEnum)).Cast<TEnum>().ToList();

            TObject defaultValue = default;

            // Enum.GetValues can return the same value more than once when enum members share an
            // underlying value. The ContainsKey check keeps Add from throwing on such duplicates.
            enumToList.ForEach(i =>
            {
                if (!dict.ContainsKey(i))
                {
                    dict.Add(i, defaultValue);
                }
            });

            return dict;
        }

        /// <summary>
        /// Used for arrays. Will return the enum array values.
        /// </summary>
        public static TEnum[] GetEnumValues<TEnum>() where TEnum : struct, IConvertible
        {
            // The cast holds because Enum.GetValues returns an array of the enum's own type.
            return (TEnum[])System.Enum.GetValues(typeof(TEnum));
        }

        /// <summary>
        /// Used for arrays. Will return the enum array names.
        /// </summary>
        public static string[] GetEnumNames<TEnum>() where TEnum : struct, IConvertible
        {
            return System.Enum.GetNames(typeof(TEnum)).ToArray();
        }

        public static bool IsNullOrEmpty(this string s) => String.IsNullOrEmpty(s);

        /// <summary>
        /// Returns a list with a specific value and specific amount of list size. This differs from
        /// Enumerable.Repeat as it returns a list of the preferred size as opposed to an Enumerable.
        /// </summary>
        public static List<T> DefaultList<T>(this T defaultValue, int listCount) =>
            Enumerable.Repeat(defaultValue, listCount).ToList();

        /// <summary>
        /// Returns a list with a specific value and specific amount of list size. This differs from
        /// List.DefaultList as it returns an enumerable as opposed to a list.
        /// </summary>
        public static IEnumerable<T> DefaultCollection<T>(this T defaultValue, int collectionCount) =>
            Enumerable.Repeat(defaultValue, collectionCount);

        /// <summary>
        /// Returns an array with a specific value and specific amount of list size. This differs from
        /// List.DefaultList as it returns an array as opposed to a list.
        /// </summary>
        public static T[] DefaultArray<T>(this T defaultValue, int arrayCount) =>
            Enumerable.Repeat(defaultValue, arrayCount).ToArray();

        /// <summary>
        /// Returns the value at index 0.
        /// </summary>
        public static T First<T>(this T[] array) => array[0];

        /// <summary>
        /// Returns the count or 0 if the source list is null.
        /// </summary>
        public static int CountIfNotNull<T>(this IEnumerable<T> list) =>
            list is null ? 0 : list.Count();

        /// <summary>
        /// Returns true if the count of the list is greater than Zero.
        /// </summary>
        public static bool IsGreaterThanZero<T>(this IEnumerable<T> list) =>
            IsGreaterThan(list, 0);

        /// <summary>
        /// Returns true if the count of the list is greater than Zero.
        /// </summary>
        public static bool IsGreaterThanZero<T>(this IEnumerable<T> list, out int count) =>
            IsGreaterThanValue(list, 0, out count);

        /// <summary>
        /// Returns true if the count of the list is greater than [value].
        /// </summary>
        public static bool IsGreaterThan<T>(this IEnumerable<T> list, int value) =>
            list is not null && list.Count() > value ? true : false;

        /// <summary>
        /// Returns true if the count of the list is greater than [value].
        /// </summary>
        public static bool IsGreaterThanValue<T>(this IEnumerable<T> list, int value, out int count)
        {
            var isGreater = IsGreaterThan(list, value);

            if (isGreater)
            {
                count = list.Count();

                return isGreater;
            }

            count = value;

            return isGreater;
        }

        /// <summary>
        /// Returns true if the count of the list is greater than or equal to [value].
        /// </summary>
        public static bool IsGreaterThanOrEqualValue<T>(this IEnumerable<T> list, int value) =>
            list is not null && list.Count() >= value ? true : false;

        /// <summary>
        /// Returns true if the count of the list is greater than or equal to [value].
        /// </summary>
        public static bool IsGreaterThanOrEqualValue<T>(this IEnumerable<T> list, int value, out int count)
        {
            var isGreaterOrEqual = IsGreaterThanOrEqualValue(list, value);

            if (isGreaterOrEqual)
            {
                count = list.Count();

                return isGreaterOrEqual;
            }

            count = value;

            return isGreaterOrEqual;
        }

        /// <summary>
        /// Returns true if the count of the dictionary is greater than Zero.
        /// </summary>
        public static bool IsGreaterThanZero<TKey, TValue>(this Dictionary<TKey, TValue> dictionary) =>
            IsGreaterThanValue(dictionary, 0);

        /// <summary>
        /// Returns true if the count of the dictionary is greater than Zero.
        /// </summary>
        public static bool IsGreaterThanZero<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, out int count) =>
            IsGreaterThanValue(dictionary, 0, out count);

        /// <summary>
        /// Returns true if the count of the dictionary is greater than [value].
        /// </summary>
        public static bool IsGreaterThanValue<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, int value) =>
            dictionary is not null && dictionary.Count > value;

        /// <summary>
        /// Returns true if the count of the dictionary is greater than [value].
        /// </summary>
        public static bool IsGreaterThanValue<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, int value,
            out int count)
        {
            var isGreater = IsGreaterThanValue(dictionary, value);

            if (isGreater)
            {
                count = dictionary.Count;

                return isGreater;
            }

            count = value;

            return isGreater;
        }

        /// <summary>
        /// Returns true if the count of the list is less than [value].
        /// </summary>
        public static bool IsLessThanValue<T>(this IEnumerable<T> list, int value) =>
            list is not null && list.Count() < value;

        /// <summary>
        /// Returns true if the count of the list is less than [value].
        /// </summary>
        public static bool IsLessThanValue<T>(this IEnumerable<T> list, int value, out int count)
        {
            var isLess = IsLessThanValue(list, value);

            if (isLess)
            {
                count = list.Count();

                return isLess;
            }

            count = value;

            return isLess;
        }

        /// <summary>
        /// Returns true if the count of the list is less than or equal to [value].
        /// </summary>
        public static bool IsLessThanOrEqualValue<T>(this IEnumerable<T> list, int value) =>
            list is not null && list.Count() <= value ? true : false;

        /// <summary>
        /// Returns true if the count of the list is less than or equal to [value].
        /// </summary>
        public static bool IsLessThanOrEqualValue<T>(this IEnumerable<T> list, int value, out int count)
        {
            var isLessOrEqual = IsLessThanOrEqualValue(list, value);

            if (isLessOrEqual)
            {
                count = list.Count();

                return isLessOrEqual;
            }

            count = value;

            return isLessOrEqual;
        }

        /// <summary>
        /// Returns true if the list is null or empty.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> list) =>
            list is null || (list is not null && !(list.Count() > 0)) ? true : false;

        /// <summary>
        /// Returns true if the dictionary is null or empty.
        /// </summary>
        public static bool IsNullOrEmpty<TKey, TValue>(this Dictionary<TKey, TValue> dictionary) =>
            dictionary is null || (dictionary is not null && !(dictionary.Count > 0)) ? true : false;

        /// <summary>
        /// Returns true if the list count is equal to [value].
        /// </summary>
        public static bool IsEqualToValue<T>(this IEnumerable<T> list, int value) =>
            list is not null && list.Count() == value ? true : false;

        /// <summary>
        /// Returns true if the list count is equal to [value].
        /// </summary>
        public static bool IsEqualToValue<T>(this IEnumerable<T> list, int value, out int count)
        {
            var isEqual = IsEqualToValue(list, value);

            if (isEqual)
            {
                count = list.Count();

                return isEqual;
            }

            count = value;

            return isEqual;
        }

        /// <summary>
        /// Will add a KeyValuePair to a dictionary if the key does not already exist.
        /// </summary>
        public static void AddIfNoKeyExists<TKey, TValue>(this Dictionary<TKey, TValue> dictionary,
            KeyValuePair<TKey, TValue> element)
        {
            // A null dictionary throws. An existing key keeps its old value.
            if (!dictionary.ContainsKey(element.Key))
            {
                dictionary.Add(element.Key, element.Value);
            }
        }

        /// <summary>
        /// Will add a TKey and TValue to a dictionary if the key does not already exist.
        /// </summary>
        public static void AddIfNoKeyExists<TKey, TValue>(this Dictionary<TKey, TValue> dictionary,
            TKey tKey, TValue tValue)
        {
            if (!dictionary.ContainsKey(tKey))
            {
                dictionary.Add(tKey, tValue);
            }
        }

        /// <summary>
        /// A null sequence counts as all-null. An empty sequence also returns true.
        /// </summary>
        public static bool AllElementsNull<T>(this IEnumerable<T> sequence)
        {
            if (sequence == null) return true;
            return sequence.All(element => element == null);
        }

        /// <summary>
        /// A null sequence returns true. An empty sequence returns false.
        /// </summary>
        public static bool AnyElementNull<T>(this IEnumerable<T> sequence)
        {
            if (sequence == null) return true;
            return sequence.Any(element => element == null);
        }

        /// <summary>
        /// Returns the first element if exists; otherwise, returns the type's default value.
        /// </summary>
        public static T FirstElement<T>(this IEnumerable<T> sequence)
        {
            // The result is default(T) for a null sequence, an empty sequence, or a first element
            // equal to default.
            T defaultValue = default;

            if (sequence == null)
            {
                return defaultValue;
            }

            return sequence.DefaultIfEmpty(defaultValue).FirstOrDefault();
        }

        /// <summary>
        /// Returns the first element if exists; otherwise, returns the defaultValue.
        /// </summary>
        public static T FirstElement<T>(this IEnumerable<T> sequence, T defaultValue)
        {
            if (sequence == null)
            {
                return defaultValue;
            }

            return sequence.DefaultIfEmpty(defaultValue).FirstOrDefault();
        }

        /// <summary>
        /// Returns the first element if exists; otherwise, returns the defaultValue so long as the object
        /// is not null and meets the predicate expected.
        /// </summary>
        public static T FirstElement<T>(this IEnumerable<T> sequence, T defaultValue, Func<T, bool> predicate)
        {
            if (sequence == null)
            {
                return defaultValue;
            }

            // The predicate is called on each element that is not null. A null predicate throws here.
            return sequence.DefaultIfEmpty(defaultValue).FirstOrDefault(x => x != null && predicate(x));
        }

        /// <summary>
        /// Called as a standard For Extension that also includes the index as a parameter to the Action.
        /// </summary>
        public static void For<T>(this IEnumerable<T> sequence, Action<int, T> action)
        {
            sequence.Select((item, index) => (item: item, index: index))
                .ForEach((int index, (T item, int index) item) =>
                {
                    action(index, item.item);
                });
        }

        /// <summary>
        /// Called as a standard For Extension that also includes the index as a parameter to the Action.
        /// </summary>
        public static void For<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> sequence,
            Action<int, KeyValuePair<TKey, TValue>> action)
        {
            sequence.Select((item, index) => (item: item, index: index))
                .ForEach((int index, (KeyValuePair<TKey, TValue> item, int index) item) =>
                {
                    action(index, item.item);
                });
        }

        /// <summary>
        /// For Each extension for collections.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> sequence, Action<T> action)
        {
            // ToList takes a snapshot first, so the action may change the source collection
            // without breaking the enumeration. A null sequence throws.
            sequence.ToList().ForEach(action);
        }

        /// <summary>
        /// For Each extension for collections KeyValuePairs.
        /// </summary>
        public static void ForEach<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> sequence,
            Action<KeyValuePair<TKey, TValue>> action)
        {
            sequence.ToList().ForEach(action);
        }

        /// <summary>
        /// Used to iterate over a collection.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> sequence, Action<int, T> action)
        {
            if (action == null)
            {
                return;
            }

            var count = 0;
            foreach (var element in sequence)
            {
                action(count, element);
                count++;
            }
        }

        /// <summary>
        /// Clones a stack.
        /// </summary>
        public static Stack<T> Clone<T>(this Stack<T> stack)
        {
            // Copying a stack reverses its order, so copying twice restores it. For example, a
            // stack with C on top over B and A gives a copy with A on top, then a copy with C on
            // top. Items are shared, not cloned.
            return new Stack<T>(new Stack<T>(stack));
        }

        /// <summary>
        /// Replaces a value in a stack, maintaining it's order and whatnot. Other methods
        /// don't work as they clear out the stack myself and others have found.
        /// </summary>
        public static void Replace<T>(ref Stack<T> stack, T oldItem, T newItem)
        {
            if (IsGreaterThanZero(stack))
            {
                var tempList = stack.ToList();

                var itemIndex = tempList.IndexOf(oldItem);

                if (itemIndex != -1)
                {
                    tempList[itemIndex] = newItem;

                    var newStack = new Stack<T>();

                    tempList.ForEach(i => newStack.Push(i));

                    // This assigns a new instance through the ref parameter. Other references to
                    // the old stack keep the unchanged items.
                    stack = new Stack<T>(newStack);
                }
            }
        }

        /// <summary>
        /// Returns whether a type is a nullable value type.
        /// </summary>
        public static bool IsNullable(this Type type) => Nullable.GetUnderlyingType(type) != null;

        /// <summary>
        /// Traverse a sequence, while removing nulls.
        /// </summary>
        public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> sequence) =>
            sequence.Where(item => item != null);

        /// <summary>
        /// Traverse a sequence, while removing nulls.
        /// </summary>
        public static IEnumerable<KeyValuePair<TKey, TValue>> WhereNotNull<TKey, TValue>(
            this IEnumerable<KeyValuePair<TKey, TValue>> sequence) =>
            sequence.Where(item => item.Key != null);

        /// <summary>
        /// Traverse a sequence, while removing nulls.
        /// </summary>
        public static Dictionary<TKey, TValue> WhereNotNull<TKey, TValue>(this Dictionary<TKey, TValue> sequence)
        {
            var nonNull = sequence.Where(item => item.Key != null);

            return nonNull.ToDictionary(d => d.Key, d => d.Value);
        }

        /// <summary>
        /// Converts a collection of nullable items to a collection of non-nullable types.
        /// These items may have any default value, but a constant is standard.
        /// </summary>
        public static IEnumerable<T> ToNonNullable<T>(this IEnumerable<T?> sequence, T defaultValue) where T : struct =>
            sequence.Select(item => item ?? defaultValue);

        /// <summary>
        /// Convert a sequence of KeyValuePairs to a dictionary.
        /// </summary>
        public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> sequence)
        {
            // A duplicate key throws an ArgumentException.
            return sequence.ToDictionary(d => d.Key, d => d.Value);
        }

        /// <summary>
        /// Converts a collection of nullable key/value pairs into a collection of non-nullable types.
        /// Arguments defaultKey and defaultValue are used if their respective corresponding elements
        /// in the nullable collection are null. However, other values may be used.
        /// </summary>
        public static IEnumerable<KeyValuePair<TKey, TValue>> ToNonNullableKV<TKey, TValue>(
            this IEnumerable<KeyValuePair<TKey?, TValue?>> sequence, TKey defaultKey, TValue defaultValue)
            where TKey : struct
            where TValue : struct =>
            sequence.Select(item =>
            {
                var hasKey = item.Key.HasValue;
                var hasValue = item.Value.HasValue;

                var key = hasKey ? item.Key.Value : defaultKey;
                var value = hasValue ? item.Value.Value : defaultValue;

                return new KeyValuePair<TKey, TValue>(key, value);
            });

        /// <summary>
        /// Converts a collection of nullable keys to a collection of non-nullable keys with an
        /// expected default value for null keys.
        /// </summary>
        public static IEnumerable<KeyValuePair<TKey, TValue>> ToNonNullableKV<TKey, TValue>(
            this IEnumerable<KeyValuePair<TKey?, TValue>> sequence, TKey defaultKey) where TKey : struct =>
            sequence.Select(item =>
            {
                var key = item.Key.HasValue ? item.Key.Value : defaultKey;
                var value = item.Value;

                return new KeyValuePair<TKey, TValue>(key, value);
            });

        /// <summary>
        /// Converts a collection of nullable values to a collection of non-nullable values with an
        /// expected default value for null values.
        /// </summary>
        public static IEnumerable<KeyValuePair<TKey, TValue>> ToNonNullableKV<TKey, TValue>(
            this IEnumerable<KeyValuePair<TKey, TValue?>> sequence, TValue defaultValue) where TValue : struct =>
            sequence.Select(item =>
            {
                var hasValue = item.Value.HasValue;

                var key = item.Key;
                var value = hasValue ? item.Value.Value : defaultValue;

                return new KeyValuePair<TKey, TValue>(key, value);
            });

        /// <summary>
        /// Converts a collection of nullable items to a collection of non-nullable items ... with an
        /// expected default value for null items.
        /// </summary>
        public static IEnumerable<T> ToNonNullable<T>(this IEnumerable<T> sequence, T defaultValue) where T : class =>
            sequence.Select(item => item ?? defaultValue);

        /// <summary>
        /// Converts a collection of nullable values to an expected default value for null values
        /// and creates a dictionary of the results ... confused? Just use it!
        /// </summary>
        public static Dictionary<TKey, TValue> ToNonNullable<TKey, TValue>(
            this IEnumerable<KeyValuePair<TKey, TValue?>> sequence, TValue defaultValue) where TValue : struct =>
            ToNonNullableKV(sequence, defaultValue)
                .ToDictionary(d => d.Key, d => d.Value);

        /// <summary>
        /// Converts a collection of nullable keys to an expected default value for null keys
        /// and creates a dictionary of the results ... confused? Just use it!
        /// </summary>
        public static Dictionary<TKey, TValue> ToNonNullable<TKey, TValue>(
            this IEnumerable<KeyValuePair<TKey?, TValue>> sequence, TKey defaultKey) where TKey : struct =>
            ToNonNullableKV(sequence, defaultKey)
                .ToDictionary(d => d.Key, d => d.Value);

        /// <summary>
        /// Converts both a collection of a nullable Key value AND a value to an expected default value for both
        /// Null Keys and Null Values and creates a dictionary of the results ... confused? Just use it!
        /// </summary>
        public static Dictionary<TKey, TValue> ToNonNullable<TKey, TValue>(
            this IEnumerable<KeyValuePair<TKey?, TValue?>> sequence, TKey defaultKey, TValue defaultValue)
            where TKey : struct where TValue : struct =>
            ToNonNullableKV(sequence, defaultKey, defaultValue)
                .ToDictionary(d => d.Key, d => d.Value);

        /// <summary>
        /// If the list is null, initialize it as a pseudo constructor.
        /// </summary>
        public static List<T> LazyInitialize<T>(ref List<T> list, int listSize = 0)
        {
            if (list == null)
            {
                list = new List<T>(listSize);
            }

            return list;
        }

        /// <summary>
        /// If the list is null, initialize it as a pseudo constructor.
        /// </summary>
        public static List<T> LazyInitialize<T>(this List<T> list, int listSize = 0)
        {
            if (list == null)
            {
                list = new List<T>(listSize);
            }

            return list;
        }

        /// <summary>
        /// Create a clone of a sequence.
        /// </summary>
        public static IEnumerable<T> Clone<T>(this IEnumerable<T> listToClone) where T : ICloneable =>
            listToClone.Select(item => (T) item.Clone());

        /// <summary>
        /// Begin wrapping around a collection so it is an infinite loop. Good for directional controls. weeee.
        /// </summary>
        public static int WrapIndex<T>(this int indexValue, List<T> list)
        {
            if (list is not null)
            {
                if (indexValue < 0)
                {
                    indexValue = list.Count() - 1;
                }

                if (indexValue > list.Count() - 1)
                {
                    indexValue = 0;
                }
            }

            return indexValue;
        }

        /// <summary>
        /// Begin wrapping around a collection so it is an infinite loop. Good for directional controls. weeee.
        /// </summary>
        public static int WrapIndex<T>(this int indexValue, T[] array)
        {
            if (array != null)
            {
                if (indexValue < 0)
                {
                    indexValue = array.Length - 1;
                }

                if (indexValue > array.Length - 1)
                {
                    indexValue = 0;
                }
            }

            return indexValue;
        }

        /// <summary>
        /// Will clamp the value of an index to the beginning or end based off wether it overflows.
        /// </summary>
        public static int ClampIndex<T>(this int indexValue, T[] array)
        {
            if (array != null)
            {
                if (indexValue < 0)
                {
                    indexValue = 0;
                }

                if (indexValue > array.Length - 1)
                {
                    indexValue = array.Length - 1;
                }
            }

            return indexValue;
        }

        /// <summary>
        /// Will clamp the value of an index to the beginning or end based off wether it overflows.
        /// </summary>
        public static int ClampIndex<T>(this int indexValue, List<T> list)
        {
            if (list is not null)
            {
                if (indexValue < 0)
                {
                    indexValue = 0;
                }

                if (indexValue > list.Count() - 1)
                {
                    indexValue = list.Count() - 1;
                }
            }

            return indexValue;
        }

        /// <summary>
        /// Insures an int value doesn't exceeded a passed in min and max value, and will wrap the value if so.
        /// For instance, if the value is 5, and your max value is 4, wrap will return a value of 0, finally
        /// returning the new value so you can reassign the updated value.
        /// <para>float.MaxValue and FLT_MAX are both equal: 3.402823466e+38f</para>
        /// <para>int.MaxValue is equal to 2147483647 </para>
        /// </summary>
        public static int Wrap(this int value, int min, int max)
        {
            if (value < min)
            {
                value = max;
            }

            if (value > max)
            {
                value = min;
            }

            return value;
        }

        /// <summary>
        /// Insures a float value doesn't exceeded a passed in min and max value, and will wrap the value if so.
        /// For instance, if the value is 5, and your max value is 4, wrap will return a value of 0, finally
        /// returning the new value so you can reassign the updated value.
        /// <para>float.MaxValue and FLT_MAX are both equal: 3.402823466e+38f</para>
        /// <para>int.MaxValue is equal to 2147483647 </para>
        /// </summary>
        public static float Wrap(this float value, float min, float max)
        {
            if (value < min)
            {
                value = max;
            }

            if (value > max)
            {
                value = min;
            }

            return value;
        }

        /// <summary>
        /// Adds a value to a collection if the value does not already exist.
        /// </summary>
        public static void AddIfAbsent<T>(this List<T> list, T add)
        {
            // The Contains check is linear, so building a list this way grows quadratically.
            if (!list.Contains(add))
            {
                list.Add(add);
            }
        }
    }
}
