/*
 * Builds and caches, for each object type, maps from public property or field name to the
 * attributes of one attribute type. These maps live in the static maps of
 * AttributeMapperContainer<TAttribute>, one pair per attribute type. Properties are scanned only
 * once per object type, for every attribute kind at once: attributes are grouped by their exact
 * runtime type and property name, then each group is stored through a reflected generic call.
 * Fields are scanned lazily, once per object type and attribute type. Returned dictionaries are
 * the cached instances, shared by every caller.
 */
using Norrorel.Framework.Exceptions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Norrorel.Framework.Attributes
{
    using Extensions;

    internal class AttributeMapper
    {
        /// <summary>
        /// Marks object types whose properties were already scanned; the value is never read, only
        /// whether TryAdd succeeds.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, bool> _initializedPropTypes =
            new ConcurrentDictionary<Type, bool>();

        /// <summary>
        /// Open generic form of UpdatePropDictionary, closed per attribute type during the scan.
        /// </summary>
        private static readonly MethodInfo _updatePropDict =
            typeof(AttributeMapper).GetMethod(
                nameof(UpdatePropDictionary),
                BindingFlags.Static | BindingFlags.NonPublic);

        /// <summary>
        /// Closed UpdatePropDictionary methods per attribute type, so MakeGenericMethod runs once
        /// per attribute type across all object types.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, MethodInfo> _cachedUpdatePropDictMethods =
            new ConcurrentDictionary<Type, MethodInfo>();

        internal static Dictionary<string, List<TAttribute>>
                    GetPropertiesWithAttributes<TAttribute>(Type objectType)
            where TAttribute : Attribute
        {
            // A second caller for the same type waits here until the first scan has filled the
            // containers; without the lock it could find the type already marked by TryAdd and
            // still read an empty map.
            lock (objectType)
            {
                if (_initializedPropTypes.TryAdd(objectType, true))
                {
                    var work =
                        new Dictionary<Type, Dictionary<string, List<Attribute>>>();
                    foreach (var propertyInfo in objectType.GetProperties())
                    {
                        foreach (var customAttribute in Attribute.GetCustomAttributes(propertyInfo))
                        {
                            // Groups by exact runtime type, so asking for a base attribute type
                            // does not return attributes of derived types. Example: a property
                            // Name with MaxLength(10) and RequiredField gives two groups, each
                            // {Name: [that attribute]}, and two invocations below.
                            work
                                .GetOrAddValueForKey(customAttribute.GetType(), () => new Dictionary<string, List<Attribute>>())
                                .GetOrAddValueForKey(propertyInfo.Name, () => new List<Attribute>())
                                .Add(customAttribute);
                        }
                    }
                    foreach (var pair in work)
                    {
                        _cachedUpdatePropDictMethods
                            .GetOrAdd(pair.Key, _ => _updatePropDict.MakeGenericMethod(pair.Key))
                            .Invoke(null, new object[] { objectType, pair.Value });
                    }
                }
            }

            // A type with no property carrying TAttribute gets an empty map, which is cached as
            // well.
            return AttributeMapperContainer<TAttribute>
                .ObjectTypeToPropertyNameToAttributesMap
                .GetOrAdd(objectType, _ => new Dictionary<string, List<TAttribute>>());
        }

        internal static Dictionary<string, List<TAttribute>>
                    GetFieldsWithAttributes<TAttribute>(Type objectType)
            where TAttribute : Attribute
        {
            Ensure.NotNull(objectType, "objectType != null");
            var attributeType = typeof(TAttribute);

            lock (AttributeMapperContainer<TAttribute>.ObjectTypeToFieldNameToAttributesMap)
            {
                if (!AttributeMapperContainer<TAttribute>.ObjectTypeToFieldNameToAttributesMap
                                                          .TryGetValue(objectType, out var retVal))
                {
                    // Unlike the property scan, IsDefined also matches attribute types derived
                    // from TAttribute; only public fields are looked at.
                    retVal = objectType.GetFields().Where(p => p.IsDefined(attributeType, false)).ToDictionary(
                        x => x.Name,
                        x => x.GetCustomAttributes(attributeType, false).Select(att => (TAttribute)att).ToList());
                    AttributeMapperContainer<TAttribute>.ObjectTypeToFieldNameToAttributesMap
                                                        .TryAdd(objectType, retVal);
                }

                return retVal;
            }
        }

        private static void UpdatePropDictionary<TAttribute>(Type objecType, Dictionary<string, List<Attribute>> dictionary)
            where TAttribute : Attribute
        {
            // The indexer overwrites, but each object type reaches this once per attribute type,
            // guarded by the TryAdd in the scan.
            AttributeMapperContainer<TAttribute>.ObjectTypeToPropertyNameToAttributesMap[objecType] =
                ToConcreteDict<TAttribute>(dictionary);
        }

        private static Dictionary<string, List<TAttribute>> ToConcreteDict<TAttribute>(
            Dictionary<string, List<Attribute>> dictionary)
            where TAttribute : Attribute
        {
            // The cast holds because every list was grouped under TAttribute's exact type.
            return dictionary.ToDictionary(pair => pair.Key, pair => Enumerable.Cast<TAttribute>(pair.Value).ToList());
        }
    }

    /// <summary>
    /// Static per closed generic type, so each attribute type gets its own pair of maps.
    /// </summary>
    internal class AttributeMapperContainer<TAttribute>
        where TAttribute : Attribute
    {
        internal static readonly ConcurrentDictionary<Type, Dictionary<string, List<TAttribute>>>
            ObjectTypeToPropertyNameToAttributesMap = new ConcurrentDictionary<Type, Dictionary<string, List<TAttribute>>>();

        internal static readonly ConcurrentDictionary<Type, Dictionary<string, List<TAttribute>>>
            ObjectTypeToFieldNameToAttributesMap = new ConcurrentDictionary<Type, Dictionary<string, List<TAttribute>>>();
    }
}
