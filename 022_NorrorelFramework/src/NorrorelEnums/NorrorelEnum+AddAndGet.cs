using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;

namespace Norrorel.Framework.NorrorelEnums;

public partial class NorrorelEnum
{
    #region Methods

    internal static void AddEnum(NorrorelEnum newEnum)
    {
        // A subclass can override RegisterInternalAsType so its values share a bucket with the
        // base type, which makes their names unique across that group.
        var enumType = newEnum.RegisterInternalAsType ?? newEnum.GetType();
        lock (AllEnums)
        {
            
            if (!AllEnums.ContainsKey(enumType))
            {
                AllEnums.Add(enumType, new Dictionary<string, NorrorelEnum>(StringComparer.InvariantCultureIgnoreCase));
            }
            var typeCollection = AllEnums[enumType];
            var existingValue = typeCollection.GetValueForKey(newEnum.Name);
            if (existingValue != null)
            {
                // Duplicate names, differing only in case, are rejected because the bucket
                // compares case-insensitively. For example, "Foo" and "FOO" collide.
                throw new NorrorelException(NorrorelExceptionCode.Enums, $"{enumType.Name} '{newEnum.Name}' already exists (internalEnumId:{existingValue.EnumInternalEnumId}) !");
            }
            typeCollection.Add(newEnum.Name, newEnum);
            // The id is assigned after a successful add, so a rejected duplicate never consumes a
            // counter value.
            newEnum.EnumInternalEnumId = ++_internalEnumIdCounter;
        }

    }

    /// <summary>
    /// This function can be used to get an previously registered Enum from code. 

    /// Be careful:
    /// In case of derived objects, make sure you do not use derived types. 
    /// If you do want a specifically typed instance, then use <see cref="GetByNameWithoutDerivedTypes{T}(string)"/> instead
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static T GetByName<T>(string name) where T : NorrorelEnum
    {
        // The cast throws if the name resolves to a value that is not a T.
        return (T)GetByName(typeof(T), name);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static NorrorelEnum GetByName(Type type, string name)
    {
        NorrorelEnum result = null;
        // A null type or a blank name returns null instead of throwing.
        if ((type != null) && !string.IsNullOrWhiteSpace(name))
        {
            result = AllEnums.GetValueForKey(type)?.GetValueForKey(name);

            /* In case of derived objects, make sure you do not use derived types */
            if (result == null)
            {
                // If the direct bucket misses, the search widens to derived types through GetAll.
                // The first match wins, in enumeration order.
                var elements = GetAll(type);
                if (elements != null)
                {
                    foreach (var element in elements)
                    {
                        if (element.Name.ToUpperInvariant() == name.ToUpperInvariant())
                        {
                            result = element;
                            break;
                        }
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// This function can be used to get an previously registered Enum from code. 

    /// Be careful:
    /// In case of derived objects, make sure you do not use derived types. 
    /// If you do not want a specifically typed instance, then use <see cref="GetByName{T}(string)"/>. 
    /// This function will than also accept derived types.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static T GetByNameWithoutDerivedTypes<T>(string name) where T : NorrorelEnum
    {
        return (T)GetByNameWithoutDerivedTypes(typeof(T), name);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static NorrorelEnum GetByNameWithoutDerivedTypes(Type type, string name)
    {
        // This is an exact-bucket lookup only. A null type or name is passed straight through to
        // GetValueForKey.
        var dict = AllEnums.GetValueForKey(type);
        return dict?.GetValueForKey(name);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    /// <summary>
    /// This will return all the registered enums for the specified type.
    /// 
    /// If the specified type cannot be found, it will search through all the registered enums looking for any enums of the specified type
    /// or any type that inherits from the specified type.
    /// </summary>
    public static List<T> GetAll<T>() where T : NorrorelEnum
    {
        return GetAll(typeof(T)).Cast<T>().ToList();
    }

    /// <summary>
    /// This will return all the registered enums for the specified type.
    /// 
    /// If the specified type cannot be found, it will search through all the registered enums looking for any enums of the specified type
    /// or any type that inherits from the specified type.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static List<NorrorelEnum> GetAll(Type type)
    {
        var dict = AllEnums.GetValueForKey(type);
        // An empty bucket is treated like a missing one, so the derived-type scan runs.
        if (!dict.IsNullOrEmpty())
        {
            return dict.Values.ToList();
        }

        var allElements = new List<NorrorelEnum>();
        foreach (var enumType in AllEnums.Keys)
        {
            // Both this line and the value filter check type.Is against the bucket type and the
            // value type, so the direction of Is decides which values are returned.
            var typeMatches = type.Is(enumType);
            if (typeMatches)
            {
                allElements.AddRange(AllEnums[enumType].Values.Where(x=>type.Is(x.GetType())));
            }
        }

        return allElements;
    }

    /// <summary>
    /// This will return all the registered enums for the specified type.
    /// 
    /// If the specified type cannot be found, it will search through all the registered enums looking for any enums of the specified type
    /// or any type that inherits from the specified type.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static IEnumerable<T> GetAll2<T>()
    {
        var type = typeof(T);
        var dict = AllEnums.GetValueForKey(type);
        if (!dict.IsNullOrEmpty())
        {
            // This returns a lazy sequence over the live dictionary, unlike GetAll, which copies
            // the values into a list.
            return dict.Values.Cast<T>();
        }

        var allElements = new List<T>();
        foreach (var enumType in AllEnums.Keys)
        {
            var typeMatches = type.Is(enumType);
            if (typeMatches)
            {
                allElements.AddRange(AllEnums[enumType].Values.Where(x => type.Is(x.GetType())).Cast<T>());
            }
        }
        
        return allElements;
    }

    #endregion
}
