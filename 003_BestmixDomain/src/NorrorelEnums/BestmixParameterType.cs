namespace Bestmix.Domain.NorrorelEnums
{
    using System.Collections.Generic;
    using System.Linq;

    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;

    /// <summary>
    /// Describes a Bestmix parameter enum type.
    /// </summary>
    public class BestmixParameterType : NorrorelDomainSubType
    {
        /// <summary>
        /// Defines a numeric bestmix parameter type.
        /// </summary>
        [DefaultTranslation("Numeric")]
        [DisplaySequence(1)]
        [ImageName("Parameter")]
        public static BestmixParameterType NumericParameter;

        /// <summary>
        /// Defines a NumericFieldList bestmix parameter type.
        /// </summary>
        [DefaultTranslation("Numeric type field list")]
        [DisplaySequence(2)]
        [ImageName("Parameter")]
        public static BestmixParameterType NumericFieldListParameter;

        /// <summary>
        /// Defines a Text bestmix parameter type.
        /// </summary>
        [DefaultTranslation("Text")]
        [DisplaySequence(3)]
        [ImageName("Parameter")]
        public static BestmixParameterType TextParameter;

        /// <summary>
        /// Defines a TextFieldList bestmix parameter type.
        /// </summary>
        [DefaultTranslation("Text type field list")]
        [DisplaySequence(4)]
        [ImageName("Parameter")]
        public static BestmixParameterType TextFieldListParameter;

        /// <summary>
        /// Defines a Multilanguage text bestmix parameter type.
        /// </summary>
        [DefaultTranslation("Text multilingual")]
        [DisplaySequence(5)]
        [ImageName("Parameter")]
        public static BestmixParameterType MultiLanguageTextParameter;

        /// <summary>
        /// Defines a Multilanguage text FieldList bestmix parameter type.
        /// </summary>
        [DefaultTranslation("Text multilingual type field list")]
        [DisplaySequence(6)]
        [ImageName("Parameter")]
        public static BestmixParameterType MultiLanguageTextFieldListParameter;

        /// <summary>
        /// Defines a Bool bestmix parameter type.
        /// </summary>
        [DefaultTranslation("Boolean")]
        [DisplaySequence(7)]
        [ImageName("Parameter")]
        public static BestmixParameterType BoolParameter;

        /// <summary>
        /// Defines a Numeric price bestmix parameter type.
        /// </summary>
        [DefaultTranslation("Price")]
        [DisplaySequence(8)]
        [ImageName("Parameter")]
        public static BestmixParameterType PriceParameter;

        /// <summary>
        /// Defines a Numeric price Field List bestmix parameter type.
        /// </summary>
        [DefaultTranslation("Price type field list")]
        [DisplaySequence(9)]
        [ImageName("Parameter")]
        public static BestmixParameterType PriceFieldListParameter;

        /// <summary>
        /// Defines a Date bestmix parameter type.
        /// </summary>
        [DefaultTranslation("Date")]
        [DisplaySequence(10)]
        [ImageName("Parameter")]
        public static BestmixParameterType DateParameter;

        /// <summary>
        /// Defines a Table bestmix parameter type.
        /// </summary>
        [DefaultTranslation("Table")]
        [DisplaySequence(11)]
        [ImageName("Parameter")]
        public static BestmixParameterType TableParameter;

        /// <summary>
        /// Gets enum value from string value.
        /// </summary>
        /// <param name="bestmixParameterTypeName">Enum name.</param>
        /// <returns>Enum.</returns>
        public static NorrorelDataType GetNorrorelDataType(string bestmixParameterTypeName)
        {
            // A null name maps to null rather than throwing, so a missing parameter type yields no
            // data type instead of an exception.
            if (bestmixParameterTypeName == null)
            {
                return null;
            }

            // The match is on the exact, case-sensitive field name, so renaming a static field
            // here without updating the matching string breaks the mapping.
            return bestmixParameterTypeName switch
            {
                "NumericParameter" => NorrorelDataType.Numeric,
                "BoolParameter" => NorrorelDataType.Bool,
                "DateParameter" => NorrorelDataType.Date,
                "MultiLanguageTextParameter" => NorrorelDataType.MultiLanguageText,
                "NumericFieldListParameter" => NorrorelDataType.NumericFieldList,
                "PriceFieldListParameter" => NorrorelDataType.PriceFieldList,
                "PriceParameter" => NorrorelDataType.Price,
                "TableParameter" => NorrorelDataType.Table,
                "TextParameter" => NorrorelDataType.Text,
                "TextFieldListParameter" => NorrorelDataType.TextFieldList,
                "MultiLanguageTextFieldListParameter" => NorrorelDataType.MultiLanguageTextFieldList,
                _ => throw new System.NotImplementedException("Parameter type " + bestmixParameterTypeName +
                                                              " is not yet implemented!")
            };
        }

        /// <summary>
        /// Explicit cast to an NorrorelDataType.
        /// </summary>
        /// <param name="bestmixParameterType">Structure with the actual datatype.</param>
        /// <returns>Converted Datatype of the requested object.</returns>
        public static explicit operator NorrorelDataType(BestmixParameterType bestmixParameterType)
        {
            // A null parameter type casts to null; any other value is mapped through its Name, so
            // a type without an entry in the switch throws NotImplementedException on cast.
            return bestmixParameterType is null ? null : GetNorrorelDataType(bestmixParameterType.Name);
        }

        /// <summary>
        /// Get the default value of the parameter.
        /// </summary>
        /// <returns>Default value.</returns>
        public object Default()
        {
            // Types are compared by Name rather than by reference, so an instance that carries the
            // same name as a static field is treated the same way.
            if (Name == MultiLanguageTextParameter.Name)
            {
                // A fresh MultiLanguageText is created on each call, so callers never share one
                // mutable default instance.
                return new Norrorel.Framework.Blobs.MultiLanguageText();
            }

            if (Name == BoolParameter.Name)
            {
                // Booleans default to false rather than null, so a new boolean parameter always
                // holds a definite value.
                return false;
            }

            // Every other type, numeric, price, date, table and the field lists included, starts
            // with no value.
            return null;
        }

        /// <summary>
        /// Indicates if a parameter type is numeric.
        /// </summary>
        /// <param name="parameterTypeName">The Name of the parametertype.</param>
        /// <returns>bool.</returns>
        public static bool IsNumeric(string parameterTypeName)
        {
            // Price and price field list count as numeric here, so a price parameter passes any
            // check that accepts numeric values.
            return parameterTypeName == NumericParameter.Name ||
                   parameterTypeName == NumericFieldListParameter.Name || parameterTypeName == PriceParameter.Name ||
                   parameterTypeName == PriceFieldListParameter.Name;
        }

        /// <summary>
        /// Indicates if a parameter type is a table.
        /// </summary>
        /// <param name="parameterTypeName">The Name of the parametertype.</param>
        /// <returns>True if the paramtertype is a table.</returns>
        public static bool IsTable(string parameterTypeName)
        {
            // A null or unknown name returns false.
            return parameterTypeName == TableParameter.Name;
        }

        /// <summary>
        /// Returns the BestmixParameterType matching the name.
        /// </summary>
        /// <param name="name">The name of the BestmixParameterType.</param>
        /// <returns>The BestmixParameterType matching the name.</returns>
        public static BestmixParameterType GetByName(string name)
        {
            // Lookup is delegated to the framework base by name; behaviour on an unknown name
            // follows the base class.
            return GetByName<BestmixParameterType>(name);
        }

        /// <summary>
        /// Returns all BestmixParameterType items.
        /// </summary>
        /// <returns>A list of all BestmixParameterType.</returns>
        public static List<BestmixParameterType> GetAll()
        {
            // The set and order of the returned items come from the framework base.
            return GetAll<BestmixParameterType>();
        }

        /// <summary>
        /// Indicates if a parameter type is a field list type.
        /// </summary>
        /// <param name="name">The Name of the parametertype.</param>
        /// <returns>True if the parametertype is a field list.</returns>
        public static bool IsFieldListType(string name)
        {
            // Only the four field list variants are listed; a new field list type has to be added
            // here as well as in GetNorrorelDataType.
            string[] parameterTypes = new string[]
            {
                PriceFieldListParameter.Name,
                MultiLanguageTextFieldListParameter.Name,
                TextFieldListParameter.Name,
                NumericFieldListParameter.Name,
            };
            // A null name is not among the listed names, so it returns false.
            return parameterTypes.Contains(name);
        }
    }
}
