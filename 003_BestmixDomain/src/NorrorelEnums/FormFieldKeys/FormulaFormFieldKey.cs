/*
 * Declares the form fields of formula screens as static keys of an enum-like type, and groups
 * those keys for callers. Each key carries three kinds of attribute: a default label, the domain
 * class and property name it represents, and one or more FormFieldSetting attributes with
 * mandatory and availability values, often limited to a domain type name of Ration, Recipe or
 * Product. The fields have no initializers, so they hold whatever value is assigned outside this
 * class, and the list helpers read them at call time. GetByName and the GetAllFor methods hand
 * work to inherited lookups, while the list builders return fixed subsets of keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.Attributes;
using Bestmix.Domain.DomainObjects.Formulas;
using Norrorel.Framework.Extensions;

namespace Bestmix.Domain.NorrorelEnums.FormFieldKeys
{
    /// <summary>
    /// Each public static field is one key. A field can carry several FormFieldSetting attributes
    /// with different DomainTypeName values, and then its mandatory and availability values differ
    /// by domain type. Keys whose setting has no DomainTypeName use one setting for every screen.
    /// The fourth FormFieldSetting argument is an empty string array on every attribute in this
    /// class.
    /// </summary>
    public class FormulaFormFieldKey : BestmixFormFieldKey
    {
        /// <summary>
        /// Code is SystemMandatory, both availability arguments are Disabled, and no DomainTypeName
        /// is given. Folder, Version, Site and AnimalType use the same pattern.
        /// </summary>
        [DefaultTranslation("Code")]
        [RepresentsProperty(typeof(Formula), "Code")]
        [FormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled, new string[] { })]
        public static FormulaFormFieldKey Code;

        /// <summary>
        /// The field is named Descr but binds Formula.Description. Its setting is
        /// MandatorySetting.Enabled with DecidedByMandatory for both availability arguments, the
        /// combination most keys in this class use, so availability is not a fixed value here.
        /// </summary>
        [DefaultTranslation("Description")]
        [RepresentsProperty(typeof(Formula), "Description")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { })]
        public static FormulaFormFieldKey Descr;

        /// <summary>
        /// ExtDescr binds Formula.ExtendedDescription with the same single, type-independent
        /// setting as Descr.
        /// </summary>
        [DefaultTranslation("Extended description")]
        [RepresentsProperty(typeof(Formula), "ExtendedDescription")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { })]
        public static FormulaFormFieldKey ExtDescr;

        /// <summary>
        /// Folder is SystemMandatory and Disabled on both availabilities, like Code.
        /// </summary>
        [DefaultTranslation("Folder")]
        [RepresentsProperty(typeof(Formula), "Folder")]
        [FormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled, new string[] { })]
        public static FormulaFormFieldKey Folder;

        /// <summary>
        /// Article declares its property against Recipe, but it has settings for both the Recipe
        /// and the Product domain type names. The class named in RepresentsProperty and the domain
        /// types listed in FormFieldSetting are declared independently.
        /// </summary>
        [DefaultTranslation("Article")]
        [RepresentsProperty(typeof(Recipe), "Article")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Recipe")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Product")]
        public static FormulaFormFieldKey Article;

        /// <summary>
        /// Version follows the SystemMandatory and Disabled pattern and binds Formula.Version.
        /// ActiveVersion and DefaultVersion, below, both bind a different property.
        /// </summary>
        [DefaultTranslation("Version")]
        [RepresentsProperty(typeof(Formula), "Version")]
        [FormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled, new string[] { })]
        public static FormulaFormFieldKey Version;

        /// <summary>
        /// ActiveVersion and DefaultVersion both represent Formula.ActiveVersion. Each key has
        /// settings only for its own domain types: Product here, and Recipe and Ration for
        /// DefaultVersion. As a result, the same property is labelled "Active version" on products
        /// and "Default version" on recipes and rations.
        /// </summary>
        [DefaultTranslation("Active version")]
        [RepresentsProperty(typeof(Formula), "ActiveVersion")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { }, DomainTypeName = "Product")]
        public static FormulaFormFieldKey ActiveVersion;

        [DefaultTranslation("Default version")]
        [RepresentsProperty(typeof(Formula), "ActiveVersion")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { }, DomainTypeName = "Recipe")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { }, DomainTypeName = "Ration")]
        public static FormulaFormFieldKey DefaultVersion;

        /// <summary>
        /// The Product and Recipe entries share the same mandatory and availability arguments. Only
        /// the Recipe entry also sets DefaultAvailabilityForEdit and DefaultAvailabilityForNew to
        /// false, so the default availability of this field differs between the two types.
        /// </summary>
        [DefaultTranslation("Version information")]
        [RepresentsProperty(typeof(Formula), "VersionInformation")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Product")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Recipe", DefaultAvailabilityForEdit = false, DefaultAvailabilityForNew = false)]
        public static FormulaFormFieldKey VersionInformation;

        /// <summary>
        /// Site uses the same SystemMandatory and Disabled pattern as Code.
        /// </summary>
        [DefaultTranslation("Site")]
        [RepresentsProperty(typeof(Formula), "Site")]
        [FormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled, new string[] { })]
        public static FormulaFormFieldKey Site;

        /// <summary>
        /// Customer uses MandatorySetting.Disabled, a Disabled first availability and an Enabled
        /// second availability, plus DefaultAvailabilityForNew = false. TotalWeightDM also pairs a
        /// Disabled first availability with that same override.
        /// </summary>
        [DefaultTranslation("Customer")]
        [RepresentsProperty(typeof(Formula), "Customer") ]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Disabled, AvailabilitySetting.Enabled, new string[] { }, DefaultAvailabilityForNew = false)]
        public static FormulaFormFieldKey Customer;

        /// <summary>
        /// Location binds the LocationCode property, and AnimalGroup below binds AnimalGroupCode.
        /// Both have settings only for Ration and Recipe.
        /// </summary>
        [DefaultTranslation("Location")]
        [RepresentsProperty(typeof(Formula), "LocationCode")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Ration")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Recipe")]
        public static FormulaFormFieldKey Location;

        [DefaultTranslation("Animal group")]
        [RepresentsProperty(typeof(Formula), "AnimalGroupCode")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Ration")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Recipe")]
        public static FormulaFormFieldKey AnimalGroup;

        /// <summary>
        /// Type binds Formula.DomainSubTypeName. Its single setting has no DomainTypeName and pairs
        /// MandatorySetting.Disabled with Enabled availability.
        /// </summary>
        [DefaultTranslation("Type")]
        [RepresentsProperty(typeof(Formula), "DomainSubTypeName")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { })]
        public static FormulaFormFieldKey Type;
        
        /// <summary>
        /// PushPullFramework is declared against Recipe and has a setting only for the Recipe
        /// domain type.
        /// </summary>
        [DefaultTranslation("Push / Pull framework")]
        [RepresentsProperty(typeof(Recipe), "PushPullFramework")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Recipe")]
        public static FormulaFormFieldKey PushPullFramework;
        
        /// <summary>
        /// Template binds Formula.FormulaTemplate. Like ModelAnimalGroup below, it is Disabled for
        /// mandatory with Enabled availability, for Ration and Recipe only.
        /// </summary>
        [DefaultTranslation("Template")]
        [RepresentsProperty(typeof(Formula), "FormulaTemplate")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { }, DomainTypeName = "Ration")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { }, DomainTypeName = "Recipe")]
        public static FormulaFormFieldKey Template;

        [DefaultTranslation("Model animal group")]
        [RepresentsProperty(typeof(Formula), "ModelAnimalGroup")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { }, DomainTypeName = "Ration")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { }, DomainTypeName = "Recipe")]
        public static FormulaFormFieldKey ModelAnimalGroup;

        /// <summary>
        /// AnimalType is SystemMandatory and Disabled on both availabilities, with no
        /// DomainTypeName.
        /// </summary>
        [DefaultTranslation("Animal type")]
        [RepresentsProperty(typeof(Formula), "AnimalType")]
        [FormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled, new string[] { })]
        public static FormulaFormFieldKey AnimalType;

        /// <summary>
        /// Status has three settings. Ration and Product use Enabled with DecidedByMandatory.
        /// Recipe uses SystemMandatory with both availabilities Disabled. The values read for this
        /// key therefore depend on which domain type is asked for.
        /// </summary>
        [DefaultTranslation("Status")]
        [RepresentsProperty(typeof(Formula), "Status")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Ration")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Product")]
        [FormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled, new string[] { }, DomainTypeName = "Recipe")]
        public static FormulaFormFieldKey Status;

        /// <summary>
        /// CopiedFrom is declared against Recipe and is Recipe-only, with Disabled mandatory and
        /// Enabled availability.
        /// </summary>
        [DefaultTranslation("Copied from")]
        [RepresentsProperty(typeof(Recipe), "CopiedFrom")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { }, DomainTypeName = "Recipe")]
        public static FormulaFormFieldKey CopiedFrom;

        /// <summary>
        /// ValidFrom, and ValidTill below, carry identical settings for Product and Recipe and none
        /// for Ration.
        /// </summary>
        [DefaultTranslation("Valid from")]
        [RepresentsProperty(typeof(Formula), "ValidFrom")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Product")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Recipe")]
        public static FormulaFormFieldKey ValidFrom;

        [DefaultTranslation("Valid till")]
        [RepresentsProperty(typeof(Formula), "ValidTill")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Product")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Recipe")]
        public static FormulaFormFieldKey ValidTill;
        
        /// <summary>
        /// LivestockStage is declared against Ration and has a Ration-only setting.
        /// GetAbsoluteRationSpecific and GetNonConcentrateRationSpecific both return it.
        /// </summary>
        [DefaultTranslation("Livestock stage")]
        [RepresentsProperty(typeof(Ration), "LivestockStage")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Ration")]
        public static FormulaFormFieldKey LivestockStage;
        
        /// <summary>
        /// Sequence has three identical settings, one each for Ration, Recipe and Product.
        /// </summary>
        [DefaultTranslation("Sequence")]
        [RepresentsProperty(typeof(Formula), "Sequence")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Ration")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Recipe")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Product")]
        public static FormulaFormFieldKey Sequence;

        /// <summary>
        /// The field name CustomerForReport binds Formula.ReportCustomer. It has settings for
        /// Ration and Recipe only.
        /// </summary>
        [DefaultTranslation("Customer info for report")]
        [RepresentsProperty(typeof(Formula), "ReportCustomer")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Ration")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Recipe")]
        public static FormulaFormFieldKey CustomerForReport;

        /// <summary>
        /// Memo has one type-independent setting, Enabled with DecidedByMandatory.
        /// </summary>
        [DefaultTranslation("Memo")]
        [RepresentsProperty(typeof(Formula), "Memo")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { })]
        public static FormulaFormFieldKey Memo;

        /// <summary>
        /// UsePriceListFrom pairs MandatorySetting.Disabled with DecidedByMandatory availability.
        /// The Recipe key further down uses the same combination.
        /// </summary>
        [DefaultTranslation("Use price list from")]
        [RepresentsProperty(typeof(Recipe), "PricelistSource")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Recipe")]
        public static FormulaFormFieldKey UsePriceListFrom;

        /// <summary>
        /// Tags binds Product.ProductTags and sets DefaultAvailabilityForNew to false and
        /// DefaultAvailabilityForEdit to true. ReferenceRecipe uses the same two overrides for the
        /// Recipe type.
        /// </summary>
        [DefaultTranslation("Tags")]
        [RepresentsProperty(typeof(Product), "ProductTags")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Product", DefaultAvailabilityForNew = false, DefaultAvailabilityForEdit = true)]
        public static FormulaFormFieldKey Tags;
        
        /// <summary>
        /// Pricelist binds Formula.IngredientPricelist with a setting that has no DomainTypeName.
        /// MaterialPriceList and ConcPricelist, below, are limited to Recipe and Ration
        /// respectively.
        /// </summary>
        [DefaultTranslation("Price list")]
        [RepresentsProperty(typeof(Formula), "IngredientPricelist")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { })]
        public static FormulaFormFieldKey Pricelist;
        
        /// <summary>
        /// MaterialPriceList is declared against Recipe and is Recipe-only.
        /// </summary>
        [DefaultTranslation("Packaging material price list")]
        [RepresentsProperty(typeof(Recipe), "MaterialPriceList")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Recipe")]
        public static FormulaFormFieldKey MaterialPriceList;        
        
        /// <summary>
        /// ConcPricelist binds Ration.ConcentrateIngredientPricelist, is Ration-only, and is one of
        /// the four keys GetConcentrateRationSpecific returns.
        /// </summary>
        [DefaultTranslation("Price list concentrate")]
        [RepresentsProperty(typeof(Ration), "ConcentrateIngredientPricelist")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Ration")]
        public static FormulaFormFieldKey ConcPricelist;
        
        /// <summary>
        /// TotalWeight binds Formula.VisualTotalWeight, is Ration-only, and is part of the list
        /// GetPercentualRationSpecific returns.
        /// </summary>
        [DefaultTranslation("Total weight")]
        [RepresentsProperty(typeof(Formula), "VisualTotalWeight")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Ration")]
        public static FormulaFormFieldKey TotalWeight;
          
        /// <summary>
        /// TotalWeightDM is Ration-only with a Disabled first availability and
        /// DefaultAvailabilityForNew = false. GetAbsoluteRationSpecific returns it rather than
        /// TotalWeight.
        /// </summary>
        [DefaultTranslation("Total weight DM")]
        [RepresentsProperty(typeof(Formula), "VisualTotalWeightDM")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.Disabled, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Ration", DefaultAvailabilityForNew = false)]
        public static FormulaFormFieldKey TotalWeightDM;
        
        /// <summary>
        /// BatchWeight is Enabled with DecidedByMandatory for Ration and Recipe, but
        /// SystemMandatory with both availabilities Disabled for Product.
        /// </summary>
        [DefaultTranslation("Batch weight")]
        [RepresentsProperty(typeof(Formula), "VisualBatchWeight")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Ration")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Recipe")]
        [FormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled, new string[] { }, DomainTypeName = "Product")]
        public static FormulaFormFieldKey BatchWeight;
        
        /// <summary>
        /// NetBatchWeight, Scrap and ApplyProductionParameters declare their properties against
        /// RecipeBase. Each has settings for both Recipe and Product.
        /// </summary>
        [DefaultTranslation("Net batch weight")]
        [RepresentsProperty(typeof(RecipeBase), "VisualNetBatchWeight")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { }, DomainTypeName = "Recipe")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { }, DomainTypeName = "Product")]
        public static FormulaFormFieldKey NetBatchWeight;
        
        /// <summary>
        /// Density is declared against Recipe but also has a Product setting, in the same way
        /// Article does.
        /// </summary>
        [DefaultTranslation("Density")]
        [RepresentsProperty(typeof(Recipe), "Density")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Recipe")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Product")]
        public static FormulaFormFieldKey Density;
        
        /// <summary>
        /// Scrap binds RecipeBase.VisualScrap with identical Recipe and Product settings.
        /// </summary>
        [DefaultTranslation("Scrap")]
        [RepresentsProperty(typeof(RecipeBase), "VisualScrap")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Recipe")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Product")]
        public static FormulaFormFieldKey Scrap;
        
        /// <summary>
        /// AllowManualAnalysis is Disabled for mandatory with Enabled availability, for both Recipe
        /// and Product.
        /// </summary>
        [DefaultTranslation("Allow manual analysis input")]
        [RepresentsProperty(typeof(Recipe), "AllowManualAnalysis")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { }, DomainTypeName = "Recipe")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { }, DomainTypeName = "Product")]
        public static FormulaFormFieldKey AllowManualAnalysis;
        
        /// <summary>
        /// ReferenceNutrient is Enabled with DecidedByMandatory for Ration and Recipe. For Product
        /// it switches to MandatorySetting.Disabled with Enabled availability.
        /// </summary>
        [DefaultTranslation("Reference nutrient")]
        [RepresentsProperty(typeof(Formula), "ReferenceNutrient")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Ration")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Recipe")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { }, DomainTypeName = "Product")]
        public static FormulaFormFieldKey ReferenceNutrient;
        
        /// <summary>
        /// OptimizePriceRefNutr binds Formula.OptimizeMinPricePerRefNutrFrontEnd for Ration and
        /// Recipe, with Disabled mandatory and Enabled availability.
        /// </summary>
        [DefaultTranslation("Optimize to min price/ref nutrient")]
        [RepresentsProperty(typeof(Formula), "OptimizeMinPricePerRefNutrFrontEnd")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { }, DomainTypeName = "Ration")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { }, DomainTypeName = "Recipe")]
        public static FormulaFormFieldKey OptimizePriceRefNutr;

        /// <summary>
        /// OptimizationOn binds the name property Ration.OptimizationOnName. It is Ration-only and
        /// is returned by GetConcentrateRationSpecific.
        /// </summary>
        [DefaultTranslation("Optimization on")]
        [RepresentsProperty(typeof(Ration), "OptimizationOnName")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { }, DomainTypeName = "Ration")]
        public static FormulaFormFieldKey OptimizationOn;
        
        /// <summary>
        /// ConcentrateRecipe is declared against Ration and is Ration-only. It is the first key
        /// GetConcentrateRationSpecific adds.
        /// </summary>
        [DefaultTranslation("Recipe for concentrate")]
        [RepresentsProperty(typeof(Ration), "ConcentrateRecipe")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Ration")]
        public static FormulaFormFieldKey ConcentrateRecipe;

        /// <summary>
        /// SaveRationAsIngredient, SaveRecipeAsIngredient and SaveProductAsIngredient all bind a
        /// property named SaveAsIngredient. The first declares it against Ration and the other two
        /// against Formula. Each has a setting for only its own domain type, so every type gets its
        /// own label for that property.
        /// </summary>
        [DefaultTranslation("Save ration as ingredient")]
        [RepresentsProperty(typeof(Ration), "SaveAsIngredient")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Ration")]
        public static FormulaFormFieldKey SaveRationAsIngredient;
        
        /// <summary>
        /// ProductionCost, Margin and AddedCost each have one setting without DomainTypeName. Each
        /// binds a Visual-prefixed property of Formula.
        /// </summary>
        [DefaultTranslation("Production cost")]
        [RepresentsProperty(typeof(Formula), "VisualProductionCost")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { })]
        public static FormulaFormFieldKey ProductionCost;

        [DefaultTranslation("Margin")]
        [RepresentsProperty(typeof(Formula), "VisualMargin")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { })]
        public static FormulaFormFieldKey Margin;

        [DefaultTranslation("Added cost")]
        [RepresentsProperty(typeof(Formula), "VisualAddedCost")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { })]
        public static FormulaFormFieldKey AddedCost;
        
        /// <summary>
        /// AddedCostConcentrate is Ration-only, unlike AddedCost above. It is one of the four keys
        /// GetConcentrateRationSpecific returns.
        /// </summary>
        [DefaultTranslation("Added cost concentrate")]
        [RepresentsProperty(typeof(Formula), "VisualAddedCostConcentrate")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Ration")]
        public static FormulaFormFieldKey AddedCostConcentrate;

        /// <summary>
        /// CompositionState, and CompositionStateInc below, bind Name-suffixed properties of Recipe
        /// and are Recipe-only with Enabled availability.
        /// </summary>
        [DefaultTranslation("Recipe composition")]
        [RepresentsProperty(typeof(Recipe), "CompositionStateName")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { }, DomainTypeName = "Recipe")]
        public static FormulaFormFieldKey CompositionState;
        
        [DefaultTranslation("When used as sub recipe")]
        [RepresentsProperty(typeof(Recipe), "CompositionStateIncName")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { }, DomainTypeName = "Recipe")]
        public static FormulaFormFieldKey CompositionStateInc;
        
        /// <summary>
        /// AllowUpdateAsSubDuringCopy and WhenUsedInMultiblend, below, are declared against Recipe
        /// and are Recipe-only, with Disabled mandatory and Enabled availability.
        /// </summary>
        [DefaultTranslation("Allow update as sub recipe when copying")]
        [RepresentsProperty(typeof(Recipe), "AllowUpdateAsSubDuringCopy")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { }, DomainTypeName = "Recipe")]
        public static FormulaFormFieldKey AllowUpdateAsSubDuringCopy;
        
        [DefaultTranslation("Type when used in multiblend")]
        [RepresentsProperty(typeof(Recipe), "WhenUsedInMultiblend")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { }, DomainTypeName = "Recipe")]
        public static FormulaFormFieldKey WhenUsedInMultiblend;
        
        /// <summary>
        /// AutocorrectHighestAmount has settings for Ration and Recipe. It is the one key returned
        /// by both GetPercentualRecipeSpecific and GetPercentualRationSpecific.
        /// </summary>
        [DefaultTranslation("Autocorrect highest amount")]
        [RepresentsProperty(typeof(Formula), "AutocorrectHighestAmount")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { }, DomainTypeName = "Ration")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { }, DomainTypeName = "Recipe")]
        public static FormulaFormFieldKey AutocorrectHighestAmount;

        /// <summary>
        /// ApplyProductionParameters binds RecipeBase.ApplyProductionParameters for Recipe and
        /// Product.
        /// </summary>
        [DefaultTranslation("Apply production parameters")]
        [RepresentsProperty(typeof(RecipeBase), "ApplyProductionParameters")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { }, DomainTypeName = "Recipe")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { }, DomainTypeName = "Product")]
        public static FormulaFormFieldKey ApplyProductionParameters;
        
        /// <summary>
        /// BlockedRecipe is declared against Recipe and is Recipe-only.
        /// </summary>
        [DefaultTranslation("Blocked recipe")]
        [RepresentsProperty(typeof(Recipe), "BlockedRecipe")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { }, DomainTypeName = "Recipe")]
        public static FormulaFormFieldKey BlockedRecipe;
        
        /// <summary>
        /// InclusionRate binds Formula.VisualInclusionRate, while InclusionRateDM below binds
        /// Formula.InclusionRate. Their settings differ as well: Enabled with DecidedByMandatory
        /// here, and Disabled with Enabled for InclusionRateDM, for both Recipe and Product.
        /// </summary>
        [DefaultTranslation("Inclusion rate")]
        [RepresentsProperty(typeof(Formula), "VisualInclusionRate")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Recipe")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Product")]
        public static FormulaFormFieldKey InclusionRate;

        [DefaultTranslation("Inclusion rate on DM")]
        [RepresentsProperty(typeof(Formula), "InclusionRate")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { }, DomainTypeName = "Recipe")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { }, DomainTypeName = "Product")]
        public static FormulaFormFieldKey InclusionRateDM;
        
        /// <summary>
        /// FeedingRate, and FeedingRateDM below, bind Visual-prefixed properties of Recipe and are
        /// Recipe-only.
        /// </summary>
        [DefaultTranslation("Feeding rate")]
        [RepresentsProperty(typeof(Recipe), "VisualFeedingRate")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Recipe")]
        public static FormulaFormFieldKey FeedingRate;
        
        [DefaultTranslation("Feeding rate on DM")]
        [RepresentsProperty(typeof(Recipe), "VisualFeedingRateDM")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Recipe")]
        public static FormulaFormFieldKey FeedingRateDM;
        
        /// <summary>
        /// Dimension and ProductMaster, below, are declared against Product and are Product-only.
        /// </summary>
        [DefaultTranslation("Dimension")]
        [RepresentsProperty(typeof(Product), "Dimension")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { }, DomainTypeName = "Product")]
        public static FormulaFormFieldKey Dimension;
        
        [DefaultTranslation("Product master")]
        [RepresentsProperty(typeof(Product), "ProductMaster")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { }, DomainTypeName = "Product")]
        public static FormulaFormFieldKey ProductMaster;
        
        [DefaultTranslation("Save recipe as ingredient")]
        [RepresentsProperty(typeof(Formula), "SaveAsIngredient")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Recipe")]
        public static FormulaFormFieldKey SaveRecipeAsIngredient;
        
        /// <summary>
        /// ApplyIngredientPriceWhenIncluded binds a Formula property but has a setting only for
        /// Recipe.
        /// </summary>
        [DefaultTranslation("Apply ingredient price when used as sub recipe")]
        [RepresentsProperty(typeof(Formula), "ApplyIngredientPriceWhenIncluded")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { }, DomainTypeName = "Recipe")]
        public static FormulaFormFieldKey ApplyIngredientPriceWhenIncluded;
                        
        /// <summary>
        /// EvaporationMethod binds the Name-suffixed property Formula.EvaporationMethodName for
        /// Recipe and Product.
        /// </summary>
        [DefaultTranslation("Evaporation method")]
        [RepresentsProperty(typeof(Formula), "EvaporationMethodName")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { }, DomainTypeName = "Recipe")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { }, DomainTypeName = "Product")]
        public static FormulaFormFieldKey EvaporationMethod;

        /// <summary>
        /// IgnoreIngredientRehydrationFactor is declared against Recipe but also has a Product
        /// setting.
        /// </summary>
        [DefaultTranslation("Ignore ingredient rehydration factor")]
        [RepresentsProperty(typeof(Recipe), "IgnoreIngredientRehydrationFactor")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { }, DomainTypeName = "Recipe")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { }, DomainTypeName = "Product")]
        public static FormulaFormFieldKey IgnoreIngredientRehydrationFactor;
        
        /// <summary>
        /// This field is named Recipe and binds Product.Recipe. Every typeof(Recipe) in this class
        /// still resolves to the domain class, because typeof looks up only type names and never
        /// fields.
        /// </summary>
        [DefaultTranslation("Recipe")]
        [RepresentsProperty(typeof(Product), "Recipe")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Product")]
        public static FormulaFormFieldKey Recipe;
        
        /// <summary>
        /// UseSwingConstraints binds Formula.SwingUseConstraints for Recipe and Product.
        /// ExcludeFromSwing, below, is Product-only.
        /// </summary>
        [DefaultTranslation("Apply swing constraints")]
        [RepresentsProperty(typeof(Formula), "SwingUseConstraints")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { }, DomainTypeName = "Recipe")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { }, DomainTypeName = "Product")]
        public static FormulaFormFieldKey UseSwingConstraints;
        
        [DefaultTranslation("Exclude from swing")]
        [RepresentsProperty(typeof(Product), "ExcludeFromSwing")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { }, DomainTypeName = "Product")]
        public static FormulaFormFieldKey ExcludeFromSwing;
        
        /// <summary>
        /// SaveProductAsIngredient binds the same Formula.SaveAsIngredient property as
        /// SaveRecipeAsIngredient, limited to the Product type.
        /// </summary>
        [DefaultTranslation("Save product as ingredient")]
        [RepresentsProperty(typeof(Formula), "SaveAsIngredient")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Product")]
        public static FormulaFormFieldKey SaveProductAsIngredient; 
        
        /// <summary>
        /// UsePriceOption, and UseAnalysisOption below, are declared against Product and are
        /// Product-only.
        /// </summary>
        [DefaultTranslation("Use historical/recalculated price")]
        [RepresentsProperty(typeof(Product), "UsePriceOption")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { }, DomainTypeName = "Product")]
        public static FormulaFormFieldKey UsePriceOption;
        
        [DefaultTranslation("Use historical/recalculated analysis")]
        [RepresentsProperty(typeof(Product), "UseAnalysisOption")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { }, DomainTypeName = "Product")]
        public static FormulaFormFieldKey UseAnalysisOption;
        
        /// <summary>
        /// ReferenceRecipe is Recipe-only and uses the same DefaultAvailabilityForNew false and
        /// DefaultAvailabilityForEdit true overrides as Tags.
        /// </summary>
        [DefaultTranslation("Reference recipe")]
        [RepresentsProperty(typeof(Recipe), "ReferenceRecipe")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { }, DomainTypeName = "Recipe", DefaultAvailabilityForNew = false, DefaultAvailabilityForEdit = true)]
        public static FormulaFormFieldKey ReferenceRecipe;

        /// <summary>
        /// Resolves a key by its name through the shared NorrorelEnum lookup for this type.
        /// </summary>
        public static FormulaFormFieldKey GetByName(string name)
        {
            return NorrorelEnum.GetByName<FormulaFormFieldKey>(name);
        }

        /// <summary>
        /// Every list builder creates a new list on each call and adds the static field values
        /// current at that moment. Callers can therefore change the result without affecting later
        /// calls. This one returns only AutocorrectHighestAmount.
        /// </summary>
        public static List<FormulaFormFieldKey> GetPercentualRecipeSpecific()
        {
            List<FormulaFormFieldKey> returnValue = new List<FormulaFormFieldKey>();
            returnValue.Add(AutocorrectHighestAmount);
            return returnValue;
        }
        
        /// <summary>
        /// The order of the Add calls is the order of the returned list: TotalWeight first, then
        /// AutocorrectHighestAmount.
        /// </summary>
        public static List<FormulaFormFieldKey> GetPercentualRationSpecific()
        {
            List<FormulaFormFieldKey> returnValue = new List<FormulaFormFieldKey>();
            returnValue.Add(TotalWeight);
            returnValue.Add(AutocorrectHighestAmount);
            return returnValue;
        }
        
        /// <summary>
        /// The absolute ration variant returns TotalWeightDM and LivestockStage. TotalWeight
        /// belongs to the percentual list and TotalWeightDM to this one.
        /// </summary>
        public static List<FormulaFormFieldKey> GetAbsoluteRationSpecific()
        {
            List<FormulaFormFieldKey> returnValue = new List<FormulaFormFieldKey>();
            returnValue.Add(TotalWeightDM);
            returnValue.Add(LivestockStage);
            return returnValue;
        }

        /// <summary>
        /// Returns ConcentrateRecipe, ConcPricelist, AddedCostConcentrate and OptimizationOn. Each
        /// of these four has Ration as its only domain type name.
        /// </summary>
        public static List<FormulaFormFieldKey> GetConcentrateRationSpecific()
        {
            List<FormulaFormFieldKey> returnValue = new List<FormulaFormFieldKey>();
            returnValue.Add(ConcentrateRecipe);
            returnValue.Add(ConcPricelist);
            returnValue.Add(AddedCostConcentrate);
            returnValue.Add(OptimizationOn);
            return returnValue;
        }

        /// <summary>
        /// Returns only LivestockStage. GetAbsoluteRationSpecific also includes it, so merging
        /// those two lists gives LivestockStage twice unless duplicates are removed.
        /// </summary>
        public static List<FormulaFormFieldKey> GetNonConcentrateRationSpecific()
        {
            List<FormulaFormFieldKey> returnValue = new List<FormulaFormFieldKey>();
            returnValue.Add(LivestockStage);
            return returnValue;
        }
        
        /// <summary>
        /// Passes BestmixDomainType.Ration and null to the inherited GetAllForDomainType. A
        /// dictionary holds one FormFieldSettingAttribute per key, so for keys with several
        /// settings, such as Status, that method decides which single attribute is returned.
        /// </summary>
        public static Dictionary<FormulaFormFieldKey, FormFieldSettingAttribute> GetAllForRation()
        {
            return GetAllForDomainType<FormulaFormFieldKey>(Domain.DomainTypes.BestmixDomainType.Ration, null);
        }
        
        /// <summary>
        /// Differs from GetAllForRation only in passing BestmixDomainType.Recipe. That value's name
        /// matches the "Recipe" DomainTypeName strings in the attributes above.
        /// </summary>
        public static Dictionary<FormulaFormFieldKey, FormFieldSettingAttribute> GetAllForRecipe()
        {
            return GetAllForDomainType<FormulaFormFieldKey>(Domain.DomainTypes.BestmixDomainType.Recipe, null);
        }
        
        /// <summary>
        /// The Product counterpart. Keys such as BatchWeight, Status and ReferenceNutrient carry
        /// Product-specific settings that differ from their Recipe ones.
        /// </summary>
        public static Dictionary<FormulaFormFieldKey, FormFieldSettingAttribute> GetAllForProduct()
        {
            return GetAllForDomainType<FormulaFormFieldKey>(Domain.DomainTypes.BestmixDomainType.Product, null);
        }
    }
}
