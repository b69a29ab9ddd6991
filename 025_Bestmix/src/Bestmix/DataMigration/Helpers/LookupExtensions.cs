/*
 * Helpers for reading a key's group from a lookup, used to attach child rows to parents.
 */
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.DataMigration.Helpers;
public static class LookupExtensions
{
	/// <summary>
	/// Returns null when the key has no group.
	/// </summary>
	public static IEnumerable<TElement>? GetValueForKey<TKey, TElement>(this ILookup<TKey, TElement> lookup, TKey key) =>
		lookup.Contains(key) ? lookup[key] : null;

	public static IEnumerable<TElement> GetValueOrEmpty<TKey, TElement>(this ILookup<TKey, TElement> lookup, TKey key) =>
		lookup.GetValueForKey(key) ?? Enumerable.Empty<TElement>();
}
