/*
 * Reflection helpers on Type and object. They build readable generic type names, test
 * assignability in a way that also accepts open generic bases, convert strings to typed values,
 * and read or write values through dotted property paths that may contain [index] parts. All the
 * path helpers run through GetPropertyInfo, which walks the path and can fill a list of
 * PropertyInfo owned by the caller, so later calls can skip the name lookups; any indexed segment
 * turns that cache off. Domain and list object types are mapped to each other through
 * NorrorelDomainType.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Scripting.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Norrorel.Framework.Extensions
{
    public static class TypeExtensions
    {
        /// <summary>
        /// Builds a C#-like name for generic types, so Dictionary`2 with string and List&lt;int&gt;
        /// arguments becomes Dictionary&lt;String,List&lt;Int32&gt;&gt;. Non-generic types return
        /// Name unchanged.
        /// </summary>
        public static string NameWithGeneric(this Type t)
        {
            if (!t.IsGenericType) return t.Name;

            var sb = new System.Text.StringBuilder();

            // For generic types, Name ends with a backtick and the number of type parameters, as
            // in "List`1", and only the part before the backtick is kept.
            sb.Append(t.Name.Substring(0, t.Name.IndexOf('`')));
            sb.Append('<');

            bool appendComma = false;

            foreach (Type arg in t.GetGenericArguments())
            {
                // Arguments are joined with a bare comma, and each one is named recursively, so
                // nested generics are written out in full.
                if (appendComma) sb.Append(',');
                sb.Append(arg.NameWithGeneric());
                appendComma = true;
            }

            sb.Append('>');

            return sb.ToString();
        }

        /// <summary>
        /// Returns true when basetype is assignable from derivedtype, or when basetype is an open
        /// generic such as IList&lt;&gt; that derivedtype, one of its interfaces, or one of its
        /// base classes closes.
        /// </summary>
        public static bool Is(this Type derivedtype, Type basetype, bool throwIfNotImplements = false)
        {
            if (derivedtype != null)
            {
                if (basetype.IsAssignableFrom(derivedtype) || (basetype.IsUnboundGeneric() && derivedtype.IsAssignableToGenericType(basetype)))
                    return true;
            }

            // Reached when derivedtype is null or does not match; the flag turns this false result
            // into an Internal NorrorelException.
            if (throwIfNotImplements)
            {
                var exceptioncode = NorrorelExceptionCode.Internal;
                throw new NorrorelException(exceptioncode, $"Critical error : the type '{basetype?.NameWithGeneric()}' should have been an interface or basetype of {derivedtype?.NameWithGeneric()} !");
            }

            return false;
        }

        public static bool Is<T>(this Type derivedtype, bool throwIfNotImplements = false)
        {
            return Is(derivedtype, typeof(T), throwIfNotImplements);
        }

        /// <summary>
        /// Tests the runtime type of the object, so a null object counts as not matching unless the
        /// flag makes it throw.
        /// </summary>
        public static bool Is<T>(this object obj, bool throwIfNotImplements = false)
        {
            return Is(obj?.GetType(), typeof(T), throwIfNotImplements);
        }

        public static bool Is(this object obj, Type basetype, bool throwIfNotImplements = false)
        {
            return Is(obj?.GetType(), basetype, throwIfNotImplements);
        }

        /// <summary>
        /// A call on an object with no flag binds here, because C# prefers the overload that leaves
        /// no optional parameter unfilled; the result is the same as passing false.
        /// </summary>
        [Obsolete("Use the 'is' operator instead, it's faster")]
        public static bool Is<T>(this object obj)
        {
            return Is(obj?.GetType(), typeof(T));
        }

        /// <summary>
        /// Checks that derivedtype implements IList&lt;X&gt; and that X is assignable to basetype
        /// or closes it as an open generic. For example, List&lt;Customer&gt; checked against a
        /// base class of Customer gives true.
        /// </summary>
        public static bool IsList(this Type derivedtype, Type basetype, bool throwIfNotImplements = false)
        {
            if (derivedtype != null && basetype != null && derivedtype.Is(typeof(IList<>)))
            {
                // Takes the element type X from the IList<> that derivedtype implements.
                var genericargtype = derivedtype.GetGenericTypeArgumentFor(typeof(IList<>));
                if (genericargtype != null)
                {
                    if (basetype.IsAssignableFrom(genericargtype) || genericargtype.IsAssignableToGenericType(basetype))
                        return true;
                }
            }

            if (throwIfNotImplements)
            {
                var exceptioncode = NorrorelExceptionCode.Internal;
                throw new NorrorelException(exceptioncode, $"Critical error : the type '{basetype?.NameWithGeneric()}' should have been an interface or basetype of {derivedtype?.NameWithGeneric()} !");
            }

            return false;
        }

        public static bool IsList<T>(this Type derivedtype, bool throwIfNotImplements = false)
        {
            return IsList(derivedtype, typeof(T), throwIfNotImplements);
        }

        public static bool IsList<T>(this object obj, bool throwIfNotImplements = false)
        {
            return IsList<T>(obj?.GetType(), throwIfNotImplements);
        }

        public static bool IsList(this object obj, Type basetype, bool throwIfNotImplements = false)
        {
            return IsList(obj?.GetType(), basetype, throwIfNotImplements);
        }

        /// <summary>
        /// True only for open generic definitions such as List&lt;&gt;; List&lt;int&gt; is a
        /// constructed type and gives false.
        /// </summary>
        public static bool IsUnboundGeneric(this Type type)
        {
            return !type.IsConstructedGenericType && type.IsGenericType;
        }

        /// <summary>
        /// Searches the interfaces, then the type itself, then each base class in turn, comparing
        /// generic type definitions. Because of this, genericType must be an open definition such
        /// as IEnumerable&lt;&gt; to ever match.
        /// </summary>
        public static bool IsAssignableToGenericType(this Type givenType, Type genericType)
        {
            foreach (var it in givenType.GetInterfaces())
            {
                if (it.IsGenericType && it.GetGenericTypeDefinition() == genericType)
                    return true;
            }

            if (givenType.IsGenericType && givenType.GetGenericTypeDefinition() == genericType)
                return true;

            Type baseType = givenType.BaseType;
            if (baseType == null) return false;

            return IsAssignableToGenericType(baseType, genericType);
        }

        /// <summary>
        /// Finds the closed form of an open generic that givenType is or implements and returns its
        /// first type argument. For example, List&lt;string&gt; checked against IList&lt;&gt; gives
        /// string. It returns null when neither the type nor any base class matches.
        /// </summary>
        public static Type GetGenericTypeArgumentFor(this Type givenType, Type genericType)
        {
            var interfaceTypes = givenType.GetInterfaces();

            Type typedefinition = null;

            // When several interfaces close the same definition, the last one in GetInterfaces
            // order wins, and a match on the type itself overrides them all. Only the first type
            // argument is returned, so for IDictionary<,> the result is the key type.
            foreach (var it in interfaceTypes)
            {
                if (it.IsGenericType && it.GetGenericTypeDefinition() == genericType)
                    typedefinition = it;
            }

            if (givenType.IsGenericType && givenType.GetGenericTypeDefinition() == genericType)
                typedefinition = givenType;

            if (typedefinition != null)
                return typedefinition.GetGenericArguments()[0];

            Type baseType = givenType.BaseType;
            if (baseType == null) return null;

            return GetGenericTypeArgumentFor(baseType, genericType);
        }

        /// <summary>
        /// Any failure, including an unsupported type, is rethrown as NorrorelException that keeps
        /// only the original message.
        /// </summary>
        public static object ConvertValueFromString(this Type type, string value, bool convertStringNullToObjectNull)
        {
            // When the flag is set, text equal to "NULL" under OrdinalIgnoreCase is handled as a
            // null value.
            if (convertStringNullToObjectNull && value.IsEqualTo("NULL", StringComparison.OrdinalIgnoreCase))
                value = null;

            var isnullable = false;

            // Nullable<T> is unwrapped to T, and empty input then gives null instead of the
            // default of T. For example, int? with "" gives null, while int with "" gives 0.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                type = type.GetGenericArguments()[0];
                isnullable = true;
            }

            try
            {
                var str = (string)value;
                if (isnullable && string.IsNullOrEmpty(str))
                {
                    return null;
                }

                if (type == typeof(string))
                    return str;

                // Null gives false, but empty text still goes to bool.Parse and fails there, so
                // the catch reports it as a parse error.
                if (type == typeof(bool))
                    return str != null && bool.Parse(str);

                if (type == typeof(short))
                    return string.IsNullOrEmpty(str) ? (short)0 : short.Parse(str);

                if (type == typeof(int))
                    return string.IsNullOrEmpty(str) ? (int)0 : int.Parse(str);

                if (type == typeof(long))
                    return string.IsNullOrEmpty(str) ? (int)0 : long.Parse(str);

                if (type == typeof(ushort))
                    return string.IsNullOrEmpty(str) ? (ushort)0 : ushort.Parse(str);

                if (type == typeof(uint))
                    return string.IsNullOrEmpty(str) ? (uint)0 : uint.Parse(str);

                if (type == typeof(ulong))
                    return string.IsNullOrEmpty(str) ? (ulong)0 : ulong.Parse(str);

                // double.Parse and DateTime.Parse use the current culture, so a decimal separator
                // or date format is read according to the thread's culture settings.
                if (type == typeof(double))
                    return string.IsNullOrEmpty(str) ? (double)0 : double.Parse(str);

                if (type == typeof(DateTime))
                    return string.IsNullOrEmpty(str) ? default(DateTime) : System.DateTime.Parse(str);

                // Byte arrays are read by Json.NET from JSON text, which holds them as a quoted
                // base64 string.
                if (type == typeof(byte[]))
                    return JsonConvert.DeserializeObject(str, typeof(byte[]));

                // IOverwritable types get a new instance from their parameterless constructor, and
                // the string value is not used.
                if (typeof(IOverwritable).IsAssignableFrom(type))
                    return Activator.CreateInstance(type);

                // Any other type ends up here, and the catch wraps it the same way as a parse
                // failure.
                throw new Exception("Unsupported datatype in stringconversion : " + type.Name);
            }
            catch (Exception ex)
            {
                // The message quotes the input text and the unwrapped type name, so an int? target
                // is reported as Int32.
                throw new NorrorelException(NorrorelExceptionCode.ToRefactor, $"Error while parsing value '{value}' for type '{type.Name}' :  {ex.Message}");
            }
        }

        /// <summary>
        /// A null or empty name returns obj itself, but a name made only of whitespace still
        /// reaches the overload below and throws. A new cache list is used here and then thrown
        /// away, so each property is looked up by name on every call.
        /// </summary>
        public static object GetNestedPropValue(this object obj, string name)
        {
            if (string.IsNullOrEmpty(name)) return obj;

            List<PropertyInfo> cachedProperyInfos = null;
            return GetNestedPropValue(obj, name, ref cachedProperyInfos);
        }

        /// <summary>
        /// A caller that keeps cachedPropertyInfos between calls reuses the PropertyInfo chain: the
        /// first call fills it, and later calls skip parsing the names. This only holds for objects
        /// whose runtime types match the ones the chain was built from.
        /// </summary>
        public static object GetNestedPropValue(this object obj, string name, ref List<PropertyInfo> cachedPropertyInfos)
        {
            if (string.IsNullOrWhiteSpace(name)) throw new NorrorelException(NorrorelExceptionCode.ToRefactor, "Cannot use GetNestedPropValue on empty propertyname");

            object leftObject = null, lastIndex = null;

            // GetPropertyInfo moves obj along the path in place, so after the call obj holds the
            // final value, or null if a step on the way was null.
            GetPropertyInfo(ref obj, name, ref cachedPropertyInfos, ref leftObject, ref lastIndex);

            return obj;
        }

        /// <summary>
        /// Returns true when the PropertyInfo for the last segment has a set accessor. For a path
        /// that ends in an index, the answer is about the collection property, not the element
        /// slot.
        /// </summary>
        public static bool NestedPropHasSetter(this object obj, string name)
        {
            List<PropertyInfo> cachedProperyInfos = null;
            return NestedPropHasSetter(obj, name, ref cachedProperyInfos);
        }

        public static bool NestedPropHasSetter(this object obj, string name, ref List<PropertyInfo> cachedPropertyInfos)
        {
            if (string.IsNullOrWhiteSpace(name)) throw new NorrorelException(NorrorelExceptionCode.ToRefactor, "Cannot use NestedPropHasSetter on empty propertyname");
            object leftObject = null, lastIndex = null;

            return GetPropertyInfo(ref obj, name, ref cachedPropertyInfos, ref leftObject, ref lastIndex)?.SetMethod != null;
        }

        public static void SetNestedPropValue(this object obj, string name, object value)
        {
            List<PropertyInfo> cachedProperyInfos = null;
            SetNestedPropValue(obj, name, value, ref cachedProperyInfos);
        }

        /// <summary>
        /// Walks to the last segment and then writes the value: into the list or dictionary slot
        /// when that segment has an index, otherwise through its PropertyInfo on the object that
        /// owns it.
        /// </summary>
        public static void SetNestedPropValue(this object obj, string name, object value,
            ref List<PropertyInfo> cachedPropertyInfos)
        {
            if (string.IsNullOrWhiteSpace(name)) throw new NorrorelException(NorrorelExceptionCode.ToRefactor, "Cannot use GetNestedPropValue on empty propertyname");

            object leftObject = null, lastIndex = null;

            var propertyInfo = GetPropertyInfo(ref obj, name, ref cachedPropertyInfos, ref leftObject, ref lastIndex);

            if (leftObject != null)
            {
                // An int index writes into an IList; any other key, or an object that is not a
                // list, goes to the IDictionary check.
                if (lastIndex != null)
                {
                    if (leftObject is IList)
                    {
                        ((IList)leftObject)[(int)lastIndex] = value;
                        return;
                    }

                    if (leftObject is IDictionary)
                    {
                        ((IDictionary)leftObject)[lastIndex] = value;
                        return;
                    }

                    throw new NorrorelException(NorrorelExceptionCode.ToRefactor, "Found indexed property '" + name + "', but it was not of type IList or IDIctionary - please check");
                }
                // A plain last segment is set through the final PropertyInfo; a null propertyInfo
                // means no write happens.
                propertyInfo?.SetValue(leftObject, value);
            }
        }

        /// <summary>
        /// Resolves a dotted path such as Order.Lines[2].Price. On return, obj holds the final
        /// value, lastObject the object that owns the last step, lastIndex the index of the last
        /// segment, and the result is the last PropertyInfo. An empty cache makes it parse names
        /// and record each PropertyInfo; a filled cache makes it replay them.
        /// </summary>
        private static PropertyInfo GetPropertyInfo(ref object obj, string name, ref List<PropertyInfo> cachedPropertyInfos, ref object lastObject, ref object lastIndex)
        {
            // A null or empty list means nothing is cached yet, so the path is parsed by name.
            if (cachedPropertyInfos.IsNullOrEmpty())
            {
                cachedPropertyInfos = new List<PropertyInfo>();

                PropertyInfo propertyInfo = null;

                foreach (var partialname in name.Split('.'))
                {
                    // A null value part-way along the path ends the walk with no PropertyInfo and
                    // drops the partly built cache.
                    if (obj == null) { cachedPropertyInfos = null; return null; }

                    var type = obj.GetType();

                    var partialpath = partialname;
                    object tryindex = null;
                    lastIndex = null;

                    // A segment such as Lines[2] splits into the property Lines and the index 2,
                    // while Values[key] keeps "key" as a string. Only the first bracket pair in a
                    // segment is used.
                    if (partialpath.Contains("[") && partialpath.Contains("]"))
                    {
                        var indexsplit = partialpath.Split('[');
                        partialpath = indexsplit[0];
                        indexsplit = indexsplit[1].Split(']');
                        if (int.TryParse(indexsplit[0], out int i))
                        {
                            tryindex = lastIndex = i;
                        }
                        else
                        {
                            tryindex = lastIndex = indexsplit[0];
                        }
                    }

                    // Searches the runtime type by exact, case-sensitive public name, so
                    // properties declared on a derived object are found.
                    propertyInfo = type.GetProperty(partialpath);

                    if (propertyInfo == null)
                        throw new NorrorelException(NorrorelExceptionCode.ToRefactor, $"Couldn't find property '{partialpath}' in '{name}' on obj '{obj.GetType().Name}'");

                    // The ?. is needed because an earlier indexed segment has already set the
                    // cache to null.
                    cachedPropertyInfos?.Add(propertyInfo);

                    lastObject = obj;
                    obj = propertyInfo.GetValue(lastObject, null);

                    if (tryindex != null)
                    {
                        if (obj == null) { cachedPropertyInfos = null; return null; }

                        lastObject = obj;
                        // An indexed value depends on a key that a cached PropertyInfo chain
                        // cannot replay, so any index turns off the cache, and the next call
                        // parses the path again.
                        cachedPropertyInfos = null;

                        // IIndexed<string> is tried first for string keys, then IList for int
                        // indexes, then any IDictionary with the raw key.
                        if (obj is IIndexed<string> && tryindex is string)
                            obj = ((IIndexed<string>)obj)[(string)tryindex];
                        else if (obj is IList && tryindex is int)
                            obj = ((IList)obj)[(int)tryindex];
                        else if (obj is IDictionary)
                            obj = ((IDictionary)obj)[tryindex];
                        else
                        {
                            throw new NorrorelException(NorrorelExceptionCode.ToRefactor, "Found indexed property '" + name + "', but it was not of type IIndexed, IList, or IDIctionary - please check");
                        }
                    }
                }

                return propertyInfo;
            }

            // Replay path: the cached PropertyInfo objects are applied in order to the current
            // value, with no name lookups or index handling. A null value before the last step
            // returns null.
            var lastObj = cachedPropertyInfos.Last();

            foreach (var info in cachedPropertyInfos)
            {
                if (info == lastObj)
                {
                    // At the last step, lastObject gets the owner even when it is null, so
                    // SetNestedPropValue skips the write, yet the PropertyInfo is still returned.
                    lastObject = obj;
                    obj = obj == null ? null : info.GetValue(lastObject, null);
                    return info;
                }

                if (obj == null) return null;

                lastObject = obj;
                obj = info.GetValue(lastObject, null);
            }

            return null;
        }

        // All known NorrorelDomainObjects (including the base class) are registered in NorrorelDomainType
        public static Type GetDomainObjectTypeFromListObjectType(this Type listObject)
        {
            // If GetByType returns null, the result is null rather than an exception.
            return NorrorelDomainType.GetByType(listObject)?.DomainObjectType;
        }

        // All known NorrorelListObjects (including the base class) are registered in NorrorelDomainType
        public static Type GetListObjectTypeFromDomainObjectType(this Type domainObject)
        {
            // Mirrors the method above, reading ListObjectType from the same registration entry.
            return NorrorelDomainType.GetByType(domainObject)?.ListObjectType;
        }
    }
}
