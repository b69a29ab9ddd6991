/*
 * Lists the kinds of report definition as a domain subtype. Each member has a default translation,
 * a display position, an image name and, for some, a required feature. The explicit conversion
 * maps a report type to the domain type it reports on. GetReportDefinitionType goes the other way,
 * from a domain type or its name plus an overview flag. All of these comparisons use Name strings,
 * not references. The two directions are not exact inverses: RationLivestockFeedingReport converts
 * to Ration but is never returned by GetReportDefinitionType, and ProductionOrderProject maps to a
 * report that converts back to ProductionOrder.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Bestmix.Domain.DomainTypes;
using System;
using System.Collections.Generic;

// ReSharper disable AssignNullToNotNullAttribute
// ReSharper disable PossibleNullReferenceException
// ReSharper disable InconsistentNaming
// ReSharper disable ArrangeStaticMemberQualifier

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// DisplaySequence runs from 1 to 11 with no gaps. A new member also needs a branch in the
    /// conversion operator, which otherwise throws for it. GetReportDefinitionType and
    /// IsOverviewReport only know the members they name.
    /// </summary>
    public class BestmixReportDefinitionType : NorrorelDomainSubType
    {
        [DefaultTranslation("Ingredient item report")]
        [DisplaySequence(1)]
        [ImageName("ReportDefinition")]
        public static BestmixReportDefinitionType IngredientItemReport;

        [DefaultTranslation("Recipe item report")]
        [DisplaySequence(2)]
        [ImageName("ReportDefinition")]
        public static BestmixReportDefinitionType RecipeItemReport;

        [DefaultTranslation("Ration item report")]
        [DisplaySequence(3)]
        [ImageName("ReportDefinition")]
        [RequiredFeature("Feed")]
        public static BestmixReportDefinitionType RationItemReport;

        [DefaultTranslation("Recipe project item report")]
        [DisplaySequence(4)]
        [ImageName("ReportDefinition")]
        public static BestmixReportDefinitionType RecipeProjectItemReport;

        [DefaultTranslation("Ration project item report")]
        [DisplaySequence(5)]
        [ImageName("ReportDefinition")]
        [RequiredFeature("Feed")]
        public static BestmixReportDefinitionType RationProjectItemReport;

        [DefaultTranslation("Product item report")]
        [DisplaySequence(6)]
        [ImageName("ReportDefinition")]
        public static BestmixReportDefinitionType ProductItemReport;

        [DefaultTranslation("Production order item report")]
        [DisplaySequence(7)]
        [ImageName("ReportDefinition")]
        [RequiredFeature("Procision")]
        public static BestmixReportDefinitionType ProductionOrderItemReport;

        [DefaultTranslation("Ingredient overview report")]
        [DisplaySequence(8)]
        [ImageName("ReportDefinition")]
        public static BestmixReportDefinitionType IngredientOverviewReport;

        [DefaultTranslation("Recipe overview report")]
        [DisplaySequence(9)]
        [ImageName("ReportDefinition")]
        public static BestmixReportDefinitionType RecipeOverviewReport;

        [DefaultTranslation("Ration overview report")]
        [DisplaySequence(10)]
        [ImageName("ReportDefinition")]
        [RequiredFeature("Feed")]
        public static BestmixReportDefinitionType RationOverviewReport;

        [DefaultTranslation("Ration livestock feeding report")]
        [DisplaySequence(11)]
        [ImageName("ReportDefinition")]
        [RequiredFeature("Feed")]
        public static BestmixReportDefinitionType RationLivestockFeedingReport;


        /// <summary>
        /// Used as (NorrorelDomainType)reportType. It checks the Name against each member in turn
        /// and returns the matching BestmixDomainType.
        /// </summary>
        public static explicit operator NorrorelDomainType(BestmixReportDefinitionType bestmixReportDefinitionType)
        {
            // A null argument throws NotImplementedException instead of returning null. Without
            // this check, the Name access below would throw a NullReferenceException.
            if (bestmixReportDefinitionType is null)
            {
                throw new NotImplementedException("Report definition type cannot be null. Forgot to add new member in this enum?");
            }

            if (bestmixReportDefinitionType.Name == IngredientItemReport.Name ||
                bestmixReportDefinitionType.Name == IngredientOverviewReport.Name)
            {
                return BestmixDomainType.Ingredient;
            }

            // Both the ration item report and the ration overview report map to Ration.
            if (
                bestmixReportDefinitionType.Name == RationItemReport.Name ||
                bestmixReportDefinitionType.Name == RationOverviewReport.Name)
            {
                return BestmixDomainType.Ration;
            }

            if (bestmixReportDefinitionType.Name == RecipeItemReport.Name ||
                bestmixReportDefinitionType.Name == RecipeOverviewReport.Name)
            {
                return BestmixDomainType.Recipe;
            }

            if (bestmixReportDefinitionType.Name == RationProjectItemReport.Name)
            {
                return BestmixDomainType.RationProject;
            }

            if (bestmixReportDefinitionType.Name == RecipeProjectItemReport.Name)
            {
                return BestmixDomainType.RecipeProject;
            }

            if (bestmixReportDefinitionType.Name == ProductItemReport.Name)
            {
                return BestmixDomainType.Product;
            }

            if (bestmixReportDefinitionType.Name == ProductionOrderItemReport.Name)
            {
                return BestmixDomainType.ProductionOrder;
            }

            // Livestock feeding reports also map to Ration, so three members convert to the same
            // domain type.
            if (bestmixReportDefinitionType.Name == RationLivestockFeedingReport.Name)
            {
                return BestmixDomainType.Ration;
            }

            // Reached only by a non-null instance whose Name matches none of the eleven members.
            throw new NotImplementedException("Report definition type " + bestmixReportDefinitionType.Name +
                " is not yet implemented!");
        }

        /// <summary>
        /// The overview branch only covers Ingredient, Ration and Recipe. For any other name, the
        /// flag has no effect and the item checks below decide. For example, Product's name with
        /// isOverviewReport true returns ProductItemReport instead of throwing.
        /// </summary>
        public static BestmixReportDefinitionType GetReportDefinitionType(string domainTypeName, bool isOverviewReport = false)
        {
            if (isOverviewReport)
            {
                if (domainTypeName == BestmixDomainType.Ingredient.Name)
                {
                    return IngredientOverviewReport;
                }

                if (domainTypeName == BestmixDomainType.Ration.Name)
                {
                    return RationOverviewReport;
                }

                if (domainTypeName == BestmixDomainType.Recipe.Name)
                {
                    return RecipeOverviewReport;
                }
            }

            if (domainTypeName == BestmixDomainType.Ingredient.Name)
            {
                return IngredientItemReport;
            }

            if (domainTypeName == BestmixDomainType.Ration.Name)
            {
                return RationItemReport;
            }

            if (domainTypeName == BestmixDomainType.Recipe.Name)
            {
                return RecipeItemReport;
            }

            if (domainTypeName == BestmixDomainType.RationProject.Name)
            {
                return RationProjectItemReport;
            }

            if (domainTypeName == BestmixDomainType.RecipeProject.Name)
            {
                return RecipeProjectItemReport;
            }

            if (domainTypeName == BestmixDomainType.Product.Name)
            {
                return ProductItemReport;
            }

            // Both production order names give ProductionOrderItemReport. Converting that back
            // yields ProductionOrder, so ProductionOrderProject does not survive a round trip.
            if (domainTypeName == BestmixDomainType.ProductionOrder.Name || domainTypeName == BestmixDomainType.ProductionOrderProject.Name)
            {
                return ProductionOrderItemReport;
            }

            // Unmatched names throw here, and so does null, because it equals none of the domain
            // type names.
            throw new NotImplementedException("Domaintype " + domainTypeName + " is not yet implemented!");
        }

        /// <summary>
        /// Only domainType.Name is used, so a null domainType throws NullReferenceException before
        /// any lookup.
        /// </summary>
        public static BestmixReportDefinitionType GetReportDefinitionType(NorrorelDomainType domainType, bool isOverviewReport = false)
        {
            return GetReportDefinitionType(domainType.Name, isOverviewReport);
        }

        /// <summary>
        /// True only for the three overview members. Because Name is compared, any instance
        /// carrying one of those names also counts.
        /// </summary>
        public bool IsOverviewReport()
        {
            return
                Name == IngredientOverviewReport.Name ||
                Name == RationOverviewReport.Name ||
                Name == RecipeOverviewReport.Name;
        }

        public static BestmixReportDefinitionType GetByName(string name) => GetByName<BestmixReportDefinitionType>(name);

        public static List<BestmixReportDefinitionType> GetAll() => GetAll<BestmixReportDefinitionType>();
    }
}
