/*
 * Reads child elements of an XElement as typed values or as lists, for the XML import
 * transformations.
 */
using System.Xml.Linq;
using System.Globalization;

namespace Bestmix.ImportExport.Domain.Transformations.Helpers
{
    public static class ImportExportXmlTransformationHelper
    {
        /// <summary>
        /// A missing or empty child gives default(T). DateTime? is parsed in the current culture,
        /// double? and int? invariantly, and other types through Convert.ChangeType, which plain
        /// double and int also take because they are not nullable. Cast and format errors are
        /// rethrown with the element name.
        /// </summary>
        public static T GetXMLElementValue<T>(this XElement element, string propertyName)
        {
            var xmlElement = element.Element(propertyName);

            if (xmlElement != null && !string.IsNullOrEmpty(xmlElement.Value))
            {
                try
                {
                    if (Nullable.GetUnderlyingType(typeof(T)) == typeof(DateTime))
                    {
                        return (T)(object)DateTime.Parse(xmlElement.Value);
                    }
                    else if (Nullable.GetUnderlyingType(typeof(T)) == typeof(double))
                    {
                        return (T)(object)double.Parse(xmlElement.Value, CultureInfo.InvariantCulture);
                    }
                    else if (Nullable.GetUnderlyingType(typeof(T)) == typeof(int))
                    {
                        return (T)(object)int.Parse(xmlElement.Value, CultureInfo.InvariantCulture);
                    }
                    

                    return (T)Convert.ChangeType(xmlElement.Value, typeof(T));
                }
                catch (InvalidCastException)
                {
                    throw new InvalidCastException($"Cannot convert attribute '{propertyName}' value to type '{typeof(T)}'.");
                }
                catch (FormatException)
                {
                    throw new FormatException($"Invalid format for attribute '{propertyName}'.");
                }
            }
            return default;
        }

        public static List<XElement> GetXMLElementValues(this XElement element, string propertyName)
        {
            if (element == null)
            {
                return null;
            }

            // GetXMLElementValue needs an exact name, but this method matches direct children by
            // local name, ignoring case and namespace; a null element gives null.
            var xmlElement = element.Elements().Where(p => string.Equals(p.Name.LocalName, propertyName, StringComparison.OrdinalIgnoreCase)).ToList();

            return xmlElement;
        }
    }
}
