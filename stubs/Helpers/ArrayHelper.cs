// Stand-in for the maker's utility library Helpers: creating, testing and filtering arrays.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Helpers
{
    /// <summary>
    /// Helpers for one-dimensional arrays.
    /// </summary>
    public static class ArrayHelper
    {
        /// <summary>
        /// Creates an array of the given length with every element set to the given value (the
        /// type's default if none is given).
        /// </summary>
        public static T[] CreateAndInitArray<T>(int length, T initValue = default(T))
        {
            T[] arr = new T[length];
            for (int i = 0; i < length; i++)
            {
                arr[i] = initValue;
            }

            return arr;
        }

        /// <summary>
        /// True if every element equals the value (also for an empty array).
        /// </summary>
        public static bool IfAll<T>(this T[] arr, T value)
        {
            return arr.All(it => EqualityComparer<T>.Default.Equals(it, value));
        }

        /// <summary>
        /// True if at least one element equals the value.
        /// </summary>
        public static bool IfAny<T>(this T[] arr, T value)
        {
            return arr.Any(it => EqualityComparer<T>.Default.Equals(it, value));
        }

        /// <summary>
        /// A copy of the values in which every negative value is replaced by 0.
        /// </summary>
        public static T[] FilterNegativeValues<T>(this T[] values) where T : struct, IComparable<T>
        {
            return values.Select(it => it.CompareTo(default(T)) < 0 ? default(T) : it).ToArray();
        }
    }

    /// <summary>
    /// Helpers for jagged arrays.
    /// </summary>
    public static class JaggedArray
    {
        /// <summary>
        /// Creates a jagged array of type T (e.g. float[][][]) with one length per level.
        /// </summary>
        public static T CreateJaggedArray<T>(params uint[] lengths)
        {
            return (T)CreateLevel(typeof(T).GetElementType(), 0, lengths);
        }

        private static object CreateLevel(Type elementType, int level, uint[] lengths)
        {
            Array arr = Array.CreateInstance(elementType, (int)lengths[level]);
            if (level < lengths.Length - 1)
            {
                for (int i = 0; i < arr.Length; i++)
                {
                    arr.SetValue(CreateLevel(elementType.GetElementType(), level + 1, lengths), i);
                }
            }

            return arr;
        }
    }
}
