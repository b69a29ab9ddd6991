/*
 * Holds query filters as field-name to text pairs and renders them in two forms: a URL-style query
 * string, or an expression string of equality clauses joined by && for a given type. The static
 * factories each create a one-entry filter keyed by an interface property name. In the expression
 * form, each key is matched case-insensitively to a public instance property of the target type.
 * The value is then written as null, as an escaped string literal, or as a literal checked by the
 * type's converter. Keys that match no property add no clause, and if none match the result is
 * null.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Norrorel.Framework.Core
{
    /// <summary>
    /// Keys are property names and values are text. Adding the same key twice through a collection
    /// initializer throws, so each field appears at most once.
    /// </summary>
    public class ApiFilter : Dictionary<string, string>, IApiFilter
    {
        public static ApiFilter ForDomainType(string domainType)
        {
            return new ApiFilter { { nameof(IHasDomainType.DomainTypeName), domainType } };
        }

        public static ApiFilter ForFolderId(int folderid)
        {
            return new ApiFilter { { nameof(IHasFolderId.FolderId), $"{folderid}" } };
        }
        public static ApiFilter ForId(int id)
        {
            return new ApiFilter { { nameof(IHasId.Id), $"{id}" } };
        }

        /// <summary>
        /// The value is formatted with string interpolation, so other values use their ToString in
        /// the current culture. A null value becomes an empty string, which ToDynamicLinqString
        /// renders as null.
        /// </summary>
        public static ApiFilter ForField(string fieldname, object value)
        {
            return new ApiFilter { { fieldname, $"{value}" } };
        }

        /// <summary>
        /// Joins the pairs as key=value with &amp; after a leading ?, without escaping, and an
        /// empty filter gives just "?". Example: Id 5 and FolderId 2 give ?Id=5&amp;FolderId=2, in
        /// enumeration order.
        /// </summary>
        public override string ToString()
        {
            List<string> stringCollection = new List<string>();

            foreach (KeyValuePair<string, string> filter in this)
            {
                stringCollection.Add(filter.Key + "=" + filter.Value);
            }

            return "?" + string.Join("&", stringCollection);
        }

        public string ToDynamicLinqString<T>()
        {
            return ToDynamicLinqString(typeof(T));
        }

        public string ToDynamicLinqString(System.Type t)
        {
            List<string> stringCollection = new List<string>();

            // Upper-casing the names lets a key such as "folderid" match FolderId. Two public
            // properties whose names differ only in case make ToDictionary throw.
            var properties = t
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .ToDictionary(x => x.Name.ToUpperInvariant(), x => x);

            foreach (KeyValuePair<string, string> filter in this)
            {
                var matchingProperty = properties.GetValueForKey(filter.Key.ToUpperInvariant());
                if (matchingProperty != null)
                {
                    if (matchingProperty.PropertyType == typeof(string))
                    {
                        // A null or empty value compares against null rather than against an empty
                        // string.
                        string valuePart = string.IsNullOrEmpty(filter.Value) ? "null" : ToStringLiteral(filter.Value);
                        stringCollection.Add(matchingProperty.Name + "==" + valuePart);
                    }
                    else
                    {

                        string valuePart = string.IsNullOrEmpty(filter.Value) ? "null" : ToTypedLiteral(matchingProperty.PropertyType, filter.Value);
                        stringCollection.Add(matchingProperty.Name + "==" + valuePart);
                    }
                }
            }

            // With no matched key the result is null, not an empty string.
            if (!stringCollection.Any())
            {
                return null;
            }

            // Example: Id "5" and Name a"b on a type with an int Id and a string Name give Id==5
            // && Name=="a\"b".
            return string.Join(" && ", stringCollection);
        }

        private static string ToStringLiteral(string value)
        {
            // Backslashes are doubled before quotes are escaped. The other order would double the
            // backslash added in front of each quote.
            return "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        private static string ToTypedLiteral(System.Type propertyType, string value)
        {
            // Conversion only checks the value, throwing if it does not parse for the type; the
            // original text is what goes into the expression, quoted for date and GUID types.
            TypeDescriptor.GetConverter(propertyType).ConvertFromInvariantString(value);
            // Unwrapping Nullable makes DateTime?, DateTimeOffset? and Guid? quoted like their
            // plain types. Numbers such as 5 stay bare.
            System.Type underlyingType = System.Nullable.GetUnderlyingType(propertyType) ?? propertyType;
            if (underlyingType == typeof(System.DateTime) || underlyingType == typeof(System.DateTimeOffset) || underlyingType == typeof(System.Guid))
            {
                return ToStringLiteral(value);
            }
            return value;
        }
    }
}
