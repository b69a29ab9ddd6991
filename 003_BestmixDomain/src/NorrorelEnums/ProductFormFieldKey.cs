/*
 * Maps the fields of the product form to properties of the Product domain object. Each key has a
 * default label, and a RepresentsProperty attribute names the Product property it stands for as a
 * string. The class extends NorrorelFormFieldKey, hides its Identifier with "PFF", which matches
 * the prefix of every key name here, and adds typed lookups by name and for the whole set.
 * Property names are plain string literals, so renaming a Product property leaves these keys
 * pointing at the old name unless the string is updated too.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Bestmix.Domain.NorrorelEnums
{
    public class ProductFormFieldKey : NorrorelFormFieldKey
    {
        // PFF
        [DefaultTranslation("Code")]
        [RepresentsProperty(typeof(Bestmix.Domain.DomainObjects.Formulas.Product), "Code")]
        public static ProductFormFieldKey PFF_Code;

        /// <summary>
        /// The key name is shortened, but the mapped property is the full "Description". Code that
        /// goes from key to property must use the attribute, not the key name.
        /// </summary>
        [DefaultTranslation("Description")]
        [RepresentsProperty(typeof(Bestmix.Domain.DomainObjects.Formulas.Product), "Description")]
        public static ProductFormFieldKey PFF_Descr;

        /// <summary>
        /// ExtDescr maps to "ExtendedDescription". This is another key whose name differs from its
        /// property.
        /// </summary>
        [DefaultTranslation("Extended description")]
        [RepresentsProperty(typeof(Bestmix.Domain.DomainObjects.Formulas.Product), "ExtendedDescription")]
        public static ProductFormFieldKey PFF_ExtDescr;

        [DefaultTranslation("Folder")]
        [RepresentsProperty(typeof(Bestmix.Domain.DomainObjects.Formulas.Product), "Folder")]
        public static ProductFormFieldKey PFF_Folder;

        [DefaultTranslation("Version")]
        [RepresentsProperty(typeof(Bestmix.Domain.DomainObjects.Formulas.Product), "Version")]
        public static ProductFormFieldKey PFF_Version;

        [DefaultTranslation("Active version")]
        [RepresentsProperty(typeof(Bestmix.Domain.DomainObjects.Formulas.Product), "ActiveVersion")]
        public static ProductFormFieldKey PFF_ActiveVersion;

        [DefaultTranslation("Site")]
        [RepresentsProperty(typeof(Bestmix.Domain.DomainObjects.Formulas.Product), "Site")]
        public static ProductFormFieldKey PFF_Site;

        [DefaultTranslation("Customer")]
        [RepresentsProperty(typeof(Bestmix.Domain.DomainObjects.Formulas.Product), "Customer")]
        public static ProductFormFieldKey PFF_Customer;

        /// <summary>
        /// The "Type" label maps to DomainSubTypeName, not a property called Type.
        /// </summary>
        [DefaultTranslation("Type")]
        [RepresentsProperty(typeof(Bestmix.Domain.DomainObjects.Formulas.Product), "DomainSubTypeName")]
        public static ProductFormFieldKey PFF_Type;

        [DefaultTranslation("Animal type")]
        [RepresentsProperty(typeof(Bestmix.Domain.DomainObjects.Formulas.Product), "AnimalType")]
        public static ProductFormFieldKey PFF_AnimalType;

        [DefaultTranslation("Version information")]
        [RepresentsProperty(typeof(Bestmix.Domain.DomainObjects.Formulas.Product), "VersionInformation")]
        public static ProductFormFieldKey PFF_VersionInformation;

        [DefaultTranslation("Memo")]
        [RepresentsProperty(typeof(Bestmix.Domain.DomainObjects.Formulas.Product), "Memo")]
        public static ProductFormFieldKey PFF_Memo;

        /// <summary>
        /// The key name says Pricelist, but the property is IngredientPricelist.
        /// </summary>
        [DefaultTranslation("Price list")]
        [RepresentsProperty(typeof(Bestmix.Domain.DomainObjects.Formulas.Product), "IngredientPricelist")]
        public static ProductFormFieldKey PFF_Pricelist;

        /// <summary>
        /// Points at VisualBatchWeight, not a property named BatchWeight.
        /// </summary>
        [DefaultTranslation("Batch weight")]
        [RepresentsProperty(typeof(Bestmix.Domain.DomainObjects.Formulas.Product), "VisualBatchWeight")]
        public static ProductFormFieldKey PFF_BatchWeight;

        [DefaultTranslation("Reference nutrient")]
        [RepresentsProperty(typeof(Bestmix.Domain.DomainObjects.Formulas.Product), "ReferenceNutrient")]
        public static ProductFormFieldKey PFF_ReferenceNutrient;

        [DefaultTranslation("Production cost")]
        [RepresentsProperty(typeof(Bestmix.Domain.DomainObjects.Formulas.Product), "ProductionCost")]
        public static ProductFormFieldKey PFF_ProductionCost;

        [DefaultTranslation("Margin")]
        [RepresentsProperty(typeof(Bestmix.Domain.DomainObjects.Formulas.Product), "Margin")]
        public static ProductFormFieldKey PFF_Margin;

        [DefaultTranslation("Added cost")]
        [RepresentsProperty(typeof(Bestmix.Domain.DomainObjects.Formulas.Product), "AddedCost")]
        public static ProductFormFieldKey PFF_AddedCost;

        [DefaultTranslation("Inclusion rate")]
        [RepresentsProperty(typeof(Bestmix.Domain.DomainObjects.Formulas.Product), "InclusionRate")]
        public static ProductFormFieldKey PFF_InclusionRate;

        /// <summary>
        /// Same label as inclusion rate with "on DM" added. It maps to its own property,
        /// InclusionRateDM.
        /// </summary>
        [DefaultTranslation("Inclusion rate on DM")]
        [RepresentsProperty(typeof(Bestmix.Domain.DomainObjects.Formulas.Product), "InclusionRateDM")]
        public static ProductFormFieldKey PFF_InclusionRateDM;

        /// <summary>
        /// ValidFrom and ValidTill below are separate keys, each tied to its own Product property.
        /// </summary>
        [DefaultTranslation("Valid from")]
        [RepresentsProperty(typeof(Bestmix.Domain.DomainObjects.Formulas.Product), "ValidFrom")]
        public static ProductFormFieldKey PFF_ValidFrom;

        [DefaultTranslation("Valid till")]
        [RepresentsProperty(typeof(Bestmix.Domain.DomainObjects.Formulas.Product), "ValidTill")]
        public static ProductFormFieldKey PFF_ValidTill;

        [DefaultTranslation("Dimension")]
        [RepresentsProperty(typeof(Bestmix.Domain.DomainObjects.Formulas.Product), "Dimension")]
        public static ProductFormFieldKey PFF_Dimension;

        [DefaultTranslation("Product master")]
        [RepresentsProperty(typeof(Bestmix.Domain.DomainObjects.Formulas.Product), "ProductMaster")]
        public static ProductFormFieldKey PFF_ProductMaster;

        /// <summary>
        /// Static 'new' hides the base Identifier. Reading it through this class gives "PFF",
        /// matching the PFF_ prefix of the field names.
        /// </summary>
        public static new string Identifier { get { return "PFF"; } }

        /// <summary>
        /// Casts the generic lookup's result to this key type for callers.
        /// </summary>
        public static new ProductFormFieldKey GetByName(string name)
        {
            return (ProductFormFieldKey)NorrorelEnum.GetByName<ProductFormFieldKey>(name);
        }
        /// <summary>
        /// Returns the typed list from the base generic, so callers need no cast per element.
        /// </summary>
        public static new System.Collections.Generic.List<ProductFormFieldKey> GetAll()
        {
            return NorrorelEnum.GetAll<ProductFormFieldKey>();
        }
    }
}
