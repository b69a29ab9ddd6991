using System;
using System.Collections.Generic;
using System.Linq;

namespace Norrorel.Framework.Extensions
{
    public static class ListExtensions
    {
        /// <summary>
        /// Returns the same list so calls can be chained; both indexes must be in range.
        /// </summary>
        public static IList<T> Swap<T>(this IList<T> list, int indexA, int indexB)
        {
            var tmp = list[indexA];
            list[indexA] = list[indexB];
            list[indexB] = tmp;
            return list;
        }

        /// <summary>
        /// Replace the existing items in <paramref name="list"/> with <paramref name="newItems"/>
        /// </summary>
        public static void ReplaceAll<T>(this List<T> list, IEnumerable<T> newItems)
        {
            // Null newItems just leaves the list empty.
            list.Clear();
            if (newItems != null)
                list.AddRange(newItems);
        }

        /// <summary>
        /// Extension method that adds eagerly evaluated elements from toAdd to source collection if
        /// there is at least one element in toAdd collection.
        /// </summary>
        public static void AddRangeIfNotEmpty<T>(IList<T> source, IEnumerable<T> toAdd)
        {
            // Nothing is added when toAdd is null or empty, or when source is null.
            if (toAdd.IsNotNullOrEmpty())
            {
                source?.AddRange(toAdd);
            }
        }

        public static void InsertBelow<T>(this IList<T> list, T itemAbove, T itemToInsert)
        {
            // A missing itemAbove throws ArgumentException; otherwise the item goes right after
            // its first occurrence.
            if (!list.Contains(itemAbove))
            {
                var basepart = $"Unable to insert \"{itemToInsert}\" below \"{itemAbove}\".";
                var addition = $"\"{itemAbove}\" is not present in the given list.";

                throw new ArgumentException($"{basepart} {addition}");
            }

            list.Insert(list.IndexOf(itemAbove) + 1, itemToInsert);
        }
    }
}
