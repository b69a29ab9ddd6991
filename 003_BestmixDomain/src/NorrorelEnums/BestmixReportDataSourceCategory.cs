/*
 * Names the categories of data a report can draw from, each with an English default translation.
 * Two static methods turn a report type name into the list of categories that type may use. One
 * handles report definition types and the other handles flash report types. Both match exact,
 * case-sensitive strings and throw a plain Exception for any name they don't know. Every call
 * builds a new list, so a caller can change the result without affecting later calls.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;
using System.ComponentModel;


namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixReportDataSourceCategory : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Analysis")]
        public static BestmixReportDataSourceCategory Analysis;

        [DefaultTranslation("Composition")]
        public static BestmixReportDataSourceCategory Composition;

        [DefaultTranslation("Parameters")]
        public static BestmixReportDataSourceCategory Parameters;

        [DefaultTranslation("Loading sheet")]
        public static BestmixReportDataSourceCategory LoadingSheet;

        [DefaultTranslation("Feeding sheet")]
        public static BestmixReportDataSourceCategory FeedingSheet;

        [DefaultTranslation("Consumption")]
        public static BestmixReportDataSourceCategory Consumption;

        [DefaultTranslation("Sub recipes / sub products")]
        public static BestmixReportDataSourceCategory SubFormulas;

        [DefaultTranslation("Sub products")]
        public static BestmixReportDataSourceCategory SubProducts;

        [DefaultTranslation("Claims")]
        public static BestmixReportDataSourceCategory Claims;

        [DefaultTranslation("Material production parameters")]
        public static BestmixReportDataSourceCategory MaterialProductionParameters;

        [DefaultTranslation("Prices")]
        public static BestmixReportDataSourceCategory Prices;

        [DefaultTranslation("Ingredient overlay descriptions")]
        public static BestmixReportDataSourceCategory IngredientOverlayDescriptions;

        /// <summary>
        /// EditorBrowsable(Never) only hides these members from IntelliSense lists; they remain
        /// callable, and the lookups forward to the generic base methods.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public NorrorelTranslateToken TranslateToken { get; set; }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static BestmixReportDataSourceCategory GetByName(string name) => GetByName<BestmixReportDataSourceCategory>(name);

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixReportDataSourceCategory> GetAll() => GetAll<BestmixReportDataSourceCategory>();

        /// <summary>
        /// Takes the report definition type as a string whose cases match the member names of
        /// BestmixReportDefinitionType, so a new member there needs a case here. Only
        /// ProductItemReport and RecipeItemReport get any categories. Every other listed name gets
        /// an empty list, and any other name, including null, reaches default and throws.
        /// </summary>
        public static List<BestmixReportDataSourceCategory> GetCategoriesReportDefinitionType(string reportDefinitionType)
        {
            switch (reportDefinitionType)
            {
                case "IngredientItemReport":
                case "IngredientOverviewReport":
                    return new List<BestmixReportDataSourceCategory>();

                // Product item reports may use analyses, sub products and material production
                // parameters.
                case "ProductItemReport":
                                               return new List<BestmixReportDataSourceCategory>
                                               {
                                                   Analysis, SubProducts, MaterialProductionParameters
                                               };

                case "ProductionOrderItemReport":
                    return new List<BestmixReportDataSourceCategory>();

                case "RationOverviewReport":
                case "RationItemReport":
                    return new List<BestmixReportDataSourceCategory>();

                case "RationProjectItemReport":
                    return new List<BestmixReportDataSourceCategory>();

                case "RationLivestockFeedingReport":
                    return new List<BestmixReportDataSourceCategory>();

                // Recipe item reports get only the combined "sub recipes / sub products" category,
                // not the separate SubProducts member.
                case "RecipeItemReport":
                                               return new List<BestmixReportDataSourceCategory>
                                               {
                                                   SubFormulas
                                               };

                case "RecipeOverviewReport":
                    return new List<BestmixReportDataSourceCategory>();

                case "RecipeProjectItemReport":
                    return new List<BestmixReportDataSourceCategory>();

                // The message embeds the rejected name. A null name concatenates as an empty
                // string, so the message then shows ''.
                default:
                    throw new Exception("Unsupported report type '" + reportDefinitionType +
                        "' when getting BestmixReportDataSourceCategory.GetCategoriesReportDefinitionType");
            }
        }

        /// <summary>
        /// Only "RecipeFlashReport" is accepted, and it gets five categories: Analysis,
        /// Composition, Parameters, Prices and IngredientOverlayDescriptions. Any other string, or
        /// null, falls through to the throw.
        /// </summary>
        public static List<BestmixReportDataSourceCategory> GetCategoriesFlashReportDefinitionType(string flashReportDefinitionType)
        {
            if (flashReportDefinitionType == "RecipeFlashReport")
                return new List<BestmixReportDataSourceCategory>
                {
                    Analysis, Composition, Parameters, Prices, IngredientOverlayDescriptions
                };
            throw new Exception("Unsupported report type '" + flashReportDefinitionType +
                                "' when getting BestmixReportDataSourceCategory.GetCategoriesReportDefinitionType");
        }
    }
}
