/*
 * Lookup and insert helpers for dictionaries that treat a null key as a miss where they can. The
 * GetValueForKey overloads return the value type's default for a null or missing key.
 * GetOrAddValueForKey stores a factory value on a miss, while GetOrElse only returns its fallback.
 * GetValuesFromDictionary gathers values for several keys, and AddOrExtendValueListForKey appends
 * to a list kept per key.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;

namespace Norrorel.Framework.Extensions;

public static class DictionaryExtensions
{
    public static TValue? GetValueForKey<TKey, TValue>(this IDictionary<TKey, TValue>? dictionary, TKey? key)
    {
        if (dictionary == null)
        {
            throw new NorrorelException(NorrorelExceptionCode.Internal, "Dictionary cannot be null in GetValueForKey");
        }

        if (key == null)
        {
            return default;
        }

        // On a miss, TryGetValue leaves result at default, so a missing key and a null key give
        // the same answer.
        dictionary.TryGetValue(key, out TValue? result);
        return result;
    }

    /// <summary>
    /// Overload resolution picks this more specific version for a Dictionary argument, and this
    /// version has no null-dictionary check.
    /// </summary>
    public static TValue? GetValueForKey<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey? key)
    {
        // Nullable key to handle GetValue() and GetOtherValue() where one has a non nullable key and one has a nullable key
        if (key == null)
        {
            return default;
        }

        return ((IReadOnlyDictionary<TKey, TValue>)dictionary).GetValueOrDefault(key);
    }

    public static TValue? GetValueForKey<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary, TKey? key)
    {
        if (key == null)
        {
            return default;
        }

        return ((IReadOnlyDictionary<TKey, TValue>)dictionary).GetValueOrDefault(key);
    }

    public static TValue GetOrAddValueForKey<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey? key, Func<TValue> addValueIfKeyNotFound)
    {
        if (dictionary == null)
        {
            throw new NorrorelException(NorrorelExceptionCode.Internal, "Dictionary cannot be null in GetOrAddValueForKey");
        }

        // Unlike the lookups, this path rejects a null key, because the value has to be stored
        // under it.
        if (key == null)
        {
            throw new NorrorelException(NorrorelExceptionCode.Internal, "Key cannot be null in GetOrSetValueForKey");
        }

        if (dictionary.TryGetValue(key, out TValue? result)) return result;

        // The factory runs only on a miss and its result is stored, so a second call with the same
        // key returns the stored value without calling the factory again.
        result = addValueIfKeyNotFound();
        dictionary[key] = result;
        return result;
    }

    public static TValue GetOrElse<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> elseFunc)
    {
        return dictionary.TryGetValue(key, out var result) switch
        {
            true => result,
            false => elseFunc(),
        };
    }

    public static List<TValue?> GetValuesFromDictionary<TKey, TValue>(this IDictionary<TKey, TValue?> dictionary, List<TKey> keys)
    {
        if (dictionary == null)
        {
            throw new NorrorelException(NorrorelExceptionCode.Internal, "Dictionary cannot be null in GetValuesFromDictionary");
        }

        var valuesFromDictionary = new List<TValue?>(keys.Count);

        foreach (var key in keys)
        {
            
            // Missing keys are skipped, so positions need not match the keys: keys [a, b, c] with
            // b absent give [value of a, value of c].
            if (dictionary.TryGetValue(key, out TValue? value))
            {
                valuesFromDictionary.Add(value);
            }
        }
        return valuesFromDictionary;
    }

    public static void AddOrExtendValueListForKey<TKey, TValue>(this IDictionary<TKey, List<TValue?>> dictionary,
                                                                TKey key, TValue? value)
    {
        // An existing list is extended in place; a new key starts a one-element list, and null
        // values are included.
        if (dictionary.TryGetValue(key, out var existingList))
        {
            List<TValue?> list = existingList;
            list.Add(value);
            dictionary[key] = list;
        }
        else
        {
            dictionary.Add(key, [value]);
        }
    }
}
