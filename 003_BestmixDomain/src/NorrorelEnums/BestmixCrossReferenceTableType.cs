/*
 * Defines a fixed set of named cross-reference table kinds as static members of a domain sub-type,
 * each tagged with a default label, a display position, an image name and sometimes a required
 * feature. Two lookups translate a table kind into the matching `BestmixDomainType`: an explicit
 * conversion that takes an instance, and a static method that takes a bare name string. Both work
 * by comparing against each member's `Name` in a fixed chain and throw when nothing matches. A
 * third method lists the available kinds and can leave out the dimension table. Adding a member
 * means adding a branch to both lookups.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Each public static field of this class is one value of a string-keyed enumeration. The
    /// fields have no initializers here, yet both conversions read `.Name` from every field they
    /// pass, so the fields must be populated before any lookup runs, or a `NullReferenceException`
    /// follows.
    /// </summary>
    public class BestmixCrossReferenceTableType : NorrorelDomainSubType
    {
        /// <summary>
        /// Every member repeats the same attribute pattern: an untranslated label, a unique
        /// `DisplaySequence` running 1 to 44 without gaps, and the same image name. Keep the
        /// sequence contiguous when inserting a member, and give it a branch in both lookups below.
        /// </summary>
        [DefaultTranslation("Site")]
        [DisplaySequence(1)]
        [ImageName("CrossReferenceTable")]
        public static BestmixCrossReferenceTableType SiteCrossReferenceTable;

        [DefaultTranslation("Animal type")]
        [DisplaySequence(2)]
        [ImageName("CrossReferenceTable")]
        public static BestmixCrossReferenceTableType AnimalTypeCrossReferenceTable;

        [DefaultTranslation("Customer")]
        [DisplaySequence(3)]
        [ImageName("CrossReferenceTable")]
        public static BestmixCrossReferenceTableType CustomerCrossReferenceTable;

        [DefaultTranslation("Nutrient")]
        [DisplaySequence(4)]
        [ImageName("CrossReferenceTable")]
        public static BestmixCrossReferenceTableType NutrientCrossReferenceTable;

        [DefaultTranslation("Ingredient")]
        [DisplaySequence(5)]
        [ImageName("CrossReferenceTable")]
        public static BestmixCrossReferenceTableType IngredientCrossReferenceTable;

        [DefaultTranslation("Ingredient price list")]
        [DisplaySequence(6)]
        [ImageName("CrossReferenceTable")]
        public static BestmixCrossReferenceTableType IngredientPricelistCrossReferenceTable;

        [DefaultTranslation("Coefficient set")]
        [DisplaySequence(7)]
        [ImageName("CrossReferenceTable")]
        public static BestmixCrossReferenceTableType CoefficientSetCrossReferenceTable;

        [DefaultTranslation("Recipe")]
        [DisplaySequence(8)]
        [ImageName("CrossReferenceTable")]
        public static BestmixCrossReferenceTableType RecipeCrossReferenceTable;

        /// <summary>
        /// `RequiredFeature` with "Feed" is attached to this member and to the three other
        /// ration-related members (templates and projects). The recipe counterparts carry no such
        /// attribute.
        /// </summary>
        [DefaultTranslation("Ration")]
        [DisplaySequence(9)]
        [ImageName("CrossReferenceTable")]
        [RequiredFeature(new[] { "Feed" })]
        public static BestmixCrossReferenceTableType RationCrossReferenceTable;

        /// <summary>
        /// Display position 10 does not match its place in the lookups. There it is tested after
        /// the ingredient template, which is harmless because each test is an exact name match and
        /// order only matters if two members shared a name.
        /// </summary>
        [DefaultTranslation("Product master")]
        [DisplaySequence(10)]
        [ImageName("CrossReferenceTable")]
        public static BestmixCrossReferenceTableType ProductMasterCrossReferenceTable;

        [DefaultTranslation("Forecast list")]
        [DisplaySequence(11)]
        [ImageName("CrossReferenceTable")]
        public static BestmixCrossReferenceTableType ForecastListCrossReferenceTable;

        [DefaultTranslation("Unit")]
        [DisplaySequence(12)]
        [ImageName("CrossReferenceTable")]
        public static BestmixCrossReferenceTableType UnitCrossReferenceTable;

        [DefaultTranslation("Parameter")]
        [DisplaySequence(13)]
        [ImageName("CrossReferenceTable")]
        public static BestmixCrossReferenceTableType ParameterCrossReferenceTable;

        [DefaultTranslation("Library")]
        [DisplaySequence(14)]
        [ImageName("CrossReferenceTable")]
        public static BestmixCrossReferenceTableType LibraryCrossReferenceTable;

        [DefaultTranslation("Coefficient")]
        [DisplaySequence(15)]
        [ImageName("CrossReferenceTable")]
        public static BestmixCrossReferenceTableType CoefficientCrossReferenceTable;

        [DefaultTranslation("Lookup table")]
        [DisplaySequence(16)]
        [ImageName("CrossReferenceTable")]
        public static BestmixCrossReferenceTableType LookupTableCrossReferenceTable;

        [DefaultTranslation("Report definition")]
        [DisplaySequence(17)]
        [ImageName("CrossReferenceTable")]
        public static BestmixCrossReferenceTableType ReportDefinitionCrossReferenceTable;

        [DefaultTranslation("Equation")]
        [DisplaySequence(18)]
        [ImageName("CrossReferenceTable")]
        public static BestmixCrossReferenceTableType EquationCrossReferenceTable;

        [DefaultTranslation("Sample")]
        [DisplaySequence(19)]
        [ImageName("CrossReferenceTable")]
        public static BestmixCrossReferenceTableType SampleCrossReferenceTable;

        [DefaultTranslation("Unit system")]
        [DisplaySequence(20)]
        [ImageName("CrossReferenceTable")]
        public static BestmixCrossReferenceTableType UnitSystemCrossReferenceTable;

        [DefaultTranslation("Lab")]
        [DisplaySequence(21)]
        [ImageName("CrossReferenceTable")]
        public static BestmixCrossReferenceTableType LabCrossReferenceTable;

        [DefaultTranslation("Origin")]
        [DisplaySequence(22)]
        [ImageName("CrossReferenceTable")]
        public static BestmixCrossReferenceTableType OriginCrossReferenceTable;

        /// <summary>
        /// The field name says data language while the default label is just "Language". The
        /// lookups key on the field's `Name` and return `BestmixDomainType.DataLanguage`, not on
        /// the label.
        /// </summary>
        [DefaultTranslation("Language")]
        [DisplaySequence(23)]
        [ImageName("CrossReferenceTable")]
        public static BestmixCrossReferenceTableType DataLanguageCrossReferenceTable;

        [DefaultTranslation("Ingredient template")]
        [DisplaySequence(24)]
        [ImageName("CrossReferenceTable")]
        public static BestmixCrossReferenceTableType IngredientTemplateCrossReferenceTable;

        /// <summary>
        /// Attribute order differs from most members (`RequiredFeature` before `ImageName`).
        /// Attribute order on a field carries no meaning in C#, so this member is tagged the same
        /// way as the others.
        /// </summary>
        [DefaultTranslation("Production line")]
        [DisplaySequence(25)]
        [RequiredFeature(new[] { "Procision" })]
        [ImageName("CrossReferenceTable")]
        public static BestmixCrossReferenceTableType ProductionLineCrossReferenceTable;

        [DefaultTranslation("Status")]
        [DisplaySequence(26)]
        [ImageName("CrossReferenceTable")]
        public static BestmixCrossReferenceTableType StatusCrossReferenceTable;

        /// <summary>
        /// The field is named for lot packaging while the label reads "Packaging". It also requires
        /// the "Procision" feature, like the production line member.
        /// </summary>
        [DefaultTranslation("Packaging")]
        [DisplaySequence(27)]
        [RequiredFeature(new[] { "Procision" })]
        [ImageName("CrossReferenceTable")]
        public static BestmixCrossReferenceTableType LotPackagingCrossReferenceTable;

        [DefaultTranslation("Declaration ingredient")]
        [DisplaySequence(28)]
        [ImageName("CrossReferenceTable")]
        public static BestmixCrossReferenceTableType DeclarationIngredientCrossReferenceTable;

        [DefaultTranslation("Declaration category")]
        [DisplaySequence(29)]
        [ImageName("CrossReferenceTable")]
        public static BestmixCrossReferenceTableType DeclarationCategoryCrossReferenceTable;

        /// <summary>
        /// Maps to `BestmixDomainType.Stocklist`, with a lowercase "l" in the target, so a search
        /// for "StockList" will not find the domain side.
        /// </summary>
        [DefaultTranslation("Stock list")]
        [DisplaySequence(30)]
        [ImageName("CrossReferenceTable")]
        public static BestmixCrossReferenceTableType StockListCrossReferenceTable;

        /// <summary>
        /// Carries its own "Dimension" feature attribute. `GetPossibleCrossReferenceTables`
        /// separately drops this member when its flag is false, so the two mechanisms are
        /// independent.
        /// </summary>
        [DefaultTranslation("Dimension")]
        [RequiredFeature(new[] { "Dimension" })]
        [DisplaySequence(31)]
        [ImageName("CrossReferenceTable")]
        public static BestmixCrossReferenceTableType DimensionCrossReferenceTable;

        [DefaultTranslation("Recipe template")]
        [DisplaySequence(32)]
        [ImageName("CrossReferenceTable")]
        public static BestmixCrossReferenceTableType RecipeTemplateCrossReferenceTable;

        /// <summary>
        /// Ration template, gated on the "Feed" feature like the ration itself.
        /// </summary>
        [DefaultTranslation("Ration template")]
        [DisplaySequence(33)]
        [ImageName("CrossReferenceTable")]
        [RequiredFeature(new[] { "Feed" })]
        public static BestmixCrossReferenceTableType RationTemplateCrossReferenceTable;

        [DefaultTranslation("Recipe project template")]
        [DisplaySequence(34)]
        [ImageName("CrossReferenceTable")]
        public static BestmixCrossReferenceTableType RecipeProjectTemplateCrossReferenceTable;

        /// <summary>
        /// Ration project template, gated on "Feed".
        /// </summary>
        [DefaultTranslation("Ration project template")]
        [DisplaySequence(35)]
        [ImageName("CrossReferenceTable")]
        [RequiredFeature(new[] { "Feed" })]
        public static BestmixCrossReferenceTableType RationProjectTemplateCrossReferenceTable;

        [DefaultTranslation("Recipe project")]
        [DisplaySequence(36)]
        [ImageName("CrossReferenceTable")]
        public static BestmixCrossReferenceTableType RecipeProjectCrossReferenceTable;

        /// <summary>
        /// Ration project, gated on "Feed".
        /// </summary>
        [DefaultTranslation("Ration project")]
        [DisplaySequence(37)]
        [ImageName("CrossReferenceTable")]
        [RequiredFeature(new[] { "Feed" })]
        public static BestmixCrossReferenceTableType RationProjectCrossReferenceTable;

        [DefaultTranslation("Recipe price list")]
        [DisplaySequence(38)]
        [ImageName("CrossReferenceTable")]
        public static BestmixCrossReferenceTableType RecipePricelistCrossReferenceTable;

        [DefaultTranslation("Dosing place")]
        [DisplaySequence(39)]
        [ImageName("CrossReferenceTable")]
        public static BestmixCrossReferenceTableType DosingPlaceCrossReferenceTable;

        /// <summary>
        /// The lookups map this member to `BestmixDomainType.RecipeMultiblend`, not to a type named
        /// after multiblend projects.
        /// </summary>
        [DefaultTranslation("Multiblend project")]
        [DisplaySequence(40)]
        [ImageName("CrossReferenceTable")]
        public static BestmixCrossReferenceTableType MultiblendProjectCrossReferenceTable;

        [DefaultTranslation("Allergen")]
        [DisplaySequence(41)]
        [ImageName("CrossReferenceTable")]
        public static BestmixCrossReferenceTableType AllergenCrossReferenceTable;

        [DefaultTranslation("Declaration sets")]
        [DisplaySequence(42)]
        [ImageName("CrossReferenceTable")]
        public static BestmixCrossReferenceTableType DeclarationSetCrossReferenceTable;

        [DefaultTranslation("Declaration methods")]
        [DisplaySequence(43)]
        [ImageName("CrossReferenceTable")]
        public static BestmixCrossReferenceTableType DeclarationMethodCrossReferenceTable;

        /// <summary>
        /// Last member, sequence 44. A new member placed after it would take 45 and needs matching
        /// branches before both `throw` statements.
        /// </summary>
        [DefaultTranslation("Claim")]
        [DisplaySequence(44)]
        [ImageName("CrossReferenceTable")]
        public static BestmixCrossReferenceTableType ClaimCrossReferenceTable;

        /// <summary>
        /// Explicit conversion from a table kind to its domain type. It runs a linear chain of
        /// string comparisons on `Name`, so cost grows with the member count, and the first
        /// matching branch wins. Example: casting `RationCrossReferenceTable` skips the eight
        /// earlier tests and returns `BestmixDomainType.Ration` on the ninth.
        /// </summary>
        public static explicit operator NorrorelDomainType(BestmixCrossReferenceTableType bestmixCrossReferenceTableType)
        {
            // The cast to `object` forces a reference null test that ignores any `==` operator
            // defined on the class hierarchy. A null argument ends here with
            // `NotImplementedException` rather than a `NullReferenceException` on `.Name` below.
            if ((object)bestmixCrossReferenceTableType == null) throw new NotImplementedException("Relation table type cannot be null. Forgot to add new member in this enum?");

            // Comparison is by `Name` string, not by reference, so a different instance carrying
            // the same name converts the same way. String `==` is ordinal and case-sensitive.
            if (bestmixCrossReferenceTableType.Name == SiteCrossReferenceTable.Name)
                return BestmixDomainType.Site;
            if (bestmixCrossReferenceTableType.Name == AnimalTypeCrossReferenceTable.Name)
                return BestmixDomainType.AnimalType;
            if (bestmixCrossReferenceTableType.Name == CustomerCrossReferenceTable.Name)
                return BestmixDomainType.Customer;
            if (bestmixCrossReferenceTableType.Name == NutrientCrossReferenceTable.Name)
                return BestmixDomainType.Nutrient;
            if (bestmixCrossReferenceTableType.Name == IngredientCrossReferenceTable.Name)
                return BestmixDomainType.Ingredient;
            if (bestmixCrossReferenceTableType.Name == IngredientPricelistCrossReferenceTable.Name)
                return BestmixDomainType.IngredientPricelist;
            if (bestmixCrossReferenceTableType.Name == CoefficientSetCrossReferenceTable.Name)
                return BestmixDomainType.CoefficientSet;
            if (bestmixCrossReferenceTableType.Name == RecipeCrossReferenceTable.Name)
                return BestmixDomainType.Recipe;
            if (bestmixCrossReferenceTableType.Name == RationCrossReferenceTable.Name)
                return BestmixDomainType.Ration;
            if (bestmixCrossReferenceTableType.Name == ForecastListCrossReferenceTable.Name)
                return BestmixDomainType.ForecastList;
            if (bestmixCrossReferenceTableType.Name == UnitCrossReferenceTable.Name)
                return BestmixDomainType.Unit;
            if (bestmixCrossReferenceTableType.Name == ParameterCrossReferenceTable.Name)
                return BestmixDomainType.Parameter;
            if (bestmixCrossReferenceTableType.Name == LibraryCrossReferenceTable.Name)
                return BestmixDomainType.Library;
            if (bestmixCrossReferenceTableType.Name == CoefficientCrossReferenceTable.Name)
                return BestmixDomainType.Coefficient;
            if (bestmixCrossReferenceTableType.Name == LookupTableCrossReferenceTable.Name)
                return BestmixDomainType.LookupTable;
            if (bestmixCrossReferenceTableType.Name == ReportDefinitionCrossReferenceTable.Name)
                return BestmixDomainType.ReportDefinition;
            if (bestmixCrossReferenceTableType.Name == EquationCrossReferenceTable.Name)
                return BestmixDomainType.Equation;
            if (bestmixCrossReferenceTableType.Name == SampleCrossReferenceTable.Name)
                return BestmixDomainType.Sample;
            if (bestmixCrossReferenceTableType.Name == UnitSystemCrossReferenceTable.Name)
                return BestmixDomainType.UnitSystem;
            if (bestmixCrossReferenceTableType.Name == LabCrossReferenceTable.Name)
                return BestmixDomainType.Lab;
            if (bestmixCrossReferenceTableType.Name == OriginCrossReferenceTable.Name)
                return BestmixDomainType.Origin;
            if (bestmixCrossReferenceTableType.Name == DataLanguageCrossReferenceTable.Name)
                return BestmixDomainType.DataLanguage;
            if (bestmixCrossReferenceTableType.Name == IngredientTemplateCrossReferenceTable.Name)
                return BestmixDomainType.IngredientTemplate;
            // Product master is checked here, between ingredient template and production line, not
            // in its display position.
            if (bestmixCrossReferenceTableType.Name == ProductMasterCrossReferenceTable.Name)
                return BestmixDomainType.ProductMaster;
            if (bestmixCrossReferenceTableType.Name == ProductionLineCrossReferenceTable.Name)
                return BestmixDomainType.ProductionLine;
            if (bestmixCrossReferenceTableType.Name == StatusCrossReferenceTable.Name)
                return BestmixDomainType.Status;
            if (bestmixCrossReferenceTableType.Name == LotPackagingCrossReferenceTable.Name)
                return BestmixDomainType.LotPackaging;
            if (bestmixCrossReferenceTableType.Name == DeclarationIngredientCrossReferenceTable.Name)
                return BestmixDomainType.DeclarationIngredient;
            if (bestmixCrossReferenceTableType.Name == DeclarationCategoryCrossReferenceTable.Name)
                return BestmixDomainType.DeclarationCategory;
            // Note the target spelling `Stocklist`.
            if (bestmixCrossReferenceTableType.Name == StockListCrossReferenceTable.Name)
                return BestmixDomainType.Stocklist;
            if (bestmixCrossReferenceTableType.Name == DimensionCrossReferenceTable.Name)
                return BestmixDomainType.Dimension;
            if (bestmixCrossReferenceTableType.Name == RecipeTemplateCrossReferenceTable.Name)
                return BestmixDomainType.RecipeTemplate;
            if (bestmixCrossReferenceTableType.Name == RationTemplateCrossReferenceTable.Name)
                return BestmixDomainType.RationTemplate;
            if (bestmixCrossReferenceTableType.Name == RecipeProjectTemplateCrossReferenceTable.Name)
                return BestmixDomainType.RecipeProjectTemplate;
            if (bestmixCrossReferenceTableType.Name == RationProjectTemplateCrossReferenceTable.Name)
                return BestmixDomainType.RationProjectTemplate;
            if (bestmixCrossReferenceTableType.Name == RecipeProjectCrossReferenceTable.Name)
                return BestmixDomainType.RecipeProject;
            if (bestmixCrossReferenceTableType.Name == RationProjectCrossReferenceTable.Name)
                return BestmixDomainType.RationProject;
            if (bestmixCrossReferenceTableType.Name == RecipePricelistCrossReferenceTable.Name)
                return BestmixDomainType.RecipePricelist;
            if (bestmixCrossReferenceTableType.Name == DosingPlaceCrossReferenceTable.Name)
                return BestmixDomainType.DosingPlace;
            // The multiblend project table resolves to the recipe multiblend domain type.
            if (bestmixCrossReferenceTableType.Name == MultiblendProjectCrossReferenceTable.Name)
                return BestmixDomainType.RecipeMultiblend;
            if (bestmixCrossReferenceTableType.Name == AllergenCrossReferenceTable.Name)
                return BestmixDomainType.Allergen;
            if (bestmixCrossReferenceTableType.Name == DeclarationSetCrossReferenceTable.Name)
                return BestmixDomainType.DeclarationSet;
            if (bestmixCrossReferenceTableType.Name == DeclarationMethodCrossReferenceTable.Name)
                return BestmixDomainType.DeclarationMethod;
            if (bestmixCrossReferenceTableType.Name == ClaimCrossReferenceTable.Name)
                return BestmixDomainType.Claim;

            // Reached by any instance whose `Name` matches no member, for example one created
            // outside the static fields. The message includes that name.
            throw new NotImplementedException("Relation table type " + bestmixCrossReferenceTableType.Name + " is not yet implemented!");
        }

        /// <summary>
        /// Same mapping as the explicit conversion, but keyed on a raw name string, for callers
        /// that hold only a stored name. The two chains must stay identical; a member present in
        /// one and missing in the other converts by instance but throws by name, or the reverse.
        /// </summary>
        public static NorrorelDomainType GetDomainTypeForRelationTableType(string typeName)
        {
            // A null `typeName` compares unequal to every non-null `Name` under string `==`, so it
            // passes all tests and reaches the exception instead of failing here.
            if (typeName == SiteCrossReferenceTable.Name)
                return BestmixDomainType.Site;
            if (typeName == AnimalTypeCrossReferenceTable.Name)
                return BestmixDomainType.AnimalType;
            if (typeName == CustomerCrossReferenceTable.Name)
                return BestmixDomainType.Customer;
            if (typeName == NutrientCrossReferenceTable.Name)
                return BestmixDomainType.Nutrient;
            if (typeName == IngredientCrossReferenceTable.Name)
                return BestmixDomainType.Ingredient;
            if (typeName == IngredientPricelistCrossReferenceTable.Name)
                return BestmixDomainType.IngredientPricelist;
            if (typeName == CoefficientSetCrossReferenceTable.Name)
                return BestmixDomainType.CoefficientSet;
            if (typeName == RecipeCrossReferenceTable.Name)
                return BestmixDomainType.Recipe;
            if (typeName == RationCrossReferenceTable.Name)
                return BestmixDomainType.Ration;
            if (typeName == ForecastListCrossReferenceTable.Name)
                return BestmixDomainType.ForecastList;
            if (typeName == UnitCrossReferenceTable.Name)
                return BestmixDomainType.Unit;
            if (typeName == ParameterCrossReferenceTable.Name)
                return BestmixDomainType.Parameter;
            if (typeName == LibraryCrossReferenceTable.Name)
                return BestmixDomainType.Library;
            if (typeName == CoefficientCrossReferenceTable.Name)
                return BestmixDomainType.Coefficient;
            if (typeName == LookupTableCrossReferenceTable.Name)
                return BestmixDomainType.LookupTable;
            if (typeName == ReportDefinitionCrossReferenceTable.Name)
                return BestmixDomainType.ReportDefinition;
            if (typeName == EquationCrossReferenceTable.Name)
                return BestmixDomainType.Equation;
            if (typeName == SampleCrossReferenceTable.Name)
                return BestmixDomainType.Sample;
            if (typeName == UnitSystemCrossReferenceTable.Name)
                return BestmixDomainType.UnitSystem;
            if (typeName == LabCrossReferenceTable.Name)
                return BestmixDomainType.Lab;
            if (typeName == OriginCrossReferenceTable.Name)
                return BestmixDomainType.Origin;
            if (typeName == DataLanguageCrossReferenceTable.Name)
                return BestmixDomainType.DataLanguage;
            if (typeName == IngredientTemplateCrossReferenceTable.Name)
                return BestmixDomainType.IngredientTemplate;
            if (typeName == ProductMasterCrossReferenceTable.Name)
                return BestmixDomainType.ProductMaster;
            if (typeName == ProductionLineCrossReferenceTable.Name)
                return BestmixDomainType.ProductionLine;
            if (typeName == StatusCrossReferenceTable.Name)
                return BestmixDomainType.Status;
            if (typeName == LotPackagingCrossReferenceTable.Name)
                return BestmixDomainType.LotPackaging;
            if (typeName == DeclarationIngredientCrossReferenceTable.Name)
                return BestmixDomainType.DeclarationIngredient;
            if (typeName == DeclarationCategoryCrossReferenceTable.Name)
                return BestmixDomainType.DeclarationCategory;
            if (typeName == StockListCrossReferenceTable.Name)
                return BestmixDomainType.Stocklist;
            if (typeName == DimensionCrossReferenceTable.Name)
                return BestmixDomainType.Dimension;
            if (typeName == RecipeTemplateCrossReferenceTable.Name)
                return BestmixDomainType.RecipeTemplate;
            if (typeName == RationTemplateCrossReferenceTable.Name)
                return BestmixDomainType.RationTemplate;
            if (typeName == RecipeProjectTemplateCrossReferenceTable.Name)
                return BestmixDomainType.RecipeProjectTemplate;
            if (typeName == RationProjectTemplateCrossReferenceTable.Name)
                return BestmixDomainType.RationProjectTemplate;
            if (typeName == RecipeProjectCrossReferenceTable.Name)
                return BestmixDomainType.RecipeProject;
            if (typeName == RationProjectCrossReferenceTable.Name)
                return BestmixDomainType.RationProject;
            if (typeName == RecipePricelistCrossReferenceTable.Name)
                return BestmixDomainType.RecipePricelist;
            if (typeName == DosingPlaceCrossReferenceTable.Name)
                return BestmixDomainType.DosingPlace;
            if (typeName == MultiblendProjectCrossReferenceTable.Name)
                return BestmixDomainType.RecipeMultiblend;
            if (typeName == AllergenCrossReferenceTable.Name)
                return BestmixDomainType.Allergen;
            if (typeName == DeclarationSetCrossReferenceTable.Name)
                return BestmixDomainType.DeclarationSet;
            if (typeName == DeclarationMethodCrossReferenceTable.Name)
                return BestmixDomainType.DeclarationMethod;
            if (typeName == ClaimCrossReferenceTable.Name)
                return BestmixDomainType.Claim;

            // Unknown or misspelled names end here, and so does a name differing only in letter
            // case, since the comparisons are case-sensitive.
            throw new NotImplementedException("Relation table type " + typeName + " is not yet implemented!");
        }

        /// <summary>
        /// Hides the base lookup with `new` and forwards to the generic form with this class as the
        /// type argument. Callers get a `BestmixCrossReferenceTableType` without casting; whatever
        /// the base does for an unknown name applies unchanged.
        /// </summary>
        public static new BestmixCrossReferenceTableType GetByName(string name)
        {
            return GetByName<BestmixCrossReferenceTableType>(name);
        }

        /// <summary>
        /// Returns the table kinds offered for selection. The flag only controls whether the
        /// dimension table is included; feature attributes on the members are not consulted here.
        /// The typed collection is returned through `IEnumerable&lt;NorrorelDomainSubType&gt;`,
        /// which is allowed because `IEnumerable&lt;T&gt;` is covariant for reference types.
        /// </summary>
        public static IEnumerable<NorrorelDomainSubType> GetPossibleCrossReferenceTables(bool useDimensions)
        {
            if (useDimensions)
            {
                // With dimensions enabled, the result of `GetAll` is passed back as is.
                return GetAll<BestmixCrossReferenceTableType>();
            }
            else
            {
                // Without dimensions, the full collection is fetched first and then trimmed, so
                // `GetAll` must return a collection type that supports `Remove`.
                var crossReferenceTableTypes = GetAll<BestmixCrossReferenceTableType>();
                // Removal uses the static field instance, so it takes out the dimension entry only
                // if the collection holds that same object or one equal to it. Every other member
                // stays in the order `GetAll` produced.
                crossReferenceTableTypes.Remove(DimensionCrossReferenceTable);
                return crossReferenceTableTypes;
            }
        }
    }
}
